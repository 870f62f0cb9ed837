// Stand-in for the IDE data designer's ADO.NET helpers (Microsoft.VisualStudio.Data.AdoDotNet) that 006 uses.
using System.Data;
using System.Data.Common;

namespace Microsoft.VisualStudio.Data.AdoDotNet
{
    public class AdoDotNetDataReader : DataReader
    {
        readonly IDataReader _reader;

        public AdoDotNetDataReader(IDataReader reader) { _reader = reader; }

        public override bool Read() { return _reader.Read(); }
        public override int ItemCount { get { return _reader.FieldCount; } }
        public override string GetItemName(int index) { return _reader.GetName(index); }
        public override object GetItem(string itemName) { return _reader[itemName]; }
        public override void Close() { _reader.Close(); }
    }

    public class AdoDotNetDataTableReader : AdoDotNetDataReader
    {
        public AdoDotNetDataTableReader(DataTable table) : base(table.CreateDataReader()) { }
    }

    /// <summary>Connection properties held as the provider's connection-string keys.</summary>
    public abstract class AdoDotNetConnectionProperties
    {
        readonly DbConnectionStringBuilder _builder = new DbConnectionStringBuilder();

        /// <summary>
        /// The provider name is ignored and the keys go into a generic DbConnectionStringBuilder,
        /// whereas the designer's class builds them with the connection-string builder of that
        /// provider's factory.
        /// </summary>
        protected AdoDotNetConnectionProperties(string providerInvariantName) { }

        protected AdoDotNetConnectionProperties(string providerInvariantName, string connectionString) { _builder.ConnectionString = connectionString; }

        public string ConnectionString { get { return _builder.ConnectionString; } set { _builder.ConnectionString = value; } }

        public object this[string propertyName]
        {
            get { object value; return _builder.TryGetValue(propertyName, out value) ? value : null; }
            set { _builder[propertyName] = value; }
        }

        public virtual void Reset(string propertyName) { _builder.Remove(propertyName); }

        public abstract string[] GetBasicProperties();

        public abstract bool IsComplete { get; }
    }

    public abstract class AdoDotNetObjectConceptMapper : DataSiteableObject
    {
        public abstract object MapValuesToConcept(string typeName, string conceptName, object[] values);
    }
}
