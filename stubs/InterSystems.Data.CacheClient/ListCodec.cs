/*
 * Stand-in for the database's value-list ($LIST) format: each item is a length, a type byte and data
 * (strings 8-bit or UTF-16, integers in little-endian bytes, scaled decimals, IEEE doubles).
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace InterSystems.Data.CacheClient
{
	public static class ListCodec
	{
		public const int Null = 0, Ascii = 1, Unicode = 2, PosInt = 4, NegInt = 5, PosNum = 6, NegNum = 7, Double = 8;

		public static byte[] Encode(IEnumerable<object> items)
		{
			var o = new List<byte>();
			foreach (var v in items) Add(o, v);
			return o.ToArray();
		}

		public static void Add(List<byte> o, object v)
		{
			switch (v)
			{
				case null: o.Add(1); return;
				case int i: AddInt(o, i); return;
				case long l: AddInt(o, l); return;
				case double d: Item(o, Double, BitConverter.GetBytes(d)); return;
				case decimal m:
					if (Split(m, out long unscaled, out int scale)) AddDecimal(o, unscaled, scale);
					else Add(o, Collation.Format(m));
					return;
				case byte[] b: Item(o, Ascii, b); return;
				case IEnumerable<object> list: Item(o, Ascii, Encode(list)); return;
				case string s:
					bool wide = false;
					foreach (char c in s) wide |= c > 255;
					Item(o, wide ? Unicode : Ascii, wide ? Encoding.Unicode.GetBytes(s) : Collation.Bytes(s));
					return;
			}
			Add(o, Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
		}

		/// <summary>A decimal as unscaled value and scale (m = unscaled / 10^scale); false when the unscaled value needs more than 63 bits.</summary>
		public static bool Split(decimal m, out long unscaled, out int scale)
		{
			int[] bits = decimal.GetBits(m);
			long mant = ((long)bits[1] << 32) | (uint)bits[0];
			unscaled = m < 0 ? -mant : mant;
			scale = (bits[3] >> 16) & 0xFF;
			return bits[2] == 0 && bits[1] >= 0;
		}

		public static void AddInt(List<byte> o, long v) => Item(o, v < 0 ? NegInt : PosInt, IntBytes(v));

		public static void AddDecimal(List<byte> o, long unscaled, int scale)
		{
			var b = new List<byte> { (byte)(sbyte)(-scale) };
			b.AddRange(IntBytes(unscaled));
			Item(o, unscaled < 0 ? NegNum : PosNum, b.ToArray());
		}

		static byte[] IntBytes(long v)
		{
			byte[] all = BitConverter.GetBytes(v);
			int n = 8;
			byte fill = (byte)(v < 0 ? 0xFF : 0);
			while (n > 0 && all[n - 1] == fill) n--;
			var r = new byte[n];
			Array.Copy(all, r, n);
			return r;
		}

		static void Item(List<byte> o, int type, byte[] data)
		{
			int len = data.Length + 1;
			if (len < 255) o.Add((byte)(len + 1));
			else if (len < 65536) { o.Add(0); o.Add((byte)len); o.Add((byte)(len >> 8)); }
			else { o.AddRange(new byte[] { 0, 0, 0 }); o.AddRange(BitConverter.GetBytes(len)); }
			o.Add((byte)type);
			o.AddRange(data);
		}

		/// <summary>Reads the item at pos: its type (Null when undefined), where its data starts and how long it is.</summary>
		public static bool Next(byte[] d, int end, ref int pos, out int type, out int off, out int len)
		{
			type = Null; off = pos; len = 0;
			if (pos >= end) return false;
			int total = d[pos], head = 1;
			if (total == 0)
			{
				if (d[pos + 1] == 0 && d[pos + 2] == 0) { total = BitConverter.ToInt32(d, pos + 3); head = 7; }
				else { total = d[pos + 1] | d[pos + 2] << 8; head = 3; }
				total += head;
			}
			if (total > head) { type = d[pos + head]; off = pos + head + 1; len = total - head - 1; }
			pos += total;
			return true;
		}

		/// <summary>The value of an item: string, long, double, decimal or null (8-bit strings as strings).</summary>
		public static object Value(byte[] d, int type, int off, int len)
		{
			switch (type)
			{
				case Ascii: return Collation.Latin1(Slice(d, off, len));
				case Unicode: return Encoding.Unicode.GetString(d, off, len);
				case PosInt: case NegInt: return Int(d, off, len, type == NegInt);
				case Double: return len == 4 ? BitConverter.ToSingle(d, off) : BitConverter.ToDouble(d, off);
				case PosNum: case NegNum:
					long mant = Int(d, off + 1, len - 1, type == NegNum);
					int exp = (sbyte)d[off];
					ulong abs = (ulong)(mant < 0 ? -mant : mant);
					if (exp <= 0 && exp >= -28) return new decimal((int)abs, (int)(abs >> 32), 0, mant < 0, (byte)-exp);
					return (decimal)mant * (decimal)Math.Pow(10, exp);
			}
			return null;
		}

		public static long Int(byte[] d, int off, int len, bool neg)
		{
			var b = new byte[8];
			for (int i = 0; i < 8; i++) b[i] = i < len ? d[off + i] : (byte)(neg ? 0xFF : 0);
			return BitConverter.ToInt64(b, 0);
		}

		public static byte[] Slice(byte[] d, int off, int len) { var r = new byte[len]; Array.Copy(d, off, r, 0, len); return r; }

		public static List<object> Decode(byte[] b)
		{
			var r = new List<object>();
			int pos = 0;
			while (Next(b, b.Length, ref pos, out int t, out int off, out int len)) r.Add(Value(b, t, off, len));
			return r;
		}
	}
}
