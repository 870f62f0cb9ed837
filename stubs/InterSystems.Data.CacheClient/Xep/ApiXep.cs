/*
 * Stand-in for the server side of the object-persistence API (routine %apiXEP), shared by remote
 * connections (CacheADOConnection.xep* frames) and local ones (Connection.CallFunction). Class
 * definitions come from the XML the client generates (LoadClass, then Compile) and are kept in
 * ^%XEP.Class; the records of class C live in ^CD (the id counter at its root, one node per id, the
 * record a $LIST of the non-key properties), its index entries in ^CI(index, values..., id).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace InterSystems.Data.CacheClient
{
	/// <summary>A compiled class: storage names, properties in record order, id key and indices.</summary>
	sealed class XepClass
	{
		internal const string Defs = "%XEP.Class";
		public string Name, Table, Stamp, Global;
		public bool Flat, Final, Serial, Root;
		public string[] Props, IdKey = new string[0];
		public List<string[]> Types = new List<string[]>();
		public List<KeyValuePair<string, string[]>> Indices = new List<KeyValuePair<string, string[]>>();

		public string DataGlobal => Name + "D";
		public string IndexGlobal => Name + "I";

		public static XepClass Parse(string xml)
		{
			var doc = new XmlDocument();
			doc.LoadXml(xml);
			var cls = (XmlElement)doc.SelectSingleNode("/Export/Class") ?? throw new CacheError("no class in definition");
			string Text(XmlNode n, string path) => n.SelectSingleNode(path)?.InnerText;
			var c = new XepClass { Name = cls.GetAttribute("name") };
			string supers = Text(cls, "Super") ?? "";
			c.Serial = supers.Contains("%Library.SerialObject");
			c.Root = supers.StartsWith("%Library.Persistent");
			c.Final = Text(cls, "Final") == "1";
			c.Flat = Text(cls, "Parameter[@name='IMPORTFLAGS']/Default") == "1";
			c.Stamp = Text(cls, "Parameter[@name='IMPORTTIMESTAMP']/Default") ?? "";
			c.Table = Text(cls, "SqlTableName") ?? c.Name.Substring(c.Name.LastIndexOf('.') + 1);
			c.Global = c.Serial ? "" : "^" + c.DataGlobal;
			foreach (XmlElement ix in cls.SelectNodes("Index"))
			{
				string[] props = (Text(ix, "Properties") ?? "").Split(',');
				if (Text(ix, "IdKey") == "1") c.IdKey = props;
				else c.Indices.Add(new KeyValuePair<string, string[]>(ix.GetAttribute("name"), props));
			}
			foreach (XmlElement p in cls.SelectNodes("Property"))
				c.Types.Add(new[] { p.GetAttribute("name"), (Text(p, "Collection") != null ? Text(p, "Collection") + " " : "") + Text(p, "Type") });
			c.Props = c.Types.Select(t => t[0]).Where(n => !c.IdKey.Contains(n)).ToArray();
			return c;
		}

		/// <summary>The compiled class of that name, or null.</summary>
		public static XepClass Get(Database db, string name) => db.Get(Defs, name, "compiled") is string xml ? Parse(xml) : null;

		public static IEnumerable<XepClass> All(Database db)
		{
			for (object n = ""; (n = db.Order(Defs, new[] { n }, 1)) != null;) if (Get(db, (string)n) is XepClass c) yield return c;
		}

		/// <summary>Subscripts of an id: "5" or the id key values joined by "||".</summary>
		public static object[] Subs(string id) => id.Split(new[] { "||" }, StringSplitOptions.None);

		/// <summary>The %ID of a node: an int for a single whole-number id, else the values joined by "||".</summary>
		public static object Id(object[] subs) =>
			subs.Length == 1 && subs[0] is long l && l <= int.MaxValue && l >= int.MinValue ? (object)(int)l : string.Join("||", subs.Select(Collation.Format));

		/// <summary>The value of a column (a property, an id key property or %ID) of the record stored at subs.</summary>
		public object Column(string column, object[] subs, byte[] rec)
		{
			if (column.Equals("%ID", StringComparison.OrdinalIgnoreCase)) return Id(subs);
			int k = Array.FindIndex(IdKey, p => p.Equals(column, StringComparison.OrdinalIgnoreCase));
			if (k >= 0) return subs[k];
			int i = Array.FindIndex(Props, p => p.Equals(column, StringComparison.OrdinalIgnoreCase));
			if (i < 0) throw new CacheError("Field '" + column + "' not found in table " + Table);
			if (!Flat && Root) i++;
			int pos = 0, type = 0, off = 0, len = 0;
			for (int n = 0; n <= i; n++) if (!ListCodec.Next(rec, rec.Length, ref pos, out type, out off, out len)) return null;
			return ListCodec.Value(rec, type, off, len);
		}

		/// <summary>Every stored record of the extent: its subscripts, in collation order.</summary>
		public IEnumerable<object[]> Scan(Database db) => Scan(db, new object[0], Math.Max(1, IdKey.Length));

		IEnumerable<object[]> Scan(Database db, object[] prefix, int depth)
		{
			for (object k = ""; (k = db.Order(DataGlobal, prefix.Concat(new[] { k }).ToArray(), 1)) != null;)
			{
				object[] subs = prefix.Concat(new[] { k }).ToArray();
				if (depth > 1) foreach (var s in Scan(db, subs, depth - 1)) yield return s;
				else if ((db.Data(DataGlobal, subs) & 1) == 1) yield return subs;
			}
		}

		/// <summary>Adds or removes the index entries of one record.</summary>
		public void Index(Session s, object[] subs, byte[] rec, bool add)
		{
			foreach (var ix in Indices)
			{
				var key = new List<object> { ix.Key };
				foreach (string p in ix.Value)
				{
					object v = Column(p, subs, rec);
					key.Add(v is string str || v == null ? " " + v : v);
				}
				key.AddRange(subs);
				if (add) s.Set(IndexGlobal, key.ToArray(), ""); else s.Kill(IndexGlobal, key.ToArray());
			}
		}

		public void Reindex(Session s)
		{
			s.Kill(IndexGlobal);
			foreach (var subs in Scan(s.Db)) Index(s, subs, (byte[])s.Db.Get(DataGlobal, subs), true);
		}
	}

	static class ApiXep
	{
		const string Routine = "%apiXEP";
		static object Arg(object[] a, int i) => i < a.Length ? a[i] : null;
		static string Str(object[] a, int i) => Arg(a, i) is byte[] b ? Collation.Latin1(b) : Convert.ToString(Arg(a, i), System.Globalization.CultureInfo.InvariantCulture);
		/// <summary>Byte arguments arrive as byte[] locally and as 8-bit strings from a remote $LIST.</summary>
		static byte[] Bytes(object[] a, int i) => Arg(a, i) as byte[] ?? Collation.Bytes(Str(a, i));

		static string Missing(object[] a) => "Class '" + Str(a, 0) + "' does not exist";
		static string NotFound(XepClass c, object[] a) => "Object to load not found, class '" + c.Name + "', ID '" + Str(a, 1) + "'";

		[Routine(Routine, "Handshake")]
		static object Handshake(Session s, object[] a) => Str(a, 0) + ":1:ISO-8859-1";

		[Routine(Routine, "GetGlobalName")]
		static object GetGlobalName(Session s, object[] a) => "^" + Str(a, 0) + "D";

		[Routine(Routine, "LoadClass")]
		static object LoadClass(Session s, object[] a)
		{
			string xml = string.Concat(Enumerable.Range(0, 5).Select(i => Str(a, i)));
			try { s.Set(XepClass.Defs, new object[] { XepClass.Parse(xml).Name, "source" }, xml); }
			catch (XmlException e) { return "" + e.Message; }
			return null;
		}

		[Routine(Routine, "Compile")]
		static object Compile(Session s, object[] a)
		{
			string name = Str(a, 0);
			if (!(s.Db.Get(XepClass.Defs, name, "source") is string xml)) return XepClass.Get(s.Db, name) == null ? Missing(a) : null; // up to date
			XepClass c = XepClass.Parse(xml);
			var names = c.Types.Select(t => t[0]).ToList();
			foreach (string p in c.IdKey.Concat(c.Indices.SelectMany(i => i.Value)))
				if (!names.Contains(p)) return "Property '" + p + "' of index in class '" + name + "' does not exist";
			s.Set(XepClass.Defs, new object[] { name, "compiled" }, xml);
			s.Set(XepClass.Defs, new object[] { name, "time" }, (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds);
			s.KillNode(XepClass.Defs, name, "source");
			return null;
		}

		[Routine(Routine, "CompareTimestamp")]
		static object CompareTimestamp(Session s, object[] a)
		{
			XepClass c = XepClass.Get(s.Db, Str(a, 0));
			return c == null ? "false" : c.Stamp == Str(a, 1) ? "true" : "recompiled";
		}

		[Routine(Routine, "GetMetaData")]
		static object GetMetaData(Session s, object[] a)
		{
			XepClass c = XepClass.Get(s.Db, Str(a, 0));
			if (c == null) return "-1," + Missing(a);
			var m = new List<string> { Collation.Format(s.Db.Get(XepClass.Defs, c.Name, "time")), c.Flat ? "1" : "0", c.Global, c.Final ? "1" : "0",
				c.Indices.Count.ToString(), c.IdKey.Length == 0 ? "%%" : string.Join(":", c.IdKey) };
			foreach (var t in c.Types) m.AddRange(t);
			return string.Join(",", m);
		}

		[Routine(Routine, "DeleteClass")]
		static object DeleteClass(Session s, object[] a)
		{
			object error = DeleteExtent(s, a);
			s.Kill(XepClass.Defs, Str(a, 0));
			return error;
		}

		[Routine(Routine, "DeleteExtent")]
		[Routine(Routine, "CleanUpExtent")]
		static object DeleteExtent(Session s, object[] a)
		{
			XepClass c = XepClass.Get(s.Db, Str(a, 0));
			if (c == null) return Missing(a);
			s.Kill(c.DataGlobal);
			s.Kill(c.IndexGlobal);
			return null;
		}

		[Routine(Routine, "IsExtentEmpty")]
		static object IsExtentEmpty(Session s, object[] a)
		{
			XepClass c = XepClass.Get(s.Db, Str(a, 0));
			return c == null || !c.Scan(s.Db).Any() ? "1" : "0";
		}

		[Routine(Routine, "DeleteObject")]
		static object DeleteObject(Session s, object[] a)
		{
			XepClass c = XepClass.Get(s.Db, Str(a, 0));
			if (c == null) return Missing(a);
			object[] subs = XepClass.Subs(Str(a, 1));
			if (!(s.Db.Get(c.DataGlobal, subs) is byte[] rec)) return NotFound(c, a);
			c.Index(s, subs, rec, false);
			s.Kill(c.DataGlobal, subs);
			return null;
		}

		[Routine(Routine, "UpdateObject")]
		static object UpdateObject(Session s, object[] a)
		{
			XepClass c = XepClass.Get(s.Db, Str(a, 0));
			if (c == null) return Missing(a);
			object[] subs = XepClass.Subs(Str(a, 1));
			if (!(s.Db.Get(c.DataGlobal, subs) is byte[] old)) return NotFound(c, a);
			c.Index(s, subs, old, false);
			Store(s, c, subs, Bytes(a, 2));
			return null;
		}

		[Routine(Routine, "InsertObjectNoId")]
		static object InsertObjectNoId(Session s, object[] a)
		{
			XepClass c = XepClass.Get(s.Db, Str(a, 0));
			if (c == null) return -1L;
			long id = s.Db.Increment(c.DataGlobal, new object[0], 1);
			Store(s, c, new object[] { id }, Bytes(a, 1));
			return id;
		}

		[Routine(Routine, "InsertObject")]
		static object InsertObject(Session s, object[] a)
		{
			XepClass c = XepClass.Get(s.Db, Str(a, 0));
			if (c == null) return Missing(a);
			object[] subs = ListCodec.Decode(Bytes(a, 1)).ToArray();
			if (s.Db.Data(c.DataGlobal, subs) % 2 == 1) return "ID key not unique for extent '" + c.Name + "'";
			Store(s, c, subs, Bytes(a, 2));
			return null;
		}

		static void Store(Session s, XepClass c, object[] subs, byte[] rec)
		{
			s.Set(c.DataGlobal, subs, rec);
			c.Index(s, subs, rec, true);
		}

		// Indexing is not left to a background job here: starting or awaiting it brings the index up to date at
		// once (WaitForIndexing answers "1", done), and stopping it leaves nothing to stop.
		[Routine(Routine, "StartIndexing")]
		static object StartIndexing(Session s, object[] a) => Reindex(s, a, null);

		[Routine(Routine, "WaitForIndexing")]
		static object WaitForIndexing(Session s, object[] a) => Reindex(s, a, "1");

		static object Reindex(Session s, object[] a, string done)
		{
			XepClass c = XepClass.Get(s.Db, Str(a, 0));
			if (c == null) return Missing(a);
			c.Reindex(s);
			return done;
		}

		[Routine(Routine, "StopIndexing")]
		static object StopIndexing(Session s, object[] a) => XepClass.Get(s.Db, Str(a, 0)) == null ? Missing(a) : null;
	}
}
