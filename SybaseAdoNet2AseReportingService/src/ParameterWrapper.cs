/*
 * Adapts a System.Data parameter to the Reporting Services IDataParameter interface, passing name
 * and value reads and writes straight through to the wrapped object and exposing that object for
 * the parameter collection.
 */
using System.Data;
using Microsoft.ReportingServices.DataProcessing;
using IDataParameter = Microsoft.ReportingServices.DataProcessing.IDataParameter;
namespace Sybase.AdoNet2.AseReportingServices
{
    /// <summary>
    /// Wraps an IDataParameter argument and implements IDataParameter.
    /// </summary>
    internal class ParameterWrapper : IDataParameter
    {
        /// <summary>
        /// The wrapper keeps no state of its own; each property reads and writes this object
        /// directly.
        /// </summary>
        private System.Data.IDataParameter m_Parameter;

        public ParameterWrapper(System.Data.IDataParameter parameter)
        {
            m_Parameter = parameter;
        }

        #region IDataParameter Implementation
        /// <summary>
        /// Gets the name of the IDataParameter.
        /// </summary>
        public string ParameterName
        {
            get
            {
                return m_Parameter.ParameterName;
            }

            set
            {
                m_Parameter.ParameterName = value;
            }
        }


        /// <summary>
        /// Gets the value of the parameter.
        /// </summary>
        public object Value
        {
            get
            {
                return m_Parameter.Value;
            }

            set
            {
                m_Parameter.Value = value;
            }
        }
        #endregion

        /// <summary>
        /// ParameterCollectionWrapper.Add casts its argument to this class and adds this object to
        /// the provider's collection, so parameters given to Add must come from
        /// CommandWrapper.CreateParameter.
        /// </summary>
        public System.Data.IDataParameter Parameter
        {
            get
            {
                return m_Parameter;
            }
        }
    }
}
