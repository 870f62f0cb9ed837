using System.Data;
using Microsoft.ReportingServices.DataProcessing;
using IDbTransaction = Microsoft.ReportingServices.DataProcessing.IDbTransaction;
namespace Sybase.AdoNet2.AseReportingServices
{
    /// <summary>
    /// Wraps an IDbTransaction argument and implements IDbTransaction.  Used to call
    /// different implementations of IDbTransaction in a uniform manner.
    /// </summary>
    internal class TransactionWrapper : IDbTransaction
    {
        private System.Data.IDbTransaction m_Transaction;

        public TransactionWrapper(System.Data.IDbTransaction transaction)
        {
            m_Transaction = transaction;
        }
        #region IDbTransaction

        /// <summary>
        /// Commits the transaction.
        /// </summary>
        public void Commit()
        {
            if (m_Transaction.Connection != null &&
                m_Transaction.Connection.State != ConnectionState.Closed &&
                m_Transaction.Connection.State != ConnectionState.Broken)
            {
                m_Transaction.Commit();
            }
        }
        public void Dispose()
        {
            m_Transaction.Dispose();
        }


        /// <summary>
        /// Rolls back a transaction from a pending state.
        /// </summary>
        public void Rollback()
        {
            if (m_Transaction.Connection != null &&
                m_Transaction.Connection.State != ConnectionState.Closed &&
                m_Transaction.Connection.State != ConnectionState.Broken)
            {
                m_Transaction.Rollback();
            }
        }

        #endregion

        /// <summary>
        /// Gets an underlying Transaction.
        /// </summary>
        public System.Data.IDbTransaction Transaction
        {
            get
            {
                return m_Transaction;
            }
        }
    }
}
