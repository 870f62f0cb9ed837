/*
 * A connection to the license manager over TCP. GetState connects to the configured host and port
 * on first use and returns the next state line the license manager sends; a refused connection or
 * no answer throws.
 */
using System.IO;
using System.Net.Sockets;

namespace RalreTra.Engine.Registration
{
    public class LicenseServerProxy
    {
        private string m_host;
        private int m_port;
        private TcpClient m_client;
        private StreamReader m_reader;

        internal LicenseServerProxy(string host, int port)
        {
            m_host = host;
            m_port = port;
        }

        public string GetState()
        {
            if (m_reader == null)
            {
                m_client = new TcpClient();
                m_client.ReceiveTimeout = 10000;
                m_client.Connect(m_host, m_port);
                m_reader = new StreamReader(m_client.GetStream());
            }
            string state = m_reader.ReadLine();
            if (state == null)
            {
                throw new IOException(string.Format("The license manager at {0}:{1} closed the connection without an answer", m_host, m_port));
            }
            return state;
        }

        internal void Close()
        {
            if (m_client != null)
            {
                m_client.Close();
            }
        }
    }
}
