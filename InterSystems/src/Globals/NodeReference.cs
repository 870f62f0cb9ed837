/*
 * Wraps one native node handle and exposes typed read, write, delete, traversal and locking
 * operations on it, with every native call going through the static __implMethods table. Public
 * operations take lock(SyncLock), marshal managed strings and byte arrays into unmanaged memory,
 * call the native function with __impl, and copy any returned pointer data back into managed
 * objects. The persistent subscript path is tracked in __subscriptCount. The params overloads push
 * extra subscripts natively through AppendTemporarySubscripts, then call setSubscriptCount with
 * __subscriptCount in a finally block, so the path is trimmed back even on failure. Byte payloads
 * share one reusable unmanaged buffer that GrowOutputBuffer grows and Close frees.
 */
using System;
using System.Runtime.InteropServices;

namespace InterSystems.Globals
{
	/// <summary>
	/// Native state lives behind __impl, and Close is the only member that calls the native close
	/// function and releases the output buffer without replacing it.
	/// </summary>
	public class NodeReference
	{

		/// <summary>
		/// Option identifier for SetOption and GetOption, not a timeout value; the timeout itself
		/// is kept in __lockTimeout.
		/// </summary>
		public const int LOCK_TIMEOUT = 107;

		public const int NO_LOCK_TIMEOUT = -1;

		/// <summary>
		/// Starting value of __lockTimeout in every constructor; it is sent unchanged with each
		/// acquire until SetOption replaces it.
		/// </summary>
		public const int DEFAULT_LOCK_TIMEOUT = 10;

		/// <summary>
		/// Bit flags that AcquireLock and ReleaseLock OR together into the mask sent to native
		/// code; for example a shared, incremental acquire sends 2 | 1 = 3, and a shared, immediate
		/// release sends 2 | 4 = 6.
		/// </summary>
		private const int CACHE_LOCK_INCREMENTAL = 1;
		private const int CACHE_LOCK_SHARED = 2;
		private const int CACHE_LOCK_IMMEDIATE_RELEASE = 4;

		/// <summary>
		/// Public lock-type values accepted by AcquireLock and ReleaseLock; any other value throws
		/// rather than falling back to a default.
		/// </summary>
		public const int SHARED_LOCK = 101;
		public const int EXCLUSIVE_LOCK = 102;

		/// <summary>
		/// Acquire modes: only LOCK_INCREMENTALLY adds a bit, LOCK_NON_INCREMENTALLY leaves the
		/// mask unchanged, and anything else throws.
		/// </summary>
		public const int LOCK_INCREMENTALLY = 103;
		public const int LOCK_NON_INCREMENTALLY = 104;

		/// <summary>
		/// Release modes: RELEASE_IMMEDIATELY adds the immediate-release bit,
		/// RELEASE_AT_TRANSACTION_END adds nothing, and other values throw.
		/// </summary>
		public const int RELEASE_IMMEDIATELY = 105;
		public const int RELEASE_AT_TRANSACTION_END = 106;

		/// <summary>
		/// Range size sent by the one-argument SetECPMode overload.
		/// </summary>
		private const int defaultECPModeRangeSize = 1000000;
		/// <summary>
		/// Slack added on top of the requested size when GrowOutputBuffer must grow past double the
		/// old capacity.
		/// </summary>
		private const int __initialBufferSize = 1024;

		/// <summary>
		/// Per-instance value sent with each AcquireLock call; it is read and written only through
		/// GetOption and SetOption with LOCK_TIMEOUT.
		/// </summary>
		internal int __lockTimeout;
		/// <summary>
		/// Native handle passed to every native call; Close sets it to 0.
		/// </summary>
		internal long __impl;
		/// <summary>
		/// Connection handle, assigned by the constructors that create a session; the bool-only and
		/// name-only constructors leave it at its default 0.
		/// </summary>
		internal long __connectionImpl;
		/// <summary>
		/// Count of persistent subscripts. The native path can hold more while a params overload
		/// runs, and those overloads reset the native count to this value when they finish, so this
		/// field must change only together with a matching native append or truncate.
		/// </summary>
		internal int __subscriptCount;
		/// <summary>
		/// Managed copy of the name, returned by GetName without a native call; the setters update
		/// it only after the native call returns, so a throwing setter leaves the old name.
		/// </summary>
		private string __name = null;
		/// <summary>
		/// Capacity in bytes of __outputBuffer; 0 while no buffer is allocated.
		/// </summary>
		private int __outputBufferSize = 0;
		/// <summary>
		/// Unmanaged staging area for byte payloads, reused across the byte-writing calls and
		/// overwritten by each one.
		/// </summary>
		private IntPtr __outputBuffer = IntPtr.Zero;

		/// <summary>
		/// Native type codes returned by the object getters; GetObject and GetObjectSubscript
		/// convert only CACHE_WSTRING, CACHE_INT, CACHE_INT4 and CACHE_IEEE_DBL and yield null for
		/// any other code.
		/// </summary>
		internal const int CACHE_INT = 1;
		internal const int CACHE_DOUBLE = 2;
		internal const int CACHE_ASTRING = 3;
		internal const int CACHE_INT4 = 6;
		internal const int CACHE_WSTRING = 15;
		internal const int CACHE_LASTRING = 17;
		internal const int CACHE_LWSTRING = 18;
		internal const int CACHE_IEEE_DBL = 19;
		internal const int CACHE_NORES = -13;

		/// <summary>
		/// Static table of native entry points shared by all instances; every constructor calls
		/// through it, so it has to be assigned before the first NodeReference is created.
		/// </summary>
		internal static MethodWrapper __implMethods;

		/// <summary>
		/// Binds to the connection from ConnectionContext and throws GlobalsException if it is not
		/// connected, before any native state is allocated.
		/// </summary>
		protected NodeReference()
		{
			Connection con = ConnectionContext.GetConnection();

			// connectinon must be active when we create a NodeReference
			if( ! con.IsConnected() )
			{
				throw new GlobalsException( "Must connect before creating a NodeReference" );
			}

			__connectionImpl = con.Impl();
			// Creates the native node for that connection; the name stays null until a setter is
			// called.
			__impl = __implMethods.NodeReference_initSessionDotNetImpl( __connectionImpl );
			__subscriptCount = 0;
			__lockTimeout = DEFAULT_LOCK_TIMEOUT;
			__name = null;
			__outputBufferSize = 0;
			__outputBuffer = (IntPtr)0;
		}

		/// <summary>
		/// Creates a native node without a connection handle; the bool argument only selects this
		/// overload and is not read, and __connectionImpl keeps its default 0.
		/// </summary>
		internal NodeReference( bool isInternalConstructor )
		{
			__impl = __implMethods.NodeReference_initDotNetImpl();
			__subscriptCount = 0;
			__lockTimeout = DEFAULT_LOCK_TIMEOUT;
			__name = null;
			__outputBufferSize = 0;
			__outputBuffer = (IntPtr)0;
		}
		/// <summary>
		/// Creates a native node that already carries the given name, without a connection handle.
		/// </summary>
		internal NodeReference( String name )
		{
			unsafe {
				short* unmanagedNameStart = null;
				try
				{
					// The name is copied to unmanaged UTF-16 memory and its character count is
					// passed alongside; the finally block frees the copy whether or not the native
					// init throws.
					unmanagedNameStart = (short*)Marshal.StringToHGlobalUni( name );
					__impl = __implMethods.NodeReference_initNameDotNetImpl( unmanagedNameStart, name.Length );
				}
				finally
				{
					Marshal.FreeHGlobal( (IntPtr)unmanagedNameStart );
				}
			}
			__subscriptCount = 0;
			__lockTimeout = DEFAULT_LOCK_TIMEOUT;
			__name = name;
			__outputBufferSize = 0;
			__outputBuffer = (IntPtr)0;
		}

		/// <summary>
		/// Creates a native node on an explicit connection handle instead of the ambient
		/// ConnectionContext, with no connection check.
		/// </summary>
		internal NodeReference( long connectionImpl )
		{
			__impl = __implMethods.NodeReference_initSessionDotNetImpl( connectionImpl );
			__connectionImpl = connectionImpl;
			__subscriptCount = 0;
			__lockTimeout = DEFAULT_LOCK_TIMEOUT;
			__name = null;
			__outputBufferSize = 0;
			__outputBuffer = (IntPtr)0;
		}
		/// <summary>
		/// Same as the connection-handle constructor, but it also gives the native node a name at
		/// creation.
		/// </summary>
		internal NodeReference( long connectionImpl, String name )
		{
			unsafe {
				short* unmanagedNameStart = null;
				try
				{
					unmanagedNameStart = (short*)Marshal.StringToHGlobalUni( name );
					__impl = __implMethods.NodeReference_initSessionNameDotNetImpl( connectionImpl, unmanagedNameStart, name.Length );
				}
				finally
				{
					Marshal.FreeHGlobal( (IntPtr)unmanagedNameStart );
				}
			}
			__connectionImpl = connectionImpl;
			__subscriptCount = 0;
			__lockTimeout = DEFAULT_LOCK_TIMEOUT;
			__name = name;
			__outputBufferSize = 0;
			__outputBuffer = (IntPtr)0;
		}

		/// <summary>
		/// Builds a node for a class name on the ambient connection. The session node is created
		/// first, then the class name is applied, then the name now held by native code is read
		/// back. The bool argument is not read.
		/// </summary>
		internal NodeReference( String className, bool dummyArg )
		{
			Connection con = ConnectionContext.GetConnection();

			// connectinon must be active when we create a NodeReference
			if ( ! con.IsConnected() )
			{
				throw new GlobalsException( "Must connect before creating a NodeReference" );
			}

			__connectionImpl = con.Impl();
			__impl = __implMethods.NodeReference_initSessionDotNetImpl( __connectionImpl );
			__subscriptCount = 0;
			__lockTimeout = DEFAULT_LOCK_TIMEOUT;
			__name = null;
			__outputBufferSize = 0;
			__outputBuffer = (IntPtr)0;

			unsafe {
				short* unmanagedClassNameStart = null;
				try
				{
					unmanagedClassNameStart = (short*)Marshal.StringToHGlobalUni( className );
					// Must run after the session init above, because it needs the __impl handle
					// that init returned.
					__implMethods.NodeReference_initClassNodeReferenceDotNetImpl( __impl, unmanagedClassNameStart, className.Length );
				}
				finally
				{
					Marshal.FreeHGlobal( (IntPtr)unmanagedClassNameStart );
				}

				int nameLength;
				// Reads back the name the native side now holds; a null pointer leaves __name
				// null, otherwise nameLength characters are copied into a managed string.
				short* returnName = __implMethods.NodeReference_getNameDotNetImpl( __impl, &nameLength );
				if( returnName != (short*)0 )
				{
					__name = Marshal.PtrToStringUni( (IntPtr) returnName, nameLength );
				}
			}
		}
		/// <summary>
		/// Same three-step sequence as the class-name constructor above, but on an explicit
		/// connection handle and without the connection check.
		/// </summary>
		internal NodeReference( long connectionImpl, String className, bool dummyArg )
		{
			__impl = __implMethods.NodeReference_initSessionDotNetImpl( connectionImpl );
			__connectionImpl = connectionImpl;
			__subscriptCount = 0;
			__lockTimeout = DEFAULT_LOCK_TIMEOUT;
			__name = null;
			__outputBufferSize = 0;
			__outputBuffer = (IntPtr)0;

			unsafe {
				short* unmanagedClassNameStart = null;
				try
				{
					unmanagedClassNameStart = (short*)Marshal.StringToHGlobalUni( className );
					__implMethods.NodeReference_initClassNodeReferenceDotNetImpl( __impl, unmanagedClassNameStart, className.Length );
				}
				finally
				{
					Marshal.FreeHGlobal( (IntPtr)unmanagedClassNameStart );
				}

				int nameLength;
				short* returnName = __implMethods.NodeReference_getNameDotNetImpl( __impl, &nameLength);
				if( returnName != (short*) 0 )
				{
					__name = Marshal.PtrToStringUni( (IntPtr) returnName, nameLength );
				}
			}
		}
		/// <summary>
		/// Rejects null in managed code before any native call is made. It differs from
		/// SetNameNoValidate only in which native setter it calls.
		/// </summary>
		public virtual void SetName( String name )
		{
			lock( SyncLock )
			{
				if( name == null )
				{
					throw new GlobalsException( "Name passed to NodeReference.setName is null",
						GlobalsException.REQUIRED_PARAMETER_NULL );
				}

				unsafe {
					short* unmanagedNameStart = null;
					try
					{
						unmanagedNameStart = (short*)Marshal.StringToHGlobalUni( name );
						__implMethods.NodeReference_setNameDotNetImpl( __impl, unmanagedNameStart, name.Length );
					}
					finally
					{
						Marshal.FreeHGlobal( (IntPtr)unmanagedNameStart );
					}
				}
				__name = name;
			}
		}
		/// <summary>
		/// Same null check, marshalling and caching as SetName, through the no-validate native
		/// entry point.
		/// </summary>
		internal virtual void SetNameNoValidate( String name )
		{
			lock( SyncLock )
			{
				if( name == null )
				{
					throw new GlobalsException( "Name passed to NodeReference.setNameNoValidate is null",
						GlobalsException.REQUIRED_PARAMETER_NULL );
				}

				unsafe {
					short* unmanagedNameStart = null;
					try
					{
						unmanagedNameStart = (short*)Marshal.StringToHGlobalUni( name );
						__implMethods.NodeReference_setNameNoValidateDotNetImpl( __impl, unmanagedNameStart, name.Length );
					}
					finally
					{
						Marshal.FreeHGlobal( (IntPtr)unmanagedNameStart );
					}
				}
				__name = name;
			}
		}
		/// <summary>
		/// Returns the cached managed name, which reflects the last successful managed set or the
		/// name read at construction.
		/// </summary>
		public virtual String GetName()
		{
			lock( SyncLock )
			{
				return __name;
			}
		}

		/// <summary>
		/// Frees the output buffer if one exists and resets its size, so a later byte write would
		/// allocate a fresh one. It then closes the native node and zeroes __impl.
		/// </summary>
		public virtual void Close()
		{
			lock( SyncLock )
			{
				if( __outputBuffer != (IntPtr)0 )
				{
					Marshal.FreeHGlobal( __outputBuffer );
					__outputBuffer = (IntPtr)0;
					__outputBufferSize = 0;
				}
				__implMethods.NodeReference_closeDotNetImpl( __impl );
				__impl = 0;
			}
		}

		/// <summary>
		/// Reads the current node's value as a boxed object. Native code returns one long whose
		/// meaning depends on retType: for strings it points to retLength UTF-16 characters, for
		/// integers it is the value itself, and doubles arrive through retDouble instead. For
		/// example, retType CACHE_INT4 with retRef 42 yields a boxed int 42, and CACHE_INT yields a
		/// boxed long.
		/// </summary>
		public virtual Object GetObject()
		{
			lock( SyncLock )
			{
				int retLength = 0;
				int retType = 0;
				long retRef = 0;
				double retDouble = 0.0;
				Object retObject = null;

				try
				{
					unsafe {
						retRef = __implMethods.NodeReference_getObjectDotNetImpl( __impl, &retLength, &retType, &retDouble );
					}

					if( retType == CACHE_WSTRING )
					{
						retObject = Marshal.PtrToStringUni( (IntPtr)retRef, retLength );
					} else if( retType == CACHE_INT )
					{
						retObject = retRef;
					} else if( retType == CACHE_INT4 )
					{
						retObject = (int)retRef;
					} else if( retType == CACHE_IEEE_DBL )
					{
						retObject = retDouble;
					}
				}
				finally
				{
					// Runs after the string copy and also when the native call throws, pairing
					// with the native get call.
					__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
				}
				return retObject;
			}
		}

		/// <summary>
		/// Same conversion as GetObject, but at the path extended by subscripts. For instance, a
		/// reference with two subscripts called with ("a", 5) queries a four-subscript path, and
		/// the finally trims the native path back to two.
		/// </summary>
		public virtual Object GetObject( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				int retLength = 0;
				int retType = 0;
				long retRef = 0;
				double retDouble = 0.0;
				Object retObject = null;

				try
				{
					// Appends natively without touching __subscriptCount; if it throws partway,
					// the finally below still trims the subscripts already appended.
					AppendTemporarySubscripts( subscripts );
					unsafe {
						retRef = __implMethods.NodeReference_getObjectDotNetImpl( __impl, &retLength, &retType, &retDouble );
					}

					if( retType == CACHE_WSTRING )
					{
						retObject = Marshal.PtrToStringUni( (IntPtr)retRef, retLength );
					} else if( retType == CACHE_INT )
					{
						retObject = retRef;
					} else if( retType == CACHE_INT4 )
					{
						retObject = (int)retRef;
					} else if( retType == CACHE_IEEE_DBL )
					{
						retObject = retDouble;
					}
				}
				finally
				{
					__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
					// Restores the native count after unlocking, so the next call sees only the
					// persistent subscripts.
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
				return retObject;
			}
		}

		/// <summary>
		/// Returns the native integer reading of the current node straight from the native call.
		/// </summary>
		public virtual int GetInt()
		{
			lock( SyncLock )
			{
				return __implMethods.NodeReference_getIntDotNetImpl( __impl );
			}
		}
		/// <summary>
		/// Each params getter follows the same append, read, restore-count sequence; the value is
		/// captured inside try, so the count is restored before it is returned.
		/// </summary>
		public virtual int GetInt( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				int retValue = 0;
				try
				{
					AppendTemporarySubscripts( subscripts );
					retValue = __implMethods.NodeReference_getIntDotNetImpl( __impl );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
				return retValue;
			}
		}

		public virtual long GetLong()
		{
			lock( SyncLock )
			{
				return __implMethods.NodeReference_getLongDotNetImpl( __impl );
			}
		}

		public virtual long GetLong( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				long retValue = 0;
				try
				{
					AppendTemporarySubscripts( subscripts );
					retValue = __implMethods.NodeReference_getLongDotNetImpl( __impl );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
				return retValue;
			}
		}

		public virtual double GetDouble()
		{
			lock( SyncLock )
			{
				return __implMethods.NodeReference_getDoubleDotNetImpl( __impl );
			}
		}

		public virtual double GetDouble( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				double retValue = 0.0;
				try
				{
					AppendTemporarySubscripts( subscripts );
					retValue = __implMethods.NodeReference_getDoubleDotNetImpl( __impl );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
				return retValue;
			}
		}

		/// <summary>
		/// Returns null when the native side hands back a null pointer, and an empty string when
		/// the pointer is non-null with length 0.
		/// </summary>
		public virtual String GetString()
		{
			lock( SyncLock )
			{
				int retLength;
				String retString = null;
				unsafe {
					short* returnString = null;

					try
					{
						returnString = __implMethods.NodeReference_getStringDotNetImpl( __impl, &retLength );

						if( returnString != (short*)0 )
						{
							retString = Marshal.PtrToStringUni( (IntPtr) returnString, retLength );
						}  // leave retString null if requested value not set
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
					}
				}
				return retString;
			}
		}

		public virtual String GetString( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				int retLength;
				String retString = null;

				unsafe {
					short* returnString = null;

					try
					{
						// Subscripts are appended inside try, so the unlock and the count reset in
						// finally run even when an append throws.
						AppendTemporarySubscripts( subscripts );
						returnString = __implMethods.NodeReference_getStringDotNetImpl( __impl, &retLength );
						if( returnString != (short*)0 )
						{
							retString = Marshal.PtrToStringUni( (IntPtr) returnString, retLength );
						}  // leave retString null if requested value not set
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
						__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
					}
				}
				return retString;
			}
		}

		/// <summary>
		/// Copies the value into a new managed array. Both a null pointer and a zero length return
		/// null, so this method cannot tell an empty stored value apart from an unset one.
		/// </summary>
		public virtual byte[] GetBytes()
		{
			lock( SyncLock )
			{
				int retLength; // 0 indicates a legitimate empty string retrieved
				byte[] retBytes = null;

				// leave retString null if requested value not set
				unsafe {
					byte* returnString = null;

					try
					{
						returnString = __implMethods.NodeReference_getBytesDotNetImpl( __impl, &retLength );
						if( returnString != (byte*) 0 && retLength != 0 )
						{
							retBytes = new byte[retLength];
							Marshal.Copy( (IntPtr) returnString, retBytes, 0, retLength );
						}
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
					}
				}
				return retBytes;
			}
		}

		/// <summary>
		/// Subscripted form of GetBytes with the same null rules; the native bytes are copied
		/// before the unlock in finally.
		/// </summary>
		public virtual byte[] GetBytes( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				int retLength; // 0 indicates a legitimate empty string retrieved
				byte[] retBytes = null;

				// leave retString null if requested value not set
				unsafe {
					byte* returnString = null;

					try
					{
						AppendTemporarySubscripts( subscripts );
						returnString = __implMethods.NodeReference_getBytesDotNetImpl( __impl, &retLength );
						if( returnString != (byte*) 0 && retLength != 0 )
						{
							retBytes = new byte[retLength];
							Marshal.Copy( (IntPtr) returnString, retBytes, 0, retLength );
						}
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
						__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
					}
				}
				return retBytes;
			}
		}

		/// <summary>
		/// A zero handle from native code means no list and yields null; any other handle is
		/// wrapped in a new ValueList, so each call allocates a fresh wrapper.
		/// </summary>
		public virtual ValueList GetList()
		{
			lock( SyncLock )
			{
				long listImpl = __implMethods.NodeReference_getListDotNetImpl( __impl );

				if( listImpl == 0 )
				{
					return null;
				} else
				{
					return new ValueList( listImpl, true );
				}
			}
		}

		public virtual ValueList GetList( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				long listImpl = 0;

				try
				{
					AppendTemporarySubscripts( subscripts );
					listImpl = __implMethods.NodeReference_getListDotNetImpl( __impl );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}

				if( listImpl == 0 )
				{
					return null;
				} else
				{
					return new ValueList( listImpl, true );
				}
			}
		}

		/// <summary>
		/// Fills an existing ValueList through its handle instead of allocating. It returns the
		/// same instance when native code reports success and null otherwise, and a null reuseList
		/// throws before any native call.
		/// </summary>
		public virtual ValueList GetList( ValueList reuseList )
		{
			lock( SyncLock )
			{
				if( reuseList == null )
				{
					throw new GlobalsException( "GetList: Cannot reuse null ValueList" );
				}
				ValueList retList = null;

				if( __implMethods.NodeReference_getListReuseDotNetImpl( __impl, reuseList.Impl() ) )
				{
					retList = reuseList;
				}

				return retList;
			}
		}

		/// <summary>
		/// Checks reuseList before appending subscripts, so a null list throws without touching the
		/// native path.
		/// </summary>
		public virtual ValueList GetList( ValueList reuseList, params Object[] subscripts )
		{
			lock( SyncLock )
			{
				if( reuseList == null )
				{
					throw new GlobalsException( "GetList: Cannot reuse null ValueList" );
				}
				ValueList retList = null;
				try
				{
					AppendTemporarySubscripts( subscripts );
					if( __implMethods.NodeReference_getListReuseDotNetImpl( __impl, reuseList.Impl() ) )
					{
						retList = reuseList;
					}
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
				return retList;
			}
		}
		/// <summary>
		/// Writes the integer directly to the current node; each typed Set overload picks its
		/// native setter by the static type of the argument.
		/// </summary>
		public virtual void Set( int value )
		{
			lock( SyncLock )
			{
				__implMethods.NodeReference_setIntDotNetImpl( __impl, value );
			}
		}
		public virtual void Set( int value, params Object[] subscripts )
		{
			lock( SyncLock )
			{
				try
				{
					AppendTemporarySubscripts( subscripts );
					__implMethods.NodeReference_setIntDotNetImpl( __impl, value );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
			}
		}

		public virtual void Set( long value )
		{
			lock( SyncLock )
			{
				__implMethods.NodeReference_setLongDotNetImpl( __impl, value );
			}
		}
		public virtual void Set( long value, params Object[] subscripts )
		{
			lock( SyncLock )
			{
				try
				{
					AppendTemporarySubscripts( subscripts );
					__implMethods.NodeReference_setLongDotNetImpl( __impl, value );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
			}
		}

		public virtual void Set( double value )
		{
			lock( SyncLock )
			{
				__implMethods.NodeReference_setDoubleDotNetImpl( __impl, value );
			}
		}

		public virtual void Set( double value, params Object[] subscripts )
		{
			lock( SyncLock )
			{
				try
				{
					AppendTemporarySubscripts( subscripts );
					__implMethods.NodeReference_setDoubleDotNetImpl( __impl, value );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
			}
		}

		/// <summary>
		/// A null string is sent as a null pointer with size 0. The size is the UTF-16 character
		/// count, not bytes: "abc" is sent with 3.
		/// </summary>
		public virtual void Set( String value )
		{
			lock( SyncLock )
			{
				unsafe {
					int valueSize = 0;
					short* valuePointer = null;

					try
					{
						if( value != null )
						{
							valuePointer = (short*)Marshal.StringToHGlobalUni( value );
							valueSize = value.Length;
						}
						__implMethods.NodeReference_setStringDotNetImpl( __impl, valuePointer, valueSize );
					}
					finally
					{
						// Frees only when a copy was made, matching the null check above.
						if( value != null )
						{
							Marshal.FreeHGlobal( (IntPtr)valuePointer );
						}
					}
				}
			}
		}

		/// <summary>
		/// Subscripts are appended before the string is marshalled, so a bad subscript throws
		/// without allocating unmanaged memory.
		/// </summary>
		public virtual void Set( String value, params Object[] subscripts )
		{
			lock( SyncLock )
			{
				unsafe {
					int valueSize = 0;
					short* valuePointer = null;
					try
					{
						AppendTemporarySubscripts( subscripts );
						if( value != null )
						{
							valuePointer = (short*)Marshal.StringToHGlobalUni( value );
							valueSize = value.Length;
						}
						__implMethods.NodeReference_setStringDotNetImpl( __impl, valuePointer, valueSize );
					}
					finally
					{
						if( value != null )
						{
							Marshal.FreeHGlobal( (IntPtr)valuePointer );
						}
						__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
					}
				}
			}
		}
		/// <summary>
		/// Returning this means any outside code that locks on the same instance contends with
		/// these methods; because the property is virtual, a subclass can substitute another lock
		/// object.
		/// </summary>
		public virtual Object SyncLock
		{
			get
			{
				// The synchronization of the NodeReference object has been moved to the managed
				// context (C#). This should be ok since regardless of where synchronization occurs,
				// the main goal is thread protection within a process, regardless of the connection
				// used, if a pooled connection.
				return this;
			}
		}

		/// <summary>
		/// Stages the bytes in __outputBuffer before the native call and grows it only when the
		/// value exceeds the current capacity, so repeated writes of similar size reuse one
		/// allocation. A null array is sent as a null pointer with length 0.
		/// </summary>
		public virtual void Set( byte[] value )
		{
			lock( SyncLock )
			{
				unsafe {
					int valueSize;
					if( value != null )
					{
						valueSize = value.Length;

						if( valueSize > __outputBufferSize )
						{
							// GrowOutputBuffer discards the old contents, which does no harm here
							// because the copy below writes the whole payload afterwards.
							GrowOutputBuffer( valueSize );
						}
						// copy byte array to output buffer in unmanaged mem
						Marshal.Copy( value, 0, __outputBuffer, valueSize );
						__implMethods.NodeReference_setBytesDotNetImpl( __impl, (byte*)__outputBuffer, valueSize );
					} else
					{
						__implMethods.NodeReference_setBytesDotNetImpl( __impl, (byte*)0, 0 );
					}
				}
			}
		}

		/// <summary>
		/// Sends length bytes from offset as the next sub-node value and returns the native result.
		/// It returns 0 without any native call when value is null, offset is at or past the end,
		/// or the clamped length is 0; for a 10-byte array, offset 6 with length 8 is clamped to 4
		/// bytes.
		/// </summary>
		internal virtual long SetNextSubNode( byte[] value, int offset, int length )
		{
			lock( SyncLock )
			{
				long retRef = 0;
				if( value == null || offset >= value.Length )
				{
					return 0;
				}
				unsafe {
					if( offset + length > value.Length )
					{
						length = value.Length - offset;
					}
					if( length == 0 )
					{
						return 0;
					}
					if( length > __outputBufferSize )
					{
						GrowOutputBuffer( length );
					}
					// copy byte array to output buffer in unmanaged mem
					Marshal.Copy( value, offset, __outputBuffer, length );
					retRef = __implMethods.NodeReference_setNextSubNodeBytesDotNetImpl( __impl, (byte*)__outputBuffer, length );
				}
				return retRef;
			}
		}
		/// <summary>
		/// Writes length bytes from offset as the node value; a null array calls the native
		/// node-kill instead of writing anything.
		/// </summary>
		internal virtual void SetFromRegion( byte[] value, int offset, int length )
		{
			lock( SyncLock )
			{
				unsafe {
					if( value == null )
					{
						__implMethods.NodeReference_killNodeDotNetImpl( __impl );
						return;
					}

					// Clamping happens only when the region overruns the array. For a 10-byte
					// array with offset 12 and length 5, length becomes -2 and then 0, and offset
					// becomes 0, so an empty value is written.
					if( offset + length > value.Length )
					{
						// truncate length down to remainder of array from offset
						length = value.Length - offset;
						if( length < 0 )
						{
							length = 0;   // no negative length
						}
						if( offset >= value.Length )
						{
							offset = 0;  // no invalid offset
						}
					}
				
					// A zero length never grows the buffer and copies nothing.
					if( length > __outputBufferSize )
					{
						GrowOutputBuffer( length );
					}
				
					// copy byte array to output buffer in unmanaged mem
					Marshal.Copy( value, offset, __outputBuffer, length );
					__implMethods.NodeReference_setBytesDotNetImpl( __impl, (byte*)__outputBuffer, length );
				}
			}
		}
		/// <summary>
		/// A null array delegates to KillNode(subscripts), which appends and restores the path
		/// itself, so the return happens before this method appends anything.
		/// </summary>
		internal virtual void SetFromRegion( byte[] value, int offset, int length, params Object[] subscripts )
		{
			lock( SyncLock )
			{
				unsafe {
					if( value == null )
					{
						KillNode( subscripts );
						return;
					}

					if( offset + length > value.Length )
					{
						// truncate length down to remainder of array from offset
						length = value.Length - offset;
						if( length < 0 )
						{
							length = 0;   // no negative length
						}
						if( offset >= value.Length )
						{
							offset = 0;  // no invalid offset
						}
					}

					try
					{
						// Appended before growing and copying, so a rejected subscript throws
						// without any buffer work; the finally then trims whatever was appended.
						AppendTemporarySubscripts( subscripts );
						if( length > __outputBufferSize )
						{
							GrowOutputBuffer( length );
						}
					
						// copy byte array to output buffer in unmanaged mem
						Marshal.Copy( value, offset, __outputBuffer, length );
						__implMethods.NodeReference_setBytesDotNetImpl( __impl, (byte*)__outputBuffer, length );
					}
					finally
					{
						__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
					}
				}
			}
		}
		/// <summary>
		/// Byte write at the extended path, with the same staging and null handling as Set(byte[]).
		/// </summary>
		public virtual void Set( byte[] value, params Object[] subscripts )
		{
			lock( SyncLock )
			{
				unsafe {
					int valueSize;
					try
					{
						AppendTemporarySubscripts( subscripts );
						if( value != null )
						{
							valueSize = value.Length;

							if( valueSize > __outputBufferSize )
							{
								GrowOutputBuffer( valueSize );
							}

							// copy byte array to output buffer in unmanaged mem
							Marshal.Copy( value, 0, __outputBuffer, valueSize );
							__implMethods.NodeReference_setBytesDotNetImpl( __impl, (byte*)__outputBuffer, valueSize );
						} else
						{
							__implMethods.NodeReference_setBytesDotNetImpl( __impl, (byte*)0, 0 );
						}

					}
					finally
					{
						__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
					}
				}
			}
		}

		/// <summary>
		/// A null list calls the native node-kill rather than storing an empty value; otherwise
		/// only the list's native handle crosses into native code.
		/// </summary>
		public void Set( ValueList list )
		{
			lock( SyncLock )
			{
				if( list == null )
				{
					__implMethods.NodeReference_killNodeDotNetImpl( __impl );
				} else // just need to copy the list into place end-to-end; the complexity all managed in C code
				{
					__implMethods.NodeReference_setListDotNetImpl( __impl, list.Impl() );
				}
			}
		}

		public void Set( ValueList list, params Object[] subscripts )
		{
			lock( SyncLock )
			{
				try
				{
					// Appending first means both the kill and the list write apply to the extended
					// path.
					AppendTemporarySubscripts( subscripts );
					if( list == null )
					{
						__implMethods.NodeReference_killNodeDotNetImpl( __impl );
					} else // just need to copy the list into place end-to-end; the complexity all managed in C code
					{
						__implMethods.NodeReference_setListDotNetImpl( __impl, list.Impl() );
					}
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
			}
		}

		/// <summary>
		/// Only LOCK_TIMEOUT is recognized; its value is stored as given and used by later
		/// AcquireLock calls. Any other option id throws.
		/// </summary>
		public void SetOption( int option, int value )
		{
			lock( SyncLock )
			{
				switch( option )
				{
					case LOCK_TIMEOUT:
						__lockTimeout = value;
						break;
					default:
						throw new GlobalsException( "Invalid option: " + option );
				}
			}
		}

		/// <summary>
		/// Reads back the stored timeout; unknown option ids throw, as in SetOption.
		/// </summary>
		public int GetOption( int option )
		{
			lock( SyncLock )
			{
				switch( option )
				{
					case LOCK_TIMEOUT:
						return __lockTimeout;
					default:
						throw new GlobalsException( "Invalid option: " + option );
				}
			}
		}

		internal void AppendTemporarySubscripts( params Object[] subscripts )
		{
			foreach( Object subscript in subscripts )
			{
				unsafe {
					if( subscript == null )
					{
						throw new GlobalsException( "Subscript cannot be null" );
					} else if( subscript is String )
					{
						short* pinnedObjectRef = null;
						
						try
						{
							// Each string subscript gets its own unmanaged copy, freed in finally
							// right after its native append.
							pinnedObjectRef = (short*)Marshal.StringToHGlobalUni( (String)subscript );
							__implMethods.NodeReference_appendStringSubscriptDotNetImpl(
								__impl, pinnedObjectRef, ((String)subscript).Length );
						}
						finally
						{
							Marshal.FreeHGlobal( (IntPtr)pinnedObjectRef );
						}
					} else if( subscript is int )
					{
						__implMethods.NodeReference_appendIntSubscriptDotNetImpl( __impl, (int)subscript );
					} else if( subscript is long )
					{
						__implMethods.NodeReference_appendLongSubscriptDotNetImpl( __impl, (long)subscript );
					} else if( subscript is double || subscript is float )
					{
						__implMethods.NodeReference_appendDoubleSubscriptDotNetImpl( __impl, Convert.ToDouble( subscript ) );
					} else
					{
						throw new GlobalsException( "Type " + subscript.GetType().FullName + " cannot be passed as a subscript" );
					}
				}
			}
		}

		/// <summary>
		/// Calls the native kill on the current path; KillNode calls a different native entry, so
		/// the two are not interchangeable.
		/// </summary>
		public virtual void Kill()
		{
			lock( SyncLock )
			{
				__implMethods.NodeReference_killDotNetImpl( __impl );
			}
		}

		public virtual void Kill( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				try
				{
					AppendTemporarySubscripts( subscripts );
					__implMethods.NodeReference_killDotNetImpl( __impl );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
			}
		}

		public virtual void KillNode()
		{
			lock( SyncLock )
			{
				__implMethods.NodeReference_killNodeDotNetImpl( __impl );
			}
		}

		public virtual void KillNode( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				try
				{
					AppendTemporarySubscripts( subscripts );
					__implMethods.NodeReference_killNodeDotNetImpl( __impl );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
			}
		}

		/// <summary>
		/// Passes the step to native code and returns the native result as a long.
		/// </summary>
		public virtual long Increment( int number )
		{
			lock( SyncLock )
			{
				return __implMethods.NodeReference_incrementDotNetImpl( __impl, number );
			}
		}

		public virtual long Increment( int number, params Object[] subscripts )
		{
			lock( SyncLock )
			{
				long retValue = 0;
				try
				{
					AppendTemporarySubscripts( subscripts );
					retValue = __implMethods.NodeReference_incrementDotNetImpl( __impl, number );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
				return retValue;
			}
		}

		/// <summary>
		/// Returns exactly what HasData returns for the same node.
		/// </summary>
		[Obsolete("Replaced by HasData()")]
		public virtual bool Exists()
		{
			lock( SyncLock )
			{
				int dRet = __implMethods.NodeReference_dataDotNetImpl( __impl );
				return( dRet == 1 || dRet == 11 );
			}
		}

		[Obsolete("Replaced by HasData(params object[] subscripts)")]
		public virtual bool Exists( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				bool retValue = false;
				try
				{
					AppendTemporarySubscripts( subscripts );
					int dRet = __implMethods.NodeReference_dataDotNetImpl( __impl );
					retValue = ( dRet == 1 || dRet == 11 );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
				return retValue;
			}
		}

		/// <summary>
		/// True only when the native data result is 1 or 11. For example, 10 gives false here while
		/// HasSubnodes gives true, and 11 makes both true.
		/// </summary>
		public virtual bool HasData()
		{
			lock( SyncLock )
			{
				int dRet = __implMethods.NodeReference_dataDotNetImpl( __impl );
				return( dRet == 1 || dRet == 11 );
			}
		}

		public virtual bool HasData( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				bool retValue = false;
				try
				{
					AppendTemporarySubscripts( subscripts );
					int dRet = __implMethods.NodeReference_dataDotNetImpl( __impl );
					retValue = ( dRet == 1 || dRet == 11 );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
				return retValue;
			}
		}

		/// <summary>
		/// True for any native data result of 10 or more, so 1 gives false while 10 or 11 give
		/// true.
		/// </summary>
		public virtual bool HasSubnodes()
		{
			lock( SyncLock )
			{
				int dRet = __implMethods.NodeReference_dataDotNetImpl( __impl );
				return( dRet >= 10 );
			}
		}

		public virtual bool HasSubnodes( params Object[] subscripts )
		{
			lock( SyncLock )
			{
				bool retValue = false;
				try
				{
					AppendTemporarySubscripts( subscripts );
					int dRet = __implMethods.NodeReference_dataDotNetImpl( __impl );
					retValue = ( dRet >= 10 );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
				return retValue;
			}
		}
		  		
		/// <summary>
		/// Extends the persistent path. The native append runs first and the count rises only after
		/// it returns, so a throwing append leaves __subscriptCount unchanged.
		/// </summary>
		public virtual void AppendSubscript( int subscriptValue )
		{
			lock( SyncLock )
			{
				__implMethods.NodeReference_appendIntSubscriptDotNetImpl( __impl, subscriptValue );
				__subscriptCount++;
			}
		}

		public virtual void AppendSubscript( long subscriptValue )
		{
			lock( SyncLock )
			{
				__implMethods.NodeReference_appendLongSubscriptDotNetImpl( __impl, subscriptValue );
				__subscriptCount++;
			}
		}

		public virtual void AppendSubscript( double subscriptValue )
		{
			lock( SyncLock )
			{
				__implMethods.NodeReference_appendDoubleSubscriptDotNetImpl( __impl, subscriptValue );
				__subscriptCount++;
			}
		}

		/// <summary>
		/// The unmanaged copy is freed in finally before the count is incremented, and the
		/// increment is reached only when the native append returned normally.
		/// </summary>
		public virtual void AppendSubscript( String subscriptValue )
		{
			unsafe {
				lock( SyncLock )
				{
					short * pinnedObjectRef = null;
					try
					{
						pinnedObjectRef = (short*)Marshal.StringToHGlobalUni( subscriptValue );
						__implMethods.NodeReference_appendStringSubscriptDotNetImpl( __impl,
							pinnedObjectRef, subscriptValue.Length );
					}
					finally
					{
						Marshal.FreeHGlobal( (IntPtr)pinnedObjectRef );
				
					}
					__subscriptCount++;
				}
			}
		}

		/// <summary>
		/// Replaces subscript subscriptPosition or, when it equals __subscriptCount + 1, appends a
		/// new one and raises the count. With two subscripts, positions 1 and 2 replace, 3 appends
		/// and makes the count 3, and 4 throws.
		/// </summary>
		public virtual void SetSubscript( int subscriptPosition, int value )
		{
			lock( SyncLock )
			{
				if( subscriptPosition <= __subscriptCount + 1 )  // OK to replace an existing subscript, or add one at the end
				{
					__implMethods.NodeReference_setIntSubscriptDotNetImpl( __impl, subscriptPosition, value );
					if( subscriptPosition == __subscriptCount + 1 ) // added a subscript; adjust the count
					{
						__subscriptCount++;
					}
				} else
				{
					throw new GlobalsException( "Subscript number out of range" );
				}
			}
		}

		/// <summary>
		/// Long variant with the same position rule as the int overload.
		/// </summary>
		public virtual void SetSubscript( int subscriptPosition, long value )
		{

			lock( SyncLock )
			{
				if( subscriptPosition <= __subscriptCount + 1 )  // OK to replace an existing subscript, or add one at the end
				{
					__implMethods.NodeReference_setLongSubscriptDotNetImpl( __impl, subscriptPosition, value );
					if( subscriptPosition == __subscriptCount + 1 ) // added a subscript; adjust the count
					{
						__subscriptCount++;
					}
				} else
				{
					throw new GlobalsException( "Subscript number out of range" );
				}
			}
		}

		public virtual void SetSubscript( int subscriptPosition, double value )
		{
			lock( SyncLock )
			{
				if( subscriptPosition <= __subscriptCount + 1 )  // OK to replace an existing subscript, or add one at the end
				{
					__implMethods.NodeReference_setDoubleSubscriptDotNetImpl( __impl, subscriptPosition, value );
					if( subscriptPosition == __subscriptCount + 1 ) // added a subscript; adjust the count
					{
						__subscriptCount++;
					}
				} else
				{
					throw new GlobalsException( "Subscript number out of range" );
				}
			}
		}

		/// <summary>
		/// String variant: the out-of-range check happens before any unmanaged copy is made, and
		/// the count rises only after the native set returns.
		/// </summary>
		public virtual void SetSubscript( int subscriptPosition, String value )
		{
			unsafe {
				lock( SyncLock )
				{
					if( subscriptPosition <= __subscriptCount + 1 )  // OK to replace an existing subscript, or add one at the end
					{
						short * pinnedObjectRef = null;
						try
						{
							pinnedObjectRef = (short*)Marshal.StringToHGlobalUni( value );
							__implMethods.NodeReference_setStringSubscriptDotNetImpl( __impl,
								subscriptPosition, pinnedObjectRef, value.Length );
						}
						finally
						{
							Marshal.FreeHGlobal( (IntPtr)pinnedObjectRef );
						}
					
						if( subscriptPosition == __subscriptCount + 1 ) // added a subscript; adjust the count
						{
							__subscriptCount++;
						}
					} else
					{
						throw new GlobalsException( "Subscript number out of range" );
					}
				}
			}
		}

		/// <summary>
		/// Positions above __subscriptCount throw; subscripts appended by params overloads are
		/// trimmed before those calls return, so they are not counted here.
		/// </summary>
		public virtual int GetIntSubscript( int subscriptPosition )
		{
			lock( SyncLock )
			{
				if( subscriptPosition > __subscriptCount )
				{
					throw new GlobalsException( "Subscript number out of range" );
				}

				return __implMethods.NodeReference_getIntSubscriptDotNetImpl( __impl, subscriptPosition );
			}
		}

		public virtual long GetLongSubscript( int subscriptPosition )
		{
			lock( SyncLock )
			{
				if( subscriptPosition > __subscriptCount )
				{
					throw new GlobalsException( "Subscript number out of range" );
				}

				return __implMethods.NodeReference_getLongSubscriptDotNetImpl( __impl, subscriptPosition );
			}
		}

		public virtual double GetDoubleSubscript( int subscriptPosition )
		{
			lock( SyncLock )
			{
				if( subscriptPosition > __subscriptCount )
				{
					throw new GlobalsException( "Subscript number out of range" );
				}

				return __implMethods.NodeReference_getDoubleSubscriptDotNetImpl( __impl, subscriptPosition );
			}
		}

		public virtual String GetStringSubscript( int subscriptPosition )
		{
			unsafe {
				lock( SyncLock )
				{
					if( subscriptPosition > __subscriptCount )
					{
						throw new GlobalsException( "Subscript number out of range" );
					}

					int retLength;
					// Copies retLength characters from the returned native pointer into a managed
					// string.
					short* retString = __implMethods.NodeReference_getStringSubscriptDotNetImpl( __impl, &retLength, subscriptPosition );
					return Marshal.PtrToStringUni( (IntPtr) retString, retLength );
				}
			}
		}

		/// <summary>
		/// Uses the same type dispatch as GetObject, and an unrecognized native type code returns
		/// null.
		/// </summary>
		public virtual Object GetObjectSubscript( int subscriptPosition )
		{
			unsafe {
				lock( SyncLock )
				{
					if( subscriptPosition > __subscriptCount )
					{
						throw new GlobalsException( "Subscript number out of range" );
					}

					int retLength = 0, retType = 0;
					double retDouble = 0.0;

					long retLocation = __implMethods.NodeReference_getObjectSubscriptDotNetImpl( __impl,
						subscriptPosition, &retLength, &retType, &retDouble );

					if( retType == CACHE_WSTRING )
					{
						return Marshal.PtrToStringUni( (IntPtr)retLocation, retLength );
					}

					if( retType == CACHE_INT )
					{
						return retLocation;
					}
					if( retType == CACHE_INT4 )
					{
						return (int) retLocation;
					}

					if( retType == CACHE_IEEE_DBL )
					{
						return retDouble;
					}

					return null; // unknown type of object retrieved
				}
			}
		}

		/// <summary>
		/// Returns the managed count without asking native code.
		/// </summary>
		public virtual int GetSubscriptCount()
		{
			lock( SyncLock )
			{
				return __subscriptCount;
			}
		}

		/// <summary>
		/// Only shortens the path: a smaller number truncates natively and then updates the count,
		/// the current count is a no-op, and a larger number throws. With three subscripts,
		/// SetSubscriptCount(1) leaves one, after which SetSubscriptCount(3) throws.
		/// </summary>
		public void SetSubscriptCount( int number )
		{
			lock( SyncLock )
			{
				if( number < __subscriptCount )
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, number );
					__subscriptCount = number;
				} else if( number < 0 || number > __subscriptCount )
				{
					throw new GlobalsException( "Subscript number out of range" );
				}
			}
		}

		public virtual String NextSubscript()
		{
			unsafe {
				lock( SyncLock )
				{
					int retLength;
					String retString = null;

					try
					{
						// The conversion to a managed string happens inside try, so the unlock in
						// finally follows the copy.
						short* returnString = __implMethods.NodeReference_nextSubscriptDotNetImpl( __impl, &retLength );
						retString = Marshal.PtrToStringUni( (IntPtr) returnString, retLength );
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
					}
					return retString;
				}
			}
		}

		public virtual String NextSubscript( params Object[] subscripts )
		{
			unsafe {
				lock( SyncLock )
				{
					int retLength;
					short* returnString = null;
					String retString = null;

					try
					{
						// The unlock runs before the count reset, the same order as in the other
						// pointer-returning getters.
						AppendTemporarySubscripts( subscripts );
						returnString = __implMethods.NodeReference_nextSubscriptDotNetImpl( __impl, &retLength );
						retString = Marshal.PtrToStringUni( (IntPtr) returnString, retLength );
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
						__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
					}

					return retString;
				}
			}
		}

		/// <summary>
		/// Mirror of NextSubscript that calls the native previous-subscript entry.
		/// </summary>
		public virtual String PreviousSubscript()
		{
			unsafe {
				lock( SyncLock )
				{
					int retLength;
					String retString = null;

					try
					{
						short* returnString = __implMethods.NodeReference_previousSubscriptDotNetImpl( __impl, &retLength );
						retString = Marshal.PtrToStringUni( (IntPtr) returnString, retLength );
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
					}
					return retString;
				}
			}
		}

		public virtual String PreviousSubscript( params Object[] subscripts )
		{
			unsafe {
				lock( SyncLock )
				{
					int retLength;
					short* returnString = null;
					String retString = null;

					try
					{
						AppendTemporarySubscripts( subscripts );
						returnString = __implMethods.NodeReference_previousSubscriptDotNetImpl( __impl, &retLength );
						retString = Marshal.PtrToStringUni( (IntPtr) returnString, retLength );
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
						__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
					}

					return retString;
				}
			}
		}

		/// <summary>
		/// Parses a reference string into its subscripts, all returned as strings. Null or empty
		/// input gives null, and input without '(' gives an empty array. The count is one plus the
		/// number of commas outside quotes, and each piece ends at the next unquoted ',' or, for
		/// the last piece, ')'. For X("a""b",12) this yields a"b and 12, with the number left as
		/// the string "12".
		/// </summary>
		private Object[] GetSubscriptsFromRefString( String refString )
		{
			//--- check argument
			Object[] retValue = null;
			if( refString == null || refString.Length == 0 )
				return null;

			//--- check if first char is a parenthesis 
			int start = refString.IndexOf( '(' ) + 1;
			// IndexOf returns -1 when there is no '(', so a start of 0 marks a reference with no
			// subscripts.
			if( start == 0 )
				return new Object[0];

			//--- get subscript count
			int subCnt = 1;
			// Counts commas with quotes respected, so a comma inside a quoted subscript does not
			// add a subscript.
			int end = IndexOfUnquoted( refString, ',', 0 );
			while( end > 0 )
			{
				end = IndexOfUnquoted( refString, ',', end + 1 );
				subCnt++;
			}
			retValue = new Object[subCnt];

			char endDelimiter;
			for( int i = 0; i < subCnt; i++ )
			{
				if( i + 1 == subCnt )
				{
					endDelimiter = ')';
				} else
				{
					endDelimiter = ',';
				}
				end = IndexOfUnquoted( refString, endDelimiter, start );
				// A piece wrapped in quotes loses its outer quotes and has each doubled quote
				// collapsed to one; unquoted pieces are kept verbatim.
				if( refString[start] == '\"' && refString[end - 1] == '\"' )
				{
					retValue[i] = refString.Substring( start + 1, end - start - 2 ).Replace( "\"\"", "\"" );
				} else
				{
					retValue[i] = refString.Substring( start, end - start );
				}
				// Skips the delimiter so the next piece starts at its first character.
				start = end + 1;
			}
			return retValue;
		}

		// Position of c in s at or after start, skipping quoted subscripts.
		private static int IndexOfUnquoted( String s, char c, int start )
		{
			// Every '"' flips the state, so a doubled quote inside a quoted subscript flips twice
			// and leaves the scan quoted; -1 means not found.
			bool quoted = false;
			for( int i = start; i < s.Length; i++ )
			{
				if( s[i] == '\"' ) quoted = !quoted;
				else if( s[i] == c && !quoted ) return i;
			}
			return -1;
		}

		/// <summary>
		/// Returns the subscripts of the next node as parsed by GetSubscriptsFromRefString, or null
		/// when native code returns a null pointer or an empty string. The early return inside try
		/// still runs the finally, so the unlock happens on that path too.
		/// </summary>
		public virtual Object[] NextNodeSubscripts()
		{
			unsafe {
				lock( SyncLock )
				{
					int retLength;
					String retString = null;

					try
					{
						short* returnString = __implMethods.NodeReference_nextNodeSubscriptsDotNetImpl( __impl, &retLength );
						if( returnString == (short*)0 || retLength == 0 )
						{
							return null;
						}
						retString = Marshal.PtrToStringUni( (IntPtr) returnString, retLength );
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
					}
					// Parsing works only on the managed copy, after the native buffer has been
					// copied and unlocked.
					return GetSubscriptsFromRefString( retString );
				}
			}
		}

		/// <summary>
		/// On the early null return the finally still unlocks and trims the temporary subscripts.
		/// </summary>
		public virtual Object[] NextNodeSubscripts( params Object[] subscripts )
		{
			unsafe {
				lock( SyncLock )
				{
					int retLength;
					String retString = null;

					try
					{
						AppendTemporarySubscripts( subscripts );
						short* returnString = __implMethods.NodeReference_nextNodeSubscriptsDotNetImpl( __impl, &retLength );
						if( returnString == (short*)0 || retLength == 0 )
						{
							return null;
						}
						retString = Marshal.PtrToStringUni( (IntPtr) returnString, retLength );
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
						__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
					}
					return GetSubscriptsFromRefString( retString );
				}
			}
		}

		/// <summary>
		/// Mirror of NextNodeSubscripts that uses the native previous-node entry and has the same
		/// null cases.
		/// </summary>
		public virtual Object[] PreviousNodeSubscripts()
		{
			unsafe {
				lock( SyncLock )
				{
					int retLength;
					String retString = null;

					try
					{
						short* returnString = __implMethods.NodeReference_previousNodeSubscriptsDotNetImpl( __impl, &retLength );
						if( returnString == (short*)0 || retLength == 0 )
						{
							return null;
						}
						retString = Marshal.PtrToStringUni( (IntPtr) returnString, retLength );
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
					}
					return GetSubscriptsFromRefString( retString );
				}
			}
		}
		public virtual Object[] PreviousNodeSubscripts( params Object[] subscripts )
		{
			unsafe {
				lock( SyncLock )
				{
					int retLength;
					String retString = null;

					try
					{
						AppendTemporarySubscripts( subscripts );
						short* returnString = __implMethods.NodeReference_previousNodeSubscriptsDotNetImpl( __impl, &retLength );
						if( returnString == (short*)0 || retLength == 0 )
						{
							return null;
						}
						retString = Marshal.PtrToStringUni( (IntPtr) returnString, retLength );
					}
					finally
					{
						__implMethods.NodeReference_unlockCriticalSectionDotNetImpl();
						__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
					}
					return GetSubscriptsFromRefString( retString );
				}
			}
		}

		/// <summary>
		/// Translates the public lock type and mode into native bit flags and sends them with the
		/// current __lockTimeout. An exclusive, non-incremental lock sends mask 0, and an invalid
		/// type or mode throws before any native call.
		/// </summary>
		public virtual void AcquireLock( int lockType, int lockMode )
		{
			lock( SyncLock )
			{
				int cacheLockMask = 0;

				if( lockType == SHARED_LOCK )
				{
					cacheLockMask |= CACHE_LOCK_SHARED;
				} else if( lockType != EXCLUSIVE_LOCK )
				{
					throw new GlobalsException( "Invalid lock type option: " + lockType );
				}

				if( lockMode == LOCK_INCREMENTALLY )
				{
					cacheLockMask |= CACHE_LOCK_INCREMENTAL;
				} else if( lockMode != LOCK_NON_INCREMENTALLY )
				{
					throw new GlobalsException( "Invalid lock mode option: " + lockMode );
				}

				__implMethods.NodeReference_acquireLockDotNetImpl( __impl, cacheLockMask, __lockTimeout );
			}
		}

		public virtual void AcquireLock( int lockType, int lockMode, params Object[] subscripts )
		{
			lock( SyncLock )
			{
				try
				{
					// Subscripts are appended before the options are validated, so an invalid
					// option throws after the append and relies on the finally to trim the path.
					AppendTemporarySubscripts( subscripts );
					int cacheLockMask = 0;

					if( lockType == SHARED_LOCK )
					{
						cacheLockMask |= CACHE_LOCK_SHARED;
					} else if( lockType != EXCLUSIVE_LOCK )
					{
						throw new GlobalsException( "Invalid lock type option: " + lockType );
					}

					if( lockMode == LOCK_INCREMENTALLY )
					{
						cacheLockMask |= CACHE_LOCK_INCREMENTAL;
					} else if( lockMode != LOCK_NON_INCREMENTALLY )
					{
						throw new GlobalsException( "Invalid lock mode option: " + lockMode );
					}

					__implMethods.NodeReference_acquireLockDotNetImpl( __impl, cacheLockMask, __lockTimeout );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
			}
		}

		/// <summary>
		/// Builds the release mask from the lock type and release mode, and sends no timeout. An
		/// exclusive lock released at transaction end sends 0.
		/// </summary>
		public virtual void ReleaseLock( int lockType, int releaseMode )
		{
			lock( SyncLock )
			{
				int cacheLockType = 0;
				if( lockType == SHARED_LOCK )
				{
					cacheLockType |= CACHE_LOCK_SHARED;
				} else if( lockType != EXCLUSIVE_LOCK )
				{
					throw new GlobalsException( "Invalid lock type option: " + lockType );
				}

				if( releaseMode == RELEASE_IMMEDIATELY )
				{
					cacheLockType |= CACHE_LOCK_IMMEDIATE_RELEASE;
				} else if( releaseMode != RELEASE_AT_TRANSACTION_END )
				{
					throw new GlobalsException( "Invalid release mode option: " + releaseMode );
				}

				__implMethods.NodeReference_releaseLockDotNetImpl( __impl, cacheLockType );
			}
		}

		public virtual void ReleaseLock( int lockType, int releaseMode, params Object[] subscripts )
		{
			lock( SyncLock )
			{
				try 
				{
					AppendTemporarySubscripts( subscripts );
					int cacheLockType = 0;
					if( lockType == SHARED_LOCK )
					{
						cacheLockType |= CACHE_LOCK_SHARED;
					} else if( lockType != EXCLUSIVE_LOCK )
					{
						throw new GlobalsException( "Invalid lock type option: " + lockType );
					}

					if( releaseMode == RELEASE_IMMEDIATELY )
					{
						cacheLockType |= CACHE_LOCK_IMMEDIATE_RELEASE;
					} else if( releaseMode != RELEASE_AT_TRANSACTION_END )
					{
						throw new GlobalsException( "Invalid release mode option: " + releaseMode );
					}

					__implMethods.NodeReference_releaseLockDotNetImpl( __impl, cacheLockType );
				}
				finally
				{
					__implMethods.NodeReference_setSubscriptCountDotNetImpl( __impl, __subscriptCount );
				}
			}
		}

		/// <summary>
		/// Forwards the mode with defaultECPModeRangeSize; the two-argument overload lets callers
		/// choose the range size.
		/// </summary>
		internal void SetECPMode( int mode )
		{
			lock( SyncLock )
			{
				__implMethods.NodeReference_setECPModeDotNetImpl( __impl, mode, defaultECPModeRangeSize );
			}
		}

		internal void SetECPMode( int mode, int rangeSize )
		{
			lock( SyncLock )
			{
				__implMethods.NodeReference_setECPModeDotNetImpl( __impl, mode, rangeSize );
			}
		}

		/// <summary>
		/// Replaces the buffer rather than resizing it, so old contents are lost, and every caller
		/// copies its payload only after growing. Capacity doubles, and if that is still too small
		/// it becomes needed + 1024: from 0, a 300-byte request gives 1324; from 1324, a 2000-byte
		/// request gives 2648.
		/// </summary>
		private void GrowOutputBuffer( int needed )
		{
			// double buffer size until we have enough
			if( __outputBuffer != (IntPtr)0 )
			{
				Marshal.FreeHGlobal( __outputBuffer );
			}
			__outputBufferSize *= 2;
			if( needed > __outputBufferSize )
				__outputBufferSize = needed + __initialBufferSize;
			__outputBuffer = Marshal.AllocHGlobal( __outputBufferSize );
		}

	}
}
