/*
 * Opens an in-process connection using the namespace, user and password from the given connection
 * parameters, and exposes that connection as a Stream. The socket is built first because the
 * stream wraps it. Close shuts the socket and then the stream, and GetIsConnected reports the
 * socket's state.
 */
using System.IO;
using InterSystems.Data.CacheClient;

namespace InterSystems.Globals.Util
{
    internal class SingleProcessClient
    {
        SingleProcessStream __spcStream;
        SingleProcessSocket __spcClient;
        internal static MethodWrapper __implMethods = null;

        public SingleProcessClient(InterSystems.Data.CacheClient.ConnectionParameters connParams)
        {
            ConnectionContext.SetImplMethods();
            __spcClient = new SingleProcessSocket(connParams.Namespace, connParams.user, connParams.password, null);
            __spcStream = new SingleProcessStream(__spcClient);
        }

        public void Close()
        {
            __spcClient.Close();
            __spcStream.Close();
        }

        public Stream GetSingleProcessStream()
        {
            return __spcStream;
        }

        public bool GetIsConnected()
        {
            return __spcClient.IsConnected;
        }
    }
}
