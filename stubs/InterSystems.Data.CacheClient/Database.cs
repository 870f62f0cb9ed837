/*
 * Stand-in for the database server: the globals of each namespace held in memory (nodes sorted with
 * numbers before strings), a lock table and, per session, a transaction journal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace InterSystems.Data.CacheClient
{
	/// <summary>An error of the database engine. Kind: 1 general, 2 undefined node, 3 lock.</summary>
	public class CacheError : Exception
	{
		public readonly int Kind, Code;
		public CacheError(string message, int kind = 1, int code = 0) : base(message) { Kind = kind; Code = code; }
	}

	/// <summary>Subscript collation: canonical numbers (long or double) before strings, strings in code order.</summary>
	public static class Collation
	{
		public static readonly IComparer<object> Comparer = Comparer<object>.Create(Compare);
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public static int Compare(object a, object b)
		{
			bool sa = a is string, sb = b is string;
			if (sa || sb) return sa && sb ? string.CompareOrdinal((string)a, (string)b) : sa ? 1 : -1;
			if (a is long la && b is long lb) return la.CompareTo(lb);
			return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
		}

		/// <summary>A subscript in stored form: integral numbers as long, other numbers as double, canonical numeric strings as numbers.</summary>
		public static object Normalize(object s)
		{
			switch (s)
			{
				case int i: return (long)i;
				case long _: return s;
				case decimal m: return m == decimal.Truncate(m) && m >= long.MinValue && m <= long.MaxValue ? (object)(long)m : (double)m;
				case double d:
					if (double.IsNaN(d) || double.IsInfinity(d)) throw new CacheError("<ILLEGAL VALUE>");
					return d == Math.Floor(d) && Math.Abs(d) < 9e18 ? (object)(long)d : d;
				case string str:
					if (str.Length > 0 && str.Length < 20 && IsCanonical(str))
						return str.Contains(".") ? (object)double.Parse(str, Inv) : long.Parse(str, Inv);
					return str;
			}
			throw new CacheError("<SUBSCRIPT>");
		}

		static bool IsCanonical(string s) => Format(s.Contains(".") ? (object)ToDouble(s) : ToLong(s)) == s;

		/// <summary>The engine's string form of a number: no leading zero before the point, no trailing zeros.</summary>
		public static string Format(object v)
		{
			string r;
			if (v is double d) r = d.ToString("R", Inv);
			else if (v is decimal m)
			{
				r = m.ToString(Inv);
				if (r.Contains(".")) r = r.TrimEnd('0').TrimEnd('.');
			}
			else return v is byte[] b ? Latin1(b) : Convert.ToString(v, Inv);
			if (r.StartsWith("0.")) r = r.Substring(1); else if (r.StartsWith("-0.")) r = "-" + r.Substring(2);
			return r;
		}

		public static string Latin1(byte[] b) { var c = new char[b.Length]; for (int i = 0; i < b.Length; i++) c[i] = (char)b[i]; return new string(c); }
		public static byte[] Bytes(string s) { var b = new byte[s.Length]; for (int i = 0; i < s.Length; i++) b[i] = (byte)s[i]; return b; }

		/// <summary>The numeric value of a string as the engine reads it: its longest leading number, else 0.</summary>
		public static double ToDouble(object v)
		{
			switch (v)
			{
				case null: return 0;
				case int i: return i;
				case long l: return l;
				case double d: return d;
				case decimal m: return (double)m;
			}
			string s = v is byte[] b ? Latin1(b) : (string)v;
			int n = 0;
			if (n < s.Length && (s[n] == '-' || s[n] == '+')) n++;
			while (n < s.Length && char.IsDigit(s[n])) n++;
			if (n < s.Length && s[n] == '.') { n++; while (n < s.Length && char.IsDigit(s[n])) n++; }
			if (n + 1 < s.Length && (s[n] == 'E' || s[n] == 'e'))
			{
				int e = n + 1;
				if (e < s.Length && (s[e] == '-' || s[e] == '+')) e++;
				if (e < s.Length && char.IsDigit(s[e])) { while (e < s.Length && char.IsDigit(s[e])) e++; n = e; }
			}
			return double.TryParse(s.Substring(0, n), NumberStyles.Float, Inv, out double r) ? r : 0;
		}

		public static long ToLong(object v)
		{
			if (v is long l) return l;
			if (v is int i) return i;
			double d = ToDouble(v);
			return d >= long.MaxValue ? long.MaxValue : d <= long.MinValue ? long.MinValue : (long)d;
		}

		/// <summary>A node's reference string: ^name(1,"a""b").</summary>
		public static string Ref(string global, IEnumerable<object> subs)
		{
			var sb = new StringBuilder("^").Append(global);
			string sep = "(";
			foreach (var s in subs)
			{
				sb.Append(sep).Append(s is string str ? "\"" + str.Replace("\"", "\"\"") + "\"" : Format(s));
				sep = ",";
			}
			return sep == "," ? sb.Append(')').ToString() : sb.ToString();
		}
	}

	/// <summary>One node of a global: its value (if any) and its subnodes in collation order.</summary>
	sealed class Node
	{
		public object Val;
		public bool Has;
		public SortedList<object, Node> Kids;

		public bool Empty => !Has && (Kids == null || Kids.Count == 0);

		public Node Clone()
		{
			var n = new Node { Val = Val, Has = Has };
			if (Kids != null) { n.Kids = new SortedList<object, Node>(Collation.Comparer); foreach (var k in Kids) n.Kids.Add(k.Key, k.Value.Clone()); }
			return n;
		}

		/// <summary>Index of the first key after (dir 1) or before (dir -1) key, or -1.</summary>
		public int Step(object key, int dir)
		{
			if (Kids == null) return -1;
			IList<object> keys = Kids.Keys;
			int lo = 0, hi = keys.Count;
			while (lo < hi) { int mid = (lo + hi) / 2; if (Collation.Compare(keys[mid], key) < 0) lo = mid + 1; else hi = mid; }
			// lo is the first key >= key
			if (dir > 0) { if (lo < keys.Count && Collation.Compare(keys[lo], key) == 0) lo++; return lo < keys.Count ? lo : -1; }
			return lo - 1;
		}
	}

	/// <summary>The globals of one namespace.</summary>
	public sealed partial class Database
	{
		static readonly Dictionary<string, Database> all = new Dictionary<string, Database>(StringComparer.OrdinalIgnoreCase);
		readonly SortedDictionary<string, Node> globals = new SortedDictionary<string, Node>(StringComparer.Ordinal);
		internal readonly List<LockEntry> locks = new List<LockEntry>();

		public static Database Get(string ns)
		{
			lock (all)
			{
				// Any namespace name is accepted here and gets an empty set of globals the first
				// time it is named, whereas a real server refuses to connect to, or switch to, a
				// namespace it does not have.
				if (!all.TryGetValue(ns, out Database db)) all[ns] = db = new Database();
				return db;
			}
		}

		internal static string CheckName(string global)
		{
			if (global != null && global.StartsWith("^")) global = global.Substring(1);
			bool ok = !string.IsNullOrEmpty(global) && (char.IsLetter(global[0]) || global[0] == '%');
			for (int i = 1; ok && i < global.Length; i++) ok = char.IsLetterOrDigit(global[i]) || global[i] == '.';
			if (!ok) throw new CacheError("<NAME>^" + global);
			return global;
		}

		internal static object[] Norm(object[] subs) => subs == null ? new object[0] : subs.Select(Collation.Normalize).ToArray();

		Node Find(string global, object[] subs, bool create)
		{
			global = CheckName(global);
			if (!globals.TryGetValue(global, out Node n))
			{
				if (!create) return null;
				globals[global] = n = new Node();
			}
			foreach (var s in subs)
			{
				// This stub rejects an empty subscript only when a node is being created; reads
				// through Get and Data with an empty subscript just find no node, whereas the
				// server also gives <SUBSCRIPT> for such a read.
				if (create && "".Equals(s)) throw new CacheError("<SUBSCRIPT>" + Collation.Ref(global, subs));
				if (n.Kids == null) { if (!create) return null; n.Kids = new SortedList<object, Node>(Collation.Comparer); }
				if (!n.Kids.TryGetValue(s, out Node k))
				{
					if (!create) return null;
					n.Kids.Add(s, k = new Node());
				}
				n = k;
			}
			return n;
		}

		/// <summary>Drops the nodes on the path that hold neither a value nor subnodes.</summary>
		void Prune(string global, object[] subs)
		{
			for (int depth = subs.Length; depth >= 0; depth--)
			{
				Node n = Find(global, subs.Take(depth).ToArray(), false);
				if (n == null || !n.Empty) return;
				if (depth == 0) globals.Remove(CheckName(global));
				else Find(global, subs.Take(depth - 1).ToArray(), false).Kids.Remove(subs[depth - 1]);
			}
		}

		public object Get(string global, params object[] subs)
		{
			lock (this) { Node n = Find(global, Norm(subs), false); return n != null && n.Has ? n.Val : null; }
		}

		public int Data(string global, params object[] subs)
		{
			lock (this)
			{
				Node n = Find(global, Norm(subs), false);
				return n == null ? 0 : (n.Has ? 1 : 0) + (n.Kids != null && n.Kids.Count > 0 ? 10 : 0);
			}
		}

		public object Order(string global, object[] subs, int dir)
		{
			lock (this)
			{
				if (subs == null || subs.Length == 0) return null;
				object last = Collation.Normalize(subs[subs.Length - 1]);
				Node parent = Find(global, Norm(subs.Take(subs.Length - 1).ToArray()), false);
				if (parent == null || parent.Kids == null) return null;
				int i = "".Equals(last) ? (dir > 0 ? 0 : parent.Kids.Count - 1) : parent.Step(last, dir);
				return i < 0 || i >= parent.Kids.Count ? null : parent.Kids.Keys[i];
			}
		}

		/// <summary>The subscripts of the next (dir 1) or previous (dir -1) node holding a value, or null.</summary>
		public object[] Query(string global, object[] subs, int dir)
		{
			lock (this)
			{
				subs = Norm(subs);
				var path = subs.ToList();
				Node start = Find(global, subs, false);
				if (dir > 0 && start != null && start.Kids != null && start.Kids.Count > 0) { path.Add(start.Kids.Keys[0]); return Edge(start.Kids.Values[0], path, 1); }
				for (int depth = subs.Length - 1; depth >= 0; depth--)
				{
					path.RemoveAt(depth);
					Node parent = Find(global, path.ToArray(), false);
					if (parent == null) continue;
					int i = parent.Step(subs[depth], dir);
					if (i >= 0) { path.Add(parent.Kids.Keys[i]); return Edge(parent.Kids.Values[i], path, dir); }
					if (dir < 0 && depth > 0 && parent.Has) return path.ToArray();
				}
				return null;
			}
		}

		// Forward: the first node with a value in preorder; backward: the last node of the subtree.
		static object[] Edge(Node n, List<object> path, int dir)
		{
			while (!(dir > 0 && n.Has) && n.Kids != null && n.Kids.Count > 0)
			{
				int i = dir > 0 ? 0 : n.Kids.Count - 1;
				path.Add(n.Kids.Keys[i]);
				n = n.Kids.Values[i];
			}
			return path.ToArray();
		}

		/// <summary>
		/// $INCREMENT: adds by to the number at the node and returns the sum. It is not journaled, so a rollback never
		/// hands the same number out again (the id counters of XEP's data globals use it too).
		/// </summary>
		public long Increment(string global, object[] subs, long by)
		{
			lock (this)
			{
				long v = Collation.ToLong(Get(global, subs)) + by;
				SetValue(global, Norm(subs), v);
				return v;
			}
		}

		public IEnumerable<string> GlobalNames() { lock (this) return globals.Keys.ToList(); }

		internal void SetValue(string global, object[] subs, object value) { lock (this) { Node n = Find(global, subs, true); n.Val = value; n.Has = true; } }

		internal void KillValue(string global, object[] subs)
		{
			lock (this) { Node n = Find(global, subs, false); if (n == null) return; n.Has = false; n.Val = null; Prune(global, subs); }
		}

		internal Node Take(string global, object[] subs) { lock (this) { Node n = Find(global, subs, false); return n?.Clone(); } }

		internal void Put(string global, object[] subs, Node tree)
		{
			lock (this)
			{
				if (subs.Length == 0) { if (tree == null) globals.Remove(CheckName(global)); else globals[CheckName(global)] = tree; return; }
				Node parent = Find(global, subs.Take(subs.Length - 1).ToArray(), tree != null);
				if (parent != null && parent.Kids != null) parent.Kids.Remove(subs[subs.Length - 1]);
				if (tree != null) parent.Kids[subs[subs.Length - 1]] = tree; else Prune(global, subs.Take(subs.Length - 1).ToArray());
			}
		}
	}

	sealed class LockEntry
	{
		public string Global;
		public object[] Subs;
		public Session Owner;
		public bool Shared;
		public int Count, Deferred;

		public bool Covers(string global, object[] subs)
		{
			if (Global != global) return false;
			for (int i = 0; i < Math.Min(Subs.Length, subs.Length); i++) if (Collation.Compare(Subs[i], subs[i]) != 0) return false;
			return true;
		}
	}

	/// <summary>A connection's view of a database: writes (journaled in transactions), transactions and locks.</summary>
	public sealed partial class Session
	{
		struct Undo { public Database Db; public string Global; public object[] Subs; public Node Tree; public int Level; }

		readonly List<Undo> journal = new List<Undo>();
		public Database Db;
		public int Level { get; private set; }

		public Session(Database db) { Db = db; }

		void Journal(string global, object[] subs)
		{
			if (Level > 0) journal.Add(new Undo { Db = Db, Global = Database.CheckName(global), Subs = subs, Tree = Db.Take(global, subs), Level = Level });
		}

		public void Set(string global, object[] subs, object value)
		{
			subs = Database.Norm(subs);
			Journal(global, subs);
			Db.SetValue(global, subs, value);
		}

		public void Kill(string global, params object[] subs) { subs = Database.Norm(subs); Journal(global, subs); Db.Put(global, subs, null); }

		public void KillNode(string global, params object[] subs) { subs = Database.Norm(subs); Journal(global, subs); Db.KillValue(global, subs); }

		public void Start() => Level++;

		public void Commit()
		{
			if (Level == 0) throw new CacheError("<COMMAND>");
			Level--;
			// the committed level's undo entries now belong to the level around it (none at the outermost)
			for (int i = journal.Count - 1; i >= 0; i--)
				if (journal[i].Level > Level) { Undo u = journal[i]; u.Level = Level; if (Level == 0) journal.RemoveAt(i); else journal[i] = u; }
			if (Level == 0) EndLocks();
		}

		public void Rollback() => Rollback(Level);

		public void Rollback(int levels)
		{
			if (levels <= 0) return;
			Level = Math.Max(0, Level - levels);
			for (int i = journal.Count - 1; i >= 0; i--)
				if (journal[i].Level > Level) { journal[i].Db.Put(journal[i].Global, journal[i].Subs, journal[i].Tree); journal.RemoveAt(i); }
			if (Level == 0) EndLocks();
		}

		public void Lock(string global, object[] subs, bool shared, bool incremental, int timeoutSeconds)
		{
			global = Database.CheckName(global);
			subs = Database.Norm(subs);
			lock (Db)
			{
				if (!incremental) UnlockAll();
				DateTime end = DateTime.UtcNow.AddSeconds(timeoutSeconds);
				while (Db.locks.Any(e => e.Owner != this && e.Covers(global, subs) && !(shared && e.Shared)))
				{
					int ms = (int)(end - DateTime.UtcNow).TotalMilliseconds;
					if (timeoutSeconds >= 0 && ms <= 0) throw new CacheError("<LOCK TIMEOUT>" + Collation.Ref(global, subs), 3);
					Monitor.Wait(Db, timeoutSeconds < 0 ? 1000 : ms);
				}
				var own = Mine(global, subs, shared);
				if (own != null) own.Count++;
				else Db.locks.Add(new LockEntry { Global = global, Subs = subs, Owner = this, Shared = shared, Count = 1 });
			}
		}

		LockEntry Mine(string global, object[] subs, bool shared) =>
			Db.locks.FirstOrDefault(e => e.Owner == this && e.Shared == shared && e.Subs.Length == subs.Length && e.Covers(global, subs));

		public void Unlock(string global, object[] subs, bool shared, bool immediate)
		{
			global = Database.CheckName(global);
			subs = Database.Norm(subs);
			lock (Db)
			{
				var own = Mine(global, subs, shared);
				if (own == null || own.Count == 0) return;
				own.Count--;
				if (Level > 0 && !immediate) own.Deferred++;
				else if (own.Count + own.Deferred == 0) Db.locks.Remove(own);
				Monitor.PulseAll(Db);
			}
		}

		void EndLocks()
		{
			lock (Db)
			{
				foreach (var e in Db.locks.Where(e => e.Owner == this).ToList()) { e.Deferred = 0; if (e.Count == 0) Db.locks.Remove(e); }
				Monitor.PulseAll(Db);
			}
		}

		public void UnlockAll() { lock (Db) { Db.locks.RemoveAll(e => e.Owner == this); Monitor.PulseAll(Db); } }

		public void Close() { Rollback(); UnlockAll(); }
	}
}
