// Example: stores, reads, updates, queries and deletes objects with the XEP API, over a remote and a local connection.
using System;
using InterSystems.Data.CacheClient;
using InterSystems.XEP;
using InterSystems.XEP.Attributes;

namespace XepExample
{
	public class Reading
	{
		public string Sensor;
		public double Value;
		public int[] Samples;
	}

	/// <summary>
	/// Declares a simple index named ByCity on the City field.
	/// </summary>
	[Index(name = "ByCity", fields = new[] { "City" }, type = IndexType.simple)]
	public class Person
	{
		// The caller supplies Code as the key, and GetObject looks a person up by it, as in new
		// object[] { "P1" }.
		[Id(generated = false)]
		public string Code;
		public string Name;
		public string City;
		public int Age;
	}

	class Program
	{
		// A routine the program brings to the server (the database stand-in finds it by its attribute).
		[Routine("Example", "Greet")]
		static object Greet(Session session, object[] args) => "Hello, " + args[0];

		static void Main()
		{
			EventPersister remote = PersisterFactory.CreatePersister();
			remote.Connect("localhost", 1972, "USER", "_SYSTEM", "SYS");
			// Both connections run the same sequence. Run deletes both classes at its end, so the
			// local run imports into a clean schema.
			Run("remote", remote);
			remote.Close();

			EventPersister local = PersisterFactory.CreatePersister();
			local.Connect("USER", "_SYSTEM", "SYS");
			Run("local", local);
			local.Close();
		}

		static void Run(string kind, EventPersister xep)
		{
			Console.WriteLine("== " + kind + " connection");
			Console.WriteLine("imported: " + string.Join(", ", xep.ImportSchema(new[] { typeof(Reading).FullName, typeof(Person).FullName })));

			Event readings = xep.GetEvent(typeof(Reading).FullName);
			// Store returns the ids in array order: ids[0] and ids[2] are sensor t1, and ids[1] is
			// t2, which has no Samples.
			long[] ids = readings.Store(new object[] { new Reading { Sensor = "t1", Value = 21.5, Samples = new[] { 1, 2, 3 } },
				new Reading { Sensor = "t2", Value = 19 }, new Reading { Sensor = "t1", Value = 22.25 } });
			Reading r = (Reading)readings.GetObject(ids[0]);
			Console.WriteLine("stored ids " + string.Join(",", ids) + "; reading " + ids[0] + ": " + r.Sensor + " " + r.Value + " samples " + string.Join(",", r.Samples));
			r.Value = 23;
			readings.UpdateObject(ids[0], r);

			// The "?" is bound by AddParameter, so the query returns both t1 readings, the first
			// one after its update to 23.
			EventQuery<Reading> query = readings.CreateQuery<Reading>("SELECT * FROM " + typeof(Reading).FullName + " WHERE Sensor = ?");
			query.AddParameter("t1");
			query.Execute();
			foreach (Reading x in query.GetAll()) Console.WriteLine("query Sensor = t1: " + x.Sensor + " " + x.Value);
			query.Close();
			readings.DeleteObject(ids[1]);
			// Deleting the t2 reading is checked by GetObject returning null.
			Console.WriteLine("after deleting " + ids[1] + ": " + (readings.GetObject(ids[1]) == null ? "gone" : "still there"));

			Event people = xep.GetEvent(typeof(Person).FullName, Event.INDEX_MODE_SYNC);
			people.Store(new Person { Code = "P1", Name = "Ann", City = "Boston", Age = 40 });
			xep.StartTransaction();
			people.Store(new Person { Code = "P2", Name = "Bob", City = "Cambridge", Age = 35 });
			// P1 is stored before the transaction and P2 inside it, so only P2 is subject to the
			// rollback.
			xep.Rollback();
			Person p = (Person)people.GetObject(new object[] { "P1" });
			Console.WriteLine("person P1: " + p.Name + ", " + p.City + "; P2 after rollback: " + (people.GetObject(new object[] { "P2" }) == null ? "none" : "kept"));

			Console.WriteLine("routine: " + xep.CallFunction("Greet", "Example", kind));
			// Removing both classes leaves the namespace as it was before Run.
			xep.DeleteClass(typeof(Reading).FullName);
			xep.DeleteClass(typeof(Person).FullName);
		}
	}
}
