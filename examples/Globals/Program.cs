// Example: uses the Globals API as a caller would, against the in-memory database stand-in.
using System;
using InterSystems.Globals;

class Program
{
	static void Main()
	{
		Connection conn = ConnectionContext.GetConnection();
		conn.Connect("USER", "", "");
		Console.WriteLine("Connected to " + conn.GetNamespace() + ", " + conn.GetProductVersion());

		NodeReference node = conn.CreateNodeReference("example");
		// Kill removes the whole global first, so a rerun starts empty.
		node.Kill();
		node.Set("text", "string");
		node.Set(42, "int");
		node.Set(1L << 40, "long");
		node.Set(2.5, "double");
		node.Set(new byte[] { 1, 2, 3 }, "bytes");
		ValueList list = conn.CreateList();
		list.Append("a", 1, 2.5m, new byte[] { 9 });
		node.Set(list, "list");
		Console.WriteLine("string=" + node.GetString("string") + " int=" + node.GetInt("int") + " long=" + node.GetLong("long")
			+ " double=" + node.GetDouble("double") + " bytes=" + BitConverter.ToString(node.GetBytes("bytes")));
		ValueList back = node.GetList("list");
		Console.WriteLine("list: " + back.GetNextString() + ", " + back.GetNextInt() + ", " + back.GetNextDecimal() + ", " + BitConverter.ToString(back.GetNextBytes()));

		// Stores nodes at subscripts 10, 7, 4 and 1 under "rows", and then at the string subscript
		// "x".
		for (int i = 10; i >= 1; i -= 3) node.Set("row " + i, "rows", i);
		node.Set("named", "rows", "x");
		Console.Write("subscripts of ^example(\"rows\"):");
		// The walk starts from "" and stops when NextSubscript returns "". The printed order is
		// the store's subscript order, not the order of the Set calls.
		for (string s = node.NextSubscript("rows", ""); s.Length > 0; s = node.NextSubscript("rows", s)) Console.Write(" " + s);
		Console.WriteLine();

		conn.StartTransaction();
		node.Set("changed in a transaction", "string");
		conn.Rollback();
		// The read after Rollback shows which value of "string" survived the transaction.
		Console.WriteLine("after rollback string=" + node.GetString("string"));

		// An incremental exclusive lock on ^example("rows") is held across the Increment and
		// released right after it.
		node.AcquireLock(NodeReference.EXCLUSIVE_LOCK, NodeReference.LOCK_INCREMENTALLY, "rows");
		Console.WriteLine("locked ^example(\"rows\"), counter=" + node.Increment(1, "counter"));
		node.ReleaseLock(NodeReference.EXCLUSIVE_LOCK, NodeReference.RELEASE_IMMEDIATELY, "rows");

		GlobalsDirectory dir = conn.CreateGlobalsDirectory();
		Console.Write("globals:");
		// NextGlobalName returns "" once there are no more names, which ends the loop.
		for (string g = dir.NextGlobalName(); g.Length > 0; g = dir.NextGlobalName()) Console.Write(" " + g);
		Console.WriteLine();
		dir.Close();
		conn.Close();
	}
}
