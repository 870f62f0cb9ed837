using System;
using System.Data;
using Microsoft.ReportingServices.DataProcessing;
using IDataReader = Microsoft.ReportingServices.DataProcessing.IDataReader;
namespace Sybase.AdoNet2.AseReportingServices
{
    /// <summary>
    /// Wraps an IDataReader argument and implements IDataReader.  Used to call
    /// different implementations of IDataReader in a uniform manner.
    /// </summary>
    internal class DataReaderWrapper : IDataReader
    {
        private System.Data.IDataReader m_DataReader;

        public DataReaderWrapper(System.Data.IDataReader dataReader)
        {
            m_DataReader = dataReader;
        }

        #region IDataReader implementation

        /// <summary>
        /// Gets the number of columns in the current row.
        /// </summary>
        public int FieldCount
        {
            get
            {
                return m_DataReader.FieldCount;
            }
        }


        /// <summary>
        /// Dispose Objects.
        /// </summary>
        public void Dispose()
        {
            m_DataReader.Dispose();
        }


        /// <summary>
        /// Gets Column Type at column index.
        /// </summary>
        /// <param name="fieldIndex"></param>
        /// <returns></returns>
        public Type GetFieldType(int fieldIndex)
        {
            return m_DataReader.GetFieldType(fieldIndex);
        }


        /// <summary>
        /// Gets the name for the filed to find.
        /// </summary>
        /// <param name="fieldIndex"></param>
        /// <returns></returns>
        public string GetName(int fieldIndex)
        {
            return m_DataReader.GetName(fieldIndex);
        }


        /// <summary>
        /// Return the index of the named filed.
        /// </summary>
        /// <param name="fieldName"></param>
        /// <returns></returns>
        public int GetOrdinal(string fieldName)
        {
            int fieldIndex = -1;
            if (fieldName != null)
            {
                try
                {
                    fieldIndex = m_DataReader.GetOrdinal(fieldName);
                }
                catch (IndexOutOfRangeException)
                {
                    // non-existing fieldName is OK, in such a case, return -1
                }
            }

            return fieldIndex;
        }


        /// <summary>
        /// Gets the data stored in a column.
        /// </summary>
        /// <param name="fieldIndex"></param>
        /// <returns></returns>
        public object GetValue(int fieldIndex)
        {
            return m_DataReader.GetValue(fieldIndex);
        }


        /// <summary>
        /// Advances the IDataReader to the next record.
        /// </summary>
        /// <returns></returns>
        public bool Read()
        {
            return m_DataReader.Read();
        }
        #endregion
    }
}
