// Stand-in for the ASE ADO.NET client's data reader over a SQLite reader: values take the .NET type of the column's declared server type.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace Sybase.Data.AseClient
{
    /// <summary>
    /// Wraps a SQLite reader so that values come back as the .NET type named by the column's
    /// declared type. GetValue looks up that type and converts with the invariant culture. Most
    /// typed getters go through GetValue. Errors from Read and NextResult become AseException
    /// carrying the SQL text.
    /// </summary>
    public sealed class AseDataReader : DbDataReader
    {
        private readonly SqliteDataReader _reader;
        private readonly string _sql;

        internal AseDataReader(SqliteDataReader reader, string sql) { _reader = reader; _sql = sql; }

        /// <summary>The .NET type of a declared server type (SQLite keeps the declared name), or null to keep SQLite's own.</summary>
        private Type DeclaredType(int ordinal)
        {
            string name = _reader.GetDataTypeName(ordinal).ToLowerInvariant();
            int p = name.IndexOf('(');
            // The declared name is cut at its first parenthesis, so "numeric(10,2)" maps by
            // "numeric" to decimal. A name not listed keeps SQLite's own value and type.
            switch (p < 0 ? name.Trim() : name.Substring(0, p).Trim())
            {
                case "bit": return typeof(bool);
                case "tinyint": return typeof(byte);
                case "smallint": return typeof(short);
                case "int": case "integer": return typeof(int);
                case "bigint": return typeof(long);
                case "real": return typeof(float);
                case "float": case "double precision": return typeof(double);
                case "decimal": case "numeric": case "money": case "smallmoney": return typeof(decimal);
                case "datetime": case "smalldatetime": case "bigdatetime": case "date": return typeof(DateTime);
                case "char": case "varchar": case "nchar": case "nvarchar": case "unichar": case "univarchar": case "text": case "unitext": return typeof(string);
                case "binary": case "varbinary": case "image": return typeof(byte[]);
                default: return null;
            }
        }

        public override object GetValue(int ordinal)
        {
            object value = AseCommand.Run(() => _reader.GetValue(ordinal));
            Type type = DeclaredType(ordinal);
            return value is DBNull || type == null || type == typeof(byte[]) ? value : AseCommand.Run(() => Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
        }

        public override Type GetFieldType(int ordinal) => DeclaredType(ordinal) ?? _reader.GetFieldType(ordinal);

        /// <summary>Finds a column by name, ignoring case; an unknown name throws IndexOutOfRangeException.</summary>
        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++)
                if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }

        public override DataTable GetSchemaTable()
        {
            DataTable table = _reader.GetSchemaTable();
            foreach (DataRow row in table.Rows)
                row["DataType"] = GetFieldType((int)row["ColumnOrdinal"]);
            return table;
        }

        public override bool Read() => AseCommand.Run(() => _reader.Read(), _sql);
        public override bool NextResult() => AseCommand.Run(() => _reader.NextResult(), _sql);
        public override void Close() => _reader.Close();
        public override int Depth => 0;
        public override int FieldCount => _reader.FieldCount;
        public override bool HasRows => _reader.HasRows;
        public override bool IsClosed => _reader.IsClosed;
        public override int RecordsAffected => _reader.RecordsAffected;
        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override string GetName(int ordinal) => _reader.GetName(ordinal);
        public override string GetDataTypeName(int ordinal) => _reader.GetDataTypeName(ordinal);
        public override bool IsDBNull(int ordinal) => _reader.IsDBNull(ordinal);
        public override bool GetBoolean(int ordinal) => Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override byte GetByte(int ordinal) => Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override char GetChar(int ordinal) => Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override short GetInt16(int ordinal) => Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override int GetInt32(int ordinal) => Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override long GetInt64(int ordinal) => Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override float GetFloat(int ordinal) => Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override double GetDouble(int ordinal) => Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override decimal GetDecimal(int ordinal) => Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override DateTime GetDateTime(int ordinal) => Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture);
        public override Guid GetGuid(int ordinal) => _reader.GetGuid(ordinal);
        public override string GetString(int ordinal) => (string)GetValue(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => _reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => _reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }
    }
}
