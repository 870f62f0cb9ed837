/*
 * Where the license manager listens: Host and Port, kept under HKLM\SOFTWARE\RalreTra\LicenseManager.
 * The constructor loads them (localhost and DefaultPort when unset) and Save writes them back.
 * The connection GetConnection hands out belongs to this config and is closed with it.
 */
using System;
using Microsoft.Win32;

namespace RalreTra.Engine.Registration
{
    public class LicenseManagerConfig : IDisposable
    {
        private const string KeyName = @"SOFTWARE\RalreTra\LicenseManager";
        private const int DefaultPort = 8811;

        private LicenseServerProxy m_connection;

        public LicenseManagerConfig()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyName))
            {
                Host = key == null ? "localhost" : (string)key.GetValue("Host", "localhost");
                Port = key == null ? DefaultPort : (int)key.GetValue("Port", DefaultPort);
            }
        }

        public string Host { get; set; }

        public int Port { get; set; }

        public void Save()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(KeyName))
            {
                key.SetValue("Host", Host, RegistryValueKind.String);
                key.SetValue("Port", Port, RegistryValueKind.DWord);
            }
        }

        public LicenseServerProxy GetConnection()
        {
            m_connection = new LicenseServerProxy(Host, Port);
            return m_connection;
        }

        public void Dispose()
        {
            if (m_connection != null)
            {
                m_connection.Close();
            }
        }
    }
}
