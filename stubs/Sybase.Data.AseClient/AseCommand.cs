// Stand-in for the ASE ADO.NET client's command and parameters: the SQL goes to SQLite as written (nothing is translated); every failure is an AseException.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Each execute call builds a new SQLite command from CommandText, the timeout, the parameters
    /// and a transaction, and passes SQLite errors through Run. The transaction is the command's
    /// own, or else the connection's open one. ExecuteScalar reads the first column of the first
    /// row through the reader, so scalars get the same type mapping as reader values.
    /// </summary>
    public sealed class AseCommand : DbCommand
    {
        private readonly AseParameterCollection _parameters = new AseParameterCollection();
        private SqliteCommand _command;

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get; set; } = 30;
        /// <summary>StoredProcedure runs CommandText as it is: SQLite has no procedures, so such calls fail with AseException.</summary>
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new AseConnection Connection { get; set; }
        public new AseTransaction Transaction { get; set; }
        public new AseParameterCollection Parameters => _parameters;

        protected override DbConnection DbConnection { get => Connection; set => Connection = (AseConnection)value; }
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (AseTransaction)value; }
        protected override DbParameterCollection DbParameterCollection => _parameters;

        /// <summary>Runs SQLite work; a failure becomes an AseException whose message ends with the SQL that was sent.</summary>
        internal static T Run<T>(Func<T> work, string sql = null)
        {
            try { return work(); }
            catch (Exception e) when (e is DbException && !(e is AseException) || e is InvalidOperationException || e is FormatException)
            {
                throw new AseException(sql == null ? e.Message : e.Message + " [SQL: " + sql + "]", e);
            }
        }

        /// <summary>Builds the SQLite command; the server's transactions belong to the connection, so an open one is joined.</summary>
        private SqliteCommand Prepared()
        {
            if (Connection == null) throw new AseException("The command has no connection.", null);
            _command = Connection.Db.CreateCommand();
            _command.CommandText = CommandText;
            _command.CommandTimeout = CommandTimeout;
            _command.Transaction = Transaction?.Inner ?? Connection.Current?.Inner;
            foreach (AseParameter p in _parameters)
                _command.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
            return _command;
        }

        public override void Cancel() => _command?.Cancel();
        public override void Prepare() { }
        public new AseParameter CreateParameter() => new AseParameter();
        protected override DbParameter CreateDbParameter() => CreateParameter();
        public override int ExecuteNonQuery() => Run(() => Prepared().ExecuteNonQuery(), CommandText);

        public override object ExecuteScalar()
        {
            using (AseDataReader r = ExecuteReader(CommandBehavior.Default))
                return r.Read() ? r.GetValue(0) : null;
        }

        public new AseDataReader ExecuteReader(CommandBehavior behavior) => new AseDataReader(Run(() => Prepared().ExecuteReader(behavior), CommandText), CommandText);
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) => ExecuteReader(behavior);
    }

    public sealed class AseParameter : DbParameter
    {
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; } = "";
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = "";
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() => DbType = DbType.String;
    }

    public sealed class AseParameterCollection : DbParameterCollection
    {
        private readonly List<AseParameter> _items = new List<AseParameter>();

        public override int Count => _items.Count;
        public override object SyncRoot => _items;
        public override int Add(object value) { _items.Add((AseParameter)value); return _items.Count - 1; }
        public override void AddRange(Array values) { foreach (object v in values) Add(v); }
        public override void Clear() => _items.Clear();
        public override bool Contains(object value) => _items.Contains(value as AseParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => _items.GetEnumerator();
        public override int IndexOf(object value) => _items.IndexOf(value as AseParameter);
        public override int IndexOf(string parameterName) => _items.FindIndex(p => string.Equals(p.ParameterName, parameterName, StringComparison.OrdinalIgnoreCase));
        public override void Insert(int index, object value) => _items.Insert(index, (AseParameter)value);
        public override void Remove(object value) => _items.Remove(value as AseParameter);
        public override void RemoveAt(int index) => _items.RemoveAt(index);
        public override void RemoveAt(string parameterName) => _items.RemoveAt(Checked(parameterName));
        protected override DbParameter GetParameter(int index) => _items[index];
        protected override DbParameter GetParameter(string parameterName) => _items[Checked(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => _items[index] = (AseParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => _items[Checked(parameterName)] = (AseParameter)value;

        private int Checked(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0) throw new IndexOutOfRangeException(parameterName);
            return i;
        }
    }
}
