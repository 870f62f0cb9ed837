using System;
using System.Data;
using Microsoft.ReportingServices.DataProcessing;
using IDbCommand = Microsoft.ReportingServices.DataProcessing.IDbCommand;
using IDbTransaction = Microsoft.ReportingServices.DataProcessing.IDbTransaction;
using IDataParameter = Microsoft.ReportingServices.DataProcessing.IDataParameter;
using IDataParameterCollection = Microsoft.ReportingServices.DataProcessing.IDataParameterCollection;
using IDataReader = Microsoft.ReportingServices.DataProcessing.IDataReader;
using CommandType = Microsoft.ReportingServices.DataProcessing.CommandType;
using CommandBehavior = Microsoft.ReportingServices.DataProcessing.CommandBehavior;
namespace Sybase.AdoNet2.AseReportingServices
{
    /// <summary>
    /// Wraps an IDbCommand argument and implements IDbCommand.  Used to call
    /// different implementations of IDbCommand in a uniform manner.
    /// </summary>
    internal class CommandWrapper : IDbCommand, IDisposable
    {
        private System.Data.IDbCommand m_Command;

        private TransactionWrapper m_TransactionWrapper;

        // a cached wrapper for the Parameter Collection
        private IDataParameterCollection m_ParameterCollection;

        public CommandWrapper(System.Data.IDbCommand command)
        {
            m_Command = command;
        }

        #region IDbCommand implementation

        /// <summary>
        /// Sets the text command to execute against the data source.
        /// </summary>
        public string CommandText
        {
            get
            {
                return m_Command.CommandText;
            }

            set
            {
                m_Command.CommandText = value;
            }
        }


        /// <summary>
        /// Sets an integer value, indicating the wait time before terminating
        /// the attempt to execute a command and generating an error.
        /// </summary>
        public int CommandTimeout
        {
            get
            {
                return m_Command.CommandTimeout;
            }

            set
            {
                m_Command.CommandTimeout = value;
            }
        }


        /// <summary>
        /// Sets a value that indicates how a CommandText property is to be interpreted.
        /// </summary>
        public CommandType CommandType
        {
            get
            {
                return (CommandType)m_Command.CommandType;
            }

            set
            {
                m_Command.CommandType = (System.Data.CommandType)value;
            }
        }


        /// <summary>
        /// Gets the Parameter collection.
        /// </summary>
        public IDataParameterCollection Parameters
        {
            get
            {
                if (m_ParameterCollection == null)
                {
                    m_ParameterCollection = CreateParameterCollection();
                }

                return m_ParameterCollection;
            }
        }


        /// <summary>
        /// Sets the Transaction within which the command executes.
        ///
        /// Consumers of this interface should set a non-null value to
        /// indicate that the command participates in a transaction.
        /// </summary>
        public IDbTransaction Transaction
        {
            get
            {
                return m_TransactionWrapper;
            }

            set
            {
                m_TransactionWrapper = (TransactionWrapper)value;
                m_Command.Transaction = m_TransactionWrapper == null ? null : m_TransactionWrapper.Transaction;
            }
        }

        /// <summary>
        /// Cancels the execution of a command.
        /// </summary>
        public void Cancel()
        {
            if (m_Command != null &&
                m_Command.Connection != null &&
                m_Command.Connection.State != ConnectionState.Closed &&
                m_Command.Connection.State != ConnectionState.Broken)
            {
                m_Command.Cancel();
            }
        }

        /// <summary>
        /// Creates data parameter
        /// </summary>
        /// <returns></returns>
        public IDataParameter CreateParameter()
        {
            return new ParameterWrapper(m_Command.CreateParameter());
        }

        /// <summary>
        /// Dispose Objects.
        /// </summary>
        public void Dispose()
        {
            m_TransactionWrapper = null;
            m_ParameterCollection = null;
            m_Command.Dispose();
        }

        /// <summary>
        /// Sends the CommandText to the Connection and builds a IDataReader.
        /// </summary>
        /// <param name="behavior">One of the CommandBehavior values.</param>
        /// <returns>A new IDataReader object.</returns>
        public IDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new DataReaderWrapper(m_Command.ExecuteReader((System.Data.CommandBehavior)behavior));
        }

        #endregion

        /// <summary>
        /// Create a wrapper around the parameter collection.
        /// Contained parameters are also wrapped.
        /// </summary>
        /// <returns></returns>
        private IDataParameterCollection CreateParameterCollection()
        {
            return new ParameterCollectionWrapper(m_Command.Parameters);
        }
    }
}
