/*
 * Stand-in for the client library's command, parameter, data reader and transaction, as far as the
 * object-persistence queries use them: "SELECT %ID FROM <table> [WHERE <condition>] ORDER BY <columns>"
 * with ? parameters, evaluated over the stored records of the class whose table it names. A condition
 * combines comparisons (=, <>, !=, <, <=, >, >=, [NOT] LIKE, IS [NOT] NULL) of columns, literals and
 * parameters with AND, OR, NOT and parentheses; "" and null are NULL, as in the server's SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace InterSystems.Data.CacheClient
{
	public sealed class CacheParameter
	{
		public object Value { get; set; }
	}

	public sealed class CacheTransaction : DbTransaction
	{
		readonly Session session;

		internal CacheTransaction(Session session)
		{
			this.session = session ?? throw new InvalidOperationException("Connection is not open");
			session.Start();
		}

		public override void Commit() => session.Commit();
		public override void Rollback() => session.Rollback(1);
		public override IsolationLevel IsolationLevel => IsolationLevel.ReadCommitted;
		protected override DbConnection DbConnection => null;
	}

	public sealed class CacheDataReader
	{
		readonly object[] ids;
		int row = -1;

		internal CacheDataReader(object[] ids) { this.ids = ids; }

		public bool Read() => ++row < ids.Length;
		/// <summary>
		/// The column argument is ignored and every column reads as the row's %ID; a data reader's
		/// GetValue in the client library returns the value of the column at that index.
		/// </summary>
		public object GetValue(int column) => ids[row];
		public void Close() => row = ids.Length;
	}

	public sealed class CacheCommand : IDisposable
	{
		static int lastCursor;
		readonly string sql;
		readonly CacheADOConnection connection;
		int cursor;

		public List<CacheParameter> Parameters { get; } = new List<CacheParameter>();

		public CacheCommand(string sqlText, CacheADOConnection connection)
		{
			sql = sqlText;
			this.connection = connection;
		}

		public CacheDataReader ExecuteReader() => new CacheDataReader(Run(Parameters.Select(p => p.Value).ToArray(), out _).Select(XepClass.Id).ToArray());

		/// <summary>Gives the query a server cursor number, by which a bulk fetch runs it.</summary>
		public void Prepare()
		{
			if (cursor == 0) connection.cursors[cursor = System.Threading.Interlocked.Increment(ref lastCursor)] = this;
		}

		public int GetCurrentServerCursorNumber() => cursor;

		public void Dispose() => connection.cursors.Remove(cursor);

		/// <summary>The subscripts of the matching records, in the query's order.</summary>
		internal List<object[]> Run(object[] parameters, out XepClass c)
		{
			Database db = (connection.Session ?? throw new CacheError("<DISCONNECT>")).Db;
			Match m = Regex.Match(sql, @"^\s*SELECT\s+%ID\s+FROM\s+([%\w.]+)(?:\s+WHERE\s+(.+?))?(?:\s+ORDER\s+BY\s+(.+?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if (!m.Success) throw new CacheError("unsupported query " + sql);
			string table = m.Groups[1].Value;
			c = XepClass.All(db).FirstOrDefault(k => !k.Serial && (Eq(k.Name, table) || Eq(k.Table, table) || Eq(SqlName(k), table)))
				?? throw new CacheError("Table '" + table + "' not found");
			XepClass cls = c;
			var rows = cls.Scan(db).Select(subs => new KeyValuePair<object[], byte[]>(subs, (byte[])db.Get(cls.DataGlobal, subs)));
			if (m.Groups[2].Success)
			{
				var where = new Condition(m.Groups[2].Value, parameters).Parse();
				rows = rows.Where(r => where(col => cls.Column(col, r.Key, r.Value)));
			}
			var list = rows.ToList();
			if (m.Groups[3].Success)
			{
				IOrderedEnumerable<KeyValuePair<object[], byte[]>> ordered = null;
				foreach (string item in m.Groups[3].Value.Split(','))
				{
					string[] w = item.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					bool desc = w.Length > 1 && Eq(w[1], "DESC");
					Func<KeyValuePair<object[], byte[]>, object> key = r => Eq(w[0], "%ID") ? (object)r.Key : cls.Column(w[0], r.Key, r.Value);
					var order = Comparer<object>.Create(Condition.Compare);
					ordered = ordered == null ? (desc ? list.OrderByDescending(key, order) : list.OrderBy(key, order)) : (desc ? ordered.ThenByDescending(key, order) : ordered.ThenBy(key, order));
				}
				list = ordered.ToList();
			}
			return list.Select(r => r.Key).ToList();
		}

		static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

		/// <summary>The table's SQL name: the package (dots as underscores) as schema, then the table.</summary>
		static string SqlName(XepClass c) => c.Name.Contains(".") ? c.Name.Substring(0, c.Name.LastIndexOf('.')).Replace('.', '_') + "." + c.Table : c.Table;
	}

	/// <summary>A WHERE condition compiled to a test of a row, given as its column reader.</summary>
	sealed class Condition
	{
		readonly List<string> tokens;
		readonly object[] parameters;
		int pos, parameter;

		public Condition(string text, object[] parameters)
		{
			tokens = Regex.Matches(text, @"'(?:[^']|'')*'|-?\d+(?:\.\d+)?|<>|!=|<=|>=|[=<>(),?]|[%\w.]+").Cast<Match>().Select(t => t.Value).ToList();
			this.parameters = parameters;
		}

		string Peek => pos < tokens.Count ? tokens[pos] : "";
		bool Take(string word) { if (!string.Equals(Peek, word, StringComparison.OrdinalIgnoreCase)) return false; pos++; return true; }

		public Func<Func<string, object>, bool> Parse()
		{
			var test = Or();
			if (pos < tokens.Count) throw new CacheError("unexpected '" + Peek + "'");
			return test;
		}

		Func<Func<string, object>, bool> Or()
		{
			var a = And();
			while (Take("OR")) { var l = a; var r = And(); a = row => l(row) || r(row); }
			return a;
		}

		Func<Func<string, object>, bool> And()
		{
			var a = Not();
			while (Take("AND")) { var l = a; var r = Not(); a = row => l(row) && r(row); }
			return a;
		}

		Func<Func<string, object>, bool> Not()
		{
			if (Take("NOT")) { var t = Not(); return row => !t(row); }
			if (Take("("))
			{
				var t = Or();
				if (!Take(")")) throw new CacheError("')' expected");
				return t;
			}
			var left = Operand();
			if (Take("IS"))
			{
				bool not = Take("NOT");
				if (!Take("NULL")) throw new CacheError("NULL expected");
				return row => IsNull(left(row)) != not;
			}
			bool negate = Take("NOT");
			string op = negate ? "LIKE" : Peek.ToUpperInvariant();
			if (!new[] { "=", "<>", "!=", "<", "<=", ">", ">=", "LIKE" }.Contains(op) || (negate && !Take("LIKE"))) throw new CacheError("comparison expected at '" + Peek + "'");
			if (!negate) pos++;
			var right = Operand();
			return row =>
			{
				object a = left(row), b = right(row);
				if (IsNull(a) || IsNull(b)) return false;
				if (op == "LIKE") return Regex.IsMatch(Text(a), "^" + Regex.Escape(Text(b)).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.Singleline) != negate;
				int c = Compare(a, b);
				return op == "=" ? c == 0 : op == "<" ? c < 0 : op == "<=" ? c <= 0 : op == ">" ? c > 0 : op == ">=" ? c >= 0 : c != 0;
			};
		}

		Func<Func<string, object>, object> Operand()
		{
			string t = Peek;
			if (t == "" || "()=<>!,".IndexOf(t[0]) >= 0) throw new CacheError("value expected at '" + t + "'");
			pos++;
			if (t == "?")
			{
				if (parameter >= parameters.Length) throw new CacheError("missing parameter " + (parameter + 1));
				object v = parameters[parameter++];
				return row => v;
			}
			if (t[0] == '\'') { string s = t.Substring(1, t.Length - 2).Replace("''", "'"); return row => s; }
			if (char.IsDigit(t[0]) || t[0] == '-') { decimal d = decimal.Parse(t, CultureInfo.InvariantCulture); return row => d; }
			return row => row(t);
		}

		static bool IsNull(object v) => v == null || "".Equals(v);

		static string Text(object v) => v is DateTime d ? d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) : v is bool b ? (b ? "1" : "0") : Collation.Format(v);

		static bool IsNumber(object v) => v is int || v is long || v is double || v is decimal || v is float || v is short || v is bool;

		/// <summary>Numbers compare by value when either side is one and the other reads as a number; the rest as strings.</summary>
		public static int Compare(object a, object b)
		{
			if (a is object[] x && b is object[] y)
			{
				for (int i = 0; i < Math.Min(x.Length, y.Length); i++) { int c = Collation.Compare(x[i], y[i]); if (c != 0) return c; }
				return x.Length.CompareTo(y.Length);
			}
			if ((IsNumber(a) || IsNumber(b)) && decimal.TryParse(Text(a), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal m) && decimal.TryParse(Text(b), NumberStyles.Float, CultureInfo.InvariantCulture, out decimal n))
				return m.CompareTo(n);
			return string.CompareOrdinal(Text(a), Text(b));
		}
	}
}
