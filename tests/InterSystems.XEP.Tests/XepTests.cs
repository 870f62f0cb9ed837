/*
 * Exercises the XEP event persister against one test namespace, running most tests twice: once
 * through the in-process connection and once over TCP to localhost. Each test calls Open, which
 * creates the persister, connects, imports any given types by full name and keeps the persister in
 * xep. Dispose closes it, resets Fragile.Broken and kills every global in the namespace, so each
 * test starts from an empty store. The plain classes near the top are the stored shapes: [Id]
 * marks the key field, [Serialized] fields travel as serialized bytes, and Resolver maps IShape
 * fields to Circle. The three [Routine] methods are the routines that CallFunction, CallProcedure
 * and CallClassMethod reach. Parallel test runs are disabled because all tests share the namespace
 * and the static flags on Fragile and Stranger.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using InterSystems.Data.CacheClient;
using InterSystems.XEP;
using InterSystems.XEP.Attributes;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace XepTests
{
	/// <summary>
	/// Has no [Id] field, so stored instances are keyed only by the ids Store returns; the query
	/// and parallel-failure tests filter and store these.
	/// </summary>
	public class Reading
	{
		public string Sensor;
		public int Level;
	}

	public class Sample
	{
		/// <summary>
		/// Store writes the generated id back into this nullable field, which the store test checks
		/// by comparing one.Id with the returned id.
		/// </summary>
		[Id]
		public long? Id;
		public string Name;
		public int[] Values;
	}

	/// <summary>
	/// Each index entry is written under the PersonI global as ByCity, then the City value with a
	/// leading space, then Code; the schema test reads " Oslo" and "A" there directly.
	/// </summary>
	[Index(name = "ByCity", fields = new[] { "City" }, type = IndexType.simple)]
	public class Person
	{
		// Code is a caller-supplied key. Gets, updates and deletes therefore pass it as a
		// one-element object array, and storing a second record with the same Code is refused as
		// not unique.
		[Id(generated = false)]
		public string Code;
		public string City;
		public int Age;
	}

	public class Stamped
	{
		[Id] public long? Id;
		public DateTime When;
		/// <summary>
		/// Left unset by the tests, so a null Guid must read back as null.
		/// </summary>
		public Guid? Tag;
	}

	public class Bulky
	{
		[Id] public long? Id;
		public string Text;
		/// <summary>
		/// The bulk test stores this as null, as an empty array, as one null and as one empty
		/// string, which varies how the record ends.
		/// </summary>
		public string[] Words;
		/// <summary>
		/// The test expects 7 on read-back, which shows that the field after the long Text and
		/// Words arrives intact.
		/// </summary>
		public byte Mark;
	}

	/// <summary>
	/// A DateTime array, so sub-second ticks must survive inside arrays as well as in single
	/// fields.
	/// </summary>
	public class Stamps { [Id] public long? Id; public DateTime[] Whens; }

	[Serializable]
	public class Note { public string Text; }

	[Serializable]
	public class Stranger
	{
		/// <summary>
		/// Only the OnDeserialized callback sets this, so it shows whether any Stranger was ever
		/// rebuilt from bytes.
		/// </summary>
		internal static bool Built;
		[OnDeserialized] void Seen(StreamingContext c) { Built = true; }
	}

	public class Memo
	{
		[Id] public long? Id;
		[Serialized] public Note Body;
		[Serialized] public Dictionary<string, List<Note>> Notes;
	}

	public class Parcel
	{
		[Id] public long? Id;
		/// <summary>
		/// Mirrors Memo's layout with a different Body type, so its stored bytes can be copied into
		/// Memo's global to check how a type mismatch is handled.
		/// </summary>
		[Serialized] public Stranger Body;
		[Serialized] public Dictionary<string, List<Note>> Notes;
	}

	public interface IShape { }

	public class Circle : IShape
	{
		public double Radius;
	}

	public class Drawing
	{
		public string Title;
		/// <summary>
		/// An interface-typed field; reading it back as a concrete object needs the Resolver set on
		/// the persister.
		/// </summary>
		public IShape Shape;
	}

	public class Fragile
	{
		public string Name;
		/// <summary>
		/// Throws while Broken is set, which lets tests make object creation fail during reads;
		/// Dispose clears the flag again.
		/// </summary>
		public Fragile() { if (Broken) throw new InvalidOperationException("constructor refused"); }
		internal static bool Broken;
	}

	public class Animal
	{
		[Id]
		public long? Id;
		public string Kind;
	}

	/// <summary>
	/// Takes its [Id] key from Animal; full import wants the key in the base class.
	/// </summary>
	public class Pet : Animal
	{
		public string Call;
	}

	class Resolver : InterfaceResolver
	{
		/// <summary>
		/// Returns Circle for an IShape field and null for every other interface.
		/// </summary>
		public Type GetImplementationType(Type declaringClass, string fieldName, Type interfaceClass) => interfaceClass == typeof(IShape) ? typeof(Circle) : null;
	}

	public class XepTests : IDisposable
	{
		const string NS = "XEPTESTS";
		EventPersister xep;

		/// <summary>
		/// Points GLOBALS_HOME at the test output folder for every test instance, before any Open
		/// call.
		/// </summary>
		public XepTests() { Environment.SetEnvironmentVariable("GLOBALS_HOME", AppDomain.CurrentDomain.BaseDirectory); }

		/// <summary>
		/// local selects the in-process Connect(namespace, user, password) overload, otherwise TCP
		/// to localhost:1972. The schema import is skipped when no types are given.
		/// </summary>
		EventPersister Open(bool local, params Type[] schema)
		{
			xep = PersisterFactory.CreatePersister();
			if (local) xep.Connect(NS, "_SYSTEM", "SYS"); else xep.Connect("localhost", 1972, NS, "_SYSTEM", "SYS");
			if (schema.Length > 0) xep.ImportSchema(schema.Select(t => t.FullName).ToArray());
			return xep;
		}

		public void Dispose()
		{
			xep?.Close();
			Fragile.Broken = false;
			var db = Database.Get(NS);
			// ToList takes a snapshot of the names first, so killing globals does not change the
			// sequence being walked.
			foreach (string g in db.GlobalNames().ToList()) new Session(db).Kill(g);
		}

		// The server's routines that the tests bring along.
		[Routine("XepTest", "Twice")]
		static object Twice(Session s, object[] a) => Convert.ToInt64(a[0]) * 2;
		[Routine("XepTest", "Note")]
		static object Note(Session s, object[] a) { s.Set("XepNote", new object[0], a[0]); return null; }
		[Routine("XepTests.Calc", "Join")]
		static object Join(Session s, object[] a) => string.Join("-", a);

		[Theory, InlineData(false), InlineData(true)]
		public void ConnectsWithHandshakeAndCloses(bool local)
		{
			Open(local);
			// Reads the private serverLocale field by reflection to check the locale that the
			// connection handshake settled on.
			var field = typeof(EventPersister).GetField("serverLocale", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
			Assert.Equal("ISO-8859-1", field.GetValue(xep));
			Assert.Equal(System.Data.ConnectionState.Open, xep.GetAdoNetConnection().State);
			xep.Close();
			// After Close, any further event request fails with XEPException.
			Assert.Throws<XEPException>(() => xep.GetEvent(typeof(Reading).FullName));
		}

		[Theory, InlineData(false), InlineData(true)]
		public void ImportsSchemaReadsMetadataAndDeletesClassAndExtent(bool local)
		{
			Open(local);
			// ImportSchema returns the names of the classes it created, here both of them in the
			// order requested.
			Assert.Equal(new[] { "XepTests.Reading", "XepTests.Person" }, xep.ImportSchema(new[] { typeof(Reading).FullName, typeof(Person).FullName }));
			Assert.Empty(xep.ImportSchema(typeof(Reading).FullName)); // up to date
			Assert.Equal("XepTests.ReadingD", xep.GetGlobalName(typeof(Reading).FullName));
			Event people = xep.GetEvent(typeof(Person).FullName, Event.INDEX_MODE_SYNC);
			people.Store(new Person { Code = "A", City = "Oslo", Age = 3 });
			Assert.NotNull(Database.Get(NS).Get("XepTests.PersonI", "ByCity", " Oslo", "A"));
			// DeleteExtent clears both the record and its ByCity entry but keeps the class.
			// DeleteClass then removes Reading, so a fresh connection cannot get its event.
			xep.DeleteExtent(typeof(Person).FullName);
			Assert.Null(people.GetObject(new object[] { "A" }));
			Assert.Null(Database.Get(NS).Get("XepTests.PersonI", "ByCity", " Oslo", "A"));
			xep.DeleteClass(typeof(Reading).FullName);
			xep.Close();
			Open(local);
			Assert.Throws<XEPException>(() => xep.GetEvent(typeof(Reading).FullName));
		}

		[Theory, InlineData(false), InlineData(true)]
		public void StoresGetsUpdatesAndDeletesObjects(bool local)
		{
			Open(local, typeof(Sample), typeof(Person));
			Event samples = xep.GetEvent(typeof(Sample).FullName);
			// Sixty values from 100000 upward give a sizeable list field, and the test checks it
			// round-trips exactly.
			int[] values = Enumerable.Range(100000, 60).ToArray();
			var one = new Sample { Name = "one", Values = values };
			long id = samples.Store(one);
			Assert.Equal(id, one.Id);
			var many = new[] { new Sample { Name = "a" }, new Sample { Name = "b" }, new Sample { Name = "c" } };
			long[] ids = samples.Store(many);
			// Generated ids are consecutive, so the batch of three follows id as id+1, id+2 and
			// id+3.
			Assert.Equal(new[] { id + 1, id + 2, id + 3 }, ids);
			Assert.Equal(new[] { "a", "b", "c" }, ids.Select(i => ((Sample)samples.GetObject(i)).Name));
			var back = (Sample)samples.GetObject(id);
			Assert.Equal(values, back.Values);
			Assert.Equal(id, back.Id);
			back.Name = "changed";
			samples.UpdateObject(id, back);
			Assert.Equal("changed", ((Sample)samples.GetObject(id)).Name);
			samples.DeleteObject(id);
			Assert.Null(samples.GetObject(id));

			Event people = xep.GetEvent(typeof(Person).FullName, Event.INDEX_MODE_SYNC);
			people.Store(new object[] { new Person { Code = "K1", City = "Rome", Age = 30 }, new Person { Code = "K2", City = "Pisa", Age = 31 } });
			// A keyed update replaces every field of the record stored under Code K2.
			people.UpdateObject(new object[] { "K2" }, new Person { Code = "K2", City = "Siena", Age = 32 });
			var p = (Person)people.GetObject(new object[] { "K2" });
			Assert.Equal(("K2", "Siena", 32), (p.Code, p.City, p.Age));
			people.DeleteObject(new object[] { "K1" });
			Assert.Null(people.GetObject(new object[] { "K1" }));
		}

		[Theory, InlineData(false), InlineData(true)]
		public void StoresAndReadsRecordsEndingAtOrPastTheListBuffer(bool local)
		{
			var ids = new List<long>();
			// Each Words value is stored with Text lengths from 100000 down to 99985, sixteen
			// records per value and 64 in all.
			foreach (string[] words in new[] { null, new string[0], new string[] { null }, new[] { "" } })
				for (int n = 100000; n > 99984; n--) // each in a new persister, so each starts with a new list
				{
					ids.Add(Open(local, typeof(Bulky)).GetEvent(typeof(Bulky).FullName).Store(new Bulky { Text = new string('n', n), Words = words, Mark = 7 }));
					xep.Close();
				}
			// No schema is passed here because Bulky was already imported by the stores above.
			Event ev = Open(local).GetEvent(typeof(Bulky).FullName);
			// Record i was stored with length 100000 - i % 16. For example, i = 17 is the second
			// record of the second Words value, so its length is 99999.
			Assert.All(ids.Select((id, i) => (i, (Bulky)ev.GetObject(id))), r => Assert.Equal((100000 - r.i % 16, 7), (r.Item2.Text.Length, (int)r.Item2.Mark)));
		}

		[Theory, InlineData(false), InlineData(true)]
		public void DatesAndGuidsReadBackAsStored(bool local)
		{
			Open(local, typeof(Stamped), typeof(Stamps));
			Event ev = xep.GetEvent(typeof(Stamped).FullName);
			// The extra 1234 ticks make sub-second precision part of what must round-trip.
			DateTime when = new DateTime(2024, 1, 2, 3, 4, 5).AddTicks(1234);
			var db = Database.Get(NS);
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				// th-TH uses the Thai Buddhist calendar and fi-FI uses a comma decimal separator,
				// so any culture-dependent formatting would change the stored value.
				foreach (string name in new[] { "th-TH", "fi-FI" })
				{
					CultureInfo.CurrentCulture = new CultureInfo(name);
					var back = (Stamped)ev.GetObject(ev.Store(new Stamped { When = when }));
					Assert.Equal((when, (Guid?)null), (back.When, back.Tag));
					if (local) continue; // a remote call sends its arguments in a list
					xep.CallProcedure("Note", "XepTest", when);
					// The Note routine stores whatever it receives, so this shows the date arrives
					// as invariant text with all seven fractional digits.
					Assert.Equal("2024-01-02 03:04:05.0001234", db.Get("XepNote"));
					xep.CallProcedure("Note", "XepTest", 1.5m);
					Assert.Equal("1.5", db.Get("XepNote"));
				}
			}
			finally { CultureInfo.CurrentCulture = culture; }
			Event stamps = xep.GetEvent(typeof(Stamps).FullName);
			// A whole-second value and a sub-second value in one array must both read back
			// exactly.
			Assert.Equal(new[] { when.AddTicks(-1234), when }, ((Stamps)stamps.GetObject(stamps.Store(new Stamps { Whens = new[] { when.AddTicks(-1234), when } }))).Whens);
		}

		[Theory, InlineData(false), InlineData(true)]
		public void SerializedFieldsReadBackOnlyWhatTheirTypeNeeds(bool local)
		{
			Open(local, typeof(Memo), typeof(Parcel));
			Event memos = xep.GetEvent(typeof(Memo).FullName);
			var notes = new Dictionary<string, List<Note>> { ["a"] = new List<Note> { new Note { Text = "x" } } };
			var back = (Memo)memos.GetObject(memos.Store(new Memo { Body = new Note { Text = "body" }, Notes = notes }));
			Assert.Equal(("body", "x"), (back.Body.Text, back.Notes["a"][0].Text));
			// a record whose bytes name a type the field does not hold
			long id = xep.GetEvent(typeof(Parcel).FullName).Store(new Parcel { Body = new Stranger() });
			var db = Database.Get(NS);
			// Copies Parcel's record into Memo's data global under the same id. Memo's reader then
			// meets bytes that name Stranger where a Note is expected.
			new Session(db).Set("XepTests.MemoD", new object[] { id }, db.Get("XepTests.ParcelD", id));
			Stranger.Built = false;
			// The read must fail before any Stranger is built, so the OnDeserialized callback
			// never sets Built.
			Assert.ThrowsAny<Exception>(() => memos.GetObject(id));
			Assert.False(Stranger.Built);
		}

		[Theory, InlineData(false), InlineData(true)]
		public void QueriesWithParameterNextAllUpdateAndDeleteCurrent(bool local)
		{
			Open(local, typeof(Reading));
			Event ev = xep.GetEvent(typeof(Reading).FullName);
			// Sensor alternates with i: even levels 2 to 12 get s0 and odd levels get s1.
			ev.Store(Enumerable.Range(1, 12).Select(i => (object)new Reading { Sensor = "s" + i % 2, Level = i }).ToArray());
			EventQuery<Reading> q = ev.CreateQuery<Reading>("SELECT Sensor FROM XepTests.Reading WHERE Level >= ? AND Sensor = ?");
			// Parameters bind in order to the ? marks: Level >= 9 and Sensor = s0 match levels 10
			// and 12.
			q.AddParameter(9);
			q.AddParameter("s0");
			q.Execute();
			Reading first = q.GetNext();
			Assert.Equal(10, first.Level);
			first.Sensor = "moved";
			// UpdateCurrent writes back the row that GetNext returned last; GetAll then yields
			// only the unfetched row, level 12.
			q.UpdateCurrent(first);
			Assert.Equal(new[] { 12 }, q.GetAll().Select(r => r.Level));
			q.DeleteCurrent();
			// After GetAll the cursor is exhausted, so GetNext returns null.
			Assert.Null(q.GetNext());
			q.Close();
			q = ev.CreateQuery<Reading>("SELECT * FROM XepTests.Reading WHERE Level > ?");
			q.AddParameter(8);
			// Levels above 8 are 9 to 12. Level 10 now has Sensor "moved" and 12 was deleted,
			// which leaves 9 and 11 under s1.
			Assert.Equal(new[] { "moved", "s1", "s1" }, q.ExecuteAndFetchAll(3).Select(r => r.Sensor).OrderBy(x => x));
			q.Close();
		}

		[Theory, InlineData(false), InlineData(true)]
		public void ParallelStoreKeepsEachRecordUnderItsOwnId(bool local)
		{
			Open(local, typeof(Person), typeof(Sample));
			Person[] ps = Enumerable.Range(1, 11).Select(i => new Person { Code = "P-" + i, City = "c" + i, Age = i }).ToArray();
			xep.GetEvent(typeof(Person).FullName, Event.INDEX_MODE_SYNC).ParallelStore(ps, 4);
			Event people = xep.GetEvent(typeof(Person).FullName, Event.INDEX_MODE_SYNC);
			Assert.All(ps, p => Assert.Equal(p.City + "/" + p.Age, people.GetObject(new object[] { p.Code }) is Person b ? b.City + "/" + b.Age : null));
			if (!local) return; // a remote bulk store hands back no generated ids
			Sample[] ss = Enumerable.Range(1, 11).Select(i => new Sample { Name = "s" + i }).ToArray();
			xep.GetEvent(typeof(Sample).FullName).ParallelStore(ss, 3);
			Event samples = xep.GetEvent(typeof(Sample).FullName);
			// A distinct count equal to the length proves that every object received its own
			// generated id.
			Assert.Equal(ss.Length, ss.Select(x => x.Id).Distinct().Count());
			Assert.All(ss, x => Assert.Equal(x.Name, ((Sample)samples.GetObject(x.Id.Value)).Name));
		}

		[Theory, InlineData(false), InlineData(true)]
		public void CallsServerRoutines(bool local)
		{
			Open(local);
			Assert.Equal(42L, Convert.ToInt64(xep.CallFunction("Twice", "XepTest", 21)));
			xep.CallProcedure("Note", "XepTest", "noted");
			Assert.Equal("noted", Database.Get(NS).Get("XepNote"));
			// Reaches the Join routine registered under class XepTests.Calc, which joins its
			// arguments with hyphens.
			Assert.Equal("a-b", xep.CallClassMethod("XepTests.Calc", "Join", "a", "b"));
		}

		[Theory, InlineData(false), InlineData(true)]
		public void CommitsAndRollsBackTransactions(bool local)
		{
			Open(local, typeof(Sample));
			Event ev = xep.GetEvent(typeof(Sample).FullName);
			xep.StartTransaction();
			long gone = ev.Store(new Sample { Name = "rolled back" });
			xep.Rollback();
			xep.StartTransaction();
			long kept = ev.Store(new Sample { Name = "committed" });
			xep.Commit();
			// The id from the rolled-back store must read as null, while the committed record
			// survives.
			Assert.Null(ev.GetObject(gone));
			Assert.Equal("committed", ((Sample)ev.GetObject(kept)).Name);
		}

		[Theory, InlineData(false), InlineData(true)]
		public void ReadsInterfaceFieldThroughResolver(bool local)
		{
			Open(local);
			// Set before Drawing is imported, because its IShape field needs a concrete type to
			// map to.
			xep.SetInterfaceResolver(new Resolver());
			xep.ImportSchema(typeof(Drawing).FullName);
			Event ev = xep.GetEvent(typeof(Drawing).FullName);
			long[] ids = ev.Store(new object[] { new Drawing { Title = "d", Shape = new Circle { Radius = 2.5 } } });
			var back = (Drawing)ev.GetObject(ids[0]);
			Assert.Equal(2.5, Assert.IsType<Circle>(back.Shape).Radius);
		}

		[Theory, InlineData(false), InlineData(true)]
		public void ServerRefusalsSurfaceAsXepExceptions(bool local)
		{
			Open(local, typeof(Sample), typeof(Person));
			// Drawing was never imported here, so GetEvent fails; deleting the absent id 99 fails
			// as not found; a second Person with Code D fails as not unique.
			Assert.Contains("does not exist", Assert.Throws<XEPException>(() => xep.GetEvent(typeof(Drawing).FullName)).Message);
			Assert.Contains("not found", Assert.Throws<XEPException>(() => xep.GetEvent(typeof(Sample).FullName).DeleteObject(99)).Message);
			Event people = xep.GetEvent(typeof(Person).FullName, Event.INDEX_MODE_SYNC);
			people.Store(new Person { Code = "D", City = "X" });
			Assert.Contains("not unique", Assert.Throws<XEPException>(() => people.Store(new Person { Code = "D", City = "Y" })).Message);
		}

		[Theory, InlineData(false), InlineData(true)]
		public void ParallelStoreFailuresReachTheCaller(bool local)
		{
			Open(local, typeof(Reading), typeof(Person));
			object[] rs = Enumerable.Range(1, 7).Select(i => (object)new Reading { Sensor = "s", Level = i }).ToArray();
			// A null at index 5 makes the bulk store fail partway through.
			rs[5] = null;
			var run = System.Threading.Tasks.Task.Run(() => xep.GetEvent(typeof(Reading).FullName).ParallelStore(rs, 3));
			// WaitAny returns 0 when the task ends within 30 seconds and -1 on timeout.
			Assert.Equal(0, System.Threading.Tasks.Task.WaitAny(new[] { run }, 30000)); // returns, no hang
			// Task.Exception wraps the thrown XEPException in an AggregateException, so the test
			// checks its inner exception.
			Assert.Contains("object # 5 is null", Assert.IsType<XEPException>(run.Exception.InnerException).Message);
			if (!local) return; // a remote bulk store sets each record under its key
			Event people = xep.GetEvent(typeof(Person).FullName, Event.INDEX_MODE_SYNC);
			// Two people in one batch share Code D, so the batch must fail as not unique.
			object[] ps = { new Person { Code = "D", City = "X" }, new Person { Code = "D", City = "Y" }, new Person { Code = "E", City = "Z" } };
			Assert.Contains("not unique", Assert.Throws<XEPException>(() => people.ParallelStore(ps, 3)).Message);
		}

		[Fact]
		public void RemoteQueryKeepsServerOrderAndHasNoCurrentObjectBeforeGetNext()
		{
			Open(false, typeof(Reading), typeof(Fragile));
			Event ev = xep.GetEvent(typeof(Reading).FullName);
			// With 300 rows and a fetch size of 4, results come back over many fetches, and they
			// must still arrive in Level order.
			ev.Store(Enumerable.Range(1, 300).Select(i => (object)new Reading { Sensor = "s", Level = i }).ToArray());
			EventQuery<Reading> q = ev.CreateQuery<Reading>("SELECT * FROM XepTests.Reading WHERE Level > ?");
			q.AddParameter(0);
			Assert.Equal(Enumerable.Range(1, 300), q.ExecuteAndFetchAll(4).Select(r => r.Level));
			q.Execute();
			// Execute without GetNext leaves no current row, so DeleteCurrent fails, while GetAll
			// still returns all 300 rows.
			Assert.Equal("No current object.", Assert.Throws<XEPException>(() => q.DeleteCurrent()).Message);
			Assert.Equal(300, q.GetAll().Count);
			q.Close();
			Event fragile = xep.GetEvent(typeof(Fragile).FullName);
			fragile.Store(new object[] { new Fragile { Name = "a" }, new Fragile { Name = "b" }, new Fragile { Name = "c" } });
			Fragile.Broken = true;
			EventQuery<Fragile> fq = fragile.CreateQuery<Fragile>("SELECT * FROM XepTests.Fragile");
			// With Broken set, building a row's object throws, and the query surfaces the
			// constructor's message unchanged.
			Assert.Equal("constructor refused", Assert.Throws<XEPException>(() => fq.ExecuteAndFetchAll(3)).Message);
		}

		[Fact]
		public void FullImportWantsAnIdKeyInTheBaseClass()
		{
			Open(false);
			// Importing Pet alone brings in its base Animal first; Reading has no [Id] field, so a
			// full import refuses it.
			Assert.Equal(new[] { "XepTests.Animal", "XepTests.Pet" }, xep.ImportSchemaFull(new[] { typeof(Pet).FullName }));
			Assert.Contains("User defined id key required", Assert.Throws<XEPException>(() => xep.ImportSchemaFull(new[] { typeof(Reading).FullName })).Message);
		}

		[Fact]
		public void ServerAddressIsLocalOnlyWhenWhollyEqual()
		{
			// Reaches the internal MachineInfo type by reflection and swaps its static address
			// list; the finally block restores the list.
			var info = typeof(EventPersister).Assembly.GetType("InterSystems.XEP.Internal.MachineInfo");
			var flags = System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic;
			var addresses = info.GetField("ipAddressArray", flags);
			object kept = addresses.GetValue(null);
			addresses.SetValue(null, new[] { "10.1.1.1" });
			try
			{
				var ip = info.GetMethod("getIPAddress", flags);
				Assert.Equal("127.0.0.1", ip.Invoke(null, new object[] { "10.1.1.1", "10.1.1.1" }));
				Assert.Equal("10.1.1.1", ip.Invoke(null, new object[] { "10.1.1.12", "10.1.1.1" }));
			}
			finally { addresses.SetValue(null, kept); }
		}

		[Fact]
		public void WrappedFailureKeepsItsMessage()
		{
			Open(false, typeof(Fragile));
			Event ev = xep.GetEvent(typeof(Fragile).FullName);
			long[] ids = ev.Store(new object[] { new Fragile { Name = "f" } });
			Fragile.Broken = true;
			var e = Assert.Throws<XEPException>(() => ev.GetObject(ids[0]));
			// GetObject wraps the constructor failure in XEPException but keeps its message as is.
			Assert.Equal("constructor refused", e.Message);
		}
	}
}
