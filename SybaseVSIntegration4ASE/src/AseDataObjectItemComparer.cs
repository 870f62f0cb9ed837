/*
 * Compares one part of an object identifier with a value for the data connection, as strings under
 * the current culture. Parts and values that are not strings compare as null, so two nulls are
 * equal and null sorts before any string.
 */
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.OLE.Interop;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Sybase.VSIntegration4.ASE
{
internal class AseDataObjectItemComparer : DataObjectItemComparer, IObjectWithSite
    {
        #region Private Fields
        private Dictionary<string, bool> _caseSensitivities = new Dictionary<string, bool>();
        /// <summary>
        /// Case-sensitivity flag read through IsCaseSensitive; comparisons ignore case while it is
        /// false.
        /// </summary>
        private bool _isCaseSensitive;
        private bool _gotCaseSensitive;
        private DataConnection _connection;

        #endregion

        #region Constructor

        public AseDataObjectItemComparer()
        {
        }
        #endregion

        #region Private Properties

        private bool IsCaseSensitive
        {
            get
            {
                if (!_gotCaseSensitive)
                {

                    object providerObject = _connection.ConnectionSupport.ProviderObject;

                    _gotCaseSensitive = true;
                }
                return _isCaseSensitive;
            }
        }
        #endregion
        
        #region Method Overrides
        
        /// <summary>
        /// Returns negative, zero or positive as String.Compare does; zero is what the resolver
        /// checks when dropping a default catalog or schema. The identifierPart index must lie
        /// inside the identifier array.
        /// </summary>
        public override int Compare(string typeName, object[] identifier, int identifierPart, object value)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }
            string stringValue = value as string;
            if (!typeName.Equals("User", StringComparison.InvariantCultureIgnoreCase) && identifierPart == 0)
            {
                return String.Compare(identifier[0] as string, stringValue, !IsCaseSensitive,CultureInfo.CurrentCulture);
            }
            return String.Compare(identifier[identifierPart] as string, stringValue, !IsCaseSensitive, CultureInfo.CurrentCulture);
        }
        #endregion
        #region IObjectWithSite Members

        void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppvSite)
        {
            ppvSite = IntPtr.Zero;
            throw new NotImplementedException();
        }

        void IObjectWithSite.SetSite(object pUnkSite)
        {
            // The connection is kept from SetSite; a site that is not a DataConnection throws
            // InvalidCastException.
            _connection = (DataConnection)pUnkSite;
        }
        #endregion

    }
}
