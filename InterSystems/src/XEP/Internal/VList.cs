/*
 * Encodes values into a growable byte buffer as a sequence of length-prefixed items, and reads
 * them back in the same order. Each item has a length header, then a type byte, then content. The
 * header is one byte, or a zero byte followed by a 16-bit or 32-bit little-endian length. An item
 * with no content and type byte 1 stands for null. The append overloads pick the narrowest
 * integer, float or text form and write through makeItem, which grows the buffer and advances
 * length. The getters share one cursor: each calls eltLength to find the next item and step past
 * it, so reads must follow the order of the appends. Array appends reserve two bytes, append each
 * element, and then wrapArray wraps all the elements as one nested item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace InterSystems.XEP.Internal
{
  /// <summary>
  /// One instance can both build and read a list: writes go at length, and reads walk forward from
  /// lastReadOffset.
  /// </summary>
  public sealed class VList
  {
    /// <summary>
    /// Type byte values, written right after the length header. Value 1 also marks null when the
    /// item has no content, which is why empty text is written as a single zero byte and not as an
    /// empty item.
    /// </summary>
    const byte ITEM_ASCII   = 1 ;
    const byte ITEM_UNICODE = 2 ;
    const byte ITEM_POSINT  = 4 ;
    const byte ITEM_NEGINT  = 5 ;
    const byte ITEM_POSNUM  = 6 ;
    const byte ITEM_NEGNUM  = 7 ;
    const byte ITEM_DOUBLE  = 8 ;

    /// <summary>
    /// Starting capacity, and the extra room added whenever makeItem or appendNull grows the
    /// buffer.
    /// </summary>
    const int INITIAL_SIZE = 100000;
    bool isUnicode;

    /// <summary>
    /// Only the first length bytes are encoded data; the rest is spare capacity.
    /// </summary>
    internal byte[] data;
    internal int length;
    internal bool isNull;
    /// <summary>
    /// Content length of the item eltLength last found, without the header or the type byte.
    /// </summary>
    int elLength;
    /// <summary>
    /// Inside the current item: at the type byte after eltLength, and at the content once a getter
    /// has read the type byte.
    /// </summary>
    int readOffset;
    /// <summary>
    /// Start of the next unread item; eltLength moves it past the current item, and atEnd compares
    /// it with length.
    /// </summary>
    int lastReadOffset;

    // type of serverside representation for string values
    string serverLocale = "ISO-8859-1";

    // Latin1 encoding
    Encoding Latin1Encoding = Encoding.GetEncoding("ISO-8859-1");

    // Possible DateTime field formats
    string[] dtformats = new string[5]{ 
        "yyyy-MM-dd HH:mm:ss.fffffff", 
        "yyyy-MM-dd HH:mm:ss.fff", 
        "yyyy-MM-dd HH:mm:ss",
        "yyyy-MM-dd HH:mm",
        "yyyy-MM-dd"
    };

    /// <summary>
    /// Empty writable list with the default capacity and the cursor at the start.
    /// </summary>
    internal VList()
    {
      data = new byte[INITIAL_SIZE];
      length = 0;
      lastReadOffset = 0;
      readOffset = 0;
    }

    /// <summary>
    /// Copies ba into a buffer of at least INITIAL_SIZE so later appends have room, and puts the
    /// cursor on the first item.
    /// </summary>
    internal VList(byte[] ba, bool isUnicode, string serverLocale)
    {
      isNull = false;
      lastReadOffset = 0;
      readOffset = 0;
      data = new byte[Math.Max(ba.Length, INITIAL_SIZE)];
      Array.Copy(ba,0,data,0,ba.Length);
      length = ba.Length;
      this.isUnicode = isUnicode;
      this.serverLocale = serverLocale;
    }

    internal VList(bool isUnicode, string serverLocale)
    {
      this.isUnicode = isUnicode;
      this.serverLocale = serverLocale;
      data = new byte[INITIAL_SIZE];
      length = 0;
    }

    /// <summary>
    /// Empty list with an exact starting capacity; makeItem grows it when needed.
    /// </summary>
    internal VList(int size)
    {
      data = new byte[size];
      length = 0;
    }

    /// <summary>
    /// Resets l's cursor and length, then copies the content of this list's next item into l as one
    /// ASCII item. l's buffer is replaced when the content plus a 4-byte margin would not fit.
    /// </summary>
    internal VList getVList(VList l)
    {      
      l.lastReadOffset = 0;
      l.readOffset = 0;
      l.elLength = 0;
      l.isNull = false;
      l.length = 0;
      byte [] b = getBytes();
      if (b.Length+4 > l.data.Length)
        l.data = new byte[b.Length + 4];
      l.append(b);
      return l;
    }
    
    /// <summary>
    /// Returns a new list whose bytes are the content of the next item, so a nested list written by
    /// an array append or by append(VList) can be read item by item. A null item gives a list with
    /// isNull set and length 0.
    /// </summary>
    internal VList getVList()
    {
      VList l = new VList ( isUnicode, serverLocale );
      l.lastReadOffset = 0;
      l.readOffset = 0;
      l.elLength = 0;
      l.isNull = false;
      byte [] b = getBytes();
      if (b == null) { 
        l.isNull = true;
        return l; 
      }
      // The content array becomes the buffer itself, with no spare capacity; a later append grows
      // it through makeItem.
      l.data = b;
      l.length = b.Length;
      return l;
    }

    // Create a copy of the VList buffer
    internal byte [] copyData()
    {
      byte [] b = new byte[this.length];
      Array.Copy (this.data, 0, b, 0, this.length);
      return b;
    }

    // Copy the buffer to specied byte array
    internal void copyData(byte[] buffer, int offset)
    {
        // The destination must have room for length bytes starting at offset.
        Array.Copy(this.data, 0, buffer, offset, this.length);
    }

    // Clear the buffer for further use
    internal void clear()
    {
      // Only the write position is reset; the buffer and the read offsets keep their values.
      length = 0;
    }

    /// <summary>
    /// Replaces the contents with a copy of ba, keeps the buffer when it is large enough, and moves
    /// the cursor back to the first item.
    /// </summary>
    internal void setAuxList(byte[] ba)
    {
      isNull = false;
      lastReadOffset = 0;
      readOffset = 0;
      if ( ba.Length>data.Length )
        data = new byte[ba.Length];
      Array.Copy(ba,0,data,0,ba.Length);
      length = ba.Length;
    }

    /// <summary>
    /// Reads the next item's content without checking its type. A null item gives null, and the
    /// single zero byte used for empty text gives an empty array. readOffset is left on the type
    /// byte, hence the +1.
    /// </summary>
    internal byte[] getBytes()
    {
      if (eltLength())
        return null; 
      if ( elLength==1 &&  data[readOffset+1]==0 )
        return new byte[0];
      byte [] b = new byte[elLength];
      Array.Copy(data, readOffset + 1, b, 0, elLength);
      return b;
    }

    /// <summary>
    /// Narrows getLong, so only integer items are accepted.
    /// </summary>
    internal short getShort()
    {
      return (short)getLong();
    }

    /// <summary>
    /// Reads a POSINT or NEGINT item; other types throw, and a null item gives 0 with isNull set.
    /// Type 4 with content 2C 01 gives 300.
    /// </summary>
    internal int getInt()
    {
      if (eltLength())
        return 0;
      byte type = data[readOffset++];
      switch (type)
      {
        case ITEM_POSINT :
          return (int)grabPosLong(readOffset, elLength); 
        case ITEM_NEGINT :
          return (int)grabNegLong(readOffset, elLength);
        default:
          throw new XEPException("Invalid number wire type: "+type);
      }
    }

    /// <summary>
    /// Reads through getInt and keeps the low 16 bits.
    /// </summary>
    [CLSCompliant(false)]
    internal ushort getUShort()
    {
      return (ushort)getInt();
    }

    /// <summary>
    /// Reads through getLong and keeps the low 32 bits.
    /// </summary>
    [CLSCompliant(false)]
    internal uint getUInt()
    {
      return (uint)getLong();
    }

    /// <summary>
    /// Accepts only POSINT items and reads them unsigned, so 8-byte values above long.MaxValue come
    /// back whole; NEGINT throws.
    /// </summary>
    [CLSCompliant(false)]
    internal ulong getULong()
    {
      if (eltLength())
        return 0;
      byte type = data[readOffset++];
      switch (type)
      {
        case ITEM_POSINT :
          return grabPosULong(readOffset, elLength);
        default:
          throw new XEPException("Invalid number wire type: " + type);
      }
    }

    /// <summary>
    /// Narrows getDouble, so it accepts the same item types.
    /// </summary>
    internal float getFloat()
    {
      return (float)getDouble();
    }

    /// <summary>
    /// Each nullable getter first calls the plain getter, which sets isNull through eltLength. It
    /// then returns null for a null item instead of the 0 the plain getter gives.
    /// </summary>
    internal Nullable<short> getInt16()
    {
      long n = getLong();
      if (isNull)
        return null;
      return (short)n;
    }

    internal Nullable<int> getInt32()
    {
      int i = getInt();
      if (isNull)
        return null;
      return i;
    }

    internal Nullable<long> getInt64()
    {
      long l = getLong();
      if (isNull)
        return null;
      return l;
    }

    [CLSCompliant(false)]
    internal Nullable<ushort> getUInt16()
    {
      ushort n = getUShort();
      if (isNull)
        return null;
      return n;
    }

    [CLSCompliant(false)]
    internal Nullable<uint> getUInt32()
    {
      uint ui = getUInt();
      if (isNull)
        return null;
      return ui;
    }

    [CLSCompliant(false)]
    internal Nullable<ulong> getUInt64()
    {
      ulong ul = getULong();
      if (isNull)
        return null;
      return ul;
    }

    internal Nullable<float> getSingle()
    {
      double d = getDouble();
      if (isNull)
        return null;
      return (float)d;
    }

    internal Nullable<double> getDoubleW() // To work with generic queries
    {
      double d = getDouble();
      if (isNull)
        return null;
      return d;
    }

    /// <summary>
    /// Accepts every numeric item type and ASCII text. Text that does not parse gives 0, because
    /// TryParse sets the out value to 0 on failure; a null item gives null.
    /// </summary>
    internal Nullable<decimal> getDecimal()
    {
      
      if (eltLength())
        if (isNull)
          return null;
        else return new Nullable<decimal>(new decimal(0));
      byte type = data[readOffset++];
      switch (type)
      {
        case ITEM_POSNUM :
          // POSNUM and NEGNUM content is a signed scale byte followed by the integer part;
          // grabPosNumeric and grabNegNumeric combine the two.
          return new Nullable<decimal>(grabPosNumeric(readOffset, elLength));
        case ITEM_NEGNUM:
          return new Nullable<decimal>(grabNegNumeric(readOffset, elLength));
        case ITEM_ASCII:
          decimal temp = new decimal(0);
          decimal.TryParse(Latin1Encoding.GetString(data, readOffset, elLength), out temp);
          return new Nullable<decimal>(temp);
        case ITEM_POSINT:
          return new Nullable<decimal>(grabPosLong(readOffset, elLength));
        case ITEM_NEGINT:
          return new Nullable<decimal>(grabNegLong(readOffset, elLength));
        case ITEM_DOUBLE:
          return new Nullable<decimal>((decimal)grabDouble(readOffset, elLength));
        default:
          throw new XEPException("Invalid type: "+type);
      }
    }

    /// <summary>
    /// Returns text as a string, any integer item as a long, and a float or double item as a
    /// double; POSNUM and NEGNUM items throw.
    /// </summary>
    internal object getObject()
    {
      if (eltLength())
        return null;
      switch (data[readOffset++])
      {
        case ITEM_ASCII :
          return Latin1Encoding.GetString(data, readOffset, elLength);
        case ITEM_UNICODE :
          return Encoding.Unicode.GetString(data, readOffset, elLength);
        case ITEM_POSINT :
          return grabPosLong(readOffset, elLength); 
        case ITEM_NEGINT :
          return grabNegLong(readOffset, elLength);
        case ITEM_DOUBLE:
          return grabDouble(readOffset, elLength);
        default:
          throw new XEPException("Invalid type wire.");
      }
    }

    /// <summary>
    /// Returns the first content byte, whatever the item's type. The null flag from eltLength is
    /// not checked here and stays in isNull.
    /// </summary>
    internal byte getByte()
    {
      eltLength();
      return data[readOffset + 1];
    }

    [CLSCompliant(false)]
    internal sbyte getSByte()
    {
      eltLength();
      return (sbyte)data[readOffset + 1];
    }

    internal char getChar()
    {
      eltLength();
      return (Char)(data[readOffset + 1]);
    }

    /// <summary>
    /// Parses the text with the invariant culture against any of dtformats. Both formats written by
    /// append(DateTime?) are in that list; text that matches none makes ParseExact throw.
    /// </summary>
    internal Nullable<DateTime> getDateTime()
    {
      string s = getString();
      if (s == null)
        return null;
      return DateTime.ParseExact(s, this.dtformats, CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    /// <summary>
    /// A null item gives null; otherwise the first content byte, widened to char.
    /// </summary>
    internal Nullable<char> getCharW()
    {
      if ( eltLength() )
        return null;
      return (char)data[readOffset+1];
    }

    internal Nullable<byte> getByteW()
    {
      if ( eltLength() )
        return null;
      return data[readOffset+1];
    }

    [CLSCompliant(false)]
    internal Nullable<sbyte> getSByteW()
    {
      if ( eltLength() )
        return null;
      return (sbyte)data[readOffset+1];
    }

    /// <summary>
    /// Integer items only. Content is little-endian: POSINT is zero-filled and NEGINT is filled
    /// with 0xFF, so an empty POSINT reads as 0 and an empty NEGINT as -1.
    /// </summary>
    internal long getLong()
    {
      if (eltLength())
        return 0;
      byte type = data[readOffset++];
      switch (type)
      {
        case ITEM_POSINT :
          return grabPosLong(readOffset, elLength); 
        case ITEM_NEGINT :
          return grabNegLong(readOffset, elLength);
        default:
          throw new XEPException("Invalid number wire type: "+type);
      }
    }

    /// <summary>
    /// Accepts float, double, integer, scaled numeric and ASCII text items. Text that fails
    /// TryParse gives 0.0, and so does a null item.
    /// </summary>
    internal double getDouble()
    {
      if (eltLength())
        return 0.0E0;
      
      byte type = data[readOffset++];
      switch (type)
      {
        case ITEM_DOUBLE :
          return grabDouble(readOffset, elLength);
        case ITEM_ASCII:
          double temp = 0.0;
          double.TryParse(Latin1Encoding.GetString(data, readOffset, elLength), out temp);
          return temp;
        case ITEM_POSINT:
          return grabPosLong(readOffset, elLength);
        case ITEM_NEGINT:
          return grabNegLong(readOffset, elLength);
        case ITEM_POSNUM:
          return (double)this.grabPosNumeric(readOffset, elLength);
        case ITEM_NEGNUM:
          return (double)this.grabNegNumeric(readOffset, elLength);
        default:
          throw new XEPException("Invalid type: "+type);
      }
    }
    
    /// <summary>
    /// A null item gives null, and the single zero content byte gives an empty string, which is how
    /// empty strings are written. ASCII items decode as Latin-1 and UNICODE items as UTF-16
    /// little-endian.
    /// </summary>
    internal string getString()// throws XEPException
    {
      if (eltLength())
        return null; 
      byte type = data[readOffset++];
      if ( elLength==1 &&  data[readOffset]==0 )
        return "";
      switch (type)
      {
        case ITEM_ASCII : 
          return Latin1Encoding.GetString(data, readOffset, elLength);
        case ITEM_UNICODE :
          return Encoding.Unicode.GetString(data, readOffset, elLength);
        default:
          throw new XEPException("Invalid type wire");
      }
    }

    /// <summary>
    /// Reads an integer item, so a bool written by append(bool) as 1 or 0 reads back; any non-zero
    /// integer is true.
    /// </summary>
    internal bool getBool()
    {
      return (getShort() != 0);
    }

    internal Nullable<bool> getBooleanW()
    {
      short? s = getInt16();
      if (isNull)
        return null;
      return s != 0;
    }

    /// <summary>
    /// Empty text and null items both give null; text that is not a GUID makes the Guid constructor
    /// throw.
    /// </summary>
    internal Nullable<Guid> getGuid()
    {
      string strGuid = this.getString();
      if (strGuid == null || strGuid == string.Empty)
        return null;

      return new Guid(strGuid);
    }

    /// <summary>
    /// Same pattern as getGuid, with the Uri constructor doing the parsing.
    /// </summary>
    internal Uri getUri()
    {
      string strUri = this.getString();
      if (strUri == null || strUri == string.Empty)
        return null;

      return new Uri(strUri);
    }

    /// <summary>
    /// Same pattern as getGuid, with the Version constructor doing the parsing.
    /// </summary>
    internal Version getVersion()
    {
      string strVersion = this.getString();
      if (strVersion == null || strVersion == string.Empty)
        return null;

      return new Version(strVersion);
    }

    /// <summary>
    /// Writes len bytes of b, from offset, as one ASCII item. Empty input becomes the single zero
    /// byte, because an ASCII item with no content reads as null.
    /// </summary>
    internal void append(byte[] b, int offset, int len)
    {
      if (b.Length == 0 || len == 0)
      {
        int o = makeItem(length, 2);
        data[o] = ITEM_ASCII;
        data[o + 1] = 0;
        return;
      }
      int off = length;
      off = makeItem(off,len+1);
      data[off++] = ITEM_ASCII;
      Array.Copy(b, offset, data, off, len);
    }

    /// <summary>
    /// Same encoding as the three-argument overload, over the whole array; getBytes returns such
    /// content unchanged.
    /// </summary>
    internal void append(byte[] b)
    {
      if (b.Length == 0)
      {
        int o = makeItem(length, 2);
        data[o] = ITEM_ASCII;
        data[o + 1] = 0;
        return;
      }
      int off = length;
      int len = b.Length;
      off = makeItem(off,len+1);
      data[off++] = ITEM_ASCII;
      Array.Copy(b, 0, data, off, len);
    }
    
    /// <summary>
    /// Negative values take the NEGINT path and all others the POSINT path; both write only the low
    /// bytes that differ from the fill byte used on read.
    /// </summary>
    internal void append(short val)
    {
      if (val < 0) stuffNegInt(val);
      else         stuffPosInt(val);
    }
    
    internal void append(int val)
    {
      if (val < 0) stuffNegInt(val);
      else         stuffPosInt(val);
    }
    
    internal void append(long val)
    {
      if (val < 0) stuffNegLong(val);
      else         stuffPosLong(val);
    }
    
    internal void append(ushort val)
    {
      stuffPosInt(val);
    }
    
    /// <summary>
    /// uint widens to long without any change of sign and is written as POSINT.
    /// </summary>
    internal void append(uint val)
    {
      stuffPosLong(val);
    }
    
    /// <summary>
    /// ulong goes through the overload that compares unsigned values, so values above long.MaxValue
    /// get 8 bytes.
    /// </summary>
    internal void append(ulong val)
    {
      stuffPosLong(val);
    }

    /// <summary>
    /// Stores the 4-byte float as a DOUBLE item; grabDouble tells the two widths apart by content
    /// length, 4 or 8.
    /// </summary>
    void append(float val)
    {
      int off = makeItem(length, 5);
      data[off] = ITEM_DOUBLE;
      Array.Copy(BitConverter.GetBytes(val), 0, data, off + 1, 4);
    }
    
    /// <summary>
    /// A double that survives a round trip through float, such as 0.5, is written in 4 bytes;
    /// others, such as 0.1, take 8.
    /// </summary>
    void append(double val)
    {
      if (val == (float)val)
      {
        this.append((float)val);
        return;
      }

      byte[] doubleBytes = BitConverter.GetBytes(val);
      int off = makeItem(length, 9);
      data[off] = ITEM_DOUBLE;
      Array.Copy(doubleBytes, 0, data, off + 1, 8);
    }

    /// <summary>
    /// Null is the two bytes 2 and 1: a short header for an item with no content whose type byte is
    /// 1, which eltLength reports as null.
    /// </summary>
    internal void appendNull()
    {
      // Grows by INITIAL_SIZE here, because this path does not go through makeItem.
      if (length + 2 > data.Length)
      {
        byte [] data2 = new byte[data.Length+INITIAL_SIZE];
        Array.Copy(data,0,data2,0,data.Length);
        data = data2;
      }
      data[length++] = 2;
      data[length++] = 1;
    }

    /// <summary>
    /// Each nullable overload writes the null marker or passes the value to the plain overload.
    /// </summary>
    internal void append(short? val)
    {
      if (val == null)
      {
        appendNull();
        return;
      }
      append(val.Value);
    }

    internal void append(int? val)
    {
      if (val == null)
      {
        appendNull();
        return;
      }
      append(val.Value);
    }

    internal void append(long? val)
    {
      if (val == null)
      {
        appendNull();
        return;
      }
      append(val.Value);
    }

    internal void append(ushort? val)
    {
      if (val == null)
      {
        appendNull();
        return;
      }
      append(val.Value);
    }

    internal void append(uint? val)
    {
      if (val == null)
      {
        appendNull();
        return;
      }
      append(val.Value);
    }

    internal void append(ulong? val)
    {
      if (val == null)
      {
        appendNull();
        return;
      }
      append(val.Value);
    }
    internal void append(float? val)
    {
      if (val == null)
      {
        appendNull();
        return;
      }
      append(val.Value);
    }
    internal void append(double? val)
    {
      if (val == null)
      {
        appendNull();
        return;
      }
      append(val.Value);
    }

    /// <summary>
    /// Whole values become integer items and values with a fraction become scaled integers. Values
    /// outside the long range, or whose scaled form does not fit, are written as text.
    /// </summary>
    internal void append(decimal val)
    {
      // If the number is too big, convert it to a string
      if (val > long.MaxValue || val < long.MinValue)
      {
          this.append(val.ToString());
          return;
      }

      // The remainder by 1 is zero only for whole numbers, so 42.0m becomes the integer item 42.
      if (Decimal.Remainder(val, 1) == 0)
      {
        append(Convert.ToInt64(val));
        return;
      }

      string strdecimal = val.ToString();
      // The scale is minus the number of fraction digits left after dropping trailing zeros. For
      // 12.340 rendered as "12.340": length 6, '.' at index 2, one trailing zero, so scale = -(6 -
      // 2 - 1 - 1) = -2.
      sbyte scale = (sbyte)-(strdecimal.Length - strdecimal.IndexOf('.') - 1 - (strdecimal.Length - strdecimal.TrimEnd("0".ToCharArray()).Length));
      long converted;

      // Multiplying by 10^-scale makes the value whole: 12.34 × 100 = 1234. If the conversion
      // throws, the value is written as text instead.
      try { converted = Decimal.ToInt64(Decimal.Multiply(val, (decimal)Math.Pow(10, -scale))); }
      catch { this.append(val.ToString()); return; }

      // The sign picks the fill byte used on read. 1234 with scale -2 is written as 05 06 FE D2
      // 04: size, type, scale byte, then the value's low and high bytes.
      if (converted < 0)
        stuffNegNum(converted, scale);
      else
        stuffPosNum(converted, scale);

    }

    internal void append(decimal? val)
    {
      if (val == null)
      {
        appendNull();
        return;
      }
      append(val.Value);
    }

    /// <summary>
    /// Appends the string to VList using Latin-1 encoding when every character fits, otherwise Unicode.
    /// The Latin-1 encoding is used whenever possible as it is most compact in terms of transferred data.
    /// </summary>
    /// <param name="val">string object</param>
    internal void append(string val)
    {
      if (val == null)
      {
        appendNull();
        return;
      }

      // An empty string becomes the single zero content byte, which getString turns back into an
      // empty string.
      if (val.Length == 0)
      {
        int o = makeItem(length, 2);
        data[o] = ITEM_ASCII;
        data[o + 1] = 0;
        return;
      }

      // Latin-1 is tried first; it undoes its own write if a character above 255 shows up.
      if (!this.stuffLatin1(val))
        this.stuffUnicode(val);
    }

    internal void append(DateTime? value)
    {
      if (value == null)
      {
        appendNull();
        return;
      }
      

      // Whole seconds (ticks divisible by 10,000,000) use the shorter format; anything finer keeps
      // all seven fraction digits. Both formats are in dtformats for getDateTime.
      if ((value.Value.Ticks % TimeSpan.TicksPerSecond) == 0)
        append(value.Value.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
      else
        append(value.Value.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Writes the byte as a one-byte ASCII item; getString reads a 0 byte written this way as an
    /// empty string.
    /// </summary>
    internal void append(byte value)
    {
       int off = makeItem(length, 2);
       data[off] = ITEM_ASCII;
       data[off + 1] = value;
    }

    internal void append(byte? value)
    {
      if (value == null)
      {
        appendNull();
        return;
      }
      append(value.Value);
    }

    /// <summary>
    /// Only the low 8 bits of the char are stored, so 'A' becomes 0x41.
    /// </summary>
    internal void append(char value)
    {
      int off = makeItem(length, 2);
      data[off] = ITEM_ASCII;
      data[off + 1] = (byte)value;
    }

    internal void append(char? value)
    {
      if (value == null)
      {
        appendNull();
        return;
      }
      append(value.Value);
    }

    /// <summary>
    /// Written as the integer 1 or 0, which getBool and getBooleanW read back.
    /// </summary>
    internal void append(bool value)
    {
      if (value)
        append(1);
      else
        append(0);
    }

    internal void append(bool? value)
    {
      if (value == null)
      {
        appendNull();
        return;
      }
      append(value.Value);
    }

    /// <summary>
    /// Written in the Guid's default text form, which getGuid parses.
    /// </summary>
    internal void append(Guid? value)
    {
      if (value == null)
      {
        this.appendNull();
      }
      else
      {
        this.append(value.ToString());
      }
    }

    internal void append(Uri value)
    {
      if (value == null)
      {
        this.appendNull();
        return;
      }

      this.append(value.ToString());
    }

    internal void append(Version value)
    {
      if (value == null)
      {
        this.appendNull();
        return;
      }

      this.append(value.ToString());
    }

    /// <summary>
    /// Embeds the other list's encoded bytes as one ASCII item, which getVList() can later open as
    /// a list.
    /// </summary>
    internal void append(VList list)
    {
      append(list.data, 0, list.length);
    }

    /// <summary>
    /// Checks the runtime type in the order shown. decimal is written as invariant-culture text
    /// rather than as a scaled number, and char[] becomes a nested array. Types not listed, such as
    /// bool or byte, throw.
    /// </summary>
    internal void append(object obj)
    {
      if (obj == null)
      {
        appendNull();
        return;
      }
      if (obj is string)
      {
        append((string)obj);
        return;
      }
      if (obj is int)
      {
        append((int)obj);
        return;
      }    
      if (obj is long)
      {
        append((long)obj);
        return;
      }    
      if (obj is short)
      {
        append((short)obj);
        return;
      }    
      if (obj is uint)
      {
        append((uint)obj);
        return;
      }    
      if (obj is ulong)
      {
        append((ulong)obj);
        return;
      }    
      if (obj is ushort)
      {
        append((ushort)obj);
        return;
      }    
      if (obj is double)
      {
        append((double)obj);
        return;
      }    
      if (obj is float)
      {
        append((float)obj);
        return;
      }    
      if (obj is byte[])
      {
        append((byte[])obj);
        return;
      }    
      if (obj is char[])
      {
        append((char[])obj);
        return;
      }    
      if (obj is VList)
      {
        append(((VList)obj).data, 0, ((VList)obj).length);
        return;
      }
      if (obj is DateTime)
      {
        append((DateTime?)obj);
        return;
      }
      if (obj is decimal)
      {
        this.append(((decimal)obj).ToString(CultureInfo.InvariantCulture));
        return;
      }
      throw new XEPException("Type " + obj.GetType().FullName + " cannot be appended to VList.");
    }

    /// <summary>
    /// True once the cursor has passed the last item; a list of length 0 is at its end from the
    /// start.
    /// </summary>
    internal bool atEnd()
    {
      if (lastReadOffset >= length)
        return true;
      return false;
    }

    /// <summary>
    /// Counts the items from the current read position to the end, then moves the cursor back to
    /// the first item.
    /// </summary>
    internal int count()
    {
      int i = 0;
      while (this.skip(1))
        i++;
      this.lastReadOffset = 0;
      this.readOffset = 0;
      return i;
    }

    /// <summary>
    /// Moves lastReadOffset over whole items using only their headers. It returns false, without
    /// moving, if the end comes first, and throws when a long header would run past length.
    /// </summary>
    internal bool skip(int items)
    {
      int off = lastReadOffset;
      for (int i = 0;  i < items;  i++)
      {
        if (off == length)
          return false;
        // A non-zero first byte is a short header whose value is the whole item size; this
        // includes the one-byte null marker 1.
        if (data[off] != 0)
          off += data[off] & 0xff;
        else if (off + 2 < length)
        {
          // Zero starts a long header: a 16-bit length that counts the type byte and the content,
          // or, when that is zero, a 32-bit length after it. The +4 and +3 add back the header
          // bytes, so a 16-bit length of 300 skips 303 bytes.
          int itemLen = ((data[off + 1] & 0xff) | ((data[off + 2] & 0xff) << 8));
          if (itemLen == 0)
          {
             if (off + 6 >= length)
               throw new XEPException("Incorrect List Format.");
             itemLen = ((((data[off + 3] & 0xff) | 
             ((data[off + 4] & 0xff) << 8) |
             ((data[off + 5] & 0xff) << 16) |
             ((data[off + 6] & 0xff) << 24))) + 4);
          }
          off += itemLen + 3;
        }
        else throw new XEPException("Incorrect List Format.");
      }
      lastReadOffset = off;
      return true;
    }

    /// <summary>
    /// UTF-16 little-endian: two bytes per char, plus the type byte.
    /// </summary>
    void stuffUnicode(string s)
    {
      int count = s.Length;
      int off = makeItem(length, count * 2 + 1);
      data[off++] = ITEM_UNICODE;
      Encoding.Unicode.GetBytes(s, 0, count, data, off);
    }

    /// <summary>
    /// Checking the first char before reserving space avoids writing a header at all when the text
    /// starts outside Latin-1. A later char above 255 restores length, so stuffUnicode overwrites
    /// the partial item.
    /// </summary>
    bool stuffLatin1(string s)
    {
      if (s[0] > 255)
        return false;
      int count = s.Length;
      int oLength = length;
      char c;
      int off = makeItem(length, count + 1);
      data[off++] = ITEM_ASCII;
      for (int i = 0; i < count; i++)
      {
        c = s[i];
        if (c > 255)
        {
          length = oLength;
          return false;
        }
        data[off + i] = (byte)c;
      }
      return true;
    }

    /// <summary>
    /// Reserves an item of len bytes (type plus content) at off, writes its header, moves length
    /// past the whole item and returns the offset of the type byte; off must be the current length.
    /// len 3 writes 04; len 300 writes 00 2C 01; larger items get three zero bytes and a 32-bit
    /// length.
    /// </summary>
    int makeItem(int off, int len)
    {
      if (length + len + 7 > data.Length) // the header takes up to 7 bytes more
      {
        // The new buffer adds INITIAL_SIZE beyond what this item needs, so most small appends do
        // not reallocate.
        byte [] data2 = new byte[length+len+INITIAL_SIZE];
        Array.Copy(data,0,data2,0,data.Length);
        data = data2;
      }
      if (len < 255)
      {
        // The short header counts itself as well, so the stored byte is the whole item size, at
        // most 255.
        len++;
        length += len;
        data[off] = (byte)len;
        return off + 1;
      }
      if (len < 65536)
      {
        // Long headers hold len alone; their 3 or 7 bytes are added to length here, and skip and
        // eltLength add them back.
        length += len + 3;
        data[off] = 0;
        data[off + 1] = (byte)len;
        data[off + 2] = (byte)(len >> 8);
        return off + 3;
      }
      else
      {
        length += len + 7;
        data[off] = 0;
        data[off + 1] = 0;
        data[off + 2] = 0;
        data[off + 3] = (byte)len;
        data[off + 4] = (byte)(len >> 8);
        data[off + 5] = (byte)(len >> 16);
        data[off + 6] = (byte)(len >> 24);
        return off + 7;
      }
    }

    /// <summary>
    /// Writes only as many low bytes as needed, since reading fills the rest with 0xFF. -1 has no
    /// content, -200 one byte, -300 two, values down to -16777216 three, and smaller values four.
    /// </summary>
    void stuffNegInt(int val)
    {
      int off = length;
      if (val < -65536)
      {
        if (val < -16777216)
        {
          off = makeItem(off,5);
          data[off + 4] = (byte)(val >> 24);
        }
        else off = makeItem(off,4);
        data[off + 3] = (byte)(val >> 16);
        data[off + 2] = (byte)(val >> 8);
        data[off + 1] = (byte)val;
      }
      else if (val < -256)
      {
        off = makeItem(off,3);
        data[off + 2] = (byte)(val >> 8);
        data[off + 1] = (byte)val;
      }
      else if (val != -1)
      {
        off = makeItem(off,2);
        data[off + 1] = (byte)val;
      }
      else
      {
        off = makeItem(off,1);
      }
      data[off] = ITEM_NEGINT;
    }

    /// <summary>
    /// Same shape as stuffNegInt with zero fill: 0 has no content, and 300 is written as 04 04 2C
    /// 01 (size, type, low byte, high byte).
    /// </summary>
    void stuffPosInt(int val)
    {
      int off = length;
      if (val > 65535)
      {
        if (val > 16777215)
        {
          off = makeItem(off,5);
          data[off + 4] = (byte)(val >> 24);
        }
        else off = makeItem(off,4);
        data[off + 3] = (byte)(val >> 16);
        data[off + 2] = (byte)(val >> 8);
        data[off + 1] = (byte)val;
      }
      else if (val > 255)
      {
        off = makeItem(off,3);
        data[off + 2] = (byte)(val >> 8);
        data[off + 1] = (byte)val;
      }
      else if (val != 0)
      {
        off = makeItem(off,2);
        data[off + 1] = (byte)val;
      }
      else
      {
        off = makeItem(off,1);
      }
      data[off] = ITEM_POSINT;
    }

    void stuffPosLong(long val)
    {
      // i is the number of content bytes, the fewest whose zero-extension gives val back; 0 gets
      // none and reads back as 0.
      int i;
      if (val <= 0x0FFFFFFFF)
      {
        if (val <= 0x0FFFF)
        {
          if (val <= 0x0FF)
          {
            if (val <= 0)
              i = 0;
            else
              i = 1;
          }
          else
            i = 2;
        }
        else
        {
          if (val <= 0x0FFFFFF)
            i = 3;
          else
            i = 4;
        }
      }
      else
      {
        if (val <= 0x0FFFFFFFFFFFF)
        {
          if (val <= 0x0FFFFFFFFFF)
            i = 5;
          else
            i = 6;
        }
        else
        {
          if (val <= 0x0FFFFFFFFFFFFFF)
            i = 7;
          else
            i = 8;
        }
      }
      int off = stuffRawLong(val, i, 0);
      data[off] = ITEM_POSINT;
    }
    
    /// <summary>
    /// Same byte count for ulong. The cast to long keeps the bit pattern, so stuffRawLong's shifts
    /// still produce the right bytes, and grabPosULong reads them back unsigned.
    /// </summary>
    void stuffPosLong(ulong val)
    {
      int i;
      if (val <= 0x0FFFFFFFFUL)
      {
        if (val <= 0x0FFFFUL)
        {
          if (val <= 0x0FFUL)
          {
            if (val <= 0UL)
              i = 0;
            else
              i = 1;
          }
          else
            i = 2;
        }
        else
        {
          if (val <= 0x0FFFFFFUL)
            i = 3;
          else
            i = 4;
        }
      }
      else
      {
        if (val <= 0x0FFFFFFFFFFFFUL)
        {
          if (val <= 0x0FFFFFFFFFFUL)
            i = 5;
          else
            i = 6;
        }
        else
        {
          if (val <= 0x0FFFFFFFFFFFFFFUL)
            i = 7;
          else
            i = 8;
        }
      }
      int off = stuffRawLong((long)val, i, 0);
      data[off] = ITEM_POSINT;
    }
    
    void stuffNegLong(long val)
    {
      // i bytes filled out with 0xFF cover every value down to -2^(8i), and these thresholds
      // choose a count within that range: -1 gets none and -256 one byte.
      int i;
      if (val >= -0x0100000000)
      {
        if (val >= -0x010000)
        {
          if (val >= -0x0100)
          {
            if (val >= -0x01)
              i = 0;
            else
              i = 1;
          }
          else
            i = 2;
        }
        else
        {
          if (val >= -0x0100000)
            i = 3;
          else
            i = 4;
        }
      }
      else
      {
        if (val >= -0x01000000000000)
        {
          if (val >= -0x010000000000)
            i = 5;
          else
            i = 6;
        }
        else
        {
          if (val >= -0x0100000000000000)
            i = 7;
          else
            i = 8;
        }
      }
      int off = stuffRawLong(val, i, 0);
      data[off] = ITEM_NEGINT;
    }

    void stuffPosNum(long val, sbyte scale)
    {
      // Same byte count as stuffPosLong, with one extra byte reserved for the scale between the
      // type byte and the value.
      int i;
      if (val <= 0x0FFFFFFFF)
      {
        if (val <= 0x0FFFF)
        {
          if (val <= 0x0FF)
          {
            if (val <= 0)
              i = 0;
            else
              i = 1;
          }
          else
            i = 2;
        }
        else
        {
          if (val <= 0x0FFFFFF)
            i = 3;
          else
            i = 4;
        }
      }
      else
      {
        if (val <= 0x0FFFFFFFFFFFF)
        {
          if (val <= 0x0FFFFFFFFFF)
            i = 5;
          else
            i = 6;
        }
        else
        {
          if (val <= 0x0FFFFFFFFFFFFFF)
            i = 7;
          else
            i = 8;
        }
      }
      int off = stuffRawLong(val, i, 1);
      // stuffRawLong returned the position of the scale byte, so the type byte sits just before
      // it.
      data[off - 1] = ITEM_POSNUM;
      data[off] = (byte)scale;
    }

    void stuffNegNum(long val, sbyte scale)
    {
      // Negative counterpart of stuffPosNum; the value bytes are read back with 0xFF fill.
      int i;
      if (val >= -0x0100000000)
      {
        if (val >= -0x010000)
        {
          if (val >= -0x0100)
          {
            if (val >= -0x01)
              i = 0;
            else
              i = 1;
          }
          else
            i = 2;
        }
        else
        {
          if (val >= -0x0100000)
            i = 3;
          else
            i = 4;
        }
      }
      else
      {
        if (val >= -0x01000000000000)
        {
          if (val >= -0x010000000000)
            i = 5;
          else
            i = 6;
        }
        else
        {
          if (val >= -0x0100000000000000)
            i = 7;
          else
            i = 8;
        }
      }
      int off = stuffRawLong(val, i, 1);
      data[off - 1] = ITEM_NEGNUM;
      data[off] = (byte)scale;
    }
    
    /// <summary>
    /// Reserves the type byte, off extra bytes and len value bytes. It writes val little-endian by
    /// falling through from the highest byte down, and returns the position just before the value
    /// bytes; with off 0 that is the type byte.
    /// </summary>
    int stuffRawLong(long val, int len, int off)
    {
      int ret = length;
      ret = makeItem(ret, len + 1 + off) + off;
      switch (len)
      {
        case 8 :
          data[ret + 8] = (byte)(val >> 56); goto case 7;
        case 7 : 
          data[ret + 7] = (byte)(val >> 48); goto case 6;
        case 6 : 
          data[ret + 6] = (byte)(val >> 40); goto case 5;
        case 5 : 
          data[ret + 5] = (byte)(val >> 32); goto case 4;
        case 4 : 
          data[ret + 4] = (byte)(val >> 24); goto case 3;
        case 3 :
          data[ret + 3] = (byte)(val >> 16); goto case 2;
        case 2 :
          data[ret + 2] = (byte)(val >> 8); goto case 1;
        case 1 :
          data[ret + 1] = (byte)val; break;
      }
      return ret;
    }

    /// <summary>
    /// Finds the item at lastReadOffset: sets readOffset to its type byte, elLength to its content
    /// length and lastReadOffset to the next item, then returns whether the item is null.
    /// </summary>
    bool eltLength()
    {
      isNull = false;
      readOffset = lastReadOffset;
      if (data[readOffset] == 0)
      {
        if (readOffset+3 > this.length)
          throw new XEPException("Incorrect list format: " + (readOffset+3) + " > " + length);
        // A long header's 16-bit length, or the 32-bit one when the 16-bit length is zero, counts
        // the type byte as well as the content, hence the decrement below.
        elLength = (data[readOffset+1]&0xff) | ((data[readOffset+2]&0xff)<<8);
        readOffset += 3;
        if (elLength == 0)
        {
          elLength = data[readOffset]&0xff | ((data[readOffset+1]&0xff)<<8) 
                      | ((data[readOffset+2]&0xff)<<16) | ((data[readOffset+3]&0xff)<<24);
          readOffset += 4; 
        }   
        elLength--;
      }
      else
      {
        if (data[readOffset] == 1)
        {                    // It is a NULL
          // The lone marker takes one byte, so the next item starts right after it.
          lastReadOffset++;
          elLength = 0;
          isNull = true;
          return isNull;
        }
        if (readOffset>=length) 
          throw new XEPException("Incorrect list format: "+readOffset+" >= "+length);
        // The short header's byte counts itself and the type byte, so 4 means two content bytes.
        elLength = (data[readOffset++]&0xff) - 2;
      }
      // Another check
      if (readOffset + elLength >= this.length)
        throw new XEPException("Incorrect list format: " + (readOffset + elLength + 1) + " > " + length);
      // Points one past the last content byte, since readOffset is still on the type byte.
      lastReadOffset = readOffset+elLength+1;
      // An item with no content and type byte 1 is the two-byte null written by appendNull, and by
      // an empty array.
      if (elLength == 0 && data[readOffset] == 1)
        isNull = true;
      return isNull;
    }

    /// <summary>
    /// Content is a signed scale byte followed by the value: scale byte 0xFE (-2) with value 1234
    /// gives 1234 × 10^-2 = 12.34.
    /// </summary>
    decimal grabPosNumeric(int offset, int len)
    {
      return Decimal.Multiply(grabPosLong(offset + 1, len - 1), (decimal)Math.Pow(10, ((sbyte)data[offset])));
    }

    decimal grabNegNumeric(int offset, int len)
    {
      return Decimal.Multiply(grabNegLong(offset + 1, len - 1), (decimal)Math.Pow(10, ((sbyte)data[offset])));
    }

    /// <summary>
    /// Copies up to 8 little-endian bytes into a zeroed buffer, so missing high bytes are 0;
    /// reversing on big-endian hosts lets BitConverter read the same order.
    /// </summary>
    long grabPosLong(int offset, int len)
    {
      if (len == 1)
        return data[offset]&0xff;
      if ( len==0 )
        return 0L;
      else if ( len<=8 )
      {
        byte [] b = { 0, 0, 0, 0, 0, 0, 0, 0 };
        Array.Copy(data,offset,b,0,len);
        if (!BitConverter.IsLittleEndian)
          Array.Reverse(b,0,8);
        return BitConverter.ToInt64(b,0);
      }
      else
        throw new XEPException("Numeric value out of range.");
    }

    /// <summary>
    /// Unsigned version of grabPosLong, for values that use all 8 bytes.
    /// </summary>
    ulong grabPosULong(int offset, int len)
    {
      if (len == 1)
        return (ulong)(data[offset]&0xff);
      if ( len==0 )
        return 0L;
      else if (len <= 8)
      {
        byte[] b = { 0, 0, 0, 0, 0, 0, 0, 0 };
        Array.Copy(data, offset, b, 0, len);
        if (!BitConverter.IsLittleEndian)
          Array.Reverse(b, 0, 8);
        return BitConverter.ToUInt64(b, 0);
      }
      else
        throw new XEPException("Numeric value out of range.");
    }

    /// <summary>
    /// Like grabPosLong, but the buffer starts as all 0xFF, so the missing high bytes make the
    /// result negative. One byte 0x38 gives -200, and no content gives -1.
    /// </summary>
    long grabNegLong(int offset, int len)
    {
      if (len == 1)
        return data[offset] | ~0xff;
      if (len==0) 
        return -1L;
      else if ( len<=8 )
      {
        byte [] b = { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff };
        Array.Copy(data,offset,b,0,len);
        if (!BitConverter.IsLittleEndian)
          Array.Reverse(b,0,8);
        return BitConverter.ToInt64(b,0);
      }
      else
        throw new XEPException("Numeric value out of range.");      
    }

    /// <summary>
    /// The content length picks double or float; any other length gives 0.0.
    /// </summary>
    double grabDouble(int offset, int len)
    {
      if (len == 8)
        return BitConverter.ToDouble(data, offset);
      if (len == 4)
        return BitConverter.ToSingle(data,offset);
      return 0.0;
    }

    /// <summary>
    /// Little-endian, so 0x01020304 is written as 04 03 02 01.
    /// </summary>
    internal static void write4ByteInt(byte[] ba, int offset, int val)
    {
      ba[offset]   = (byte) val;
      ba[offset+1] = (byte) (val >> 8);
      ba[offset+2] = (byte) (val >> 16);
      ba[offset+3] = (byte) (val >> 24);
    }
    
    /// <summary>
    /// Start of the array item being built: the array appends set it and wrapArray reads it.
    /// </summary>
    int oldLength;

    /// <summary>
    /// Turns the 2 bytes reserved at oldLength, plus the element items after them, into one ASCII
    /// item; x is its total size, reserved bytes included. Three ints 1, 2, 3 take 3 bytes each, so
    /// x = 11 and the header is 0B 01. From 255 on, the content moves right to make room for a long
    /// header: 300 content bytes give the header 00 2D 01 01.
    /// </summary>
    void wrapArray()
    {
      int x = length - oldLength;
      if (length + 6 > data.Length) // the long forms widen the header by up to 6 bytes; the 2 reserved ones may lie past the end
        Array.Resize(ref data, length + INITIAL_SIZE);
      if (x < 255)
      {
        data[oldLength] = (byte)x;
        data[oldLength + 1] = ITEM_ASCII;
        return;
      }
      x--; // the long forms count the type byte and the content, as makeItem writes them
      if (x < 65536)
      {
        Array.Copy(data, oldLength + 2, data, oldLength + 4, x - 1);
        data[oldLength] = 0;
        data[oldLength + 1] = (byte)x;
        data[oldLength + 2] = (byte)(x >> 8);
        data[oldLength + 3] = ITEM_ASCII;
        length += 2;
      }
      else
      {
        Array.Copy(data, oldLength + 2, data, oldLength + 8, x - 1);
        data[oldLength] = 0;
        data[oldLength + 1] = 0;
        data[oldLength + 2] = 0;
        data[oldLength + 3] = (byte)x;
        data[oldLength + 4] = (byte)(x >> 8);
        data[oldLength + 5] = (byte)(x >> 16);
        data[oldLength + 6] = (byte)(x >> 24);
        data[oldLength + 7] = ITEM_ASCII;
        length += 6;
      }
    }

    /// <summary>
    /// Reserves the two header bytes, appends each element as its own item, and leaves the header
    /// to wrapArray. An empty array becomes an item holding only the type byte, which reads back as
    /// null.
    /// </summary>
    internal void append(string[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    internal void append(int[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }
    
    [CLSCompliant(false)]
    internal void append(uint[] array)
    {  
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    internal void append(long[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    [CLSCompliant(false)]
    internal void append(ulong[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    internal void append(double[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    internal void append(short[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    [CLSCompliant(false)]
    internal void append(ushort[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    internal void append(float[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    /// <summary>
    /// Elements go through append(DateTime?), so each one is text in one of the two formats.
    /// </summary>
    internal void append(DateTime[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append((DateTime?)array[i]);
      wrapArray();
    }

    internal void append(bool[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    /// <summary>
    /// Elements go through append(decimal), so each one is an integer, a scaled number or text, as
    /// that overload decides.
    /// </summary>
    internal void append(decimal[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    /// <summary>
    /// Elements go through append(Guid?), so each one is written as text.
    /// </summary>
    internal void append(Guid[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append((Guid?)array[i]);
      wrapArray();
    }

    internal void append(Uri[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    internal void append(Version[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    /// <summary>
    /// Each byte becomes its own one-byte ASCII item, not one block of bytes.
    /// </summary>
    internal void appendByteArray(byte[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }

    /// <summary>
    /// Each sbyte is widened to short, so it is written as a signed integer item.
    /// </summary>
    [CLSCompliant(false)]
    internal void appendSByteArray(sbyte[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append((short)array[i]);
      wrapArray();
    }

    /// <summary>
    /// Each char keeps only its low 8 bits, as in append(char).
    /// </summary>
    internal void append(char[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }
    
    /// <summary>
    /// Elements go through append(object), so they follow its type checks, and an element of an
    /// unlisted type throws.
    /// </summary>
    internal void append(object[] array)
    {
      oldLength = length;
      length += 2;
      for (int i = 0; i < array.Length; i++)
        append(array[i]);
      wrapArray();
    }
  }
}
