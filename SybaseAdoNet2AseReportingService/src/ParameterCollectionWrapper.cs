using System.Collections;
using System.Data;
using Microsoft.ReportingServices.DataProcessing;
using IDataParameter = Microsoft.ReportingServices.DataProcessing.IDataParameter;
using IDataParameterCollection = Microsoft.ReportingServices.DataProcessing.IDataParameterCollection;
namespace Sybase.AdoNet2.AseReportingServices
{
    /// <summary>
    /// Wraps an IDataParameterCollection and implements IDataParameterCollection.
    /// </summary>
    internal class ParameterCollectionWrapper : IDataParameterCollection
    {
        private System.Data.IDataParameterCollection m_ParameterCollection;

        private ArrayList m_ArrayListParameterWrapper;

        public ParameterCollectionWrapper(System.Data.IDataParameterCollection parameterCollection)
        {
            m_ParameterCollection = parameterCollection;
            m_ArrayListParameterWrapper = new ArrayList();
        }

        #region IDataParameterCollection Implementation
        /// <summary>
        /// Adds the specified IDataParameter object to the IDataParameterCollection.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public int Add(IDataParameter parameter)
        {
            ParameterWrapper param = (ParameterWrapper)parameter;
            int i = m_ParameterCollection.Add(param.Parameter);

            // cache the ParameterWrapper we return the same wrapper for the same parameter
            // later when client calls current on the enumerator
            m_ArrayListParameterWrapper.Add(parameter);

            return i;
        }

        /// <summary>
        /// Returns an IEnumerator that can be used to iterate through the collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator GetEnumerator()
        {
            return new ParameterEnumerator(m_ArrayListParameterWrapper.GetEnumerator());
        }
        #endregion

        /// <summary>
        /// Wraps a IEnumerator for a collection of IDataParameter.
        /// </summary>
        private sealed class ParameterEnumerator : IEnumerator
        {
            private IEnumerator m_Enumerator;

            internal ParameterEnumerator(IEnumerator enumerator)
            {
                m_Enumerator = enumerator;
            }

            #region IEnumerator implementation
            /// <summary>
            /// Advances the enumerator to the next element of the collection.
            /// </summary>
            /// <returns></returns>
            public bool MoveNext()
            {
                return m_Enumerator.MoveNext();
            }


            /// <summary>
            /// Set the enumerator to its initial position, which is before the first element
            /// in the collection.
            /// </summary>
            public void Reset()
            {
                m_Enumerator.Reset();
            }


            /// <summary>
            /// Gets the current element in the collection.
            /// </summary>
            public ParameterWrapper Current
            {
                get
                {
                    return (ParameterWrapper)m_Enumerator.Current;
                }
            }


            /// <summary>
            /// Gets the current element in the collection.
            /// </summary>
            object System.Collections.IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            #endregion
        }
    }
}
