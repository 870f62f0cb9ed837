/*
 * Stand-in for the in-process database engine: the native library stubs/mdsdotnet hands each of its
 * isc_globals_* calls to the method of the same name here (without the prefix). Connections, node
 * references and value lists are handles into a table; strings and bytes handed back stay valid in a
 * per-thread buffer until the next call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace InterSystems.Data.CacheClient
{
	public static unsafe class Engine
	{
		/// <summary>
		/// This is a fixed text, whereas the real engine reports the version and build of the
		/// server it is running on.
		/// </summary>
		public const string ProductVersion = "In-memory database stand-in 2015.1.3 (Build 705)";

		// Value and subscript type codes of the engine's interface
		const int INT = 1, ASTRING = 3, INT4 = 6, FLOAT = 12, HFLOAT = 13, WSTRING = 15, IEEE_DBL = 19, NORES = -13;
		// Call argument types and return options
		const int ARG_STRING = 1, ARG_BYTES = 2, ARG_INT = 4, ARG_LONG = 5, ARG_DOUBLE = 6, ARG_LIST = 8;
		const int RETURN_BYTES = 2, RETURN_VOID = 3, RETURN_LIST = 4;
		const int LOCK_INCREMENTAL = 1, LOCK_SHARED = 2, LOCK_IMMEDIATE_RELEASE = 4;

		sealed class Conn { public Session S; public IntPtr Dispatcher; public readonly Database Private = new Database(); }
		sealed class NRef { public Conn C; public string Name; public readonly List<object> Subs = new List<object>(); public bool Private; }
		sealed class VL { public List<byte> Data = new List<byte>(); public int Pos; }

		static readonly Dictionary<long, object> handles = new Dictionary<long, object>();
		static long nextHandle;
		[ThreadStatic] static Conn current;
		static Conn last;
		[ThreadStatic] static IntPtr buffer;
		[ThreadStatic] static int bufferSize;

		static long Add(object o) { lock (handles) { handles[++nextHandle] = o; return nextHandle; } }

		static T H<T>(long h) where T : class
		{
			lock (handles) return handles.TryGetValue(h, out object o) && o is T t ? t : throw new CacheError("Invalid handle " + h);
		}

		static string Str(short* s, int len) => s == null ? "" : new string((char*)s, 0, len);

		static byte[] Copy(byte* b, int len)
		{
			var v = new byte[len];
			if (len > 0) Marshal.Copy((IntPtr)b, v, 0, len);
			return v;
		}

		/// <summary>A value's bytes: bytes (and value lists) as they are, anything else as its string in 8 bits.</summary>
		static byte[] BytesOf(object v) => v as byte[] ?? Collation.Bytes(Collation.Format(v));

		/// <summary>A whole number that fits in 32 bits as an int, which the caller reads as the engine's 4-byte integer.</summary>
		static object Narrow(object v) => v is long l && l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : v;

		/// <summary>Loads data into an existing value list, to be read from its first item.</summary>
		static int Reuse(long listImpl, byte[] data)
		{
			VL l = H<VL>(listImpl);
			l.Data = data.ToList();
			l.Pos = 0;
			return 1;
		}

		static IntPtr Out(byte[] b)
		{
			if (b.Length + 2 > bufferSize)
			{
				if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
				bufferSize = Math.Max(1024, b.Length + 2);
				buffer = Marshal.AllocHGlobal(bufferSize);
			}
			Marshal.Copy(b, 0, buffer, b.Length);
			return buffer;
		}

		static short* Out(string s, int* len) { *len = s.Length; return (short*)Out(Encoding.Unicode.GetBytes(s)); }

		/// <summary>For an engine error: the exception dispatcher its connection registered (which turns it into the caller's own exception) and its arguments.</summary>
		public static IntPtr Dispatcher(Exception e, int* kind, int* code, int* msgLen, IntPtr* msg)
		{
			if (!(e is CacheError ce)) return IntPtr.Zero;
			*kind = ce.Kind;
			*code = ce.Code;
			*msg = (IntPtr)Out(ce.Message, msgLen);
			return (current ?? last)?.Dispatcher ?? IntPtr.Zero;
		}

		// ---- node references

		static Conn C(NRef r) => r.C ?? current ?? last ?? throw new CacheError("Not connected", 1, 401);

		static object[] Subs(NRef r) => r.Subs.ToArray();

		static Database Db(NRef r) => r.Private ? C(r).Private : C(r).S.Db;

		static object Value(NRef r) => Db(r).Get(r.Name, Subs(r));

		static object Defined(NRef r) => Value(r) ?? throw new CacheError("<UNDEFINED>" + Collation.Ref(r.Name, Database.Norm(Subs(r))), 2);

		static void Set(NRef r, object v)
		{
			if (r.Private) C(r).Private.SetValue(r.Name, Database.Norm(Subs(r)), v);
			else C(r).S.Set(r.Name, Subs(r), v);
		}

		public static long NodeReference_initDotNetImpl() => Add(new NRef());
		public static long NodeReference_initNameDotNetImpl(short* name, int nameLen) => Add(new NRef { Name = Database.CheckName(Str(name, nameLen)) });
		public static long NodeReference_initSessionDotNetImpl(long sessionImpl) => Add(new NRef { C = H<Conn>(sessionImpl) });
		public static long NodeReference_initSessionNameDotNetImpl(long sessionImpl, short* name, int nameLen) =>
			Add(new NRef { C = H<Conn>(sessionImpl), Name = Database.CheckName(Str(name, nameLen)) });
		public static void NodeReference_setNameDotNetImpl(long impl, short* name, int nameLen) => H<NRef>(impl).Name = Database.CheckName(Str(name, nameLen));
		public static void NodeReference_setNameNoValidateDotNetImpl(long impl, short* name, int nameLen) => H<NRef>(impl).Name = Str(name, nameLen);
		public static void NodeReference_closeDotNetImpl(long impl) { lock (handles) handles.Remove(impl); }
		public static void NodeReference_unlockCriticalSectionDotNetImpl() { } // results live in per-thread buffers: nothing is held between calls

		public static long NodeReference_getObjectDotNetImpl(long impl, int* retLen, int* typeCode, double* doubleVal) => ObjectOf(Value(H<NRef>(impl)), retLen, typeCode, doubleVal);

		static long ObjectOf(object v, int* retLen, int* typeCode, double* doubleVal)
		{
			switch (v)
			{
				case null: *typeCode = NORES; return 0;
				case int i: *typeCode = INT4; return i;
				case long l: *typeCode = INT; return l;
				case double d: *typeCode = IEEE_DBL; *doubleVal = d; return 0;
			}
			*typeCode = WSTRING;
			return (long)Out(Collation.Format(v), retLen);
		}

		public static short* NodeReference_getStringDotNetImpl(long impl, int* stringLen)
		{
			object v = Value(H<NRef>(impl));
			return v == null ? null : Out(Collation.Format(v), stringLen);
		}

		public static byte* NodeReference_getBytesDotNetImpl(long impl, int* len)
		{
			object v = Value(H<NRef>(impl));
			if (v == null) return null;
			byte[] b = BytesOf(v);
			*len = b.Length;
			return (byte*)Out(b);
		}

		public static long NodeReference_getListDotNetImpl(long impl)
		{
			object v = Value(H<NRef>(impl));
			return v == null ? 0 : Add(new VL { Data = BytesOf(v).ToList() });
		}

		public static int NodeReference_getListReuseDotNetImpl(long impl, long listImpl)
		{
			object v = Value(H<NRef>(impl));
			return v == null ? 0 : Reuse(listImpl, BytesOf(v));
		}

		public static int NodeReference_getIntDotNetImpl(long impl) => (int)Collation.ToLong(Defined(H<NRef>(impl)));
		public static long NodeReference_getLongDotNetImpl(long impl) => Collation.ToLong(Defined(H<NRef>(impl)));
		public static double NodeReference_getDoubleDotNetImpl(long impl) => Collation.ToDouble(Defined(H<NRef>(impl)));
		public static void NodeReference_setStringDotNetImpl(long impl, short* s, int len) => Set(H<NRef>(impl), Str(s, len));
		public static void NodeReference_setListDotNetImpl(long impl, long listImpl) => Set(H<NRef>(impl), H<VL>(listImpl).Data.ToArray());
		public static void NodeReference_setIntDotNetImpl(long impl, int i) => Set(H<NRef>(impl), i);
		public static void NodeReference_setLongDotNetImpl(long impl, long l) => Set(H<NRef>(impl), l);
		public static void NodeReference_setDoubleDotNetImpl(long impl, double d) => Set(H<NRef>(impl), d);

		public static void NodeReference_setBytesDotNetImpl(long impl, byte* b, int len) => Set(H<NRef>(impl), Copy(b, len));

		// The record store of XEP: the bytes set at the subnode numbered by the node's counter (Database.Increment).
		public static long NodeReference_setNextSubNodeBytesDotNetImpl(long impl, byte* b, int len)
		{
			NRef r = H<NRef>(impl);
			byte[] v = Copy(b, len);
			long id = Db(r).Increment(r.Name, Subs(r), 1);
			r.Subs.Add(id);
			try { Set(r, v); } finally { r.Subs.RemoveAt(r.Subs.Count - 1); }
			return id;
		}

		public static void NodeReference_appendIntSubscriptDotNetImpl(long impl, int i) => H<NRef>(impl).Subs.Add(i);
		public static void NodeReference_appendLongSubscriptDotNetImpl(long impl, long l) => H<NRef>(impl).Subs.Add(l);
		public static void NodeReference_appendDoubleSubscriptDotNetImpl(long impl, double d) => H<NRef>(impl).Subs.Add(d);
		public static void NodeReference_appendStringSubscriptDotNetImpl(long impl, short* s, int len) => H<NRef>(impl).Subs.Add(Str(s, len));

		static void SetSub(long impl, int n, object v)
		{
			var subs = H<NRef>(impl).Subs;
			if (n == subs.Count + 1) subs.Add(v);
			else if (n >= 1 && n <= subs.Count) subs[n - 1] = v;
			else throw new CacheError("Subscript number out of range", 1, 404);
		}

		public static void NodeReference_setIntSubscriptDotNetImpl(long impl, int subscrNum, int val) => SetSub(impl, subscrNum, val);
		public static void NodeReference_setLongSubscriptDotNetImpl(long impl, int subscrNum, long val) => SetSub(impl, subscrNum, val);
		public static void NodeReference_setDoubleSubscriptDotNetImpl(long impl, int subscrNum, double val) => SetSub(impl, subscrNum, val);
		public static void NodeReference_setStringSubscriptDotNetImpl(long impl, int subscrNum, short* valRef, int len) => SetSub(impl, subscrNum, Str(valRef, len));

		public static void NodeReference_setSubscriptCountDotNetImpl(long impl, int count)
		{
			var subs = H<NRef>(impl).Subs;
			if (count < subs.Count) subs.RemoveRange(count, subs.Count - count);
		}

		static object Sub(long impl, int n)
		{
			var subs = H<NRef>(impl).Subs;
			if (n < 1 || n > subs.Count) throw new CacheError("Subscript number out of range", 1, 404);
			return "".Equals(subs[n - 1]) ? "" : Collation.Normalize(subs[n - 1]);
		}

		public static int NodeReference_getIntSubscriptDotNetImpl(long impl, int subscrNum) => (int)Collation.ToLong(Sub(impl, subscrNum));
		public static long NodeReference_getLongSubscriptDotNetImpl(long impl, int subscrNum) => Collation.ToLong(Sub(impl, subscrNum));
		public static double NodeReference_getDoubleSubscriptDotNetImpl(long impl, int subscrNum) => Collation.ToDouble(Sub(impl, subscrNum));
		public static short* NodeReference_getStringSubscriptDotNetImpl(long impl, int* stringLen, int subscrNum) => Out(Collation.Format(Sub(impl, subscrNum)), stringLen);

		public static long NodeReference_getObjectSubscriptDotNetImpl(long impl, int subscrNum, int* retLen, int* typeCode, double* doubleVal)
		{
			return ObjectOf(Narrow(Sub(impl, subscrNum)), retLen, typeCode, doubleVal);
		}

		public static void NodeReference_killDotNetImpl(long impl)
		{
			NRef r = H<NRef>(impl);
			if (r.Private) C(r).Private.Put(r.Name, Database.Norm(Subs(r)), null);
			else C(r).S.Kill(r.Name, Subs(r));
		}

		public static void NodeReference_killNodeDotNetImpl(long impl)
		{
			NRef r = H<NRef>(impl);
			if (r.Private) C(r).Private.KillValue(r.Name, Database.Norm(Subs(r)));
			else C(r).S.KillNode(r.Name, Subs(r));
		}

		public static long NodeReference_incrementDotNetImpl(long impl, int number)
		{
			NRef r = H<NRef>(impl);
			return C(r).S.Db.Increment(r.Name, Subs(r), number);
		}

		static short* Order(long impl, int* stringLen, int dir)
		{
			NRef r = H<NRef>(impl);
			object s = Db(r).Order(r.Name, Subs(r), dir);
			return Out(s == null ? "" : Collation.Format(s), stringLen);
		}

		public static short* NodeReference_nextSubscriptDotNetImpl(long impl, int* stringLen) => Order(impl, stringLen, 1);
		public static short* NodeReference_previousSubscriptDotNetImpl(long impl, int* stringLen) => Order(impl, stringLen, -1);

		static short* Query(long impl, int* stringLen, int dir)
		{
			NRef r = H<NRef>(impl);
			object[] s = Db(r).Query(r.Name, Subs(r).Where(x => !"".Equals(x)).ToArray(), dir);
			return Out(s == null ? "" : Collation.Ref(r.Name, s), stringLen);
		}

		public static short* NodeReference_nextNodeSubscriptsDotNetImpl(long impl, int* stringLen) => Query(impl, stringLen, 1);
		public static short* NodeReference_previousNodeSubscriptsDotNetImpl(long impl, int* stringLen) => Query(impl, stringLen, -1);
		public static int NodeReference_dataDotNetImpl(long impl) { NRef r = H<NRef>(impl); return Db(r).Data(r.Name, Subs(r)); }

		public static void NodeReference_acquireLockDotNetImpl(long impl, int options, int timeout)
		{
			NRef r = H<NRef>(impl);
			C(r).S.Lock(r.Name, Subs(r), (options & LOCK_SHARED) != 0, (options & LOCK_INCREMENTAL) != 0, timeout);
		}

		public static void NodeReference_releaseLockDotNetImpl(long impl, int options)
		{
			NRef r = H<NRef>(impl);
			C(r).S.Unlock(r.Name, Subs(r), (options & LOCK_SHARED) != 0, (options & LOCK_IMMEDIATE_RELEASE) != 0);
		}

		public static void PrivateNodeReference_initDotNetImpl(long impl) => H<NRef>(impl).Private = true;

		/// <summary>Adds one subnode per global of the namespace ("^name", empty value) under the private node.</summary>
		public static void PrivateNodeReference_mergeGlobalsDirectoryDotNetImpl(long impl, short* namespc, int namespcLength)
		{
			NRef r = H<NRef>(impl);
			foreach (string g in Database.Get(Str(namespc, namespcLength)).GlobalNames())
				C(r).Private.SetValue(r.Name, Database.Norm(Subs(r).Concat(new object[] { "^" + g }).ToArray()), "");
		}

		// ---- connections

		public static long Connection_initDotNetImpl() => Add(new Conn());

		/// <summary>
		/// The user and password are never read, so any credentials connect, whereas the real
		/// engine checks them against the server's security before opening the session.
		/// </summary>
		public static void Connection_connectDotNetImpl(long impl, IntPtr exceptionDispatcher, short* Namespace, int namespaceLen, short* user, int userLen, short* password, int passwordLen)
		{
			Conn c = H<Conn>(impl);
			c.Dispatcher = exceptionDispatcher;
			c.S = new Session(Database.Get(Str(Namespace, namespaceLen)));
			current = last = c;
		}

		public static void Connection_closeDotNetImpl(long impl)
		{
			Conn c = H<Conn>(impl);
			c.S?.Close();
			c.S = null;
			if (current == c) current = null;
			if (last == c) last = null;
		}

		static Session S(long impl) => H<Conn>(impl).S ?? throw new CacheError("Not connected", 1, 401);

		public static void Connection_setNamespaceDotNetImpl(long impl, short* ns, int nsLen) => S(impl).Db = Database.Get(Str(ns, nsLen));
		public static void Connection_releaseAllLocksDotNetImpl(long impl) => S(impl).UnlockAll();
		public static void Connection_startTransactionDotNetImpl(long impl) => S(impl).Start();
		public static void Connection_commitDotNetImpl(long impl) => S(impl).Commit();
		public static void Connection_rollbackDotNetImpl(long impl) => S(impl).Rollback();
		public static void Connection_rollbackLevelsDotNetImpl(long impl, int levelCount) => S(impl).Rollback(levelCount);
		public static int Connection_transactionLevelDotNetImpl(long impl) => S(impl).Level;
		public static long Connection_getCurrentThreadId() => Thread.CurrentThread.ManagedThreadId;
		public static void Connection_setGlobalsHomeDotNetImpl(IntPtr globalsHome) { } // the stand-in keeps no files under GLOBALS_HOME
		public static short* Connection_getProductVersionDotNetImpl(long impl, int* stringLen) => Out(ProductVersion, stringLen);

		static object[] Args(short** argv, int argc, byte* argTypes, int* argLengths)
		{
			var a = new object[argc];
			long* v = (long*)argv;
			for (int i = 0; i < argc; i++)
				switch (argTypes[i])
				{
					case ARG_STRING: a[i] = Str((short*)v[i], argLengths[i]); break;
					case ARG_BYTES: a[i] = Copy((byte*)v[i], argLengths[i]); break;
					case ARG_INT: a[i] = *(int*)(v + i); break;
					case ARG_LONG: a[i] = v[i]; break;
					case ARG_DOUBLE: a[i] = *(double*)(v + i); break;
					case ARG_LIST: a[i] = H<VL>(v[i]).Data.ToArray(); break;
				}
			return a;
		}

		static long Call(long impl, int returnOption, string routine, string tag, object[] args, int* returnLength, int* returnType, double* returnDouble)
		{
			object r = Routines.Call(S(impl), routine, tag, args);
			if (returnOption == RETURN_VOID) return 0;
			switch (r)
			{
				case int i: *returnType = INT4; return i;
				case long l: *returnType = INT; return l;
				case double d: *returnType = IEEE_DBL; *returnDouble = d; return 0;
			}
			*returnType = WSTRING;
			if (returnOption == RETURN_LIST) return Add(new VL { Data = BytesOf(r ?? "").ToList() });
			if (returnOption != RETURN_BYTES) return (long)Out(Collation.Format(r ?? ""), returnLength);
			byte[] b = BytesOf(r ?? "");
			*returnLength = b.Length;
			return (long)Out(b);
		}

		public static long Connection_callFunctionDotNetImpl(long impl, int returnOption, short* functionName, int functionNameLength, short* routineName, int routineNameLength, short** argv, int argc, byte* argTypes, int* argLengths, int* returnLength, int* returnType, double* returnDouble) =>
			Call(impl, returnOption, Str(routineName, routineNameLength), Str(functionName, functionNameLength), Args(argv, argc, argTypes, argLengths), returnLength, returnType, returnDouble);

		public static long Connection_callClassMethodDotNetImpl(long impl, int returnOption, short* className, int classNameLength, short* methodName, int methodNameLength, short** argv, int argc, byte* argTypes, int* argLengths, int* returnLength, int* returnType, double* returnDouble) =>
			Call(impl, returnOption, Str(className, classNameLength), Str(methodName, methodNameLength), Args(argv, argc, argTypes, argLengths), returnLength, returnType, returnDouble);

		public static void Connection_callProcedureDotNetImpl(long impl, short* procedureName, int procedureNameLength, short* routineName, int routineNameLength, short** argv, int argc, byte* argTypes, int* argLengths) =>
			Call(impl, RETURN_VOID, Str(routineName, routineNameLength), Str(procedureName, procedureNameLength), Args(argv, argc, argTypes, argLengths), null, null, null);

		static object[] StrArgs(short** argv, int argc) => Enumerable.Range(0, argc).Select(i => argv[i] == null ? null : (object)new string((char*)argv[i])).ToArray();

		public static short* Connection_callCOSFunctionDotNetImpl(long impl, short* functionName, int functionNameLength, short* routineName, int routineNameLength, short** argv, int argc, int* returnLength)
		{
			object r = Routines.Call(S(impl), Str(routineName, routineNameLength), Str(functionName, functionNameLength), StrArgs(argv, argc));
			return Out(Collation.Format(r ?? ""), returnLength);
		}

		public static void Connection_callCOSProcedureDotNetImpl(long impl, short* procedureName, int procedureNameLength, short* routineName, int routineNameLength, short** argv, int argc) =>
			Routines.Call(S(impl), Str(routineName, routineNameLength), Str(procedureName, procedureNameLength), StrArgs(argv, argc));

		// ---- value lists

		public static long ValueList_initDotNetImpl() => Add(new VL());
		public static long ValueList_initBufsizeDotNetImpl(int bufsize) => Add(new VL());
		public static long ValueList_initSessionDotNetImpl(long sessionHandle) => Add(new VL());
		public static long ValueList_initSessionBufsizeDotNetImpl(long sessionHandle, int bufsize) => Add(new VL());
		public static void ValueList_appendStringDotNetImpl(long impl, short* val, int len) => ListCodec.Add(H<VL>(impl).Data, Str(val, len));
		public static void ValueList_appendIntDotNetImpl(long impl, int val) => ListCodec.AddInt(H<VL>(impl).Data, val);
		public static void ValueList_appendLongDotNetImpl(long impl, long val) => ListCodec.AddInt(H<VL>(impl).Data, val);
		public static void ValueList_appendDoubleDotNetImpl(long impl, double val) => ListCodec.Add(H<VL>(impl).Data, val);
		public static void ValueList_appendDecimalDotNetImpl(long impl, long unscaledValue, int scale) => ListCodec.AddDecimal(H<VL>(impl).Data, unscaledValue, scale);

		public static void ValueList_appendBytesDotNetImpl(long impl, byte* val, int len) => ListCodec.Add(H<VL>(impl).Data, Copy(val, len));

		public static void ValueList_appendListDotNetImpl(long impl, long listImpl) => ListCodec.Add(H<VL>(impl).Data, H<VL>(listImpl).Data.ToArray());
		public static void ValueList_appendNullDotNetImpl(long impl) => ListCodec.Add(H<VL>(impl).Data, null);

		/// <summary>Reads the next item of a list: its type and raw data (null data for an undefined item).</summary>
		static int Next(long impl, out byte[] data, out object value)
		{
			VL l = H<VL>(impl);
			byte[] d = l.Data.ToArray();
			if (!ListCodec.Next(d, d.Length, ref l.Pos, out int type, out int off, out int len)) throw new CacheError("<LIST>");
			data = type == ListCodec.Null ? null : ListCodec.Slice(d, off, len);
			value = ListCodec.Value(d, type, off, len);
			return type;
		}

		public static short* ValueList_getNextStringDotNetImpl(long impl, int* len, byte* isUni)
		{
			int type = Next(impl, out byte[] data, out object v);
			if (v == null) return null;
			*isUni = (byte)(type == ListCodec.Unicode ? 1 : 0);
			if (type == ListCodec.Unicode) { *len = data.Length / 2; return (short*)Out(data); }
			byte[] b = type == ListCodec.Ascii ? data : Collation.Bytes(Collation.Format(v));
			*len = b.Length;
			return (short*)Out(b);
		}

		public static int ValueList_getNextIntDotNetImpl(long impl) { Next(impl, out _, out object v); return (int)Collation.ToLong(v); }
		public static long ValueList_getNextLongDotNetImpl(long impl) { Next(impl, out _, out object v); return Collation.ToLong(v); }
		public static double ValueList_getNextDoubleDotNetImpl(long impl) { Next(impl, out _, out object v); return Collation.ToDouble(v); }

		public static byte* ValueList_getNextDecimalDotNetImpl(long impl, int* lenOrScale, long* unscaledValue)
		{
			Next(impl, out _, out object v);
			return Dec(v, lenOrScale, unscaledValue);
		}

		/// <summary>A decimal as unscaled value and scale (null result), or as its text when it does not fit.</summary>
		static byte* Dec(object v, int* lenOrScale, long* unscaledValue)
		{
			if (v == null) { *lenOrScale = -1; return null; }
			string s = v as string;
			if (s == null)
			{
				decimal m = Convert.ToDecimal(v);
				if (ListCodec.Split(m, out long unscaled, out int scale)) { *unscaledValue = unscaled; *lenOrScale = scale; return null; }
				s = m.ToString(System.Globalization.CultureInfo.InvariantCulture);
			}
			*lenOrScale = s.Length;
			return (byte*)Out(Collation.Bytes(s));
		}

		public static byte* ValueList_getNextBytesDotNetImpl(long impl, int* len)
		{
			int type = Next(impl, out byte[] data, out object v);
			if (v == null) return null;
			byte[] b = type == ListCodec.Ascii || type == ListCodec.Unicode ? data : Collation.Bytes(Collation.Format(v));
			*len = b.Length;
			return (byte*)Out(b);
		}

		public static long ValueList_getNextListDotNetImpl(long impl)
		{
			Next(impl, out byte[] data, out _);
			return data == null ? 0 : Add(new VL { Data = data.ToList() });
		}

		public static int ValueList_getNextListReuseDotNetImpl(long impl, long reuseListImpl)
		{
			Next(impl, out byte[] data, out _);
			return data == null ? 0 : Reuse(reuseListImpl, data);
		}

		public static long ValueList_getNextObjectDotNetImpl(long impl, int returnBytes, int* retLen, int* typeCode, double* doubleVal)
		{
			int type = Next(impl, out byte[] data, out object v);
			switch (type)
			{
				case ListCodec.Ascii: *typeCode = ASTRING; *retLen = data.Length; return (long)Out(data);
				case ListCodec.Unicode: *typeCode = WSTRING; *retLen = data.Length / 2; return (long)Out(data);
				case ListCodec.PosNum: case ListCodec.NegNum:
					long unscaled = 0;
					byte* f = Dec(v, retLen, &unscaled);
					*typeCode = f == null ? FLOAT : HFLOAT;
					return f == null ? unscaled : (long)f;
			}
			return ObjectOf(Narrow(v), retLen, typeCode, doubleVal);
		}

		public static void ValueList_skipNextDotNetImpl(long impl, int count) { for (int i = 0; i < count; i++) Next(impl, out _, out _); }
		public static void ValueList_resetToFirstDotNetImpl(long impl) => H<VL>(impl).Pos = 0;

		public static int ValueList_lengthDotNetImpl(long impl)
		{
			byte[] d = H<VL>(impl).Data.ToArray();
			int n = 0, pos = 0;
			while (ListCodec.Next(d, d.Length, ref pos, out _, out _, out _)) n++;
			return n;
		}

		public static void ValueList_clearDotNetImpl(long impl) { VL l = H<VL>(impl); l.Data.Clear(); l.Pos = 0; }
		public static void ValueList_closeDotNetImpl(long impl) { lock (handles) handles.Remove(impl); }
	}
}
