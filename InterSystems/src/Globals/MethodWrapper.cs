/*
 * Exposes the native globals library to managed code as instance methods, each forwarding its
 * arguments unchanged to a static extern imported from mdsdotnet.dll or, for the single-process
 * stream and socket calls, lcbdotnet.dll. Native node references, connections, value lists and
 * streams are never held here; they are named by long values that the init calls and the
 * single-process socket connect return, and that later calls take back as their first argument.
 * Most text crosses the boundary as a pointer to 16-bit units plus a separate count, and text or
 * byte results come back as a native pointer with the length written through an int pointer. The
 * wrapper keeps no state, and since every forwarding method is virtual, a subclass can override
 * any single native call.
 */
namespace InterSystems.Globals
{
	using System;

	/// <summary>
	/// Has no fields, so one instance behaves the same as any other; every piece of state the calls
	/// act on sits on the native side behind the long arguments.
	/// </summary>
	internal class MethodWrapper
	{
		/// <summary>
		/// Nothing to set up: the externs are static and the library loads on first use, not when
		/// an instance is made.
		/// </summary>
		internal MethodWrapper()
		{
		}

		/// <summary>
		/// The runtime loads mdsdotnet.dll and binds the export when this method is first called,
		/// not when the class loads. A missing DLL throws DllNotFoundException and a missing export
		/// throws EntryPointNotFoundException, both at that first call.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_NodeReference_initDotNetImpl();
		/// <summary>
		/// Takes no arguments and returns a long. That long is the kind of value the other
		/// NodeReference_* methods take as impl.
		/// </summary>
		internal virtual long NodeReference_initDotNetImpl()
		{
			return isc_globals_NodeReference_initDotNetImpl();
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe long isc_globals_NodeReference_initNameDotNetImpl(short* name, int nameLen);
		/// <summary>
		/// Name and length are separate arguments. Managed text must be pinned, for example with a
		/// fixed statement, for the whole call, or the garbage collector could move it while native
		/// code reads it.
		/// </summary>
		internal virtual unsafe long NodeReference_initNameDotNetImpl(short* name, int nameLen)
		{
			return isc_globals_NodeReference_initNameDotNetImpl(name, nameLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_NodeReference_initSessionDotNetImpl(long sessionImpl);
		/// <summary>
		/// Takes a long from another native object, sessionImpl, instead of a name, and returns a
		/// new long.
		/// </summary>
		internal virtual long NodeReference_initSessionDotNetImpl(long sessionImpl)
		{
			return isc_globals_NodeReference_initSessionDotNetImpl(sessionImpl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe long isc_globals_NodeReference_initSessionNameDotNetImpl(long sessionImpl, short* name, int nameLen);
		/// <summary>
		/// Combines the session and name forms: a session long plus a pinned 16-bit name and its
		/// count.
		/// </summary>
		internal virtual unsafe long NodeReference_initSessionNameDotNetImpl(long sessionImpl, short* name, int nameLen)
		{
			return isc_globals_NodeReference_initSessionNameDotNetImpl(sessionImpl, name, nameLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe long isc_globals_NodeReference_initClassNodeReferenceDotNetImpl(short* className, int classNameLen);
		/// <summary>
		/// Returns a new long built from a class name given as pointer and count. The overload near
		/// the end of the class takes an existing impl and returns nothing.
		/// </summary>
		internal virtual unsafe long NodeReference_initClassNodeReferenceDotNetImpl(short* className, int classNameLen)
		{
			return isc_globals_NodeReference_initClassNodeReferenceDotNetImpl(className, classNameLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_NodeReference_setNameDotNetImpl(long impl, short* name, int nameLen);
		/// <summary>
		/// Renames through an existing impl and returns nothing, so any outcome other than a normal
		/// return has to come from the native side.
		/// </summary>
		internal virtual unsafe void NodeReference_setNameDotNetImpl(long impl, short* name, int nameLen)
		{
			isc_globals_NodeReference_setNameDotNetImpl(impl, name, nameLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_NodeReference_setNameNoValidateDotNetImpl(long impl, short* name, int nameLen);
		/// <summary>
		/// Same signature as NodeReference_setNameDotNetImpl but bound to a separate export. Any
		/// difference between the two lies wholly in native code.
		/// </summary>
		internal virtual unsafe void NodeReference_setNameNoValidateDotNetImpl(long impl, short* name, int nameLen)
		{
			isc_globals_NodeReference_setNameNoValidateDotNetImpl(impl, name, nameLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_closeDotNetImpl(long impl);
		/// <summary>
		/// Passes only the long. The managed side has nothing else to release, and nothing here
		/// stops the same long from being passed again later.
		/// </summary>
		internal virtual void NodeReference_closeDotNetImpl(long impl)
		{
			isc_globals_NodeReference_closeDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe long isc_globals_NodeReference_getObjectDotNetImpl(long impl, int* retLen, int* typeCode, double* doubleVal);
		/// <summary>
		/// The three out pointers must each point at writable storage, such as the address of a
		/// local in an unsafe block. The native side writes them alongside the long it returns.
		/// </summary>
		internal virtual unsafe long NodeReference_getObjectDotNetImpl(long impl, int* retLen, int* typeCode, double* doubleVal)
		{
			return isc_globals_NodeReference_getObjectDotNetImpl(impl, retLen, typeCode, doubleVal);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe short* isc_globals_NodeReference_getStringDotNetImpl(long impl, int* stringLen);
		/// <summary>
		/// Returns a pointer into native memory, not a managed string. The caller copies stringLen
		/// 16-bit units from it, for example with new string((char*)p, 0, len), before making
		/// further native calls.
		/// </summary>
		internal virtual unsafe short* NodeReference_getStringDotNetImpl(long impl, int* stringLen)
		{
			return isc_globals_NodeReference_getStringDotNetImpl(impl, stringLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe byte* isc_globals_NodeReference_getBytesDotNetImpl(long impl, int* len);
		/// <summary>
		/// Like the string getter, but the pointer is to bytes and len is written through the int
		/// pointer. The caller copies exactly that many bytes out.
		/// </summary>
		internal virtual unsafe byte* NodeReference_getBytesDotNetImpl(long impl, int* len)
		{
			return isc_globals_NodeReference_getBytesDotNetImpl(impl, len);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_NodeReference_getListDotNetImpl(long impl);
		/// <summary>
		/// Returns a long, not managed data. The reuse form below instead fills a long the caller
		/// already has.
		/// </summary>
		internal virtual long NodeReference_getListDotNetImpl(long impl)
		{
			return isc_globals_NodeReference_getListDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern bool isc_globals_NodeReference_getListReuseDotNetImpl(long impl, long listImpl);
		/// <summary>
		/// A bool return from P/Invoke is marshaled by default as a 4-byte Win32 BOOL, so any
		/// nonzero native int becomes true here.
		/// </summary>
		internal virtual bool NodeReference_getListReuseDotNetImpl(long impl, long listImpl)
		{
			return isc_globals_NodeReference_getListReuseDotNetImpl(impl, listImpl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern int isc_globals_NodeReference_getIntDotNetImpl(long impl);
		/// <summary>
		/// The typed getters for int, long and double return the native value directly. No out
		/// pointers or copying are involved.
		/// </summary>
		internal virtual int NodeReference_getIntDotNetImpl(long impl)
		{
			return isc_globals_NodeReference_getIntDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_NodeReference_getLongDotNetImpl(long impl);
		internal virtual long NodeReference_getLongDotNetImpl(long impl)
		{
			return isc_globals_NodeReference_getLongDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern double isc_globals_NodeReference_getDoubleDotNetImpl(long impl);
		internal virtual double NodeReference_getDoubleDotNetImpl(long impl)
		{
			return isc_globals_NodeReference_getDoubleDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_NodeReference_setStringDotNetImpl(long impl, short* s, int len);
		/// <summary>
		/// The pointer and the count travel as separate arguments. The buffer only has to stay
		/// pinned until this call returns, because nothing keeps the pointer afterwards on this
		/// side.
		/// </summary>
		internal virtual unsafe void NodeReference_setStringDotNetImpl(long impl, short* s, int len)
		{
			isc_globals_NodeReference_setStringDotNetImpl(impl, s, len);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_setListDotNetImpl(long impl, long listImpl);
		/// <summary>
		/// Takes a second long for the list, so the list comes from a native object rather than
		/// managed memory.
		/// </summary>
		internal virtual void NodeReference_setListDotNetImpl(long impl, long listImpl)
		{
			isc_globals_NodeReference_setListDotNetImpl(impl, listImpl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_setIntDotNetImpl(long impl, int i);
		/// <summary>
		/// The int, long and double setters pass the value by copy. Each uses its own export, so
		/// the native side sees which numeric type was chosen.
		/// </summary>
		internal virtual void NodeReference_setIntDotNetImpl(long impl, int i)
		{
			isc_globals_NodeReference_setIntDotNetImpl(impl, i);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_setLongDotNetImpl(long impl, long l);
		internal virtual void NodeReference_setLongDotNetImpl(long impl, long l)
		{
			isc_globals_NodeReference_setLongDotNetImpl(impl, l);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_setDoubleDotNetImpl(long impl, double d);
		internal virtual void NodeReference_setDoubleDotNetImpl(long impl, double d)
		{
			isc_globals_NodeReference_setDoubleDotNetImpl(impl, d);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_NodeReference_setBytesDotNetImpl(long impl, byte* b, int len);
		/// <summary>
		/// Same pointer-and-count shape as the string setter, but with raw bytes. The count comes
		/// from the caller and is not derived from the buffer.
		/// </summary>
		internal virtual unsafe void NodeReference_setBytesDotNetImpl(long impl, byte* b, int len)
		{
			isc_globals_NodeReference_setBytesDotNetImpl(impl, b, len);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_appendIntSubscriptDotNetImpl(long impl, int i);
		/// <summary>
		/// The append*Subscript calls each take the key type as its own export: int, long, double,
		/// or 16-bit text with a count. The caller chooses the export by the managed type of the
		/// key.
		/// </summary>
		internal virtual void NodeReference_appendIntSubscriptDotNetImpl(long impl, int i)
		{
			isc_globals_NodeReference_appendIntSubscriptDotNetImpl(impl, i);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_appendLongSubscriptDotNetImpl(long impl, long l);
		internal virtual void NodeReference_appendLongSubscriptDotNetImpl(long impl, long l)
		{
			isc_globals_NodeReference_appendLongSubscriptDotNetImpl(impl, l);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_appendDoubleSubscriptDotNetImpl(long impl, double d);
		internal virtual void NodeReference_appendDoubleSubscriptDotNetImpl(long impl, double d)
		{
			isc_globals_NodeReference_appendDoubleSubscriptDotNetImpl(impl, d);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_NodeReference_appendStringSubscriptDotNetImpl(long impl, short* s, int len);
		/// <summary>
		/// The string subscript follows the same pinned pointer plus count rule as the string value
		/// setter.
		/// </summary>
		internal virtual unsafe void NodeReference_appendStringSubscriptDotNetImpl(long impl, short* s, int len)
		{
			isc_globals_NodeReference_appendStringSubscriptDotNetImpl(impl, s, len);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_setIntSubscriptDotNetImpl(long impl, int subscrNum, int val);
		/// <summary>
		/// The set*Subscript calls add an int position, subscrNum, between impl and the value. That
		/// number is passed as given, with no range check on this side.
		/// </summary>
		internal virtual void NodeReference_setIntSubscriptDotNetImpl(long impl, int subscrNum, int val)
		{
			isc_globals_NodeReference_setIntSubscriptDotNetImpl(impl, subscrNum, val);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_setLongSubscriptDotNetImpl(long impl, int subscrNum, long val);
		internal virtual void NodeReference_setLongSubscriptDotNetImpl(long impl, int subscrNum, long val)
		{
			isc_globals_NodeReference_setLongSubscriptDotNetImpl(impl, subscrNum, val);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_setDoubleSubscriptDotNetImpl(long impl, int subscrNum, double val);
		internal virtual void NodeReference_setDoubleSubscriptDotNetImpl(long impl, int subscrNum, double val)
		{
			isc_globals_NodeReference_setDoubleSubscriptDotNetImpl(impl, subscrNum, val);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_NodeReference_setStringSubscriptDotNetImpl(long impl, int subscrNum, short* valRef, int len);
		/// <summary>
		/// The value pointer comes after subscrNum here. In the string subscript getter below, the
		/// length pointer comes before subscrNum, so the two are not symmetric.
		/// </summary>
		internal virtual unsafe void NodeReference_setStringSubscriptDotNetImpl(long impl, int subscrNum, short* valRef, int len)
		{
			isc_globals_NodeReference_setStringSubscriptDotNetImpl(impl, subscrNum, valRef, len);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_setSubscriptCountDotNetImpl(long impl, int count);
		/// <summary>
		/// Passes a count with no check on this side. Zero or negative values reach native code
		/// unchanged.
		/// </summary>
		internal virtual void NodeReference_setSubscriptCountDotNetImpl(long impl, int count)
		{
			isc_globals_NodeReference_setSubscriptCountDotNetImpl(impl, count);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern int isc_globals_NodeReference_getIntSubscriptDotNetImpl(long impl, int subscrNum);
		/// <summary>
		/// The int, long and double subscript getters read the key at position subscrNum and return
		/// it directly.
		/// </summary>
		internal virtual int NodeReference_getIntSubscriptDotNetImpl(long impl, int subscrNum)
		{
			return isc_globals_NodeReference_getIntSubscriptDotNetImpl(impl, subscrNum);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_NodeReference_getLongSubscriptDotNetImpl(long impl, int subscrNum);
		internal virtual long NodeReference_getLongSubscriptDotNetImpl(long impl, int subscrNum)
		{
			return isc_globals_NodeReference_getLongSubscriptDotNetImpl(impl, subscrNum);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern double isc_globals_NodeReference_getDoubleSubscriptDotNetImpl(long impl, int subscrNum);
		internal virtual double NodeReference_getDoubleSubscriptDotNetImpl(long impl, int subscrNum)
		{
			return isc_globals_NodeReference_getDoubleSubscriptDotNetImpl(impl, subscrNum);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe short* isc_globals_NodeReference_getStringSubscriptDotNetImpl(long impl, int* stringLen, int subscrNum);
		/// <summary>
		/// Argument order is impl, stringLen, subscrNum, which differs from the setter's impl,
		/// subscrNum, value, len. Swapping the int pointer and the int would not compile, but check
		/// the order when editing.
		/// </summary>
		internal virtual unsafe short* NodeReference_getStringSubscriptDotNetImpl(long impl, int* stringLen, int subscrNum)
		{
			return isc_globals_NodeReference_getStringSubscriptDotNetImpl(impl, stringLen, subscrNum);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe long isc_globals_NodeReference_getObjectSubscriptDotNetImpl(long impl, int subscrNum, int* retLen, int* typeCode, double* doubleVal);
		/// <summary>
		/// Mirrors NodeReference_getObjectDotNetImpl with a position added after impl. All three
		/// out pointers must be writable.
		/// </summary>
		internal virtual unsafe long NodeReference_getObjectSubscriptDotNetImpl(long impl, int subscrNum, int* retLen, int* typeCode, double* doubleVal)
		{
			return isc_globals_NodeReference_getObjectSubscriptDotNetImpl(impl, subscrNum, retLen, typeCode, doubleVal);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_killDotNetImpl(long impl);
		/// <summary>
		/// kill and killNode share the same signature and are bound to separate exports. What
		/// separates them is decided in native code.
		/// </summary>
		internal virtual void NodeReference_killDotNetImpl(long impl)
		{
			isc_globals_NodeReference_killDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_killNodeDotNetImpl(long impl);
		internal virtual void NodeReference_killNodeDotNetImpl(long impl)
		{
			isc_globals_NodeReference_killNodeDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_NodeReference_incrementDotNetImpl(long impl, int number);
		/// <summary>
		/// Passes an int and returns a long. No overflow check happens on this side; the native
		/// result comes back as is.
		/// </summary>
		internal virtual long NodeReference_incrementDotNetImpl(long impl, int number)
		{
			return isc_globals_NodeReference_incrementDotNetImpl(impl, number);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe short* isc_globals_NodeReference_nextSubscriptDotNetImpl(long impl, int* stringLen);
		/// <summary>
		/// The next/previous subscript calls and the next/previous node-subscripts calls all return
		/// a native 16-bit pointer with its length written through stringLen. The text is copied
		/// out the same way as in the string getter.
		/// </summary>
		internal virtual unsafe short* NodeReference_nextSubscriptDotNetImpl(long impl, int* stringLen)
		{
			return isc_globals_NodeReference_nextSubscriptDotNetImpl(impl, stringLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe short* isc_globals_NodeReference_previousSubscriptDotNetImpl(long impl, int* stringLen);
		internal virtual unsafe short* NodeReference_previousSubscriptDotNetImpl(long impl, int* stringLen)
		{
			return isc_globals_NodeReference_previousSubscriptDotNetImpl(impl, stringLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe short* isc_globals_NodeReference_nextNodeSubscriptsDotNetImpl(long impl, int* stringLen);
		internal virtual unsafe short* NodeReference_nextNodeSubscriptsDotNetImpl(long impl, int* stringLen)
		{
			return isc_globals_NodeReference_nextNodeSubscriptsDotNetImpl(impl, stringLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe short* isc_globals_NodeReference_previousNodeSubscriptsDotNetImpl(long impl, int* stringLen);
		internal virtual unsafe short* NodeReference_previousNodeSubscriptsDotNetImpl(long impl, int* stringLen)
		{
			return isc_globals_NodeReference_previousNodeSubscriptsDotNetImpl(impl, stringLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern int isc_globals_NodeReference_dataDotNetImpl(long impl);
		/// <summary>
		/// Returns a plain int from native code. Its values are not interpreted here.
		/// </summary>
		internal virtual int NodeReference_dataDotNetImpl(long impl)
		{
			return isc_globals_NodeReference_dataDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_acquireLockDotNetImpl(long impl, int options, int timeout);
		/// <summary>
		/// options and timeout are forwarded as raw ints. Their meaning, and any wait, belong to
		/// the native call, which blocks this thread until it returns.
		/// </summary>
		internal virtual void NodeReference_acquireLockDotNetImpl(long impl, int options, int timeout)
		{
			isc_globals_NodeReference_acquireLockDotNetImpl(impl, options, timeout);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_releaseLockDotNetImpl(long impl, int options);
		/// <summary>
		/// Takes the same options int as the acquire call but no timeout.
		/// </summary>
		internal virtual void NodeReference_releaseLockDotNetImpl(long impl, int options)
		{
			isc_globals_NodeReference_releaseLockDotNetImpl(impl, options);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_PrivateNodeReference_initDotNetImpl(long impl);
		/// <summary>
		/// Works on an existing long instead of returning a new one, unlike the NodeReference init
		/// calls.
		/// </summary>
		internal virtual void PrivateNodeReference_initDotNetImpl(long impl)
		{
			isc_globals_PrivateNodeReference_initDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_PrivateNodeReference_mergeGlobalsDirectoryDotNetImpl(long impl, short* namespc, int namespcLength);
		/// <summary>
		/// The namespace is passed as a pinned pointer plus namespcLength, beside the target impl.
		/// </summary>
		internal virtual unsafe void PrivateNodeReference_mergeGlobalsDirectoryDotNetImpl(long impl, short* namespc, int namespcLength)
		{
			isc_globals_PrivateNodeReference_mergeGlobalsDirectoryDotNetImpl(impl, namespc, namespcLength);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_unlockCriticalSectionDotNetImpl();
		/// <summary>
		/// Takes no long, so it is not aimed at any single node reference.
		/// </summary>
		internal virtual void NodeReference_unlockCriticalSectionDotNetImpl()
		{
			isc_globals_NodeReference_unlockCriticalSectionDotNetImpl();
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe long isc_globals_NodeReference_setNextSubNodeBytesDotNetImpl(long impl, byte* b, int len);
		/// <summary>
		/// Takes a byte buffer and count and returns a long.
		/// </summary>
		internal virtual unsafe long NodeReference_setNextSubNodeBytesDotNetImpl(long impl, byte* b, int len)
		{
			return isc_globals_NodeReference_setNextSubNodeBytesDotNetImpl(impl, b, len);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe void isc_globals_NodeReference_initClassNodeReferenceDotNetImpl(long impl, short* className, int classNameLength);
		/// <summary>
		/// Overloads the extern declared near the top with the same export name. This form takes an
		/// existing impl first and returns void instead of a new long.
		/// </summary>
		internal virtual unsafe void NodeReference_initClassNodeReferenceDotNetImpl(long impl, short* className, int classNameLength)
		{
			isc_globals_NodeReference_initClassNodeReferenceDotNetImpl(impl, className, classNameLength);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe short* isc_globals_NodeReference_getNameDotNetImpl(long impl, int* nameLen);
		/// <summary>
		/// Returns a native pointer with the name length written through nameLen. Copy it out as
		/// with the other string getters.
		/// </summary>
		internal virtual unsafe short* NodeReference_getNameDotNetImpl(long impl, int* nameLen)
		{
			return isc_globals_NodeReference_getNameDotNetImpl(impl, nameLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_NodeReference_setECPModeDotNetImpl(long impl, int mode, int rangeSize);
		/// <summary>
		/// mode and rangeSize are forwarded as raw ints with no range check here.
		/// </summary>
		internal virtual void NodeReference_setECPModeDotNetImpl(long impl, int mode, int rangeSize)
		{
			isc_globals_NodeReference_setECPModeDotNetImpl(impl, mode, rangeSize);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_Connection_initDotNetImpl();
		/// <summary>
		/// Returns the long that the other Connection_* methods take as impl.
		/// </summary>
		internal virtual long Connection_initDotNetImpl()
		{
			return isc_globals_Connection_initDotNetImpl();
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_Connection_connectDotNetImpl(long impl, System.IntPtr exceptionDispatcher, short* Namespace, int namespaceLen, short* user, int userLen, short* password, int passwordLen);
		/// <summary>
		/// exceptionDispatcher travels as a raw IntPtr. Namespace, user and password each travel as
		/// pointer plus count, and all three buffers must stay pinned until the call returns.
		/// Nothing is stored on the managed side.
		/// </summary>
		internal virtual unsafe void Connection_connectDotNetImpl(long impl, System.IntPtr exceptionDispatcher, short* Namespace, int namespaceLen, short* user, int userLen, short* password, int passwordLen)
		{
			isc_globals_Connection_connectDotNetImpl(impl, exceptionDispatcher, Namespace, namespaceLen, user, userLen, password, passwordLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_Connection_closeDotNetImpl(long impl);
		/// <summary>
		/// Takes only the connection long. No managed state is cleared because none is held.
		/// </summary>
		internal virtual void Connection_closeDotNetImpl(long impl)
		{
			isc_globals_Connection_closeDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_Connection_setNamespaceDotNetImpl(long impl, short* ns, int nsLen);
		/// <summary>
		/// Passes a new namespace as pinned pointer and count for an existing connection.
		/// </summary>
		internal virtual unsafe void Connection_setNamespaceDotNetImpl(long impl, short* ns, int nsLen)
		{
			isc_globals_Connection_setNamespaceDotNetImpl(impl, ns, nsLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_Connection_releaseAllLocksDotNetImpl(long impl);
		/// <summary>
		/// Passes only the connection long. The set of locks affected is chosen by native code.
		/// </summary>
		internal virtual void Connection_releaseAllLocksDotNetImpl(long impl)
		{
			isc_globals_Connection_releaseAllLocksDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_Connection_startTransactionDotNetImpl(long impl);
		/// <summary>
		/// The transaction calls (start, commit, rollback, rollback by level count, and level
		/// query) each forward the connection long, plus levelCount where given, unchanged.
		/// </summary>
		internal virtual void Connection_startTransactionDotNetImpl(long impl)
		{
			isc_globals_Connection_startTransactionDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_Connection_commitDotNetImpl(long impl);
		internal virtual void Connection_commitDotNetImpl(long impl)
		{
			isc_globals_Connection_commitDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_Connection_rollbackDotNetImpl(long impl);
		internal virtual void Connection_rollbackDotNetImpl(long impl)
		{
			isc_globals_Connection_rollbackDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_Connection_rollbackLevelsDotNetImpl(long impl, int levelCount);
		internal virtual void Connection_rollbackLevelsDotNetImpl(long impl, int levelCount)
		{
			isc_globals_Connection_rollbackLevelsDotNetImpl(impl, levelCount);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern int isc_globals_Connection_transactionLevelDotNetImpl(long impl);
		internal virtual int Connection_transactionLevelDotNetImpl(long impl)
		{
			// Returns the native int as is, with no caching here. Each call goes back to native
			// code.
			return isc_globals_Connection_transactionLevelDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_Connection_getCurrentThreadId();
		internal virtual long Connection_getCurrentThreadId()
		{
			// Takes no connection, so the result comes from native code alone, not from any impl.
			return isc_globals_Connection_getCurrentThreadId();
		}


		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_Connection_setGlobalsHomeDotNetImpl(char* globalsHome);
		internal virtual unsafe void Connection_setGlobalsHomeDotNetImpl(char* globalsHome)
		{
			// Unlike most text arguments, this char pointer has no length beside it and no
			// connection long. The extent of the text is not passed on this side.
			isc_globals_Connection_setGlobalsHomeDotNetImpl(globalsHome);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe long isc_globals_Connection_callFunctionDotNetImpl(long impl, int returnOption, short* functionName, int functionNameLength, short* routineName, int routineNameLength, short** argv, int argc, byte* argTypes, int* argLengths, int* returnLength, int* returnType, double* returnDouble);
		internal virtual unsafe long Connection_callFunctionDotNetImpl(long impl, int returnOption, short* functionName, int functionNameLength, short* routineName, int routineNameLength, short** argv, int argc, byte* argTypes, int* argLengths, int* returnLength, int* returnType, double* returnDouble)
		{
			// argv, argTypes and argLengths are parallel arrays indexed by argument. The caller
			// sizes each to argc entries and pins all of them, plus every string argv points to,
			// for the call. The results come back through returnLength, returnType and
			// returnDouble as well as the returned long.
			return isc_globals_Connection_callFunctionDotNetImpl(impl, returnOption, functionName, functionNameLength, routineName, routineNameLength, argv, argc, argTypes, argLengths, returnLength, returnType, returnDouble);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe long isc_globals_Connection_callClassMethodDotNetImpl(long impl, int returnOption, short* className, int classNameLength, short* methodName, int methodNameLength, short** argv, int argc, byte* argTypes, int* argLengths, int* returnLength, int* returnType, double* returnDouble);
		internal virtual unsafe long Connection_callClassMethodDotNetImpl(long impl, int returnOption, short* className, int classNameLength, short* methodName, int methodNameLength, short** argv, int argc, byte* argTypes, int* argLengths, int* returnLength, int* returnType, double* returnDouble)
		{
			// Same argument and return shape as Connection_callFunctionDotNetImpl, with a class
			// and method name in place of the function and routine names.
			return isc_globals_Connection_callClassMethodDotNetImpl(impl, returnOption, className, classNameLength, methodName, methodNameLength, argv, argc, argTypes, argLengths, returnLength, returnType, returnDouble);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_Connection_callProcedureDotNetImpl(long impl, short* procedureName, int procedureNameLength, short* routineName, int routineNameLength, short** argv, int argc, byte* argTypes, int* argLengths);
		internal virtual unsafe void Connection_callProcedureDotNetImpl(long impl, short* procedureName, int procedureNameLength, short* routineName, int routineNameLength, short** argv, int argc, byte* argTypes, int* argLengths)
		{
			// Takes the same argument arrays as the function call but has no return out pointers
			// and returns void.
			isc_globals_Connection_callProcedureDotNetImpl(impl, procedureName, procedureNameLength, routineName, routineNameLength, argv, argc, argTypes, argLengths);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe short* isc_globals_Connection_callCOSFunctionDotNetImpl(long impl, short* functionName, int functionNameLength, short* routineName, int routineNameLength, short** argv, int argc, int* returnLength);
		internal virtual unsafe short* Connection_callCOSFunctionDotNetImpl(long impl, short* functionName, int functionNameLength, short* routineName, int routineNameLength, short** argv, int argc, int* returnLength)
		{
			// Carries only argv and argc, without argTypes or argLengths. It returns a native
			// 16-bit pointer whose length is written through returnLength.
			return isc_globals_Connection_callCOSFunctionDotNetImpl(impl, functionName, functionNameLength, routineName, routineNameLength, argv, argc, returnLength);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe void isc_globals_Connection_callCOSProcedureDotNetImpl(long impl, short* procedureName, int procedureNameLength, short* routineName, int routineNameLength, short** argv, int argc);
		internal virtual unsafe void Connection_callCOSProcedureDotNetImpl(long impl, short* procedureName, int procedureNameLength, short* routineName, int routineNameLength, short** argv, int argc)
		{
			// Has the same reduced argument shape as the COS function call and returns nothing.
			isc_globals_Connection_callCOSProcedureDotNetImpl(impl, procedureName, procedureNameLength, routineName, routineNameLength, argv, argc);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe short* isc_globals_Connection_getProductVersionDotNetImpl(long impl, int* stringLen);
		internal virtual unsafe short* Connection_getProductVersionDotNetImpl(long impl, int* stringLen)
		{
			// Returns a native 16-bit pointer with its length written through stringLen, copied
			// out like other strings.
			return isc_globals_Connection_getProductVersionDotNetImpl(impl, stringLen);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_ValueList_initDotNetImpl();
		internal virtual long ValueList_initDotNetImpl()
		{
			// There are four list init variants: plain, with bufsize, with a session long, and
			// with both. Each returns a new long, and bufsize is passed without validation here.
			return isc_globals_ValueList_initDotNetImpl();
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_ValueList_initBufsizeDotNetImpl(int bufsize);
		internal virtual long ValueList_initBufsizeDotNetImpl(int bufsize)
		{
			return isc_globals_ValueList_initBufsizeDotNetImpl(bufsize);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_ValueList_initSessionDotNetImpl(long sessionHandle);
		internal virtual long ValueList_initSessionDotNetImpl(long sessionHandle)
		{
			return isc_globals_ValueList_initSessionDotNetImpl(sessionHandle);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_ValueList_initSessionBufsizeDotNetImpl(long sessionHandle, int bufsize);
		internal virtual long ValueList_initSessionBufsizeDotNetImpl(long sessionHandle, int bufsize)
		{
			return isc_globals_ValueList_initSessionBufsizeDotNetImpl(sessionHandle, bufsize);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_ValueList_appendStringDotNetImpl(long impl, short* val, int len);
		/// <summary>
		/// Appends text as a pinned pointer plus count.
		/// </summary>
		internal virtual unsafe void ValueList_appendStringDotNetImpl(long impl, short* val, int len)
		{
			isc_globals_ValueList_appendStringDotNetImpl(impl, val, len);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_ValueList_appendIntDotNetImpl(long impl, int val);
		/// <summary>
		/// The int, long and double appends pass the value by copy, each through its own export, so
		/// the native list sees the chosen type.
		/// </summary>
		internal virtual void ValueList_appendIntDotNetImpl(long impl, int val)
		{
			isc_globals_ValueList_appendIntDotNetImpl(impl, val);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_ValueList_appendLongDotNetImpl(long impl, long val);
		internal virtual void ValueList_appendLongDotNetImpl(long impl, long val)
		{
			isc_globals_ValueList_appendLongDotNetImpl(impl, val);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_ValueList_appendDoubleDotNetImpl(long impl, double val);
		internal virtual void ValueList_appendDoubleDotNetImpl(long impl, double val)
		{
			isc_globals_ValueList_appendDoubleDotNetImpl(impl, val);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_ValueList_appendDecimalDotNetImpl(long impl, long unscaledValue, int scale);
		/// <summary>
		/// A decimal crosses as two integers, an unscaled long and an int scale, not as
		/// System.Decimal, which has no blittable form for this call.
		/// </summary>
		internal virtual void ValueList_appendDecimalDotNetImpl(long impl, long unscaledValue, int scale)
		{
			isc_globals_ValueList_appendDecimalDotNetImpl(impl, unscaledValue, scale);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe void isc_globals_ValueList_appendBytesDotNetImpl(long impl, byte* val, int len);
		internal virtual unsafe void ValueList_appendBytesDotNetImpl(long impl, byte* val, int len)
		{
			// Appends bytes as a pinned pointer plus count, the same shape as the string append.
			isc_globals_ValueList_appendBytesDotNetImpl(impl, val, len);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_ValueList_appendListDotNetImpl(long impl, long listImpl);
		internal virtual void ValueList_appendListDotNetImpl(long impl, long listImpl)
		{
			// Appends another native list by its long, so the nested list must already exist on
			// the native side.
			isc_globals_ValueList_appendListDotNetImpl(impl, listImpl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_ValueList_appendNullDotNetImpl(long impl);
		internal virtual void ValueList_appendNullDotNetImpl(long impl)
		{
			// Takes only the list long, since there is no value to pass.
			isc_globals_ValueList_appendNullDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe short* isc_globals_ValueList_getNextStringDotNetImpl(long impl, int* len, bool* isUni);
		internal virtual unsafe short* ValueList_getNextStringDotNetImpl(long impl, int* len, bool* isUni)
		{
			// isUni is a raw pointer to a one-byte .NET bool, not a marshaled BOOL, so native code
			// writes it directly. The returned pointer and len are copied out like other strings.
			return isc_globals_ValueList_getNextStringDotNetImpl(impl, len, isUni);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern int isc_globals_ValueList_getNextIntDotNetImpl(long impl);
		/// <summary>
		/// The getNext int, long and double calls return the value directly. Each one advances the
		/// native list's read position, so the call order must match the order of the values.
		/// </summary>
		internal virtual int ValueList_getNextIntDotNetImpl(long impl)
		{
			return isc_globals_ValueList_getNextIntDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_ValueList_getNextLongDotNetImpl(long impl);
		internal virtual long ValueList_getNextLongDotNetImpl(long impl)
		{
			return isc_globals_ValueList_getNextLongDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern double isc_globals_ValueList_getNextDoubleDotNetImpl(long impl);
		internal virtual double ValueList_getNextDoubleDotNetImpl(long impl)
		{
			return isc_globals_ValueList_getNextDoubleDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe char* isc_globals_ValueList_getNextDecimalDotNetImpl(long impl, int* lenOrScale, long* unscaledValue);
		/// <summary>
		/// Returns a char pointer and also writes lenOrScale and unscaledValue. How the three
		/// combine is decided on the native side, and this method passes them through untouched.
		/// </summary>
		internal virtual unsafe char* ValueList_getNextDecimalDotNetImpl(long impl, int* lenOrScale, long* unscaledValue)
		{
			return isc_globals_ValueList_getNextDecimalDotNetImpl(impl, lenOrScale, unscaledValue);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern unsafe byte* isc_globals_ValueList_getNextBytesDotNetImpl(long impl, int* len);
		/// <summary>
		/// Returns native bytes with their count written through len. Copy them before the next
		/// call that reads from the list.
		/// </summary>
		internal virtual unsafe byte* ValueList_getNextBytesDotNetImpl(long impl, int* len)
		{
			return isc_globals_ValueList_getNextBytesDotNetImpl(impl, len);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern long isc_globals_ValueList_getNextListDotNetImpl(long impl);
		/// <summary>
		/// Returns a new long for a nested list. The reuse form below fills an existing one and
		/// returns a default-marshaled bool.
		/// </summary>
		internal virtual long ValueList_getNextListDotNetImpl(long impl)
		{
			return isc_globals_ValueList_getNextListDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern bool isc_globals_ValueList_getNextListReuseDotNetImpl(long impl, long reuseListImpl);
		internal virtual bool ValueList_getNextListReuseDotNetImpl(long impl, long reuseListImpl)
		{
			return isc_globals_ValueList_getNextListReuseDotNetImpl(impl, reuseListImpl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
	private static extern unsafe long isc_globals_ValueList_getNextObjectDotNetImpl(long impl, bool returnBytes, int* retLen, int* typeCode, double* doubleVal);
		/// <summary>
		/// returnBytes is passed as a default-marshaled bool, which is a 4-byte value. The out
		/// pointers follow the same rules as the node object getters.
		/// </summary>
		internal virtual unsafe long ValueList_getNextObjectDotNetImpl(long impl, bool returnBytes, int* retLen, int* typeCode, double* doubleVal)
		{
			return isc_globals_ValueList_getNextObjectDotNetImpl(impl, returnBytes, retLen, typeCode, doubleVal);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_ValueList_skipNextDotNetImpl(long impl, int count);
		/// <summary>
		/// Passes the count as given, with no check for zero or negative values here.
		/// </summary>
		internal virtual void ValueList_skipNextDotNetImpl(long impl, int count)
		{
			isc_globals_ValueList_skipNextDotNetImpl(impl, count);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_ValueList_resetToFirstDotNetImpl(long impl);
		/// <summary>
		/// Moves the read position back to the start, so getNext* calls begin again from the first
		/// value.
		/// </summary>
		internal virtual void ValueList_resetToFirstDotNetImpl(long impl)
		{
			isc_globals_ValueList_resetToFirstDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern int isc_globals_ValueList_lengthDotNetImpl(long impl);
		/// <summary>
		/// Returns the native count directly, without caching.
		/// </summary>
		internal virtual int ValueList_lengthDotNetImpl(long impl)
		{
			return isc_globals_ValueList_lengthDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_ValueList_clearDotNetImpl(long impl);
		/// <summary>
		/// clear and close have the same signature but separate exports. Clear keeps the list long
		/// in place, while close takes it as the last use in this class's API.
		/// </summary>
		internal virtual void ValueList_clearDotNetImpl(long impl)
		{
			isc_globals_ValueList_clearDotNetImpl(impl);
		}

		[System.Runtime.InteropServices.DllImport("mdsdotnet.dll")]
		private static extern void isc_globals_ValueList_closeDotNetImpl(long impl);
		internal virtual void ValueList_closeDotNetImpl(long impl)
		{
			isc_globals_ValueList_closeDotNetImpl(impl);
		}

		/// <summary>
		/// The single-process stream and socket externs import lcbdotnet.dll. That DLL loads on its
		/// own first call, so if it is missing, only these four methods fail.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("lcbdotnet.dll")]
		private static extern unsafe void isc_globals_SingleProcessStream_writeDotNetImpl(long impl, char* buffer, int length);
		/// <summary>
		/// The buffer is 16-bit chars with a count and must stay pinned during the write.
		/// </summary>
		internal virtual unsafe void SingleProcessStream_writeDotNetImpl(long impl, char* buffer, int length)
		{
			isc_globals_SingleProcessStream_writeDotNetImpl(impl, buffer, length);
		}

		[System.Runtime.InteropServices.DllImport("lcbdotnet.dll")]
		private static extern unsafe int isc_globals_SingleProcessStream_readDotNetImpl(long impl, char* buffer, int length);
		/// <summary>
		/// Fills the caller's pinned buffer up to length chars and returns an int from native code,
		/// which the caller should use instead of assuming length.
		/// </summary>
		internal virtual unsafe int SingleProcessStream_readDotNetImpl(long impl, char* buffer, int length)
		{
			return isc_globals_SingleProcessStream_readDotNetImpl(impl, buffer, length);
		}

		[System.Runtime.InteropServices.DllImport("lcbdotnet.dll")]
	private static extern unsafe long isc_globals_SingleProcessSocket_connectDotNetImpl(System.IntPtr exceptionDispatcher, short* namespc, int namespcLength, short* user, int userLength, short* password, int passwordLength, short* exeName, int exeNameLength);
		/// <summary>
		/// Unlike Connection_connectDotNetImpl, this returns the new long directly and adds an
		/// executable name as pointer plus count. All four text buffers must be pinned for the
		/// call.
		/// </summary>
		internal virtual unsafe long SingleProcessSocket_connectDotNetImpl(System.IntPtr exceptionDispatcher, short* namespc, int namespcLength, short* user, int userLength, short* password, int passwordLength, short* exeName, int exeNameLength)
		{
			return isc_globals_SingleProcessSocket_connectDotNetImpl(exceptionDispatcher, namespc, namespcLength, user, userLength, password, passwordLength, exeName, exeNameLength);
		}

		[System.Runtime.InteropServices.DllImport("lcbdotnet.dll")]
		private static extern void isc_globals_SingleProcessSocket_disconnectDotNetImpl(System.IntPtr exceptionDispatcher, long impl);
		/// <summary>
		/// exceptionDispatcher comes before impl here, the reverse of the usual impl-first order.
		/// Keep the arguments in this order when calling.
		/// </summary>
		internal virtual void SingleProcessSocket_disconnectDotNetImpl(System.IntPtr exceptionDispatcher, long impl)
		{
			isc_globals_SingleProcessSocket_disconnectDotNetImpl(exceptionDispatcher, impl);
		}
	}
}
