/**
 * This class enables connections to a Cache(TM) database to be made.  Once connected, the methods in this
 * class are used to create NodeReferences and ValueList objects, and to take other actions as described below.
 * Once connected, all methods are synchronized.  Note that it's possible to be connected to multiple instances of
 * Cache(TM) using Connection objects.  See the NodeReference class for more information on references to
 * nodes in global variables.  See the ValueList class for more information on what the ValueList object is.  
 *
 **/

using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using InterSystems.Data.CacheClient;

namespace InterSystems.Globals
{
	/// <summary>
	/// Every public operation takes the monitor returned by SyncLock, and all native work goes
	/// through the static __implMethods table using the handle in __impl. Most operations also
	/// check __started, so Connect must succeed before node references, globals directories or
	/// server calls can be used.
	/// </summary>
	public class Connection
	{	internal bool __started;

		/// <summary>
		/// Connect records these values and GetADOConnection reuses them to open the ADO
		/// connection. __namespace starts as "User" and SetNamespace also updates it.
		/// </summary>
		internal string __user;
		internal string __password;
		internal string __namespace;
		
		/// <summary>
		/// NextGlobalsDirectoryName appends this counter to directory names and then increments it.
		/// It starts at 1, so names never repeat within one Connection object.
		/// </summary>
		internal int __globalsDirectorySequence;

		// Argument types
		private const int ARG_TYPE_STRING = 1 ;
		/// <summary>
		/// One byte per argument is written into the paramTypes buffer for the native call.
		/// ByteArrayRegion arguments are tagged with ARG_TYPE_BYTE_ARRAY because they are copied
		/// into a fresh buffer of exactly Length bytes, the same as a plain byte array.
		/// </summary>
		private const int ARG_TYPE_BYTE_ARRAY = 2 ;
		private const int ARG_TYPE_BYTE_ARRAY_REGION = 3 ;
		private const int ARG_TYPE_INTEGER = 4 ;
		private const int ARG_TYPE_LONG = 5 ;
		private const int ARG_TYPE_DOUBLE = 6 ;
		/// <summary>
		/// A null argument carries no value: its MDS_ARG slot is left as allocated, and cleanup
		/// frees nothing for it.
		/// </summary>
		private const int ARG_TYPE_NULL = 7 ;
		private const int ARG_TYPE_VALUELIST = 8 ;
		private const int ARG_TYPE_VALUELISTIMPL = 9 ;

		/// <summary>
		/// The return option tells native code, and the conversion after the call, how to turn a
		/// RESULT_TYPE_DATA result into a managed object: a string, a byte array or a ValueList.
		/// RETURN_OPTION_VOID is used only for class methods and passes null out-pointers.
		/// </summary>
		private const int RETURN_OPTION_STRING = 1;
		private const int RETURN_OPTION_BYTES = 2;
		private const int RETURN_OPTION_VOID = 3;
		private const int RETURN_OPTION_VALUELIST = 4;

		// Result types reported by the native call
		private const int RESULT_TYPE_DATA = 15;
		/// <summary>
		/// With DATA, retPointer addresses native data whose length is in intRetValue. LONG and
		/// INTEGER values are carried in retPointer itself, and DOUBLE arrives through
		/// doubleRetValue. Any other result code leaves the returned object null.
		/// </summary>
		private const int RESULT_TYPE_LONG = 1;
		private const int RESULT_TYPE_INTEGER = 6;
		private const int RESULT_TYPE_DOUBLE = 19;

		/// <summary>
		/// These hold the settings from SetECPMode. Once __ECPModeInitialized is true, every new
		/// NodeReference gets the mode, plus the range size when it is positive, and Connect sends
		/// the mode to the server again.
		/// </summary>
		private int __ECPMode;
		private int __ECPRangeSize;
		private bool __ECPModeInitialized;

		// Can hold an int, long, double, string or a byte[]
		[StructLayout(LayoutKind.Explicit)] 
		internal struct MDS_ARG
		{
			/// <summary>
			/// Every field sits at offset 0, so an MDS_ARG is a single union slot as wide as its
			/// largest member. An array of these is passed to native code cast as short**, and
			/// paramTypes tells which field each slot holds.
			/// </summary>
			[FieldOffset(0)] 
			unsafe public  short* stringArg;

			[FieldOffset(0)] 
			unsafe public  byte* bytesArg;

			[FieldOffset(0)] 
			public int intArg;

			[FieldOffset(0)] 
			public long longArg;

			[FieldOffset(0)] 
			public Double doubleArg;
		};

		/// <summary>
		/// The constructor picks the session from the threading model. Node references and value
		/// lists are created through it.
		/// </summary>
		private ISession __session;

		/// <summary>
		/// GetADOConnection creates this lazily and Close closes it. It is handled only through
		/// reflection on the CacheADOConnection type.
		/// </summary>
		private DbConnection __ADOConnection; // = null

		// Exception handling
		internal const int EXCEPTION_TYPE_GlobalsException = 1 ;
	    	internal const int EXCEPTION_TYPE_UndefinedException = 2 ;
	    	internal const int EXCEPTION_TYPE_LockException = 3 ;
		/// <summary>
		/// Native code calls back through this delegate to raise managed exceptions. The message
		/// arrives as a UTF-16 pointer plus a character count.
		/// </summary>
		private unsafe delegate void ExceptionDispatcher(int which, short* msg, int msgLen, int errorCode);
		/// <summary>
		/// The delegate is kept in a field because Connect hands its function pointer to native
		/// code. The delegate must stay reachable for as long as native code may call it, or the
		/// garbage collector could reclaim it.
		/// </summary>
		private ExceptionDispatcher __exceptionDispatcher;

		/// <summary>
		/// This native handle comes from Connection_initDotNetImpl in the constructor and is the
		/// first argument of almost every native call.
		/// </summary>
		internal long __impl;

		/// <summary>
		/// This static table of native entry points is shared by every Connection instance.
		/// </summary>
		internal static MethodWrapper __implMethods;

		// Implementation routine for ExceptionDispatcher
		internal static unsafe void DispatchExceptions(int which, short* msg, int msgLen, int errorCode) {
			// msgLen counts UTF-16 characters, not bytes. For example, a message of 5 characters
			// is read from 10 bytes.
			String message = System.Runtime.InteropServices.Marshal.PtrToStringUni((IntPtr)msg, msgLen);
			// Codes 1 to 3 map to the three exception types, and only GlobalsException carries
			// errorCode. Any other code still throws a GlobalsException, with "Unexpected
			// exception: " in front of the message.
			if(which == EXCEPTION_TYPE_GlobalsException) {
				throw new GlobalsException(message, errorCode);
			} else if(which == EXCEPTION_TYPE_UndefinedException) {
				throw new UndefinedException(message);
			} else if(which == EXCEPTION_TYPE_LockException) {
				throw new LockException(message);
			} else {
				throw new GlobalsException("Unexpected exception: " + message, errorCode);
			}
		}

		////////////////// The constructor /////////////////

		protected internal unsafe Connection() {
			// The native implementation is created here, before any connect, so every Connection
			// holds a native handle even if it never connects.
			__started = false;
			__user = null;
			__password = null;
			__namespace = "User";
			__impl = __implMethods.Connection_initDotNetImpl();
			__globalsDirectorySequence = 1;

			__ECPMode = 0;
			__ECPRangeSize = 0;
			__ECPModeInitialized = false;


			// Create exception dispatching routine
			__exceptionDispatcher = new ExceptionDispatcher(DispatchExceptions);

			// The threading model is read only once, here. Changing it later does not change which
			// session type this connection uses.
			if(ConnectionContext.threadingModel == ConnectionContext.THREADING_MODEL_THREAD_SPECIFIC) {
				// Only the thread-specific session receives the native handle.
				__session = new ThreadSpecificSession(__impl);
			} else {
				__session = new NonThreadSpecificSession();
			}
		}
		////////////////// Connecting and disconnecting /////////////////

		public virtual void Connect() {
			// Uses the "User" namespace with an empty user and an empty password.
			Connect("User", "", "");
		}

		public virtual unsafe void Connect(String namespc, String user, String password) {
			// Monitor.Enter sets lockTaken only once the lock is acquired, so the finally block
			// releases only a lock that was actually taken. Every synchronized method here follows
			// this pattern, and because Monitor is reentrant, methods that call each other while
			// holding the lock do not deadlock.
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				// A second Connect without Close is rejected before any state changes.
				if(__started)
					throw new GlobalsException("Cannot connect, already connected");

			// Change nulls to empty strings, and namespc default "User" if null
			if (namespc == null || namespc.Length == 0) {
				namespc = "User";
			}
			if (user == null)
				user = "";
			if (password == null)
				password = "";
			// Each string is copied into an unmanaged UTF-16 buffer, and the length passed with it
			// is the character count from .Length.
			short* pszNamespace = (short*)Marshal.StringToHGlobalUni(namespc);
			short* pszUser = (short*)Marshal.StringToHGlobalUni(user);
			short* pszPassword = (short*)Marshal.StringToHGlobalUni(password);
			try {
				// The dispatcher's function pointer is registered here. Errors raised in native
				// code, during this call and in later ones, surface as managed exceptions thrown
				// from DispatchExceptions.
				__implMethods.Connection_connectDotNetImpl(__impl, Marshal.GetFunctionPointerForDelegate(__exceptionDispatcher), pszNamespace, namespc.Length, pszUser, user.Length, pszPassword, password.Length);
			} catch(AccessViolationException) {
				// An access violation inside the native connect is turned into a GlobalsException,
				// and the message depends on the threading model option.
				if( ConnectionContext.GetOption(ConnectionContext.THREADING_MODEL) == ConnectionContext.THREADING_MODEL_THREAD_SPECIFIC )
					throw new GlobalsException("Cannot connect. Thread-specific Connection requires Windows Vista or later.");
				else
					throw new GlobalsException("Internal error encountered while attempting to connect.");
			} finally {
				// The three buffers are freed whether the native connect succeeded or threw.
				Marshal.FreeHGlobal((IntPtr)pszNamespace);
				Marshal.FreeHGlobal((IntPtr)pszUser);
				Marshal.FreeHGlobal((IntPtr)pszPassword);
			}
			// State is recorded only after the native connect returns normally. A failed connect
			// leaves __started false and keeps the earlier credentials.
			__namespace = namespc;
			__user = user;
			__password = password;
			__started = true;
			// If SetECPMode was called before connecting, the stored mode is sent now. If the
			// reply is not "1", the flag is cleared, so new NodeReferences do not get the mode and
			// SetECPMode can be called again.
			if (__ECPModeInitialized) {
				string res = CallCOSFunction("setECPMode", "%apiXTGlobals", new string[]{__ECPMode == 1 ? "1" : "0" } );
				if (!res.Equals("1")) //if not successful let the session try to set the mode
					__ECPModeInitialized = false;
			}
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		public bool IsConnected() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				return __started;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		/// <summary>
		/// The ADO connection is closed first. If that throws, the exception is wrapped, the native
		/// close below is skipped, and __started stays true.
		/// </summary>
		public virtual void Close() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				if (__ADOConnection != null) {
					try {
						// The ADO class is resolved at run time from its assembly-qualified name,
						// so this assembly needs no compile-time reference to it.
						string nm = "InterSystems.Data.CacheClient.CacheADOConnection, "
							+ "InterSystems.Data.CacheClient, Version=4.0.0.0, "
							+ "Culture=neutral, "
							+ "PublicKeyToken=ad350a26c4a4447c";

						Type cl = Type.GetType(nm);
						if (cl == null) {

							throw new GlobalsException("Cannot find class " + nm);
						}
						// Close is invoked through reflection, and __ADOConnection keeps the
						// closed object. GetADOConnection checks IsClosed and replaces a closed
						// connection.
						cl.InvokeMember("Close",
							BindingFlags.InvokeMethod,
							null, __ADOConnection, null);
					} catch (Exception e) {
						throw new GlobalsException("Error closing ADO connection: " + e.Message);
					}
				}
				// The native close runs only while connected, so a second Close skips it.
				if(__started) {
					__implMethods.Connection_closeDotNetImpl(__impl);
					__started = false;
				}
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		/// <summary>
		/// This returns the Connection itself, so outside code that locks the Connection object
		/// contends with these methods. The property is virtual, so a subclass can supply another
		/// monitor.
		/// </summary>
		public virtual Object SyncLock {
			get { return this; }
		}		////////////////// Utility methods /////////////////

		/// <summary>
		/// There is no __started check here. The name goes straight to native code, and __namespace
		/// is updated only after that call returns without an exception.
		/// </summary>
		public virtual unsafe void SetNamespace(String namespc) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				// Null is rejected with REQUIRED_PARAMETER_NULL. Unlike Connect, an empty string
				// is passed through as is, not replaced by "User".
				if (namespc == null)
					throw new GlobalsException("Null namespace passed to Connection.setNamespace", GlobalsException.REQUIRED_PARAMETER_NULL);
			short* pszNamespace = (short*)Marshal.StringToHGlobalUni(namespc);
			try {
				__implMethods.Connection_setNamespaceDotNetImpl(__impl, pszNamespace, namespc.Length);
			} finally {
				Marshal.FreeHGlobal((IntPtr)pszNamespace);
			}
				__namespace = namespc;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		public string GetNamespace() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				// This throws while disconnected even though __namespace already holds "User" from
				// construction.
				if (!__started)
					throw new GlobalsException("Must connect before calling Connection.getNamespace()");
				return __namespace;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		/// <summary>
		/// Passes straight to native code with no __started check. Native errors come back through
		/// the exception dispatcher.
		/// </summary>
		public virtual void ReleaseAllLocks() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				__implMethods.Connection_releaseAllLocksDotNetImpl(__impl);
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		////////////////// Transactions - see ObjectScript Reference //////////////////

		public virtual void StartTransaction() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				// Each transaction method is a single native call made under the lock, and none of
				// them checks __started.
				__implMethods.Connection_startTransactionDotNetImpl(__impl);
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		public virtual void Commit() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				__implMethods.Connection_commitDotNetImpl(__impl);
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		public virtual void Rollback() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				__implMethods.Connection_rollbackDotNetImpl(__impl);
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		public virtual void Rollback(int levelCount) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				// levelCount is forwarded unchanged, with no range check here.
				__implMethods.Connection_rollbackLevelsDotNetImpl(__impl, levelCount);
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		public virtual int TransactionLevel() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				// Returns the nesting level reported by native code.
				return __implMethods.Connection_transactionLevelDotNetImpl(__impl);
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}		////////////////// Creating NodeReferences /////////////////

		public virtual NodeReference CreateNodeReference() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				if (!__started)
					throw new GlobalsException("Must connect before calling Connection.CreateNodeReference()", GlobalsException.NOT_CONNECTED);

				// The session decides how the reference is built. This method only adds the
				// connection check and the ECP settings.
				NodeReference n = __session.CreateNodeReference();

				// Once the ECP mode is set, it is applied to every new reference, and the range
				// size is used only when it is positive. For example, after SetECPMode(1, 0) this
				// calls n.SetECPMode(1).
				if (__ECPModeInitialized) {
					if (__ECPRangeSize > 0)
						n.SetECPMode(__ECPMode, __ECPRangeSize);
					else
						n.SetECPMode(__ECPMode);
				}

				return n;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		public virtual NodeReference CreateNodeReference(String name) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				if (!__started)
					throw new GlobalsException("Must connect before calling Connection.CreateNodeReference()", GlobalsException.NOT_CONNECTED);
				NodeReference n;
				// A null name falls back to the unnamed form of the reference.
				if (name == null)
					n = __session.CreateNodeReference();
				else
					n = __session.CreateNodeReference(name);

				if (__ECPModeInitialized) {
					if (__ECPRangeSize > 0)
						n.SetECPMode(__ECPMode, __ECPRangeSize);
					else
						n.SetECPMode(__ECPMode);
				}
				return n;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		internal virtual NodeReference CreateClassNodeReference(String className) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				if (!__started)
					throw new GlobalsException("Must connect before calling Connection.CreateClassNodeReference()", GlobalsException.NOT_CONNECTED);

				// Class names without a dot get a "User." prefix from GetCacheClassName, so
				// "Person" becomes "User.Person" while "Sample.Person" is passed unchanged.
				NodeReference n = __session.CreateClassNodeReference(GetCacheClassName(className));

				// If in ECP mode we need to set the ECP mode
				if (__ECPModeInitialized) {
					if (__ECPRangeSize > 0)
						n.SetECPMode(__ECPMode, __ECPRangeSize);
					else
						n.SetECPMode(__ECPMode);

				}
				return n;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		////////////////// Creating ValueLists /////////////////

		public virtual ValueList CreateList() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				// Creating a list does not require a connection.
				return __session.CreateList();
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		public virtual ValueList CreateList(int bufferSize) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				// Both zero and negative sizes are rejected with PARAMETER_OUT_OF_RANGE.
				if (bufferSize <= 0)
					throw new GlobalsException("Buffer size < 0 passed to Connection.CreateList", GlobalsException.PARAMETER_OUT_OF_RANGE);
				return __session.CreateList(bufferSize);
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}		////////////////// Internal methods /////////////////

		internal string NextGlobalsDirectoryName() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				// Namespace "User" with the sequence at 1 gives "%ISCGDUser1", and the next call
				// gives "%ISCGDUser2". Callers that already hold the lock, such as
				// CreateGlobalsDirectory, re-enter it here.
				return "%ISCGD" + __namespace + __globalsDirectorySequence++;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		////////////////// Globals directories /////////////////

		public virtual GlobalsDirectory CreateGlobalsDirectory() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				if (!__started)
					throw new GlobalsException("Must connect before calling Connection.CreateGlobalsDirectory()", GlobalsException.NOT_CONNECTED);
				// The directory receives a fresh name, the current namespace and the native handle
				// of this connection.
				return new GlobalsDirectory(NextGlobalsDirectoryName(), __namespace, __impl);
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		internal virtual long Impl() { return __impl; }

		/// <summary>
		/// This is static, needs no connection and takes no lock. Unlike the other strings here,
		/// the path is converted with the ANSI code page rather than UTF-16, and FreeHGlobal on the
		/// still-null pointer is a no-op if the conversion fails.
		/// </summary>
		internal static unsafe void SetGlobalsHome(string globalsHome) {
			char* pszGlobalsHome = null;
			try {
				pszGlobalsHome = (char*)Marshal.StringToHGlobalAnsi(globalsHome);
				__implMethods.Connection_setGlobalsHomeDotNetImpl(pszGlobalsHome);
			} finally {
				Marshal.FreeHGlobal((IntPtr)pszGlobalsHome);
			}
		}

		/// <summary>
		/// Arguments are strings only, and null entries are passed as null pointers. This method
		/// takes no lock and does not check __started.
		/// </summary>
		internal unsafe void CallCOSProcedure(String procedureName, String routineName, String[] args) {
			int argLength;
			if (procedureName == null || routineName == null)
				throw new GlobalsException("Procedure name and routine name passed to CallCOSProcedure must not be null");
			if (args == null) {
				argLength = 0;
			} else {
				argLength = args.Length;
			}
			short* pszProcedureName = null;
			short* pszRoutineName = null;
			short** pszArgs = (short**)0;
			if (argLength > 0) {
				// The pointer array is allocated before the try block. The finally block frees it
				// only when argLength is positive, which matches the case where it was allocated.
				pszArgs = (short**)Marshal.AllocHGlobal(argLength * sizeof(short*));
			}

			// i counts the arguments converted so far, and cleanup frees exactly pszArgs[0..i). A
			// failure in the middle therefore frees only what was allocated, and null entries are
			// freed as null pointers, which is a no-op.
			int i = 0;
			try {
				pszProcedureName = (short*)Marshal.StringToHGlobalUni(procedureName);
				pszRoutineName = (short*)Marshal.StringToHGlobalUni(routineName);

				for (; i < argLength; i++) {
					if (args[i] == null)
						pszArgs[i] = null;
					else
						pszArgs[i] = (short*)Marshal.StringToHGlobalUni(args[i]);
				}
				__implMethods.Connection_callCOSProcedureDotNetImpl(__impl, pszProcedureName, procedureName.Length, pszRoutineName, routineName.Length, pszArgs, argLength);
			} finally {
				Marshal.FreeHGlobal((IntPtr)pszProcedureName);
				Marshal.FreeHGlobal((IntPtr)pszRoutineName);
				if (argLength > 0) {
					for (int ii = 0; ii < i; ii++)
						Marshal.FreeHGlobal((IntPtr)pszArgs[ii]);
					Marshal.FreeHGlobal((IntPtr)pszArgs);
				}
			}
		}

		public Object CallFunction(String functionName, String routineName, params Object[] args) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				// These public wrappers differ only in the return option passed to
				// CallAnyFunction. The lock they take is re-entered there.
				return CallAnyFunction(RETURN_OPTION_STRING, functionName, routineName, args);
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		public Object CallBytesFunction(String functionName, String routineName, params Object[] args) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				return CallAnyFunction(RETURN_OPTION_BYTES, functionName, routineName, args);
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		public Object CallListFunction(String functionName, String routineName, params Object[] args) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				return CallAnyFunction(RETURN_OPTION_VALUELIST, functionName, routineName, args);
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		/// <summary>
		/// Arguments are marshalled into three parallel unmanaged buffers: one MDS_ARG slot per
		/// argument, one type byte per argument, and a lazily allocated array of lengths. The
		/// native call is made, the result is converted by its reported type, and then everything
		/// allocated is freed.
		/// </summary>
		internal unsafe Object CallAnyFunction(int returnOption, String functionName, String routineName, params Object[] args) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				if (!__started) {
					// The error message names the public method that matches the return option.
					if (returnOption == RETURN_OPTION_BYTES)
						throw new GlobalsException("Must connect before calling Connection.CallBytesFunction()", GlobalsException.NOT_CONNECTED);
					else if (returnOption == RETURN_OPTION_VALUELIST)
						throw new GlobalsException("Must connect before calling Connection.CallListFunction()", GlobalsException.NOT_CONNECTED);
					else
						throw new GlobalsException("Must connect before calling Connection.CallFunction()", GlobalsException.NOT_CONNECTED);
				}
				if (functionName == null || routineName == null) {
					if (returnOption == RETURN_OPTION_BYTES)
						throw new GlobalsException("Function name and routine name passed to CallBytesFunction must not be null");
					else
						throw new GlobalsException("Function name and routine name passed to CallFunction must not be null");
				}

				Object retObj = null;
				int argLength;

				short* pszFunctionName = null;
				short* pszRoutineName = null;
				MDS_ARG* argValues = null;
				byte* paramTypes = null;
				int* paramLengths = null;

				// The value and type buffers exist only when there are arguments. A null args
				// array behaves like an empty one.
				if (args == null) {
					argLength = 0;
				} else {
					argLength = args.Length;
					if (argLength > 0) {
						argValues = (MDS_ARG*)Marshal.AllocHGlobal(sizeof(MDS_ARG) * argLength);
						paramTypes = (byte*)Marshal.AllocHGlobal(argLength);
					}
				}
				// i is declared outside the try block so that cleanup knows how many slots were
				// filled.
				int i = 0;

				try {
					pszFunctionName = (short*)Marshal.StringToHGlobalUni(functionName);
					pszRoutineName = (short*)Marshal.StringToHGlobalUni(routineName);

					for (i = 0; i < argLength; i++) {
						Object o = args[i];
						if (o == null) {
							paramTypes[i] = ARG_TYPE_NULL ;
						} else if (o is String) {
							argValues[i].stringArg = (short*)Marshal.StringToHGlobalUni((String)o);
							paramTypes[i] = ARG_TYPE_STRING ;
							// The lengths array is allocated on the first string or byte argument,
							// with 4 bytes for every argument. Entries for other types stay unset,
							// and if no argument is a string or byte array, a null pointer is
							// passed.
							if (paramLengths == null) {
								paramLengths = (int*)Marshal.AllocHGlobal(argLength * 4);
							}
							// The length is the UTF-16 character count, so "abc" gives 3.
							paramLengths[i] = ((String)o).Length;
						} else if (o is byte[]) {
							paramTypes[i] = ARG_TYPE_BYTE_ARRAY ;
							if (paramLengths == null) {
								paramLengths = (int*)Marshal.AllocHGlobal(argLength * 4);
							}
							paramLengths[i] = ((byte[])o).Length;
							// The bytes are copied into unmanaged memory, so the managed array
							// does not need to stay fixed during the native call.
							argValues[i].bytesArg = (byte*)Marshal.AllocHGlobal(((byte[])o).Length);
							Marshal.Copy((byte[])o, 0, (IntPtr)argValues[i].bytesArg, ((byte[])o).Length);
						} else if (o is ByteArrayRegion) {
							paramTypes[i] = ARG_TYPE_BYTE_ARRAY ;
							if (paramLengths == null) {
								paramLengths = (int*)Marshal.AllocHGlobal(argLength * 4);
							}
							// Only Length bytes starting at Offset in SourceArray are sent. For
							// example, Offset 4 and Length 3 copy bytes 4, 5 and 6.
							int len = ((ByteArrayRegion)o).Length;
							int offset = ((ByteArrayRegion)o).Offset;
							paramLengths[i] = len;
							argValues[i].bytesArg = (byte*)Marshal.AllocHGlobal(len);
							// If the copy fails, this slot's buffer is freed here. The exception
							// leaves i at this index, so the outer cleanup frees only earlier
							// slots and never frees this buffer a second time.
							try {
								Marshal.Copy(((ByteArrayRegion)o).SourceArray, offset, (IntPtr)argValues[i].bytesArg, len);
							} catch (Exception e) {
								Marshal.FreeHGlobal((IntPtr)argValues[i].bytesArg);
								throw new GlobalsException(e.Message);
							}
						} else if (o is ValueList) {
							paramTypes[i] = ARG_TYPE_VALUELIST ;
							// Only the list's native handle is passed. The caller keeps the list,
							// and cleanup frees nothing for this slot.
							argValues[i].longArg = ((ValueList)o).Impl();
						} else if (o is Int32) {
							paramTypes[i] = ARG_TYPE_INTEGER ;
							argValues[i].intArg = (int)o;
						} else if (o is Int64) {
							paramTypes[i] = ARG_TYPE_LONG ;
							argValues[i].longArg = (long)o;
						} else if (o is Double) {
							paramTypes[i] = ARG_TYPE_DOUBLE ;
							argValues[i].doubleArg = (Double)o;
						} else {
							throw new GlobalsException("Function argument cannot be of type " + o.GetType().FullName);
						}
					}

					try {
						int intRetValue = 0;
						int resultType = 0;
						double doubleRetValue = 0;
						// The out-values are locals on the stack, so their addresses can be passed
						// directly without pinning.
						long retPointer = __implMethods.Connection_callFunctionDotNetImpl(__impl, returnOption, pszFunctionName, functionName.Length, pszRoutineName, routineName.Length, (short**)argValues, argLength, paramTypes, paramLengths, &intRetValue, &resultType, &doubleRetValue);
						// Now convert the returned value according to its result type
						if (resultType == RESULT_TYPE_DATA) {
							if (returnOption == RETURN_OPTION_STRING) {
								retObj = Marshal.PtrToStringUni((IntPtr)retPointer, intRetValue);
							} else if (returnOption == RETURN_OPTION_VALUELIST) {
								retObj = new ValueList(retPointer, true);
							} else {
								retObj = new byte[intRetValue];
								Marshal.Copy((IntPtr)retPointer, (byte[])retObj, 0, intRetValue);
							}
						} else if (resultType == RESULT_TYPE_LONG) {
							// Depending on the reported type, the caller may therefore receive a
							// string, byte[], ValueList, long, int, double or null.
							retObj = retPointer;
						} else if (resultType == RESULT_TYPE_INTEGER) {
							retObj = (int)retPointer;
						} else if (resultType == RESULT_TYPE_DOUBLE) {
							retObj = doubleRetValue;
						}
					} finally {
						// The native critical section is unlocked only after the returned data has
						// been copied into managed objects, and it is unlocked even if the
						// conversion throws.
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
					}
				} finally {
					// Cleanup always frees both name buffers. For slots 0 to i-1 tagged as string
					// or byte array, it also frees their buffers, and byte regions are covered
					// because they carry the byte-array tag.
					Marshal.FreeHGlobal((IntPtr)pszFunctionName);
					Marshal.FreeHGlobal((IntPtr)pszRoutineName);

					if (argLength > 0) {
						// These two buffers are always allocated together, so they are checked and
						// freed together.
						if (argValues != null && paramTypes != null) {
							for (int ii = 0; ii < i; ii++) {
								if (paramTypes[ii] == ARG_TYPE_STRING) {
									Marshal.FreeHGlobal((IntPtr)argValues[ii].stringArg);
								} else if (paramTypes[ii] == ARG_TYPE_BYTE_ARRAY) {
									Marshal.FreeHGlobal((IntPtr)argValues[ii].bytesArg);
								}
							}
							Marshal.FreeHGlobal((IntPtr)argValues);
							Marshal.FreeHGlobal((IntPtr)paramTypes);
						}
						if (paramLengths != null)
						{
							Marshal.FreeHGlobal((IntPtr)paramLengths);
						}
					}
				}
				return retObj;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		public unsafe void CallProcedure(string procedureName, string routineName, params Object[] args) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				if (!__started) {
					throw new GlobalsException("Must connect before calling Connection.CallProcedure()", GlobalsException.NOT_CONNECTED);
				}
				if (procedureName == null || routineName == null) {
					throw new GlobalsException("Procedure name and routine name passed to CallProcedure must not be null");
				}

			// The arguments are marshalled exactly as in CallAnyFunction. There is no return value
			// to convert, and no native unlock call is made afterwards.
			int argLength;
			short* pszProcedureName = null;
			short* pszRoutineName = null;
			MDS_ARG* argValues = null;
			byte* paramTypes = null;
			int* paramLengths = null;

			if (args == null) {
				argLength = 0;
			} else {
				argLength = args.Length;
				if (argLength > 0) {
					argValues = (MDS_ARG*)Marshal.AllocHGlobal(sizeof(MDS_ARG) * argLength);
					paramTypes = (byte*)Marshal.AllocHGlobal(argLength);
				}
			}
			int i = 0;

			try {
				pszProcedureName = (short*)Marshal.StringToHGlobalUni(procedureName);
				pszRoutineName = (short*)Marshal.StringToHGlobalUni(routineName);

				for (i = 0; i < argLength; i++) {
					Object o = args[i];
					if (o == null) {
						paramTypes[i] = ARG_TYPE_NULL ;
					} else if (o is String) {
						argValues[i].stringArg = (short*)Marshal.StringToHGlobalUni((String)o);
						paramTypes[i] = ARG_TYPE_STRING ;
						if (paramLengths == null) {
							paramLengths = (int*)Marshal.AllocHGlobal(argLength * 4);
						}
						paramLengths[i] = ((String)o).Length;
					} else if (o is byte[]) {
						paramTypes[i] = ARG_TYPE_BYTE_ARRAY ;
						if (paramLengths == null) {
							paramLengths = (int*)Marshal.AllocHGlobal(argLength * 4);
						}
						paramLengths[i] = ((byte[])o).Length;
						argValues[i].bytesArg = (byte*)Marshal.AllocHGlobal(((byte[])o).Length);
						Marshal.Copy((byte[])o, 0, (IntPtr)argValues[i].bytesArg, ((byte[])o).Length);
					} else if (o is ByteArrayRegion) {
					       	paramTypes[i] = ARG_TYPE_BYTE_ARRAY  ;
						if(paramLengths == null) {
							paramLengths = (int*)Marshal.AllocHGlobal(argLength * 4);
						}
						int len = ((ByteArrayRegion)o).Length;
						int offset = ((ByteArrayRegion)o).Offset;
						paramLengths[i] = len;
						argValues[i].bytesArg = (byte*)Marshal.AllocHGlobal(len);
						try {
							Marshal.Copy(((ByteArrayRegion)o).SourceArray, offset, (IntPtr)argValues[i].bytesArg, len);
						} catch (Exception e) {
							Marshal.FreeHGlobal((IntPtr)argValues[i].bytesArg);
							throw new GlobalsException(e.Message);
						}
					} else if (o is ValueList) {
						paramTypes[i] = ARG_TYPE_VALUELIST ;
						argValues[i].longArg = ((ValueList)o).Impl();
					} else if (o is Int32) {
						paramTypes[i] = ARG_TYPE_INTEGER ;
						argValues[i].intArg = (int)o;
					} else if (o is Int64) {
						paramTypes[i] = ARG_TYPE_LONG ;
						argValues[i].longArg = (long)o;
					} else if (o is Double) {
						paramTypes[i] = ARG_TYPE_DOUBLE ;
						argValues[i].doubleArg = (Double)o;
					} else {
						throw new GlobalsException("Procedure argument cannot be of type " + o.GetType().FullName);
					}
				}
				// A null paramLengths is passed when no argument is a string or byte array.
				__implMethods.Connection_callProcedureDotNetImpl(__impl, pszProcedureName, procedureName.Length, pszRoutineName, routineName.Length, (short**)argValues, argLength, paramTypes, paramLengths);
			} finally {
				Marshal.FreeHGlobal((IntPtr)pszProcedureName);
				Marshal.FreeHGlobal((IntPtr)pszRoutineName);

				if (argLength > 0) {
					if (argValues != null && paramTypes != null) {
						for (int ii = 0; ii < i; ii++) {
							if (paramTypes[ii] == ARG_TYPE_STRING) {
								Marshal.FreeHGlobal((IntPtr)argValues[ii].stringArg);
							} else if (paramTypes[ii] == ARG_TYPE_BYTE_ARRAY) {
								Marshal.FreeHGlobal((IntPtr)argValues[ii].bytesArg);
							}
						}
						Marshal.FreeHGlobal((IntPtr)argValues);
						Marshal.FreeHGlobal((IntPtr)paramTypes);
					}
					if (paramLengths != null)
					{
						Marshal.FreeHGlobal((IntPtr)paramLengths);
					}
				}
			}
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		////////////////// Calling class methods //////////////////

		public Object CallClassMethod(String className, String methodName, params Object[] args) {
			// These wrappers take no lock of their own. CallAnyClassMethod acquires it.
			return CallAnyClassMethod(RETURN_OPTION_STRING, className, methodName, args);
		}

		public Object CallBytesClassMethod(String className, String methodName, params Object[] args) {
			return CallAnyClassMethod(RETURN_OPTION_BYTES, className, methodName, args);
		}

		public Object CallListClassMethod(String className, String methodName, params Object[] args) {
			return CallAnyClassMethod(RETURN_OPTION_VALUELIST, className, methodName, args);
		}

		public void CallVoidClassMethod(String className, String methodName, params Object[] args) {
			CallAnyClassMethod(RETURN_OPTION_VOID, className, methodName, args);
		}

		/// <summary>
		/// Same marshalling and cleanup as CallAnyFunction, plus a void option that skips reading
		/// any result.
		/// </summary>
		internal unsafe Object CallAnyClassMethod(int returnOption, String className, String methodName, params Object[] args) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				// The error message names the public method that matches the return option.
				if (!__started) {
					if (returnOption == RETURN_OPTION_BYTES)
						throw new GlobalsException("Must connect before calling Connection.CallBytesClassMethod()", GlobalsException.NOT_CONNECTED);
					else if (returnOption == RETURN_OPTION_VALUELIST)
						throw new GlobalsException("Must connect before calling Connection.CallListClassMethod()", GlobalsException.NOT_CONNECTED);
					else if (returnOption == RETURN_OPTION_VOID)
						throw new GlobalsException("Must connect before calling Connection.CallVoidClassMethod()", GlobalsException.NOT_CONNECTED);
					else
						throw new GlobalsException("Must connect before calling Connection.CallClassMethod()", GlobalsException.NOT_CONNECTED);
				}
				if (className == null || methodName == null) {
					if (returnOption == RETURN_OPTION_BYTES)
						throw new GlobalsException("Class name and method name passed to CallBytesClassMethod must not be null");
					else if (returnOption == RETURN_OPTION_VOID)
						throw new GlobalsException("Class name and method name passed to CallVoidClassMethod must not be null");
					else
						throw new GlobalsException("Class name and method name passed to CallClassMethod must not be null");
				}

			Object retObj = null;
			int argLength;

			short* pszClassName = null;
			short* pszMethodName = null;
			MDS_ARG* argValues = null;
			byte* paramTypes = null;
			int* paramLengths = null;

			if (args == null) {
				argLength = 0;
			} else {
				argLength = args.Length;
				if (argLength > 0) {
					argValues = (MDS_ARG*)Marshal.AllocHGlobal(sizeof(MDS_ARG) * argLength);
					paramTypes = (byte*)Marshal.AllocHGlobal(argLength);
				}
			}

			int i = 0;
			try {
				pszClassName = (short*)Marshal.StringToHGlobalUni(className);
				pszMethodName = (short*)Marshal.StringToHGlobalUni(methodName);

				for (i = 0; i < argLength; i++) {
					Object o = args[i];
					if (o == null) {
						paramTypes[i] = ARG_TYPE_NULL ;
					} else if (o is String) {
						argValues[i].stringArg = (short*)Marshal.StringToHGlobalUni((String)o);
						paramTypes[i] = ARG_TYPE_STRING ;
						if (paramLengths == null) {
							paramLengths = (int*)Marshal.AllocHGlobal(argLength * 4);
						}
						paramLengths[i] = ((String)o).Length;
					} else if (o is byte[]) {
						paramTypes[i] = ARG_TYPE_BYTE_ARRAY ;
						if (paramLengths == null) {
							paramLengths = (int*)Marshal.AllocHGlobal(argLength * 4);
						}
						paramLengths[i] = ((byte[])o).Length;
						argValues[i].bytesArg = (byte*)Marshal.AllocHGlobal(((byte[])o).Length);
						Marshal.Copy((byte[])o, 0, (IntPtr)argValues[i].bytesArg, ((byte[])o).Length);
					} else if (o is ByteArrayRegion) {
						paramTypes[i] = ARG_TYPE_BYTE_ARRAY ;
						if (paramLengths == null) {
							paramLengths = (int*)Marshal.AllocHGlobal(argLength * 4);
						}
						int len = ((ByteArrayRegion)o).Length;
						int offset = ((ByteArrayRegion)o).Offset;
						paramLengths[i] = len;
						argValues[i].bytesArg = (byte*)Marshal.AllocHGlobal(len);
						try {
							Marshal.Copy(((ByteArrayRegion)o).SourceArray, offset, (IntPtr)argValues[i].bytesArg, len);
						} catch (Exception e) {
							Marshal.FreeHGlobal((IntPtr)argValues[i].bytesArg);
							throw new GlobalsException(e.Message);
						}
					} else if (o is ValueList) {
						paramTypes[i] = ARG_TYPE_VALUELIST ;
						argValues[i].longArg = ((ValueList)o).Impl();
					} else if (o is Int32) {
						paramTypes[i] = ARG_TYPE_INTEGER ;
						argValues[i].intArg = (int)o;
					} else if (o is Int64) {
						paramTypes[i] = ARG_TYPE_LONG ;
						argValues[i].longArg = (long)o;
					} else if (o is Double) {
						paramTypes[i] = ARG_TYPE_DOUBLE ;
						argValues[i].doubleArg = (Double)o;
					} else {
						throw new GlobalsException("class method argument cannot be of type " + o.GetType().FullName);
					}
				}

				try {
					if (returnOption == RETURN_OPTION_VOID) {
						// A void call passes null for all three out-pointers and returns null.
						__implMethods.Connection_callClassMethodDotNetImpl(__impl, returnOption, pszClassName, className.Length, pszMethodName, methodName.Length, (short**)argValues, argLength, paramTypes, paramLengths, null, null, null);
					} else {
						int intRetValue = 0;
						int resultType = 0;
						double doubleRetValue = 0;
						long retPointer = __implMethods.Connection_callClassMethodDotNetImpl(__impl, returnOption, pszClassName, className.Length, pszMethodName, methodName.Length, (short**)argValues, argLength, paramTypes, paramLengths, &intRetValue, &resultType, &doubleRetValue);
						// Now convert the returned value according to its result type
						if (resultType == RESULT_TYPE_DATA) {
							if (returnOption == RETURN_OPTION_STRING) {
								retObj = Marshal.PtrToStringUni((IntPtr)retPointer, intRetValue);
							} else if (returnOption == RETURN_OPTION_VALUELIST) {
								retObj = new ValueList(retPointer, true);
							} else {
								retObj = new byte[intRetValue];
								Marshal.Copy((IntPtr)retPointer, (byte[])retObj, 0, intRetValue);
							}
						} else if (resultType == RESULT_TYPE_LONG) {
							retObj = retPointer;
						} else if (resultType == RESULT_TYPE_INTEGER) {
							retObj = (int)retPointer;
						} else if (resultType == RESULT_TYPE_DOUBLE) {
							retObj = doubleRetValue;
						}
					}
				} finally {
					// The unlock runs after the result has been copied, and it runs for void calls
					// as well.
					__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
				}
			} finally {
				// The same rules as the other call paths apply: slots 0 to i-1 tagged as string or
				// byte array have their buffers freed.
				Marshal.FreeHGlobal((IntPtr)pszClassName);
				Marshal.FreeHGlobal((IntPtr)pszMethodName);

				if(argLength > 0) {
					if(argValues != null && paramTypes != null) {
						for(int ii=0 ; ii < i ; ii++) {
							if(paramTypes[ii] == ARG_TYPE_STRING) {
								Marshal.FreeHGlobal((IntPtr)argValues[ii].stringArg);
							} else if(paramTypes[ii] == ARG_TYPE_BYTE_ARRAY) {
								Marshal.FreeHGlobal((IntPtr)argValues[ii].bytesArg);
							}
						}
						Marshal.FreeHGlobal((IntPtr)argValues);
						Marshal.FreeHGlobal((IntPtr)paramTypes);
					}
					if (paramLengths != null)
					{
						Marshal.FreeHGlobal((IntPtr)paramLengths);
					}
				}
			}
				return retObj;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		////////////////// Miscellaneous methods //////////////////

		// Returns a String representing the product version.
		public unsafe string GetProductVersion() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				if (!__started)
					throw new GlobalsException("Must connect before calling Connection.getProductVersion()");
				// The native call returns a UTF-16 pointer and sets len to its character count. A
				// null pointer makes this return null.
				string res = null;
				try {
					int len;
					short* ws = __implMethods.Connection_getProductVersionDotNetImpl(__impl, &len);
					if (ws != null)
					res = Marshal.PtrToStringUni((IntPtr)ws, len);
				} finally {
					// The critical section is unlocked only after the string has been copied into
					// managed memory.
					__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
				}
				return res;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		/// <summary>
		/// Connect and SetECPMode use this to run a server function with string arguments and get a
		/// string back. It does not check __started itself.
		/// </summary>
		internal unsafe string CallCOSFunction(String functionName, String routineName, String[] args) {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				if (functionName == null || routineName == null) {
					throw new GlobalsException("Function name and routine name passed to CallCOSFunction must not be null");
				}

				string res = null;
				int argLength;
				int len;

				short* pszFunctionName = null;
				short* pszRoutineName = null;
				short** pszArgs = (short**)0;

				if (args == null) {
					argLength = 0;
				} else {
					argLength = args.Length;
					if (argLength > 0) {
						pszArgs = (short**)Marshal.AllocHGlobal(argLength * sizeof(short*));
					}
				}

				int i = 0;
				try {
					pszFunctionName = (short*)Marshal.StringToHGlobalUni(functionName);
					pszRoutineName = (short*)Marshal.StringToHGlobalUni(routineName);

					for (; i < argLength; i++) {
						if (args[i] == null)
							pszArgs[i] = null;
						else
							pszArgs[i] = (short*)Marshal.StringToHGlobalUni(args[i]);
					}
					// Returns null when native code returns a null pointer.
					short* ws = __implMethods.Connection_callCOSFunctionDotNetImpl(__impl, pszFunctionName, functionName.Length, pszRoutineName, routineName.Length, pszArgs, argLength, &len);
					if (ws != null)
						res = Marshal.PtrToStringUni((IntPtr)ws, len);
				} finally {
					// The native unlock runs first in this cleanup, then the name buffers and the
					// converted arguments in pszArgs[0..i) are freed.
					__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
					Marshal.FreeHGlobal((IntPtr)pszFunctionName);
					Marshal.FreeHGlobal((IntPtr)pszRoutineName);
					if (argLength > 0) {
						for (int ii = 0; ii < i; ii++)
							Marshal.FreeHGlobal((IntPtr)pszArgs[ii]);
						Marshal.FreeHGlobal((IntPtr)pszArgs);
					}
				}
				return res;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		internal DbConnection GetADOConnection() {
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				try {
					// An existing connection is reused unless its non-public IsClosed property
					// reports true. In that case it is dropped and a new one is built below.
					if (__ADOConnection != null) {
						String nm = "InterSystems.Data.CacheClient.CacheADOConnection, "
							+ "InterSystems.Data.CacheClient, Version=4.0.0.0, "
							+ "Culture=neutral, "
							+ "PublicKeyToken=ad350a26c4a4447c";

						Type cl = Type.GetType(nm);
						if (cl == null) {
							throw new GlobalsException("Cannot find class " + nm);
						}
						PropertyInfo pi = cl.GetProperty("IsClosed",
							BindingFlags.NonPublic
							| BindingFlags.Instance);
						Object o = pi.GetValue(__ADOConnection, null);
						if ((bool)o) {
							__ADOConnection = null;
						}
					}
					if (__ADOConnection == null) {
						String nm = "InterSystems.Data.CacheClient.CacheADOConnection, "
							+ "InterSystems.Data.CacheClient, Version=4.0.0.0, "
							+ "Culture=neutral, "
							+ "PublicKeyToken=ad350a26c4a4447c";

						Type cl = Type.GetType(nm);
						if (cl == null) {
							throw new GlobalsException("Cannot create ADO connection, "
								+ "cannot find class " + nm);
						}
						// The constructor receives two fixed strings, then the namespace, user and
						// password from the last Connect, then null. The new connection is opened
						// through reflection before it is returned.
						__ADOConnection = (DbConnection)Activator.CreateInstance(
							cl, new Object[]{"SPCHOST", "1972", __namespace, __user, __password, null});
						cl.InvokeMember("Open",
							BindingFlags.InvokeMethod,
							null, __ADOConnection, null);
					}
					return __ADOConnection;
				} catch (Exception e) {
					throw new GlobalsException("Error creating ADO connection: "
						+ e.Message);
				}
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		internal virtual bool SetECPMode(int ECPMode, int ECPRangeSize)
		{
			bool lockTaken = false;
			try {
				Monitor.Enter(SyncLock, ref lockTaken);
				 // Only the first successful call takes effect. Later calls return false and
				 // change nothing.
				 if (__ECPModeInitialized)
					return false; // only allow one call to this

				// Before a connect, the values are only stored, and Connect later sends the mode.
				// While connected, the server must reply "1" before anything is stored.
				if (__started) {
					string res = CallCOSFunction("setECPMode", "%apiXTGlobals", new string[]{ECPMode == 1 ? "1" : "0" } );
					if (!res.Equals("1")) //if not successful let the session try to set the mode
						return false;
				}

				// The fields change only on success, so a failed attempt leaves them unchanged and
				// a later call can try again.
				__ECPMode = ECPMode;
				__ECPRangeSize = ECPRangeSize;
				__ECPModeInitialized = true;

				return true;
			} finally {
				if (lockTaken) Monitor.Exit(SyncLock);
			}
		}

		private String GetCacheClassName(String className) {
			// A name without a dot is placed in the "User" package. A name that contains a dot is
			// returned as is.
			if (className.IndexOf('.') == -1)
				return "User." + className;
			return className;
		}
}
}
