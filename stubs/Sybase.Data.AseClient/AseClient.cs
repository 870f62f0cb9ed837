// Stand-in for the ASE ADO.NET client's transaction, exception, type names, bulk copy and provider factory, over Microsoft.Data.Sqlite.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.Sqlite;

namespace Sybase.Data.AseClient
{
    public sealed class AseException : DbException
    {
        public AseException(string message, Exception inner) : base(message, inner) { }
    }

    public sealed class AseTransaction : DbTransaction
    {
        private readonly AseConnection _connection;
        internal SqliteTransaction Inner;

        internal AseTransaction(AseConnection connection, SqliteTransaction inner) { _connection = connection; Inner = inner; }

        public new AseConnection Connection => _connection;
        protected override DbConnection DbConnection => _connection;
        public override IsolationLevel IsolationLevel => Inner?.IsolationLevel ?? IsolationLevel.Unspecified;
        public override void Commit() => End(t => t.Commit());
        public override void Rollback() => End(t => t.Rollback());

        private void End(Action<SqliteTransaction> end)
        {
            if (Inner == null) throw new AseException("The transaction has already ended.", null);
            AseCommand.Run(() => { end(Inner); return 0; });
            Inner = null;
            if (_connection.Current == this) _connection.Current = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner != null) Rollback();
            base.Dispose(disposing);
        }
    }

    /// <summary>The server's data type names.</summary>
    public enum AseDbType
    {
        None, Undefined, BigInt, Binary, Bit, Char, Date, DateTime, Decimal, Float, Image, Integer, LongVarChar, Money, NChar, NVarChar,
        Numeric, Real, SmallDateTime, SmallInt, SmallMoney, Text, Time, TimeStamp, TinyInt, UniChar, UniText, UniVarChar,
        UnsignedBigInt, UnsignedInt, UnsignedSmallInt, VarBinary, VarChar, WChar, WVarChar
    }

    /// <summary>Copies a DataTable's rows into a server table, columns by ordinal, in one transaction.</summary>
    public sealed class AseBulkCopy : IDisposable
    {
        private readonly AseConnection _connection;

        public AseBulkCopy(AseConnection connection) { _connection = connection; }

        public string DestinationTableName { get; set; }

        public void WriteToServer(DataTable table)
        {
            AseTransaction own = _connection.Current == null ? (AseTransaction)_connection.BeginTransaction() : null;
            try
            {
                AseCommand insert = _connection.CreateCommand();
                // This stub copies the rows with one parameterized INSERT per row through SQLite,
                // naming the parameters by column ordinal (@p0, @p1, ...) and inserting by
                // position. It uses the connection's open transaction, or begins its own and
                // commits it after the last row. There is no column mapping and no server
                // bulk-load path.
                insert.CommandText = "INSERT INTO " + DestinationTableName + " VALUES (" + string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => "@p" + c.Ordinal)) + ")";
                foreach (DataRow row in table.Rows)
                {
                    insert.Parameters.Clear();
                    foreach (DataColumn c in table.Columns)
                        insert.Parameters.Add(new AseParameter { ParameterName = "@p" + c.Ordinal, Value = row[c] });
                    insert.ExecuteNonQuery();
                }
                own?.Commit();
            }
            finally
            {
                own?.Dispose();
            }
        }

        public void Dispose() { }
    }

    /// <summary>The provider factory of the invariant name "Sybase.Data.AseClient" (registered in the application's config file, system.data/DbProviderFactories).</summary>
    public sealed class AseClientFactory : DbProviderFactory
    {
        public static readonly AseClientFactory Instance = new AseClientFactory();

        public override DbConnection CreateConnection() => new AseConnection();
        public override DbCommand CreateCommand() => new AseCommand();
        public override DbParameter CreateParameter() => new AseParameter();
        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new DbConnectionStringBuilder();
    }
}
