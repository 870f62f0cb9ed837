/*
 * Exercises connections, node references, value lists, transactions, locks, routine calls and the
 * globals directory against the TESTS database. Every test connects through Connect, which clears
 * ConnectionContext's static fields by reflection and sets the threading model before asking for a
 * connection. Dispose undoes what a test left behind and deletes every global in TESTS. Parallel
 * runs are off for the assembly because all tests share that static context and database. The
 * routines the tests call by name are the static methods below marked with Routine.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using InterSystems.Data.CacheClient;
using InterSystems.Globals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InterSystems.Globals.Tests
{
	public class GlobalsTests : IDisposable
	{
		/// <summary>
		/// Under Plain every thread gets the same Connection object, and under Threaded each thread
		/// gets its own, as ConnectsInEitherModel asserts.
		/// </summary>
		const int Plain = ConnectionContext.THREADING_MODEL_NON_THREAD_SPECIFIC, Threaded = ConnectionContext.THREADING_MODEL_THREAD_SPECIFIC;

		/// <summary>
		/// xUnit builds one instance per test, so GLOBALS_HOME names the test output folder before
		/// every test's first connection.
		/// </summary>
		public GlobalsTests() { Environment.SetEnvironmentVariable("GLOBALS_HOME", AppDomain.CurrentDomain.BaseDirectory); }

		// The context keeps its connection and model for the process; each test starts from none.
		static void ResetContext()
		{
			// The fields are found by name, so renaming one in ConnectionContext makes GetField
			// return null and this line throw.
			foreach (string f in new[] { "__theConnection", "__implMethods", "__threadConnections" })
				typeof(ConnectionContext).GetField(f, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
		}

		static Connection Connect(int model)
		{
			ResetContext();
			ConnectionContext.SetOption(ConnectionContext.THREADING_MODEL, model);
			Connection c = ConnectionContext.GetConnection();
			c.Connect("TESTS", "", "");
			return c;
		}

		public void Dispose()
		{
			var c = (Connection)typeof(ConnectionContext).GetField("__theConnection", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			// Runs only when a connection is still open. Rollback first ends any transaction a
			// test left open, so killing t and closing happen outside it.
			if (c != null && c.IsConnected()) { c.Rollback(); c.CreateNodeReference("t").Kill(); c.Close(); }
			ResetContext();
			ConnectionContext.SetOption(ConnectionContext.THREADING_MODEL, Plain);
			// ToList copies the names before deleting, so the deletes do not change the sequence
			// being walked. Globals that tests created under other names go too.
			foreach (string g in Database.Get("TESTS").GlobalNames().ToList()) new Session(Database.Get("TESTS")).Kill(g);
		}

		/// <summary>
		/// Runs f on a new thread and waits. An exception there is caught and thrown again here so
		/// that the test fails on this thread.
		/// </summary>
		static T OnOtherThread<T>(Func<T> f)
		{
			T r = default(T);
			Exception e = null;
			var t = new Thread(() => { try { r = f(); } catch (Exception x) { e = x; } });
			t.Start();
			t.Join();
			if (e != null) throw e;
			return r;
		}

		[Theory]
		[InlineData(Plain)]
		[InlineData(Threaded)]
		public void ConnectsInEitherModel(int model)
		{
			Connection c = Connect(model);
			Assert.Equal(model, ConnectionContext.GetOption(ConnectionContext.THREADING_MODEL));
			Assert.Equal("TESTS", c.GetNamespace());
			Assert.Contains("2015.1.3", c.GetProductVersion());
			Connection other = OnOtherThread(ConnectionContext.GetConnection);
			// The other thread gets the same object only under Plain. Under Threaded it gets its
			// own connection, which must still be connected below.
			Assert.Equal(model == Plain, ReferenceEquals(c, other));
			c.CreateNodeReference("t").Set("seen");
			if (model == Threaded)
			{
				other.Connect("TESTS", "", "");
				Assert.Equal("seen", other.CreateNodeReference("t").GetString());
				other.Close();
			}
			c.Close();
			Assert.False(c.IsConnected());
			Assert.Throws<GlobalsException>(() => c.GetNamespace());
			// Clears the context, gets a connection after setting option 1 to Plain, then sets it
			// to Threaded and asks again. This sequence must throw GlobalsException.
			if (model == Threaded) Assert.Throws<GlobalsException>(() => { ResetContext(); ConnectionContext.SetOption(1, Plain); ConnectionContext.GetConnection(); ConnectionContext.SetOption(1, Threaded); ConnectionContext.GetConnection(); });
		}

		[Fact]
		public void NodesHoldEachTypeAndConvert()
		{
			NodeReference n = Connect(Plain).CreateNodeReference("t");
			n.Set("abc", "s"); n.Set(7, "i"); n.Set(1L << 40, "l"); n.Set(0.5, "d"); n.Set(new byte[] { 0, 200 }, "b"); n.Set("12abc", "n");
			Assert.Equal("abc", n.GetString("s"));
			Assert.Equal(7, n.GetObject("i"));
			Assert.Equal(1L << 40, n.GetObject("l"));
			Assert.Equal(0.5, n.GetObject("d"));
			Assert.Equal(new byte[] { 0, 200 }, n.GetBytes("b"));
			// The double 0.5 reads back as text without its leading zero.
			Assert.Equal(".5", n.GetString("d"));
			// "12abc" read as an int gives its leading digits, 12, and 0.5 read as an int gives 0,
			// so 0 + 1 is asserted below.
			Assert.Equal(12, n.GetInt("n"));
			Assert.Equal("7", n.GetString("i"));
			Assert.Equal(1, n.GetInt("d") + 1);
			// A missing node reads as null through GetString, but GetInt on it throws
			// UndefinedException.
			Assert.Null(n.GetString("none"));
			Assert.Throws<UndefinedException>(() => n.GetInt("none"));

			n.Set("top");
			n.Set("child", "s", 1);
			Assert.True(n.Exists("s") && n.HasData("s") && n.HasSubnodes("s"));
			// KillNode removes only the data at t("s") and keeps its subnode t("s",1), whereas
			// Kill removes the whole subtree.
			n.KillNode("s");
			Assert.False(n.HasData("s"));
			Assert.Equal("child", n.GetString("s", 1));
			n.Kill("s");
			Assert.False(n.Exists("s"));
			Assert.Equal("top", n.GetString());
			// Increment adds to the stored 7, giving 8. On a node that does not exist it starts
			// from 0, giving 5.
			Assert.Equal(8, n.Increment(1, "i"));
			Assert.Equal(5, n.Increment(5, "fresh"));

			// The reference becomes t("x",3), then t("x","10"), and that subscript reads back as
			// the integer 10. Set writes t("x",10) = "deep". SetSubscriptCount(1) cuts the
			// reference back to t("x"), so GetString(10) reads that same node.
			n.AppendSubscript("x"); n.AppendSubscript(3);
			n.SetSubscript(2, "10");
			Assert.Equal(10, n.GetObjectSubscript(2));
			Assert.Equal("x", n.GetStringSubscript(1));
			n.Set("deep");
			n.SetSubscriptCount(1);
			Assert.Equal(1, n.GetSubscriptCount());
			Assert.Equal("deep", n.GetString(10));
		}

		[Fact]
		public void IteratesInCollationOrder()
		{
			NodeReference n = Connect(Plain).CreateNodeReference("t");
			// Numbers collate first in numeric order (-1.5, 2, 10) and strings after them. "010"
			// sorts as a string, ahead of the letters.
			foreach (object s in new object[] { "b", 10, "a", -1.5, 2, "010" }) n.Set("v", s);
			n.Set("deep", 2, "x");
			var order = new System.Collections.Generic.List<string>();
			// An empty subscript starts the walk, and an empty result ends it.
			for (string s = n.NextSubscript(""); s.Length > 0; s = n.NextSubscript(s)) order.Add(s);
			Assert.Equal(new[] { "-1.5", "2", "10", "010", "a", "b" }, order);
			Assert.Equal("a", n.PreviousSubscript("b"));
			Assert.Equal("b", n.PreviousSubscript(""));

			// The node walk goes depth first and returns subscripts as strings: t(-1.5), then
			// t(2), then t(2,"x"), then t(10). A null result means there is no further node.
			Assert.Equal(new object[] { "2" }, n.NextNodeSubscripts(-1.5));
			Assert.Equal(new object[] { "2", "x" }, n.NextNodeSubscripts(2));
			Assert.Equal(new object[] { "10" }, n.NextNodeSubscripts(2, "x"));
			Assert.Equal(new object[] { "2", "x" }, n.PreviousNodeSubscripts(10));
			Assert.Null(n.NextNodeSubscripts("b"));
		}

		// The engine writes a quote inside a string subscript twice and leaves commas inside quotes alone.
		[Theory]
		[InlineData(Plain)]
		[InlineData(Threaded)]
		public void NodeWalkReturnsQuotedSubscriptsAsStored(int model)
		{
			NodeReference n = Connect(model).CreateNodeReference("t");
			var nodes = new[] { new object[] { "a", 1 }, new object[] { "say \"hi\"", 2 }, new object[] { "x,\"y\",z", "q\"\"" }, new object[] { "z", 3 } };
			foreach (object[] s in nodes) n.Set(string.Join("/", s), s);
			// The walk returns every subscript as a string, so the expected 1, 2 and 3 are turned
			// into "1", "2" and "3".
			nodes = nodes.Select(s => s.Select(x => (object)x.ToString()).ToArray()).ToArray();
			var walked = new System.Collections.Generic.List<object[]>();
			// The count limit stops a walk that loops instead of ending in null.
			for (object[] s = n.NextNodeSubscripts(""); s != null && walked.Count < 10; s = n.NextNodeSubscripts(s))
			{
				walked.Add(s);
				Assert.Equal(string.Join("/", s), n.GetString(s));
			}
			Assert.Equal(nodes, walked);
			Assert.Equal(nodes[2], n.PreviousNodeSubscripts("z"));
		}

		[Fact]
		public void ValueListsRoundTripThroughANode()
		{
			Connection c = Connect(Plain);
			ValueList inner = c.CreateList();
			inner.Append("in", -300);
			ValueList list = c.CreateList();
			// The nine elements cover Unicode and ASCII text, int, long, double, decimal, bytes, a
			// nested list and null. Each must come back through its own typed getter.
			list.Append("\u0416x", "ascii", 5, -(1L << 40), 2.25, 12.345m, new byte[] { 1, 255 }, inner, null);
			c.CreateNodeReference("t").Set(list, "l");
			ValueList back = c.CreateNodeReference("t").GetList("l");
			Assert.Equal(9, back.Length);
			Assert.Equal("\u0416x", back.GetNextString());
			Assert.Equal("ascii", back.GetNextString());
			Assert.Equal(5, back.GetNextInt());
			Assert.Equal(-(1L << 40), back.GetNextLong());
			Assert.Equal(2.25, back.GetNextDouble());
			Assert.Equal(12.345m, back.GetNextDecimal());
			Assert.Equal(new byte[] { 1, 255 }, back.GetNextBytes());
			Assert.Equal(new object[] { "in", -300 }, back.GetNextList().GetAll());
			Assert.Null(back.GetNextObject());
			back.ResetToFirst();
			back.SkipNext(2);
			// After ResetToFirst and skipping the two strings, the next four values come back with
			// their own numeric types.
			Assert.Equal(new object[] { 5, -(1L << 40), 2.25, 12.345m }, Enumerable.Range(0, 4).Select(i => back.GetNextObject()));
			back.Clear();
			Assert.Equal(0, back.Length);
		}

		// A decimal too long for 63 bits comes back from the server as text with a decimal point.
		[Fact]
		public void LongDecimalFromTheServerReadsUnderACommaCulture()
		{
			NodeReference n = Connect(Plain).CreateNodeReference("t");
			// The encoded list is written straight through Session, outside the connection, so the
			// value arrives as the server would hold it.
			new Session(Database.Get("TESTS")).Set("t", new object[] { "l" }, ListCodec.Encode(new object[] { 12345678901234567890.5m }));
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			// de-DE reads '.' as a group separator, so the value comes back exact only if it is
			// parsed independently of the current culture.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
			try { Assert.Equal(12345678901234567890.5m, n.GetList("l").GetNextDecimal()); }
			finally { Thread.CurrentThread.CurrentCulture = culture; }
		}

		[Fact]
		public void TransactionsCommitAndRollBack()
		{
			Connection c = Connect(Plain);
			NodeReference n = c.CreateNodeReference("t");
			n.Set("kept", 1);
			n.Set("old", 2, "sub");
			c.StartTransaction();
			n.Set("inner", 1);
			c.StartTransaction();
			n.Kill(2);
			n.Set("new", 3);
			Assert.Equal(2, c.TransactionLevel());
			// Rollback(1) undoes one level. The kill of t(2) and the set of t(3) are reverted, and
			// "inner" set at level 1 stays.
			c.Rollback(1);
			Assert.Equal(1, c.TransactionLevel());
			Assert.Equal("old", n.GetString(2, "sub"));
			Assert.False(n.Exists(3));
			Assert.Equal("inner", n.GetString(1));
			// A full Rollback undoes the remaining level, which restores "kept".
			c.Rollback();
			Assert.Equal(0, c.TransactionLevel());
			Assert.Equal("kept", n.GetString(1));
			c.StartTransaction();
			n.Set("committed", 1);
			c.Commit();
			// Rollback with no transaction open leaves the committed value in place.
			c.Rollback();
			Assert.Equal("committed", n.GetString(1));
		}

		[Fact]
		public void HeldLockTimesOutForAnotherConnection()
		{
			Connection c = Connect(Threaded);
			NodeReference n = c.CreateNodeReference("t");
			n.AcquireLock(NodeReference.EXCLUSIVE_LOCK, NodeReference.LOCK_INCREMENTALLY, 1);
			Func<int, int, string> other = (type, sub) => OnOtherThread(() =>
			{
				Connection o = ConnectionContext.GetConnection();
				o.Connect("TESTS", "", "");
				NodeReference r = o.CreateNodeReference("t");
				// A one-second timeout makes a blocked request give up quickly with a
				// LockException whose message the helper returns.
				r.SetOption(NodeReference.LOCK_TIMEOUT, 1);
				try { r.AcquireLock(type, NodeReference.LOCK_INCREMENTALLY, sub); return "locked"; }
				catch (LockException e) { return e.Message; }
				finally { o.Close(); }
			});
			Assert.Contains("LOCK TIMEOUT", other(NodeReference.EXCLUSIVE_LOCK, 1));
			// The held lock covers only t(1), so t(2) can be locked.
			Assert.Equal("locked", other(NodeReference.EXCLUSIVE_LOCK, 2));
			n.ReleaseLock(NodeReference.EXCLUSIVE_LOCK, NodeReference.RELEASE_IMMEDIATELY, 1);
			n.AcquireLock(NodeReference.SHARED_LOCK, NodeReference.LOCK_INCREMENTALLY, 1);
			// A shared lock admits another shared lock but blocks an exclusive one.
			Assert.Equal("locked", other(NodeReference.SHARED_LOCK, 1));
			Assert.Contains("LOCK TIMEOUT", other(NodeReference.EXCLUSIVE_LOCK, 1));
			c.StartTransaction();
			// A release deferred to transaction end keeps the lock held until Commit.
			n.ReleaseLock(NodeReference.SHARED_LOCK, NodeReference.RELEASE_AT_TRANSACTION_END, 1);
			Assert.Contains("LOCK TIMEOUT", other(NodeReference.EXCLUSIVE_LOCK, 1));
			c.Commit();
			Assert.Equal("locked", other(NodeReference.EXCLUSIVE_LOCK, 1));
			c.Close();
		}

		[Routine("TestRtn", "Echo")]
		static object Echo(Session s, object[] a) =>
			string.Join("|", a.Select(x => x == null ? "null" : x.GetType().Name + ":" + (x is byte[] b ? string.Join(",", b) : x)));

		[Routine("TestRtn", "Store")]
		static object Store(Session s, object[] a) { s.Set("t", new[] { a[0] }, a[1]); return null; }

		[Routine("Test.Calc", "Sum")]
		static object Sum(Session s, object[] a) => a.Sum(x => Convert.ToDouble(x));

		[Routine("Test.Calc", "Pair")]
		static object Pair(Session s, object[] a) => ListCodec.Encode(new[] { a[0], Convert.ToInt64(a[1]) * 2 });

		[Fact]
		public void RoutineCallsReachTheDatabase()
		{
			Connection c = Connect(Plain);
			ValueList l = c.CreateList();
			l.Append(1);
			// Arguments arrive with their .NET types, and a ValueList arrives as a byte array
			// rather than a list.
			Assert.Equal("String:s|Int32:1|Int64:2|Double:0.5|Byte[]:7,8|Byte[]:3,4,1|null",
				c.CallFunction("Echo", "TestRtn", "s", 1, 2L, 0.5, new byte[] { 7, 8 }, l, null));
			c.CallProcedure("Store", "TestRtn", "k", "stored");
			Assert.Equal("stored", c.CreateNodeReference("t").GetString("k"));
			Assert.Equal(3.5, c.CallClassMethod("Test.Calc", "Sum", 1, 2.5));
			// Pair returns an encoded list that CallListClassMethod decodes, with 21 doubled to
			// 42.
			ValueList pair = (ValueList)c.CallListClassMethod("Test.Calc", "Pair", "x", 21);
			Assert.Equal(new object[] { "x", 42 }, pair.GetAll());
			// The function's string result comes back as bytes, and its first byte is the 'S' of
			// "String:x".
			Assert.Equal(new byte[] { (byte)'S' }, ((byte[])c.CallBytesFunction("Echo", "TestRtn", "x")).Take(1));
			// An unknown routine and an unknown entry in a known routine give different error
			// tags.
			Assert.Contains("<NOROUTINE>", Assert.Throws<GlobalsException>(() => c.CallFunction("F", "NoSuchRtn")).Message);
			Assert.Contains("<NOLINE>", Assert.Throws<GlobalsException>(() => c.CallFunction("Nope", "TestRtn")).Message);
		}

		[Fact]
		public void DirectoryListsGlobalsInOrderWithoutSystemGlobals()
		{
			Connection c = Connect(Plain);
			// CacheTempX and %ISCx are created but must not appear in the directory listing.
			foreach (string g in new[] { "zeta", "Alpha", "CacheTempX", "%ISCx", "beta" }) c.CreateNodeReference(g).Set(1);
			// The engine's private handle table is read by reflection to check that closing the
			// directory releases what it opened.
			var handles = (System.Collections.IDictionary)typeof(Engine).GetField("handles", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
			int open = handles.Count;
			GlobalsDirectory d = c.CreateGlobalsDirectory();
			var names = new System.Collections.Generic.List<string>();
			for (string g = d.NextGlobalName(); g.Length > 0; g = d.NextGlobalName()) names.Add(g);
			Assert.Equal(new[] { "Alpha", "beta", "zeta" }, names);
			Assert.Equal("beta", d.PreviousGlobalName("zeta"));
			d.Close();
			Assert.DoesNotContain(Database.Get("TESTS").GlobalNames(), g => g.StartsWith("%ISCGD"));
			Assert.Equal(open, handles.Count);
			// The connection's own handle entry holds a private database that must be empty once
			// the directory is closed.
			object conn = handles[typeof(Connection).GetField("__impl", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(c)];
			Assert.Empty(((Database)conn.GetType().GetField("Private").GetValue(conn)).GlobalNames());
		}

		// The in-process stream frees its buffers on Close; Dispose closes it again.
		[Fact]
		public void InProcessStreamClosesTwiceSafely()
		{
			Assembly a = typeof(Connection).Assembly;
			// GetUninitializedObject skips the socket's constructor, so the socket only serves as
			// an argument. The stream is then built through its constructor by reflection,
			// including non-public ones.
			object socket = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(a.GetType("InterSystems.Globals.Util.SingleProcessSocket"));
			var stream = (Stream)Activator.CreateInstance(a.GetType("InterSystems.Globals.Util.SingleProcessStream"), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { socket }, null);
			stream.Close();
			// The test passes if this second close throws nothing.
			stream.Dispose();
		}
	}
}
