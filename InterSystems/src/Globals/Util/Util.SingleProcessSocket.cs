/*
 * Opens and closes an in-process connection through native methods and hands the native handle to
 * SingleProcessStream. The constructor marshals namespace, user, password and executable name as
 * UTF-16 strings, registers a callback that routes native errors to Connection.DispatchExceptions
 * and stores the returned handle. Close disconnects once and clears the connected flag.
 */
namespace InterSystems.Globals.Util {
using System;
using System.Runtime;
using System.Runtime.InteropServices;


/// <summary> SingleProcessSocket is an implementation of Socket which is used to route bytes
/// through a SingleProcessStream.  In the place of sockets, a single persistent
/// Cache' executable is used in-process to service the sessions provided by this class.
/// 
/// </summary>
/// <seealso cref="SingleProcessStream">
/// </seealso>
sealed internal class SingleProcessSocket {

    // Marshalling back reference back to managed code from native client.

    unsafe private delegate void ExceptionDispatcher(int which,
                                                     short *msg,
                                                     int msgLen,
                                                     int errorCode);

    // Here is the class discovery for our native methods.
    static internal MethodWrapper  __implMethods;

    // This points to a native Stream object.
    private long                   __impl;

    /// <summary>
    /// Set only after the native connect returns, so a failed connect leaves it false.
    /// </summary>
    private bool                   __isConnected = false;

    /// <summary>
    /// Kept in a field so the delegate stays reachable while native code holds the function pointer
    /// made from it; a collected delegate would leave that pointer invalid.
    /// </summary>
    private ExceptionDispatcher    __exceptionDispatcher;

    /// <summary>
    /// Connects to the in-process Cache' server.
    /// </summary>
    unsafe public SingleProcessSocket(string namespc, string user, string password, string exeName) {
        IntPtr namespcPtr = IntPtr.Zero, userPtr = IntPtr.Zero, passwordPtr = IntPtr.Zero, exeNamePtr = IntPtr.Zero;
        try {
            // Defaults: a null or empty namespace becomes User, and other null strings become
            // empty, so every pointer below refers to a valid string.
            if ((namespc == null) || (namespc.Length == 0)) namespc = "User";
            if (user == null) user = "";
            if (password == null) password = "";
            if (exeName == null) exeName = "";
            namespcPtr = Marshal.StringToHGlobalUni(namespc);
            userPtr = Marshal.StringToHGlobalUni(user);
            passwordPtr = Marshal.StringToHGlobalUni(password);
            exeNamePtr = Marshal.StringToHGlobalUni(exeName);
            __exceptionDispatcher = new ExceptionDispatcher(Connection.DispatchExceptions);
            // Lengths are passed in characters, matching the UTF-16 strings allocated above.
            this.__impl = SingleProcessSocket.__implMethods.SingleProcessSocket_connectDotNetImpl(
                Marshal.GetFunctionPointerForDelegate(__exceptionDispatcher),
                (short *)namespcPtr, namespc.Length,
                (short *)userPtr, user.Length,
                (short *)passwordPtr, password.Length,
                (short *)exeNamePtr, exeName.Length);
            __isConnected = true;
        } catch (AccessViolationException) {
            if (ConnectionContext.GetOption(ConnectionContext.THREADING_MODEL) == ConnectionContext.THREADING_MODEL_THREAD_SPECIFIC) {
                throw new GlobalsException("Cannot connect. Thread-specific Connection requires Windows Vista or later.");
            } else {
                throw new GlobalsException("Internal error encountered while attempting to connect.");
            }
        } finally {
            // Each unmanaged string is freed whether connecting succeeded or failed; the zero
            // checks skip any string that was not yet allocated when an exception was thrown.
            if (namespcPtr != IntPtr.Zero) Marshal.FreeHGlobal(namespcPtr);
            if (userPtr != IntPtr.Zero) Marshal.FreeHGlobal(userPtr);
            if (passwordPtr != IntPtr.Zero) Marshal.FreeHGlobal(passwordPtr);
            if (exeNamePtr != IntPtr.Zero) Marshal.FreeHGlobal(exeNamePtr);
        }
    }

    /// <summary>
    /// Disconnects if connected and marks the socket as closed.
    /// </summary>
    public void Close()
    {
        // The native disconnect runs only while connected, and the flag is cleared regardless, so
        // a second Close makes no native call.
        if (__isConnected)
        SingleProcessSocket.__implMethods.SingleProcessSocket_disconnectDotNetImpl(
            Marshal.GetFunctionPointerForDelegate(__exceptionDispatcher),
            this.__impl);
        __isConnected = false;
    }

    /// <summary>
    /// Indicator as to whether or not the underlying stream is still connected.
    /// </summary>
    public bool IsConnected {
        get {
            return __isConnected;
        }
    }

    /// <summary>
    /// Returns the native connection handle.
    /// </summary>
    /// <returns></returns>
    internal long GetConnectionHandle()
    {
        return __impl;
    }

}
}
