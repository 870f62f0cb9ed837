/*
 * Stand-in for the client library's object-persistence channel: the request frames the XEP client
 * writes (a 14-byte header of three little-endian ints, the marker 88 and a function code, then the
 * payload) are answered in this process by the database of the connection's namespace, through the
 * same %apiXEP routines that local connections call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace InterSystems.Data.CacheClient
{
	public partial class CacheADOConnection
	{
		// %apiXEP functions by the code of an 'F' frame
		static readonly string[] xepFunctions = { null, "Handshake", "GetMetaData", "CompareTimestamp", "LoadClass", "Compile", "DeleteClass",
			"DeleteObject", "UpdateObject", "DeleteExtent", "IsExtentEmpty", "CleanUpExtent", "StartIndexing", "StopIndexing", "WaitForIndexing",
			"InsertObjectNoId", "InsertObject", "GetGlobalName" };
		int xepResult;
		internal readonly Dictionary<int, CacheCommand> cursors = new Dictionary<int, CacheCommand>();

		public bool ServerUnicode => true;
		public string ServerLocaleString => "ISO-8859-1";

		/// <summary>The address this client is seen from: the server runs in this process.</summary>
		public string getHostAddress() => "127.0.0.1";

		public new CacheTransaction BeginTransaction() => new CacheTransaction(Session);

		public void xepCall(byte[] buffer, int length) => Xep(buffer, length);
		public byte[] xepCallReturn(byte[] buffer, int length) => (byte[])Xep(buffer, length);
		public int xepCallError(byte[] buffer, int length) => (int)Xep(buffer, length);
		public List<byte[]> xepCallReturnListByteArrays(byte[] buffer, int length) => (List<byte[]>)Xep(buffer, length);

		/// <summary>A bulk store ('G') whose header comes apart from its payload (which starts at offset 0); xepReadHeader gives its result.</summary>
		public void xepWriteHeaderAndSend(byte[] header, byte[] buffer, int length)
		{
			var frame = new byte[14 + length];
			Array.Copy(header, frame, 14);
			Array.Copy(buffer, 0, frame, 14, length);
			xepResult = 0;
			try { Xep(frame, length); } catch (CacheError) { xepResult = 400; }
		}

		public int xepReadHeader(bool unused) => xepResult;

		object Xep(byte[] b, int length)
		{
			Session s = Session ?? throw new CacheError("<DISCONNECT>");
			if (b[12] != 88) throw new CacheError("<PROTOCOL>");
			int p0 = BitConverter.ToInt32(b, 0), p4 = BitConverter.ToInt32(b, 4), p8 = BitConverter.ToInt32(b, 8);
			char function = (char)b[13];
			switch (function)
			{
				case 'S': case 'K': case 'I':
				{
					object[] subs = Ref(Encoding.UTF8.GetString(b, 14, p4), out string global);
					byte[] rec = ListCodec.Slice(b, 14 + p4, p8);
					if (function == 'I') { s.Set(global, subs, rec); return null; }
					long id = s.Db.Increment(global, new object[0], 1);
					s.Set(global, new object[] { id }, rec);
					return ListCodec.Encode(new object[] { id });
				}
				case 'O': case 'E':
				{
					object[] subs = Ref(Encoding.UTF8.GetString(b, 14, p4), out string global);
					if (function == 'E') return s.Db.Data(global, subs) % 2;
					return s.Db.Get(global, subs) as byte[] ?? new byte[0];
				}
				case 'B':
				{
					Ref(Encoding.UTF8.GetString(b, 14, p4), out string global);
					long last = s.Db.Increment(global, new object[0], p8), first = last - p8 + 1;
					for (int i = 0, pos = 14 + p4; i < p8; i++) s.Set(global, new object[] { first + i }, Piece(b, ref pos));
					return ListCodec.Encode(new object[] { first, first + p8 });
				}
				case 'G':
				{
					// the class name, then per record (id key values when p4 is 1) and data, each after its 4-byte length
					int pos = 14;
					XepClass c = XepClass.Get(s.Db, Encoding.UTF8.GetString(Piece(b, ref pos))) ?? throw new CacheError("<CLASS DOES NOT EXIST>");
					for (int i = 0; i < p8; i++)
					{
						object[] subs = p4 == 1 ? Ref("^(" + Encoding.UTF8.GetString(Piece(b, ref pos)) + ")", out _) : new object[] { s.Db.Increment(c.DataGlobal, new object[0], 1) };
						s.Set(c.DataGlobal, subs, Piece(b, ref pos));
					}
					return null;
				}
				case 'F':
				{
					List<object> args = ListCodec.Decode(ListCodec.Slice(b, 14, p0));
					object r = Routines.Call(s, "%apiXEP", xepFunctions[p4], args.Skip(1).ToArray());
					return ListCodec.Encode(new[] { r });
				}
				case 'M':
				{
					List<object> args = ListCodec.Decode(ListCodec.Slice(b, 14, p0));
					// kinds: 0 procedure, 1 function, 2 void class method, 3 class method, 4 and 5 those returning raw bytes;
					// a function comes as tag and routine, a class method as class and method
					bool method = p4 == 2 || p4 == 3 || p4 == 5;
					object r = Routines.Call(s, (string)args[method ? 0 : 1], (string)args[method ? 1 : 0], args.Skip(3).ToArray());
					if (p4 == 4 || p4 == 5) return r as byte[] ?? (r == null ? new byte[0] : Collation.Bytes(Collation.Format(r)));
					return p4 == 1 || p4 == 3 ? ListCodec.Encode(new[] { r }) : new byte[0];
				}
				case 'W':
				{
					List<object> args = ListCodec.Decode(ListCodec.Slice(b, 14, p0));
					if (!cursors.TryGetValue(p8, out CacheCommand command)) throw new CacheError("<INVALID CURSOR>");
					var rows = command.Run(args.Skip(2).ToArray(), out XepClass c);
					return new List<byte[]> { ListCodec.Encode(rows.Select(subs => (object)s.Db.Get(c.DataGlobal, subs))) };
				}
			}
			throw new CacheError("<PROTOCOL>");
		}

		static byte[] Piece(byte[] b, ref int pos)
		{
			int n = BitConverter.ToInt32(b, pos);
			pos += 4 + n;
			return ListCodec.Slice(b, pos - n, n);
		}

		/// <summary>Reads a global reference ^name or ^name(sub,...) with quoted strings; returns its subscripts.</summary>
		static object[] Ref(string text, out string global)
		{
			int open = text.IndexOf('(');
			global = (open < 0 ? text : text.Substring(0, open)).TrimStart('^');
			var subs = new List<object>();
			if (open < 0) return subs.ToArray();
			var sb = new StringBuilder();
			bool quoted = false;
			for (int i = open + 1; i < text.Length; i++)
			{
				char ch = text[i];
				if (ch == '"') { if (quoted && i + 1 < text.Length && text[i + 1] == '"') sb.Append(text[++i]); else quoted = !quoted; }
				else if (!quoted && (ch == ',' || ch == ')')) { subs.Add(sb.ToString()); sb.Clear(); }
				else sb.Append(ch);
			}
			return subs.ToArray();
		}
	}
}
