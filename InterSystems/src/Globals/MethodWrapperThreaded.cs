/*
 * Binds each member of the MethodWrapper contract to a native export through pairs: a private
 * static extern declaration that names the exported function, and an internal override that passes
 * its arguments on unchanged and returns whatever comes back. Node references, connections, value
 * lists and the single-process stream and socket exist here only as 64-bit long handles, which
 * init and connect calls return and later calls take as their first argument. Strings and buffers
 * cross as raw pointers with a separate int length, and results that do not fit in one return
 * value come back through pointers the caller supplies. The class has no fields, so all state
 * lives in native code. Nothing here checks arguments, pins memory or turns native failures into
 * exceptions.
 */
using System;
using System.Runtime.InteropServices;

namespace InterSystems.Globals
{
    /// <summary>
    /// Every override here calls into mdsdotnett.dll, except the four SingleProcessStream and
    /// SingleProcessSocket members at the end, which call into lcbdotnett.dll. The runtime loads
    /// each library on the first call to one of its functions, so a missing library shows up as
    /// DllNotFoundException at that call, not when the wrapper is constructed.
    /// </summary>
    internal class MethodWrapperThreaded : MethodWrapper
    {
        /// <summary>
        /// There is nothing to initialise because the class keeps no state. Constructing it loads
        /// neither library.
        /// </summary>
        internal MethodWrapperThreaded()
        {
        }

        /// <summary>
        /// No EntryPoint is set, so each extern binds to the export whose name matches the method
        /// name exactly. Renaming any of these private declarations makes its first call fail with
        /// EntryPointNotFoundException. A C# long is always 64 bits, so the native side must use a
        /// 64-bit type for every handle, whatever the process bitness.
        /// </summary>
        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_NodeReference_initDotNetImpl();

        /// <summary>
        /// The returned long is a bare handle with no managed object around it. The caller must
        /// hold on to it and pass it as impl to the other NodeReference members.
        /// </summary>
        internal override long NodeReference_initDotNetImpl()
        {
            return isc_globals_NodeReference_initDotNetImpl();
        }

        /// <summary>
        /// The name travels as a raw short pointer with its length beside it. Raw pointers are not
        /// marshalled or pinned, so the caller has to keep the buffer fixed until the call returns.
        /// A wrong nameLen is passed on unchecked.
        /// </summary>
        [DllImport("mdsdotnett.dll")]
        private static extern unsafe long isc_globals_NodeReference_initNameDotNetImpl(short* name, int nameLen);

        internal override unsafe long NodeReference_initNameDotNetImpl(short* name, int nameLen)
        {
            return isc_globals_NodeReference_initNameDotNetImpl(name, nameLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_NodeReference_initSessionDotNetImpl(long sessionImpl);

        internal override long NodeReference_initSessionDotNetImpl(long sessionImpl)
        {
            return isc_globals_NodeReference_initSessionDotNetImpl(sessionImpl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe long isc_globals_NodeReference_initSessionNameDotNetImpl(long sessionImpl, short* name, int nameLen);

        /// <summary>
        /// The four init variants differ only in whether a session handle, a name or both are
        /// supplied. Each returns its handle the same way, and sessionImpl must come from an
        /// earlier call because it is not validated here.
        /// </summary>
        internal override unsafe long NodeReference_initSessionNameDotNetImpl(long sessionImpl, short* name, int nameLen)
        {
            return isc_globals_NodeReference_initSessionNameDotNetImpl(sessionImpl, name, nameLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe long isc_globals_NodeReference_initClassNodeReferenceDotNetImpl(short* className, int classNameLen);

        internal override unsafe long NodeReference_initClassNodeReferenceDotNetImpl(short* className, int classNameLen)
        {
            return isc_globals_NodeReference_initClassNodeReferenceDotNetImpl(className, classNameLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_NodeReference_setNameDotNetImpl(long impl, short* name, int nameLen);

        /// <summary>
        /// The declaration and the override must keep the same parameter order as the native
        /// export. P/Invoke matches arguments by position, not by name.
        /// </summary>
        internal override unsafe void NodeReference_setNameDotNetImpl(long impl, short* name, int nameLen)
        {
            isc_globals_NodeReference_setNameDotNetImpl(impl, name, nameLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_NodeReference_setNameNoValidateDotNetImpl(long impl, short* name, int nameLen);

        /// <summary>
        /// Has exactly the same signature as setName. On this side the only difference is which
        /// export is called, so whatever separates the two is decided in native code.
        /// </summary>
        internal override unsafe void NodeReference_setNameNoValidateDotNetImpl(long impl, short* name, int nameLen)
        {
            isc_globals_NodeReference_setNameNoValidateDotNetImpl(impl, name, nameLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_closeDotNetImpl(long impl);

        /// <summary>
        /// Nothing here records that the handle has been closed. A later call with the same impl
        /// value still goes straight to native code.
        /// </summary>
        internal override void NodeReference_closeDotNetImpl(long impl)
        {
            isc_globals_NodeReference_closeDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe long isc_globals_NodeReference_getObjectDotNetImpl(long impl, int* retLen, int* typeCode, double* doubleVal);

        /// <summary>
        /// A single crossing returns a long plus three more values written through retLen, typeCode
        /// and doubleVal. None of the pointers is checked for null here, so each must point to
        /// memory the native side can write.
        /// </summary>
        internal override unsafe long NodeReference_getObjectDotNetImpl(long impl, int* retLen, int* typeCode, double* doubleVal)
        {
            return isc_globals_NodeReference_getObjectDotNetImpl(impl, retLen, typeCode, doubleVal);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe short* isc_globals_NodeReference_getStringDotNetImpl(long impl, int* stringLen);

        /// <summary>
        /// The string comes back as a pointer to memory this class neither allocates nor frees, and
        /// its length goes to stringLen. No managed string is built here, so turning stringLen
        /// elements into a string is the caller's job.
        /// </summary>
        internal override unsafe short* NodeReference_getStringDotNetImpl(long impl, int* stringLen)
        {
            return isc_globals_NodeReference_getStringDotNetImpl(impl, stringLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe byte* isc_globals_NodeReference_getBytesDotNetImpl(long impl, int* len);

        /// <summary>
        /// Uses the same pattern as the string getter, with a byte pointer and a length in len.
        /// </summary>
        internal override unsafe byte* NodeReference_getBytesDotNetImpl(long impl, int* len)
        {
            return isc_globals_NodeReference_getBytesDotNetImpl(impl, len);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_NodeReference_getListDotNetImpl(long impl);

        /// <summary>
        /// Hands back a value-list handle as a long. That handle belongs with the ValueList
        /// members, not the NodeReference ones.
        /// </summary>
        internal override long NodeReference_getListDotNetImpl(long impl)
        {
            return isc_globals_NodeReference_getListDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern bool isc_globals_NodeReference_getListReuseDotNetImpl(long impl, long listImpl);

        /// <summary>
        /// Takes an existing list handle instead of returning one as getList does. The bool result
        /// has no MarshalAs, so it is marshalled as a 4-byte Win32 BOOL, and the native function
        /// must return a value of that width.
        /// </summary>
        internal override bool NodeReference_getListReuseDotNetImpl(long impl, long listImpl)
        {
            return isc_globals_NodeReference_getListReuseDotNetImpl(impl, listImpl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern int isc_globals_NodeReference_getIntDotNetImpl(long impl);

        /// <summary>
        /// The int, long and double getters return only the value, with no success flag. Any
        /// failure has to be signalled some other way than through this result.
        /// </summary>
        internal override int NodeReference_getIntDotNetImpl(long impl)
        {
            return isc_globals_NodeReference_getIntDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_NodeReference_getLongDotNetImpl(long impl);

        internal override long NodeReference_getLongDotNetImpl(long impl)
        {
            return isc_globals_NodeReference_getLongDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern double isc_globals_NodeReference_getDoubleDotNetImpl(long impl);

        internal override double NodeReference_getDoubleDotNetImpl(long impl)
        {
            return isc_globals_NodeReference_getDoubleDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_NodeReference_setStringDotNetImpl(long impl, short* s, int len);

        internal override unsafe void NodeReference_setStringDotNetImpl(long impl, short* s, int len)
        {
            isc_globals_NodeReference_setStringDotNetImpl(impl, s, len);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_setListDotNetImpl(long impl, long listImpl);

        /// <summary>
        /// impl is a node-reference handle and listImpl a value-list handle. Because both are long,
        /// swapping them still compiles, and nothing here detects the mistake.
        /// </summary>
        internal override void NodeReference_setListDotNetImpl(long impl, long listImpl)
        {
            isc_globals_NodeReference_setListDotNetImpl(impl, listImpl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_setIntDotNetImpl(long impl, int i);

        /// <summary>
        /// The typed setters for int, long, double, string, list and bytes each have their own
        /// export. The value's type is chosen by which function is called, not by a tag passed
        /// alongside it.
        /// </summary>
        internal override void NodeReference_setIntDotNetImpl(long impl, int i)
        {
            isc_globals_NodeReference_setIntDotNetImpl(impl, i);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_setLongDotNetImpl(long impl, long l);

        internal override void NodeReference_setLongDotNetImpl(long impl, long l)
        {
            isc_globals_NodeReference_setLongDotNetImpl(impl, l);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_setDoubleDotNetImpl(long impl, double d);

        internal override void NodeReference_setDoubleDotNetImpl(long impl, double d)
        {
            isc_globals_NodeReference_setDoubleDotNetImpl(impl, d);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_NodeReference_setBytesDotNetImpl(long impl, byte* b, int len);

        internal override unsafe void NodeReference_setBytesDotNetImpl(long impl, byte* b, int len)
        {
            isc_globals_NodeReference_setBytesDotNetImpl(impl, b, len);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_appendIntSubscriptDotNetImpl(long impl, int i);

        /// <summary>
        /// The subscript type is likewise chosen by which of the four append exports is called:
        /// int, long, double or string. A long subscript therefore has to be sent through the long
        /// variant, not narrowed to fit the int one.
        /// </summary>
        internal override void NodeReference_appendIntSubscriptDotNetImpl(long impl, int i)
        {
            isc_globals_NodeReference_appendIntSubscriptDotNetImpl(impl, i);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_appendLongSubscriptDotNetImpl(long impl, long l);

        internal override void NodeReference_appendLongSubscriptDotNetImpl(long impl, long l)
        {
            isc_globals_NodeReference_appendLongSubscriptDotNetImpl(impl, l);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_appendDoubleSubscriptDotNetImpl(long impl, double d);

        internal override void NodeReference_appendDoubleSubscriptDotNetImpl(long impl, double d)
        {
            isc_globals_NodeReference_appendDoubleSubscriptDotNetImpl(impl, d);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_NodeReference_appendStringSubscriptDotNetImpl(long impl, short* s, int len);

        internal override unsafe void NodeReference_appendStringSubscriptDotNetImpl(long impl, short* s, int len)
        {
            isc_globals_NodeReference_appendStringSubscriptDotNetImpl(impl, s, len);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_setIntSubscriptDotNetImpl(long impl, int subscrNum, int val);

        /// <summary>
        /// subscrNum is passed on unchanged. This side does not check it against the count set
        /// through setSubscriptCount, so its valid range is decided only in native code.
        /// </summary>
        internal override void NodeReference_setIntSubscriptDotNetImpl(long impl, int subscrNum, int val)
        {
            isc_globals_NodeReference_setIntSubscriptDotNetImpl(impl, subscrNum, val);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_setLongSubscriptDotNetImpl(long impl, int subscrNum, long val);

        internal override void NodeReference_setLongSubscriptDotNetImpl(long impl, int subscrNum, long val)
        {
            isc_globals_NodeReference_setLongSubscriptDotNetImpl(impl, subscrNum, val);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_setDoubleSubscriptDotNetImpl(long impl, int subscrNum, double val);

        internal override void NodeReference_setDoubleSubscriptDotNetImpl(long impl, int subscrNum, double val)
        {
            isc_globals_NodeReference_setDoubleSubscriptDotNetImpl(impl, subscrNum, val);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_NodeReference_setStringSubscriptDotNetImpl(long impl, int subscrNum, short* valRef, int len);

        internal override unsafe void NodeReference_setStringSubscriptDotNetImpl(long impl, int subscrNum, short* valRef, int len)
        {
            isc_globals_NodeReference_setStringSubscriptDotNetImpl(impl, subscrNum, valRef, len);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_setSubscriptCountDotNetImpl(long impl, int count);

        /// <summary>
        /// Takes a plain int count with no range check. Zero or negative values go straight to the
        /// native function.
        /// </summary>
        internal override void NodeReference_setSubscriptCountDotNetImpl(long impl, int count)
        {
            isc_globals_NodeReference_setSubscriptCountDotNetImpl(impl, count);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern int isc_globals_NodeReference_getIntSubscriptDotNetImpl(long impl, int subscrNum);

        internal override int NodeReference_getIntSubscriptDotNetImpl(long impl, int subscrNum)
        {
            return isc_globals_NodeReference_getIntSubscriptDotNetImpl(impl, subscrNum);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_NodeReference_getLongSubscriptDotNetImpl(long impl, int subscrNum);

        internal override long NodeReference_getLongSubscriptDotNetImpl(long impl, int subscrNum)
        {
            return isc_globals_NodeReference_getLongSubscriptDotNetImpl(impl, subscrNum);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern double isc_globals_NodeReference_getDoubleSubscriptDotNetImpl(long impl, int subscrNum);

        internal override double NodeReference_getDoubleSubscriptDotNetImpl(long impl, int subscrNum)
        {
            return isc_globals_NodeReference_getDoubleSubscriptDotNetImpl(impl, subscrNum);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe short* isc_globals_NodeReference_getStringSubscriptDotNetImpl(long impl, int* stringLen, int subscrNum);

        /// <summary>
        /// Unlike getObjectSubscript, this declaration puts stringLen before subscrNum. Since
        /// arguments bind by position, both declarations must keep their current order to match
        /// their exports.
        /// </summary>
        internal override unsafe short* NodeReference_getStringSubscriptDotNetImpl(long impl, int* stringLen, int subscrNum)
        {
            return isc_globals_NodeReference_getStringSubscriptDotNetImpl(impl, stringLen, subscrNum);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe long isc_globals_NodeReference_getObjectSubscriptDotNetImpl(long impl, int subscrNum, int* retLen, int* typeCode, double* doubleVal);

        internal override unsafe long NodeReference_getObjectSubscriptDotNetImpl(long impl, int subscrNum, int* retLen, int* typeCode, double* doubleVal)
        {
            // Works like getObject for a chosen subscript, with subscrNum placed before the three
            // output pointers.
            return isc_globals_NodeReference_getObjectSubscriptDotNetImpl(impl, subscrNum, retLen, typeCode, doubleVal);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_killDotNetImpl(long impl);

        internal override void NodeReference_killDotNetImpl(long impl)
        {
            // kill and killNode have the same shape and differ only in the export they call. What
            // separates them is not visible on this side.
            isc_globals_NodeReference_killDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_killNodeDotNetImpl(long impl);

        internal override void NodeReference_killNodeDotNetImpl(long impl)
        {
            isc_globals_NodeReference_killNodeDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_NodeReference_incrementDotNetImpl(long impl, int number);

        /// <summary>
        /// Takes an int step but returns a long, so the result has a wider range than the step. For
        /// example, a number of 5 crosses as the int 5 and the result comes back as a 64-bit value.
        /// </summary>
        internal override long NodeReference_incrementDotNetImpl(long impl, int number)
        {
            return isc_globals_NodeReference_incrementDotNetImpl(impl, number);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe short* isc_globals_NodeReference_nextSubscriptDotNetImpl(long impl, int* stringLen);

        internal override unsafe short* NodeReference_nextSubscriptDotNetImpl(long impl, int* stringLen)
        {
            // The four traversal calls share one shape: a handle goes in, a string pointer comes
            // out, and its length is written to stringLen. Each reads the next or previous
            // position from the state held by impl, so their results depend on the calls made
            // before them.
            return isc_globals_NodeReference_nextSubscriptDotNetImpl(impl, stringLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe short* isc_globals_NodeReference_previousSubscriptDotNetImpl(long impl, int* stringLen);

        internal override unsafe short* NodeReference_previousSubscriptDotNetImpl(long impl, int* stringLen)
        {
            return isc_globals_NodeReference_previousSubscriptDotNetImpl(impl, stringLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe short* isc_globals_NodeReference_nextNodeSubscriptsDotNetImpl(long impl, int* stringLen);

        internal override unsafe short* NodeReference_nextNodeSubscriptsDotNetImpl(long impl, int* stringLen)
        {
            return isc_globals_NodeReference_nextNodeSubscriptsDotNetImpl(impl, stringLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe short* isc_globals_NodeReference_previousNodeSubscriptsDotNetImpl(long impl, int* stringLen);

        internal override unsafe short* NodeReference_previousNodeSubscriptsDotNetImpl(long impl, int* stringLen)
        {
            return isc_globals_NodeReference_previousNodeSubscriptsDotNetImpl(impl, stringLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern int isc_globals_NodeReference_dataDotNetImpl(long impl);

        /// <summary>
        /// Returns a bare int that this wrapper does not interpret.
        /// </summary>
        internal override int NodeReference_dataDotNetImpl(long impl)
        {
            return isc_globals_NodeReference_dataDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_acquireLockDotNetImpl(long impl, int options, int timeout);

        /// <summary>
        /// The call is synchronous, so the managed thread waits until the native function returns.
        /// Any timeout is handled in native code using the timeout argument, because nothing here
        /// limits the wait.
        /// </summary>
        internal override void NodeReference_acquireLockDotNetImpl(long impl, int options, int timeout)
        {
            isc_globals_NodeReference_acquireLockDotNetImpl(impl, options, timeout);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_releaseLockDotNetImpl(long impl, int options);

        /// <summary>
        /// The options value is passed on as given, with no check that it matches the one used when
        /// the lock was acquired.
        /// </summary>
        internal override void NodeReference_releaseLockDotNetImpl(long impl, int options)
        {
            isc_globals_NodeReference_releaseLockDotNetImpl(impl, options);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_PrivateNodeReference_initDotNetImpl(long impl);

        /// <summary>
        /// Unlike the NodeReference init calls, this one returns nothing and works on a handle that
        /// already exists.
        /// </summary>
        internal override void PrivateNodeReference_initDotNetImpl(long impl)
        {
            isc_globals_PrivateNodeReference_initDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_PrivateNodeReference_mergeGlobalsDirectoryDotNetImpl(long impl, short* namespc, int namespcLength);

        /// <summary>
        /// The namespace name follows the usual pointer-plus-length convention. impl must already
        /// be a valid handle.
        /// </summary>
        internal override unsafe void PrivateNodeReference_mergeGlobalsDirectoryDotNetImpl(long impl, short* namespc, int namespcLength)
        {
            isc_globals_PrivateNodeReference_mergeGlobalsDirectoryDotNetImpl(impl, namespc, namespcLength);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_unlockCriticalSectionDotNetImpl();

        /// <summary>
        /// Takes no handle at all, so what it unlocks is determined entirely by native state, not
        /// by any object on this side.
        /// </summary>
        internal override void NodeReference_unlockCriticalSectionDotNetImpl()
        {
            isc_globals_NodeReference_unlockCriticalSectionDotNetImpl();
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe long isc_globals_NodeReference_setNextSubNodeBytesDotNetImpl(long impl, byte* b, int len);

        /// <summary>
        /// Returns a long after sending a byte buffer of len bytes. The caller decides what that
        /// long means.
        /// </summary>
        internal override unsafe long NodeReference_setNextSubNodeBytesDotNetImpl(long impl, byte* b, int len)
        {
            return isc_globals_NodeReference_setNextSubNodeBytesDotNetImpl(impl, b, len);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_NodeReference_initClassNodeReferenceDotNetImpl(long impl, short* className, int classNameLength);

        /// <summary>
        /// Shares its extern name with the earlier declaration that returns long. C# accepts the
        /// pair as overloads because their parameter lists differ, and with no EntryPoint set both
        /// bind to the same exported symbol.
        /// </summary>
        internal override unsafe void NodeReference_initClassNodeReferenceDotNetImpl(long impl, short* className, int classNameLength)
        {
            isc_globals_NodeReference_initClassNodeReferenceDotNetImpl(impl, className, classNameLength);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe short* isc_globals_NodeReference_getNameDotNetImpl(long impl, int* nameLen);

        /// <summary>
        /// Returns the node's name as a short pointer plus a length, under the same rules as the
        /// other string getters.
        /// </summary>
        internal override unsafe short* NodeReference_getNameDotNetImpl(long impl, int* nameLen)
        {
            return isc_globals_NodeReference_getNameDotNetImpl(impl, nameLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_NodeReference_setECPModeDotNetImpl(long impl, int mode, int rangeSize);

        /// <summary>
        /// mode and rangeSize are passed on without interpretation or range checks.
        /// </summary>
        internal override void NodeReference_setECPModeDotNetImpl(long impl, int mode, int rangeSize)
        {
            isc_globals_NodeReference_setECPModeDotNetImpl(impl, mode, rangeSize);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_Connection_initDotNetImpl();

        /// <summary>
        /// Returns a connection handle that Connection_connectDotNetImpl and the other Connection
        /// members then take as impl.
        /// </summary>
        internal override long Connection_initDotNetImpl()
        {
            return isc_globals_Connection_initDotNetImpl();
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_Connection_connectDotNetImpl(long impl, IntPtr exceptionDispatcher, short* Namespace, int namespaceLen, short* user, int userLen, short* password, int passwordLen);

        /// <summary>
        /// The wrapper keeps no reference to exceptionDispatcher; it only passes the IntPtr on.
        /// Keeping whatever it points to alive and valid is up to the caller. Namespace, user and
        /// password each arrive as a pointer-plus-length pair that is neither copied nor changed
        /// here.
        /// </summary>
        internal override unsafe void Connection_connectDotNetImpl(long impl, IntPtr exceptionDispatcher, short* Namespace, int namespaceLen, short* user, int userLen, short* password, int passwordLen)
        {
            isc_globals_Connection_connectDotNetImpl(impl, exceptionDispatcher, Namespace, namespaceLen, user, userLen, password, passwordLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_Connection_closeDotNetImpl(long impl);

        internal override void Connection_closeDotNetImpl(long impl)
        {
            // Like the node-reference close, this leaves no trace on the managed side, so the
            // caller must stop using the handle.
            isc_globals_Connection_closeDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_Connection_setNamespaceDotNetImpl(long impl, short* ns, int nsLen);

        internal override unsafe void Connection_setNamespaceDotNetImpl(long impl, short* ns, int nsLen)
        {
            isc_globals_Connection_setNamespaceDotNetImpl(impl, ns, nsLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_Connection_releaseAllLocksDotNetImpl(long impl);

        internal override void Connection_releaseAllLocksDotNetImpl(long impl)
        {
            isc_globals_Connection_releaseAllLocksDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_Connection_startTransactionDotNetImpl(long impl);

        internal override void Connection_startTransactionDotNetImpl(long impl)
        {
            // The start, commit, rollback and transaction-level calls act only through the
            // connection handle. Their effects are held in native state, not in this class.
            isc_globals_Connection_startTransactionDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_Connection_commitDotNetImpl(long impl);

        internal override void Connection_commitDotNetImpl(long impl)
        {
            isc_globals_Connection_commitDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_Connection_rollbackDotNetImpl(long impl);

        internal override void Connection_rollbackDotNetImpl(long impl)
        {
            isc_globals_Connection_rollbackDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_Connection_rollbackLevelsDotNetImpl(long impl, int levelCount);

        internal override void Connection_rollbackLevelsDotNetImpl(long impl, int levelCount)
        {
            // levelCount is passed unchecked, so values of zero or below reach native code
            // unchanged.
            isc_globals_Connection_rollbackLevelsDotNetImpl(impl, levelCount);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern int isc_globals_Connection_transactionLevelDotNetImpl(long impl);

        internal override int Connection_transactionLevelDotNetImpl(long impl)
        {
            return isc_globals_Connection_transactionLevelDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_Connection_getCurrentThreadId();

        /// <summary>
        /// Takes no handle and returns a long. Whatever the native library reports for the calling
        /// thread is passed back untouched.
        /// </summary>
        internal override long Connection_getCurrentThreadId()
        {
            return isc_globals_Connection_getCurrentThreadId();
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_Connection_setGlobalsHomeDotNetImpl(char* globalsHome);

        /// <summary>
        /// This is the only string parameter in the mdsdotnett bindings passed as char* with no
        /// length next to it. The native side receives only the pointer.
        /// </summary>
        internal override unsafe void Connection_setGlobalsHomeDotNetImpl(char* globalsHome)
        {
            isc_globals_Connection_setGlobalsHomeDotNetImpl(globalsHome);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe long isc_globals_Connection_callFunctionDotNetImpl(long impl, int returnOption, short* functionName, int functionNameLength, short* routineName, int routineNameLength, short** argv, int argc, byte* argTypes, int* argLengths, int* returnLength, int* returnType, double* returnDouble);

        internal override unsafe long Connection_callFunctionDotNetImpl(long impl, int returnOption, short* functionName, int functionNameLength, short* routineName, int routineNameLength, short** argv, int argc, byte* argTypes, int* argLengths, int* returnLength, int* returnType, double* returnDouble)
        {
            // argv, argTypes and argLengths are raw arrays passed alongside argc. None of them is
            // checked here, so their sizes must agree before the call. The long result comes with
            // returnLength, returnType and returnDouble written through pointers.
            return isc_globals_Connection_callFunctionDotNetImpl(impl, returnOption, functionName, functionNameLength, routineName, routineNameLength, argv, argc, argTypes, argLengths, returnLength, returnType, returnDouble);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe long isc_globals_Connection_callClassMethodDotNetImpl(long impl, int returnOption, short* className, int classNameLength, short* methodName, int methodNameLength, short** argv, int argc, byte* argTypes, int* argLengths, int* returnLength, int* returnType, double* returnDouble);

        internal override unsafe long Connection_callClassMethodDotNetImpl(long impl, int returnOption, short* className, int classNameLength, short* methodName, int methodNameLength, short** argv, int argc, byte* argTypes, int* argLengths, int* returnLength, int* returnType, double* returnDouble)
        {
            // Has the same argument layout as callFunction, with a class name and a method name in
            // place of the function and routine names.
            return isc_globals_Connection_callClassMethodDotNetImpl(impl, returnOption, className, classNameLength, methodName, methodNameLength, argv, argc, argTypes, argLengths, returnLength, returnType, returnDouble);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_Connection_callProcedureDotNetImpl(long impl, short* procedureName, int procedureNameLength, short* routineName, int routineNameLength, short** argv, int argc, byte* argTypes, int* argLengths);

        internal override unsafe void Connection_callProcedureDotNetImpl(long impl, short* procedureName, int procedureNameLength, short* routineName, int routineNameLength, short** argv, int argc, byte* argTypes, int* argLengths)
        {
            // Takes the same argument arrays as callFunction but no return option and no output
            // pointers, so only side effects come back.
            isc_globals_Connection_callProcedureDotNetImpl(impl, procedureName, procedureNameLength, routineName, routineNameLength, argv, argc, argTypes, argLengths);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe short* isc_globals_Connection_callCOSFunctionDotNetImpl(long impl, short* functionName, int functionNameLength, short* routineName, int routineNameLength, short** argv, int argc, int* returnLength);

        internal override unsafe short* Connection_callCOSFunctionDotNetImpl(long impl, short* functionName, int functionNameLength, short* routineName, int routineNameLength, short** argv, int argc, int* returnLength)
        {
            // Receives argv and argc but no type or length arrays, so each argument is described
            // only by its pointer. The result is a string pointer whose length goes to
            // returnLength.
            return isc_globals_Connection_callCOSFunctionDotNetImpl(impl, functionName, functionNameLength, routineName, routineNameLength, argv, argc, returnLength);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_Connection_callCOSProcedureDotNetImpl(long impl, short* procedureName, int procedureNameLength, short* routineName, int routineNameLength, short** argv, int argc);

        internal override unsafe void Connection_callCOSProcedureDotNetImpl(long impl, short* procedureName, int procedureNameLength, short* routineName, int routineNameLength, short** argv, int argc)
        {
            // Like the function form but with no result, so all that crosses back is whether the
            // native call returns.
            isc_globals_Connection_callCOSProcedureDotNetImpl(impl, procedureName, procedureNameLength, routineName, routineNameLength, argv, argc);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe short* isc_globals_Connection_getProductVersionDotNetImpl(long impl, int* stringLen);

        internal override unsafe short* Connection_getProductVersionDotNetImpl(long impl, int* stringLen)
        {
            // Returns the version text as a pointer plus a length written to stringLen, following
            // the string-getter pattern.
            return isc_globals_Connection_getProductVersionDotNetImpl(impl, stringLen);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_ValueList_initDotNetImpl();

        internal override long ValueList_initDotNetImpl()
        {
            return isc_globals_ValueList_initDotNetImpl();
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_ValueList_initBufsizeDotNetImpl(int bufsize);

        internal override long ValueList_initBufsizeDotNetImpl(int bufsize)
        {
            // bufsize goes to native code without a check, so zero or negative sizes are not
            // rejected here.
            return isc_globals_ValueList_initBufsizeDotNetImpl(bufsize);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_ValueList_initSessionDotNetImpl(long sessionHandle);

        internal override long ValueList_initSessionDotNetImpl(long sessionHandle)
        {
            // The session-bound init variants take sessionHandle from an earlier call, and one of
            // them also takes a buffer size.
            return isc_globals_ValueList_initSessionDotNetImpl(sessionHandle);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_ValueList_initSessionBufsizeDotNetImpl(long sessionHandle, int bufsize);

        internal override long ValueList_initSessionBufsizeDotNetImpl(long sessionHandle, int bufsize)
        {
            return isc_globals_ValueList_initSessionBufsizeDotNetImpl(sessionHandle, bufsize);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_ValueList_appendStringDotNetImpl(long impl, short* val, int len);

        internal override unsafe void ValueList_appendStringDotNetImpl(long impl, short* val, int len)
        {
            // Each append call sends one typed value. Which type is sent is decided by the export
            // called, as with the node-reference setters.
            isc_globals_ValueList_appendStringDotNetImpl(impl, val, len);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_ValueList_appendIntDotNetImpl(long impl, int val);

        internal override void ValueList_appendIntDotNetImpl(long impl, int val)
        {
            isc_globals_ValueList_appendIntDotNetImpl(impl, val);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_ValueList_appendLongDotNetImpl(long impl, long val);

        internal override void ValueList_appendLongDotNetImpl(long impl, long val)
        {
            isc_globals_ValueList_appendLongDotNetImpl(impl, val);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_ValueList_appendDoubleDotNetImpl(long impl, double val);

        internal override void ValueList_appendDoubleDotNetImpl(long impl, double val)
        {
            isc_globals_ValueList_appendDoubleDotNetImpl(impl, val);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_ValueList_appendDecimalDotNetImpl(long impl, long unscaledValue, int scale);

        internal override void ValueList_appendDecimalDotNetImpl(long impl, long unscaledValue, int scale)
        {
            // The decimal crosses as an unscaled long and an int scale, in the form the parameter
            // names describe. For example, 12.34 would travel as 1234 with scale 2.
            isc_globals_ValueList_appendDecimalDotNetImpl(impl, unscaledValue, scale);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe void isc_globals_ValueList_appendBytesDotNetImpl(long impl, byte* val, int len);

        internal override unsafe void ValueList_appendBytesDotNetImpl(long impl, byte* val, int len)
        {
            isc_globals_ValueList_appendBytesDotNetImpl(impl, val, len);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_ValueList_appendListDotNetImpl(long impl, long listImpl);

        internal override void ValueList_appendListDotNetImpl(long impl, long listImpl)
        {
            // listImpl is a second value-list handle. Like the other handle pairs it is just a
            // long, so the compiler cannot tell it apart from impl.
            isc_globals_ValueList_appendListDotNetImpl(impl, listImpl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_ValueList_appendNullDotNetImpl(long impl);

        internal override void ValueList_appendNullDotNetImpl(long impl)
        {
            isc_globals_ValueList_appendNullDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe short* isc_globals_ValueList_getNextStringDotNetImpl(long impl, int* len, bool* isUni);

        internal override unsafe short* ValueList_getNextStringDotNetImpl(long impl, int* len, bool* isUni)
        {
            // isUni is a raw bool pointer, so it points to a 1-byte .NET bool and is not
            // marshalled. This differs from the 4-byte BOOL used for bool return values and bool
            // parameters passed by value.
            return isc_globals_ValueList_getNextStringDotNetImpl(impl, len, isUni);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern int isc_globals_ValueList_getNextIntDotNetImpl(long impl);

        internal override int ValueList_getNextIntDotNetImpl(long impl)
        {
            // The getNext calls read from a position kept by the native list. Calling them out of
            // order, or after skipNext or resetToFirst, changes which element they return.
            return isc_globals_ValueList_getNextIntDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_ValueList_getNextLongDotNetImpl(long impl);

        internal override long ValueList_getNextLongDotNetImpl(long impl)
        {
            return isc_globals_ValueList_getNextLongDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern double isc_globals_ValueList_getNextDoubleDotNetImpl(long impl);

        internal override double ValueList_getNextDoubleDotNetImpl(long impl)
        {
            return isc_globals_ValueList_getNextDoubleDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe char* isc_globals_ValueList_getNextDecimalDotNetImpl(long impl, int* lenOrScale, long* unscaledValue);

        internal override unsafe char* ValueList_getNextDecimalDotNetImpl(long impl, int* lenOrScale, long* unscaledValue)
        {
            // Returns a char pointer while filling lenOrScale and unscaledValue. As its name
            // suggests, lenOrScale holds either a length or a scale; this wrapper passes it
            // through without interpreting it.
            return isc_globals_ValueList_getNextDecimalDotNetImpl(impl, lenOrScale, unscaledValue);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe byte* isc_globals_ValueList_getNextBytesDotNetImpl(long impl, int* len);

        internal override unsafe byte* ValueList_getNextBytesDotNetImpl(long impl, int* len)
        {
            return isc_globals_ValueList_getNextBytesDotNetImpl(impl, len);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern long isc_globals_ValueList_getNextListDotNetImpl(long impl);

        internal override long ValueList_getNextListDotNetImpl(long impl)
        {
            return isc_globals_ValueList_getNextListDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern bool isc_globals_ValueList_getNextListReuseDotNetImpl(long impl, long reuseListImpl);

        internal override bool ValueList_getNextListReuseDotNetImpl(long impl, long reuseListImpl)
        {
            // Fills an existing list handle instead of returning a new one. The bool result is
            // marshalled as a 4-byte BOOL.
            return isc_globals_ValueList_getNextListReuseDotNetImpl(impl, reuseListImpl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern unsafe long isc_globals_ValueList_getNextObjectDotNetImpl(long impl, bool returnBytes, int* retLen, int* typeCode, double* doubleVal);

        internal override unsafe long ValueList_getNextObjectDotNetImpl(long impl, bool returnBytes, int* retLen, int* typeCode, double* doubleVal)
        {
            // returnBytes is a bool passed by value, so it is marshalled as a 4-byte BOOL. Like
            // getObject on node references, the long result comes with retLen, typeCode and
            // doubleVal.
            return isc_globals_ValueList_getNextObjectDotNetImpl(impl, returnBytes, retLen, typeCode, doubleVal);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_ValueList_skipNextDotNetImpl(long impl, int count);

        internal override void ValueList_skipNextDotNetImpl(long impl, int count)
        {
            // count is passed unchecked, so zero, negative or too-large values go straight to the
            // native function.
            isc_globals_ValueList_skipNextDotNetImpl(impl, count);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_ValueList_resetToFirstDotNetImpl(long impl);

        internal override void ValueList_resetToFirstDotNetImpl(long impl)
        {
            isc_globals_ValueList_resetToFirstDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern int isc_globals_ValueList_lengthDotNetImpl(long impl);

        internal override int ValueList_lengthDotNetImpl(long impl)
        {
            return isc_globals_ValueList_lengthDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_ValueList_clearDotNetImpl(long impl);

        internal override void ValueList_clearDotNetImpl(long impl)
        {
            // clear and close have the same shape. Only close is followed by no further use of the
            // handle, since nothing here tracks which one was called.
            isc_globals_ValueList_clearDotNetImpl(impl);
        }

        [DllImport("mdsdotnett.dll")]
        private static extern void isc_globals_ValueList_closeDotNetImpl(long impl);

        internal override void ValueList_closeDotNetImpl(long impl)
        {
            isc_globals_ValueList_closeDotNetImpl(impl);
        }

        [DllImport("lcbdotnett.dll")]
        private static extern unsafe void isc_globals_SingleProcessStream_writeDotNetImpl(long impl, char* buffer, int length);

        /// <summary>
        /// This binding uses lcbdotnett.dll and passes a char buffer, so each element is a 2-byte
        /// UTF-16 char with no marshalling. The caller keeps the buffer fixed for the call.
        /// </summary>
        internal override unsafe void SingleProcessStream_writeDotNetImpl(long impl, char* buffer, int length)
        {
            isc_globals_SingleProcessStream_writeDotNetImpl(impl, buffer, length);
        }

        [DllImport("lcbdotnett.dll")]
        private static extern unsafe int isc_globals_SingleProcessStream_readDotNetImpl(long impl, char* buffer, int length);

        /// <summary>
        /// Fills the caller's buffer of the given length and returns an int that is passed back
        /// without inspection.
        /// </summary>
        internal override unsafe int SingleProcessStream_readDotNetImpl(long impl, char* buffer, int length)
        {
            return isc_globals_SingleProcessStream_readDotNetImpl(impl, buffer, length);
        }

        [DllImport("lcbdotnett.dll")]
        private static extern unsafe long isc_globals_SingleProcessSocket_connectDotNetImpl(IntPtr exceptionDispatcher, short* namespc, int namespcLength, short* user, int userLength, short* password, int passwordLength, short* exeName, int exeNameLength);

        internal override unsafe long SingleProcessSocket_connectDotNetImpl(IntPtr exceptionDispatcher, short* namespc, int namespcLength, short* user, int userLength, short* password, int passwordLength, short* exeName, int exeNameLength)
        {
            // Unlike Connection_connectDotNetImpl, this call takes no existing handle. It returns
            // a long handle, with the dispatcher placed first and an exeName pair after the
            // credentials.
            return isc_globals_SingleProcessSocket_connectDotNetImpl(exceptionDispatcher, namespc, namespcLength, user, userLength, password, passwordLength, exeName, exeNameLength);
        }

        [DllImport("lcbdotnett.dll")]
        private static extern void isc_globals_SingleProcessSocket_disconnectDotNetImpl(IntPtr exceptionDispatcher, long impl);

        internal override void SingleProcessSocket_disconnectDotNetImpl(IntPtr exceptionDispatcher, long impl)
        {
            // Puts exceptionDispatcher before impl, which is the reverse of the connection calls.
            // Since binding is by position, the order must match the lcbdotnett.dll export
            // exactly.
            isc_globals_SingleProcessSocket_disconnectDotNetImpl(exceptionDispatcher, impl);
        }
    }
}
