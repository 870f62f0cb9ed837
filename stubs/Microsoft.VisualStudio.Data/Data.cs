// Stand-in for the IDE data designer's core classes (Microsoft.VisualStudio.Data): only what the 006 provider
// derives from and calls. The host builds a DataConnection over a provider connection, creates the provider's
// classes and gives each its site; the public entry points call the provider's protected overrides.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Microsoft.VisualStudio.OLE.Interop;

namespace Microsoft.VisualStudio.Data
{
    public enum DataConnectionState { Closed, Open }

    public class DataConnectionSupport
    {
        public DataConnectionSupport(object providerObject) { ProviderObject = providerObject; }
        public object ProviderObject { get; private set; }
    }

    /// <summary>An open or closed connection of the designer over the provider's own connection object.</summary>
    public class DataConnection
    {
        readonly DbConnection _provider;
        readonly IDictionary<string, object> _registration;

        /// <param name="registration">static data-source information values the provider's registration supplies</param>
        public DataConnection(DbConnection providerObject, IDictionary<string, object> registration)
        {
            _provider = providerObject;
            _registration = registration;
            ConnectionSupport = new DataConnectionSupport(providerObject);
        }

        public DataConnectionSupport ConnectionSupport { get; private set; }
        public DataSourceInformation SourceInformation { get; set; }
        public DataObjectItemComparer ObjectItemComparer { get; set; }

        public DataConnectionState State
        {
            get { return _provider.State == ConnectionState.Open ? DataConnectionState.Open : DataConnectionState.Closed; }
        }

        public void Open()
        {
            if (_provider.State != ConnectionState.Open) _provider.Open();
        }

        public object GetLockedProviderObject()
        {
            Monitor.Enter(_provider);
            return _provider;
        }

        public void UnlockProviderObject() { Monitor.Exit(_provider); }

        internal object GetRegisteredValue(string name)
        {
            object value;
            return _registration != null && _registration.TryGetValue(name, out value) ? value : null;
        }
    }

    /// <summary>Base of the provider objects the host sites with a DataConnection.</summary>
    public abstract class DataSiteableObject : IObjectWithSite
    {
        protected DataConnection Connection { get; private set; }

        void IObjectWithSite.SetSite(object pUnkSite) { Connection = (DataConnection)pUnkSite; }

        void IObjectWithSite.GetSite(ref Guid riid, out IntPtr ppvSite) { throw new NotSupportedException(); }
    }

    public class DataSourceInformation : DataSiteableObject
    {
        readonly HashSet<string> _properties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Properties added by the provider come from RetrieveValue, others from the registration.</summary>
        public object this[string propertyName]
        {
            get { return _properties.Contains(propertyName) ? RetrieveValue(propertyName) : Connection.GetRegisteredValue(propertyName); }
        }

        protected DataConnectionSupport ConnectionSupport { get { return Connection.ConnectionSupport; } }

        protected void AddProperty(string propertyName) { _properties.Add(propertyName); }

        protected virtual object RetrieveValue(string propertyName) { return Connection.GetRegisteredValue(propertyName); }
    }

    public abstract class DataObjectEnumerator : DataSiteableObject
    {
        public abstract DataReader EnumerateObjects(string typeName, object[] items, object[] restrictions, string sort, object[] parameters);
    }

    /// <summary>Rows of items the designer reads from an enumeration.</summary>
    public abstract class DataReader
    {
        public abstract bool Read();
        public abstract int ItemCount { get; }
        public abstract string GetItemName(int index);
        public abstract object GetItem(string itemName);
        public abstract void Close();
    }

    public abstract class DataObjectItemComparer
    {
        public abstract int Compare(string typeName, object[] identifier, int identifierPart, object value);
    }

    public abstract class DataObjectIdentifierResolver
    {
        public object[] ExpandIdentifier(string typeName, object[] partialIdentifier) { return QuickExpandIdentifier(typeName, partialIdentifier); }

        public object[] ContractIdentifier(string typeName, object[] fullIdentifier) { return QuickContractIdentifier(typeName, fullIdentifier); }

        protected abstract object[] QuickExpandIdentifier(string typeName, object[] partialIdentifier);

        protected virtual object[] QuickContractIdentifier(string typeName, object[] fullIdentifier) { return fullIdentifier; }
    }

    public abstract class DataObjectIdentifierConverter
    {
        /// <summary>Joins the parts, quoted where the provider says so; leading parts left out (null) are skipped.</summary>
        public string ConvertToString(string typeName, object[] identifier)
        {
            return string.Join(".", identifier.SkipWhile(p => p == null).Select(p => FormatPart(typeName, p, true)));
        }

        public object[] ConvertToArray(string typeName, string identifier)
        {
            return SplitIntoParts(typeName, identifier).Select(p => UnformatPart(typeName, p)).ToArray();
        }

        protected abstract string[] SplitIntoParts(string typeName, string identifier);
        protected abstract object UnformatPart(string typeName, string identifierPart);
        protected abstract string FormatPart(string typeName, object identifierPart, bool withQuotes);
    }

    /// <summary>Builds a data-source reference: here a list of (type, identifier) nodes.</summary>
    public class DSRefBuilder : DataSiteableObject
    {
        public virtual void AppendToDSRef(object dsRef, string typeName, object[] identifier, object[] parameters)
        {
            ((ICollection<KeyValuePair<string, object[]>>)dsRef).Add(new KeyValuePair<string, object[]>(typeName, identifier));
        }
    }
}
