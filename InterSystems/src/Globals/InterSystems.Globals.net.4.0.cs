using System;
using System.Globalization;
using System.Runtime.InteropServices;
using InterSystems.Data.CacheClient;

namespace InterSystems.Globals {
  /// <summary>Provides access to Caché Value Lists.</summary>
  ///
  public class ValueList {
    private long __impl;
    internal static MethodWrapper __implMethods;
    private const int CACHE_INT = 1;
    private const int CACHE_DOUBLE = 2;
    private const int CACHE_ASTRING = 3;
    private const int CACHE_INT4 = 6;
    private const int CACHE_FLOAT = 12;
    private const int CACHE_HFLOAT = 13;
    private const int CACHE_WSTRING = 15;
    private const int CACHE_IEEE_DBL = 19;
    private const int CACHE_NORES = -13;
    /// <summary>
    /// creates a <code>ValueList</code>  object from using a new
    /// <code>Connection</code> object derived from implicit
    /// connection information
    /// </summary>
    protected ValueList() {
      Connection conn = ConnectionContext.GetConnection();
      __impl = __implMethods.ValueList_initSessionDotNetImpl(conn.Impl());
    }
    protected ValueList(int bufferSize) {
      Connection conn = ConnectionContext.GetConnection();
      __impl = __implMethods.ValueList_initSessionBufsizeDotNetImpl(conn.Impl(), bufferSize);
    }
    /// <summary>
    /// Do not use
    /// </summary>
    internal ValueList(bool isInternalConstructor) {
      __impl = __implMethods.ValueList_initDotNetImpl();
    }
    internal ValueList(bool isInternalConstructor, int bufferSize) {
      __impl = __implMethods.ValueList_initBufsizeDotNetImpl(bufferSize);
    }
    /// <summary>
    /// Do not use
    /// </summary>
    internal ValueList(long connectionImpl) {
      __impl = __implMethods.ValueList_initSessionDotNetImpl(connectionImpl);
    }
    internal ValueList(long connectionImpl, int bufferSize) {
      __impl = __implMethods.ValueList_initSessionBufsizeDotNetImpl(connectionImpl, bufferSize);
    }
    /// <summary>
    /// Do not use
    /// </summary>
    internal ValueList(long impl, bool dummyArg) {
      __impl = impl;
    }
    /// <summary>Appends a string to this <code>ValueList</code>.</summary>
    public virtual void Append(string value) {
        lock (SyncLock) {
          if (value != null) {
            unsafe {
              IntPtr buf = Marshal.StringToHGlobalUni(value);
              try {
                __implMethods.ValueList_appendStringDotNetImpl(__impl, (short*) buf, value.Length);
              } finally {
                Marshal.FreeHGlobal(buf);
              }
            }
          }
          else 
            __implMethods.ValueList_appendNullDotNetImpl(__impl);
        }
    }
    /// <summary>
    /// Appends an int to this <code>ValueList</code>.
    /// </summary>
    ///
    public virtual void Append(int value) {
        lock (SyncLock)
          __implMethods.ValueList_appendIntDotNetImpl(__impl, value);
    }
    /// <summary>Appends a long value to this <code>ValueList</code>.</summary>
    public virtual void Append(long value) {
        lock (SyncLock)
          __implMethods.ValueList_appendLongDotNetImpl(__impl, value);
    }
    /// <summary>
    /// Appends a double value to this <code>ValueList</code>.
    /// </summary>
    public virtual void Append(double value) {
        lock (SyncLock)
          __implMethods.ValueList_appendDoubleDotNetImpl(__impl, value);
    }
    /// <summary>
    /// Appends a decimal value to this <code>ValueList</code>.
    /// </summary>
    public virtual void Append(decimal value) {
        lock (SyncLock) {
          int[] parts = Decimal.GetBits(value);
          if (parts[2] != 0 || parts[1] < 0) {
            Append(value.ToString(CultureInfo.InvariantCulture));
            return;
          }
          long mantissa = ((long) parts[1] << 32) | (uint) parts[0];
          int exponent = (parts[3] & 0x00FF0000) >> 16;
          bool isNegative = ((parts[3] & 0x80000000L) >> 31) != 0;
          if (isNegative)
            mantissa = -mantissa;
          __implMethods.ValueList_appendDecimalDotNetImpl(__impl, mantissa, exponent);
        }
    }
    /// <summary>
    /// Appends a byte[] value to this <code>ValueList</code>.
    /// </summary>
    public virtual void Append(byte[] value) {
        lock (SyncLock) {
          if (value != null) {
            unsafe {
              IntPtr buf = Marshal.AllocHGlobal(value.Length);
              try {
                Marshal.Copy(value, 0, buf, value.Length);
                __implMethods.ValueList_appendBytesDotNetImpl(__impl, (byte*) buf, value.Length);
              } finally {
                Marshal.FreeHGlobal(buf);
              }
            }
          } else 
            __implMethods.ValueList_appendNullDotNetImpl(__impl);
        }
    }
    /// <summary>
    /// Appends a nested list to this <code>ValueList</code>.
    /// </summary>
    public virtual void Append(ValueList list) {
      lock (SyncLock) {
        if (list == null)
          __implMethods.ValueList_appendNullDotNetImpl(__impl);
        else
          __implMethods.ValueList_appendListDotNetImpl(__impl, list.Impl());
      }
    }
    /// <summary>
    /// Appends each of an array of object values of the following acceptable
    /// types to this <code>ValueList</code> as a separate item. Supported .NET
    /// data classes are: String, Int32, Int64, Double, Decimal, ByteArray,
    /// ValueList; null values are appended as null items.
    /// </summary>
    public virtual void Append(params object[] values) {
      lock (SyncLock) {
      foreach (object item in values) {
        if (item == null) {
          __implMethods.ValueList_appendNullDotNetImpl(__impl);
        }
        else if (item is System.String) {
          Append((System.String) item);
        }
        else if (item is System.Int32) {
          __implMethods.ValueList_appendIntDotNetImpl(__impl, (System.Int32) item);
        }
        else if (item is System.Int64) {
          __implMethods.ValueList_appendLongDotNetImpl(__impl, (System.Int64) item);
        }
        else if (item is System.Double) {
          __implMethods.ValueList_appendDoubleDotNetImpl(__impl, (System.Double) item);
        }
        else if (item is System.Decimal) {
          Append((System.Decimal) item);
        }
        else if (item is System.Byte[]) {
          Append((System.Byte[]) item);
        }
        else if (item is ValueList) {
          __implMethods.ValueList_appendListDotNetImpl(__impl, ((ValueList) item).Impl());
        }
        else {
          throw new GlobalsException("Type " + item.GetType().FullName + " cannot be appended to ValueList");
        }
      }
      }
    }
    /// <summary>
    /// Gets the next string item from the <code>ValueList</code> and
    /// advances to the following item.
    /// </summary>
    public virtual string GetNextString() {
      unsafe {
        lock (SyncLock) {
          short* ptr = null;
          string retVal = null;
          bool isWide;
          Int32 length;
          ptr = __implMethods.ValueList_getNextStringDotNetImpl(__impl, &length, &isWide);
          if (ptr != null) {
            if (isWide)
              retVal = Marshal.PtrToStringUni((IntPtr) ptr, length);
            else
              retVal = Marshal.PtrToStringAnsi((IntPtr) ptr, length);
          }
          return retVal;
        }
      }
    }
    /// <summary>
    /// Gets the next <code>int</code> item from the <code>ValueList</code>
    /// and advances to the following item.
    /// </summary>
    public virtual int GetNextInt() {
        lock (SyncLock)
          return __implMethods.ValueList_getNextIntDotNetImpl(__impl);
    }
    /// <summary>
    /// Gets the next <code>Long</code> value from the
    /// <code>ValueList</code> and advances to the following item.
    /// </summary>
    public virtual long GetNextLong() {
        lock (SyncLock)
          return __implMethods.ValueList_getNextLongDotNetImpl(__impl);
    }
    /// <summary>
    /// Gets the next <code>double</code> value from the
    /// <code>ValueList</code> and advances to the following item.
    /// </summary>
    public virtual double GetNextDouble() {
        lock (SyncLock)
          return __implMethods.ValueList_getNextDoubleDotNetImpl(__impl);
    }
    /// <summary>
    /// Gets the next <code>decimal</code> value from the
    /// <code>ValueList</code> and advances to the following item.
    /// </summary>
    public virtual decimal GetNextDecimal() {
      unsafe {
        lock (SyncLock) {
          Int32 precision;
          long mantissa;
          char* str = __implMethods.ValueList_getNextDecimalDotNetImpl(__impl, &precision, &mantissa);
          decimal retVal;
          if ((IntPtr) str == IntPtr.Zero) {  // no string value returned
            if (precision < 0)
              retVal = new decimal(0);
            else {
              bool isNegative = false;
              if (mantissa < 0) {
                isNegative = true;
                mantissa = -mantissa;
              }
              int low = (int) (mantissa & 0xFFFFFFFF);
              int middle = (int) ((mantissa >> 32) & 0xFFFFFFFF);
              retVal = new decimal(low, middle, 0, isNegative, (byte) precision);
            }
          }
          else {
            string decString = Marshal.PtrToStringAnsi((IntPtr) str, precision);
            retVal = Decimal.Parse(decString, CultureInfo.InvariantCulture);
          }
          return retVal;
        }
      }
    }
    /// <summary>
    /// Gets the next <code>byte[]</code> value from the
    /// <code>ValueList</code> and advances to the following item.
    /// </summary>
    public virtual byte[] GetNextBytes() {
      unsafe {
        lock (SyncLock) {
          Int32 length;
          byte* buf = null;
          byte[] retVal = null;
          buf = __implMethods.ValueList_getNextBytesDotNetImpl(__impl, &length);
          if (buf != null) {
            retVal = new byte[length];
            Marshal.Copy((IntPtr) buf, retVal, 0, length);
          }
          return retVal;
        }
      }
    }
    /// <summary>
    /// Gets the next <code>ValueList</code> item from the
    /// <code>ValueList</code> and advances to the following item.
    /// </summary>
    public virtual ValueList GetNextList() {
        lock (SyncLock) {
          long retVal = __implMethods.ValueList_getNextListDotNetImpl(__impl);
          if (retVal == 0)
            return null;
          else
            return new ValueList(retVal, true);
        }
    }
    /// <summary>
    /// Gets the next <code>ValueList</code> item, reusing the supplied
    /// <code>ValueList</code> object to store the returned list, and
    /// advancing to the following item.
    /// </summary>
    public virtual ValueList GetNextList(ValueList reuseList) {
      lock (SyncLock) {
        ValueList myRetVal = null;
        if (reuseList == null)
          throw new GlobalsException("GetNextList: Cannot reuse null ValueList");
        else {
          bool retVal = __implMethods.ValueList_getNextListReuseDotNetImpl(__impl, reuseList.Impl());
          if (retVal)
            myRetVal = reuseList;
        }
        return myRetVal;
      }
    }
    /// <summary>
    /// Gets the next <code>Object</code> value from the
    /// <code>ValueList</code> and advances to the following item, 
    /// returning instances of the basic .NET base classes: 
    /// String, Int32, Int64, Decimal and Double.
    /// </summary>
    public virtual object GetNextObject() {
        lock (SyncLock)
          return GetNextObject(false);
    }
    /// <summary>
    /// Gets the next <code>Object</code> value from the
    /// <code>ValueList</code> and advances to the following item, 
    /// returning instances of the basic .NET base classes: 
    /// String, Int32, Int64, Decimal and Double. When
    /// <code>returnBytes</code> is true, narrow strings are returned
    /// as a ByteArray.
    /// </summary>
    public virtual object GetNextObject(bool returnBytes) {
      unsafe {
        lock (SyncLock) {
          Int32 strLength = 0, type = 0;
          double doubleVal = 0f;
          long longVal = 0;
          object retVal = null;
          longVal = __implMethods.ValueList_getNextObjectDotNetImpl(__impl, returnBytes, &strLength, &type, &doubleVal);
          if (type == CACHE_WSTRING) {
            retVal = Marshal.PtrToStringUni((IntPtr) longVal, strLength);
          }
          if (type == CACHE_ASTRING) {
            if (returnBytes) {
              byte[] asArray = new byte[strLength];
              Marshal.Copy((IntPtr) longVal, asArray, 0, strLength);
              retVal = asArray;
            }
            else
              retVal = Marshal.PtrToStringAnsi((IntPtr) longVal, strLength);
          }
          if (type == CACHE_FLOAT) {
            bool isNegative = false;
            if (longVal < 0) {
              isNegative = true;
              longVal = -longVal;
            }
            int low = (int) (longVal & 0xFFFFFFFF);
            int middle = (int) ((longVal >> 32) & 0xFFFFFFFF);
            retVal = new decimal(low, middle, 0, isNegative, (byte) strLength);
          }
          if (type == CACHE_HFLOAT) {
            string decString = Marshal.PtrToStringAnsi((IntPtr) longVal, strLength);
            retVal = Decimal.Parse(decString, CultureInfo.InvariantCulture);
          }
          if (type == CACHE_INT) {
            retVal = longVal;
          }
          if (type == CACHE_INT4) {
            retVal = (int) longVal;
          }
          if (type == CACHE_IEEE_DBL) {
            retVal = doubleVal;
          }
          return retVal;
        }
      }
    }
    /// <summary>
    /// Returns all items in the list, starting from the first, in an
    /// object array, with items converted to as close to .NET equivalents
    /// as possible. Returns null if the list is empty.
    /// </summary>
    public virtual object[] GetAll() {
        lock (SyncLock)
          return GetAll(false);
    }
    /// <summary>
    /// Returns all items in the list, starting from the first, in an
    /// object array, with items converted to as close to .NET equivalents
    /// as possible. Returns null if the list is empty.
    /// </summary>
    public virtual object[] GetAll(bool returnBytes) {
      lock (SyncLock) {
        int length = __implMethods.ValueList_lengthDotNetImpl(__impl);
        if (length == 0)
          return null;
        else {
          __implMethods.ValueList_resetToFirstDotNetImpl(__impl);
          object[] retVal = new object[length];
          for (int i = 0; i < length; i++) {
            retVal[i] = GetNextObject(returnBytes);
          }
          return retVal;
        }
      }
    }
    /// <summary>
    /// Advances to the item following <code>count</code> items.
    /// </summary>
    public virtual void SkipNext(int count) {
        lock (SyncLock)
          __implMethods.ValueList_skipNextDotNetImpl(__impl, count);
    }
    /// <summary>Resets the list back to the first item.</summary>
    public virtual void ResetToFirst() {
        lock (SyncLock)
          __implMethods.ValueList_resetToFirstDotNetImpl(__impl);
    }
    /// <summary>Returns the length of this ValueList.</summary>
    public virtual int Length {
      get {
        lock (SyncLock)
          return __implMethods.ValueList_lengthDotNetImpl(__impl);
      }
    }
    /// <summary>Clears this <code>ValueList</code>, removing all items.</summary>
    public virtual void Clear() {
        lock (SyncLock)
          __implMethods.ValueList_clearDotNetImpl(__impl);
    }
    /// <summary>
    /// Closes this <code>ValueList</code> and releases any calleside
    /// resources.
    /// If this method is not called explicitly before disposing of
    /// this object, the resources held by this object are not released
    /// until the process exits.
    /// </summary>
    public virtual void Close() {
      lock (SyncLock) {
          __implMethods.ValueList_closeDotNetImpl(__impl);
          __impl = 0;
      }
    }
    public virtual object SyncLock {
      get {
        return this;
      }
    }
    /// <summary>
    /// Used by InterSystems.NET Extreme classes; do not use.
    /// </summary>
    internal long Impl() {
      return __impl;
    }
  }
}
