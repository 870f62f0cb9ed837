using System;
using System.Data;
using System.Data.Common;
using System.Text;
using Sybase.Data.AseClient;
using Microsoft.ReportingServices.DataProcessing;
using Microsoft.ReportingServices.Interfaces;
using IDbConnection = Microsoft.ReportingServices.DataProcessing.IDbConnection;
using IDbCommand = Microsoft.ReportingServices.DataProcessing.IDbCommand;
using IDbTransaction = Microsoft.ReportingServices.DataProcessing.IDbTransaction;

namespace Sybase.AdoNet2.AseReportingServices
{
    /// <summary>
    /// The data processing extionsion interface that wraps ASESqlConnection.
    /// </summary>
    public class SybaseClientConnectionWrapper : IDbConnectionExtension
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public SybaseClientConnectionWrapper()
        {
            m_AseConnection = new AseConnection();
        }

        #region IDbConnectionExtension implementation

        /// <summary>
        /// Sets the string used to open the connection.
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return AppendCredentials();
            }

            set
            {
                m_ConnectionString = value;
            }
        }


        /// <summary>
        /// Gets an integer value, indicating the number of seconds to wait while trying to establish a
        /// connection before a terminating the attempt and generating an error.
        ///
        /// It is possible that the extension will allow a consumer to set a connection timeout value
        /// via the connection string, in which case an extension can simply pass that value through
        /// to the underlying data provider.    Alternately, an extension can contain additional code to
        /// coerce the value.
        /// </summary>
        public int ConnectionTimeout
        {
            get
            {
                return m_AseConnection.ConnectionTimeout;
            }
        }


        /// <summary>
        /// Sets user name / password's impersonate for a connection.
        ///
        /// While this feature may not apply to every data source, any data extension that supports
        ///  this feature must be prepared to dispose of any identity/impersonation it allocated,
        /// such as a security token, in the implementation of IDisposable.Dispose.
        ///
        /// </summary>
        public string Impersonate
        {
            set
            {
                throw new NotSupportedException("Sybase ADO.NET provider does not support impresonation.");
            }
        }


        /// <summary>
        /// Gets or sets a Boolean value that specifies whether the IDbConnection was created using
        /// the "Trusted_Connection=Yes" keyword.
        ///
        /// Integrated security for a data source can be enabled in a connection string
        /// value such as Trusted_Connetion=Yes, while other data sources may use a different
        /// security mechanism.
        ///
        /// Data source extensions providers are free to ignore trusted connections,
        /// if it does not apply to the underlying data source.
        /// </summary>
        public bool IntegratedSecurity
        {
            get
            {
                return m_IntegratedSecurity;
            }

            set
            {
                if (value)
                {
                    throw new NotSupportedException("Sybase ADO.NET provider does not support integrated security.");
                }
            }
        }


        /// <summary>
        /// Gets the name of the IExtension.It may be exposed to application users in a
        /// design environment.
        /// </summary>
        public string LocalizedName
        {
            get
            {
                return m_LocalizedName;
            }
        }


        /// <summary>
        /// Sets password for a connection.
        ///
        /// While password for a connection is also part of connection string,
        /// In some a case, password is passed in separately.
        ///
        /// </summary>
        public string Password
        {
            set
            {
                m_Password = value;
            }
        }

        /// <summary>
        /// Sets user name for a connection.
        /// </summary>
        public string UserName
        {
            set
            {
                m_UserName = value;
            }
        }

        /// <summary>
        /// Begins a database transaction.
        /// </summary>
        /// <returns></returns>
        public IDbTransaction BeginTransaction()
        {
            return new TransactionWrapper(m_AseConnection.BeginTransaction());
        }


        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Close()
        {
            if (m_AseConnection != null && m_AseConnection.State != ConnectionState.Closed)
            {
                m_AseConnection.Close();
            }
        }


        /// <summary>
        /// Has the Connection create a command object.
        /// </summary>
        /// <returns>IDbCommand</returns>
        public IDbCommand CreateCommand()
        {
            return new CommandWrapper(m_AseConnection.CreateCommand());
        }


        /// <summary>
        /// Dispose Objects
        /// </summary>
        public void Dispose()
        {
            if (m_AseConnection != null)
            {
                m_AseConnection.Dispose();
                m_AseConnection = null;
            }
        }


        /// <summary>
        /// Opens Connection
        /// </summary>
        public void Open()
        {
            m_AseConnection.ConnectionString = this.ConnectionString;
            m_AseConnection.Open();
        }


        /// <summary>
        /// Provides configuration information to the extension.
        /// This method is usually used by Report Designer.
        /// </summary>
        /// <param name="configInfo"></param>
        public void SetConfiguration(string configInfo)
        {
        }


        #endregion

        /// <summary>
        /// Append user credentials to connection string value.
        /// </summary>
        /// <returns></returns>
        private string AppendCredentials()
        {
            if (m_ConnectionString == null)
            {
                return m_ConnectionString;
            }

            StringBuilder sb = new StringBuilder(m_ConnectionString);
            if (m_UserName != null)
            {
                if (!m_ConnectionString.Trim().EndsWith(";", StringComparison.Ordinal))
                {
                    sb.Append(";");
                }

                DbConnectionStringBuilder credentials = new DbConnectionStringBuilder();
                credentials["User id"] = m_UserName;
                credentials["Password"] = m_Password ?? string.Empty;
                sb.Append(credentials.ConnectionString);

                sb.Append(";");
            }

            return sb.ToString();
        }

        #region Fields

        private System.Data.IDbConnection m_AseConnection;
        /// <summary>
        /// The Connection String for Sybase Client.
        /// </summary>
        private string m_ConnectionString;
        /// <summary>
        /// The User Name
        /// </summary>
        private string m_UserName;
        /// <summary>
        /// The password for Sybase Server
        /// </summary>
        private string m_Password;

        private bool m_IntegratedSecurity;

        private string m_LocalizedName = "Sybase";

        #endregion
    }
}
