// Does the ETL host's part for the ASE destination: design time, then one run with two buffers; prints the table read back.
using System;
using System.Data;
using System.IO;
using System.Text;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Sybase.AdoNet4.AseDestination;
using Sybase.Data.AseClient;

class Program
{
    static void Main(string[] args)
    {
        // The path is made absolute. File.Delete does nothing for a missing file, so each run
        // starts with a new database and an empty table.
        string db = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(Path.GetTempPath(), "EtlDestination.db");
        string connStr = "Server=localhost;Port=5000;User ID=sa;Password=;Database=" + db;
        File.Delete(db);
        using (var setup = new AseConnection(connStr))
        {
            setup.Open();
            AseCommand create = setup.CreateCommand();
            // The column order here matches the input columns defined below.
            create.CommandText = "CREATE TABLE orders (item varchar(40), qty int, price numeric(10,2), shipped datetime, paid bit, note text)";
            create.ExecuteNonQuery();
        }

        // Design time
        var dest = new AseDestination { ComponentMetaData = new IDTSComponentMetaData100 { Name = "ASE Destination" }, BufferManager = new IDTSBufferManager100() };
        dest.ProvideComponentProperties();
        // Validate runs once before TableName is set, to print the errors it collects in
        // ComponentMetaData.Errors.
        Console.WriteLine("Validate without TableName: " + dest.Validate() + " (" + string.Join("; ", dest.ComponentMetaData.Errors) + ")");
        dest.ComponentMetaData.CustomPropertyCollection["TableName"].Value = "orders";
        IDTSInput100 input = dest.ComponentMetaData.InputCollection[0];
        var columns = new[] { ("item", DataType.DT_WSTR), ("qty", DataType.DT_I4), ("price", DataType.DT_NUMERIC),
                              ("shipped", DataType.DT_DBTIMESTAMP), ("paid", DataType.DT_BOOL), ("note", DataType.DT_NTEXT) };
        for (int i = 0; i < columns.Length; i++)
        {
            // Input column i gets lineage ID 100 + i (100 to 105). The buffer type registered next
            // lists the same IDs in the same order.
            IDTSInputColumn100 col = input.InputColumnCollection.New();
            (col.Name, col.DataType, col.LineageID) = (columns[i].Item1, columns[i].Item2, 100 + i);
        }
        input.Buffer = dest.BufferManager.RegisterBufferType(100, 101, 102, 103, 104, 105);
        Console.WriteLine("Validate with TableName: " + dest.Validate());
        // The connection manager is attached after validation and before AcquireConnections, which
        // is where the component uses it.
        dest.ComponentMetaData.RuntimeConnectionCollection[0].ConnectionManager =
            new ConnectionManager { Name = "ASE", InnerObject = new ConnectionManagerAdoNet { ConnectionString = connStr } };

        // Run time
        dest.AcquireConnections(null);
        // The run-time calls follow this order: AcquireConnections, PreExecute, one ProcessInput
        // per buffer, then ReleaseConnections.
        dest.PreExecute();
        // The second row leaves price and note null. The ntext note is passed as UTF-16 bytes.
        dest.ProcessInput(0, new PipelineBuffer(new[] {
            new object[] { "bolts", 200, 0.15m, new DateTime(2024, 3, 1, 9, 30, 0), true, Encoding.Unicode.GetBytes("first order") },
            new object[] { "nuts", 150, null, new DateTime(2024, 3, 2), false, null } }));
        dest.ProcessInput(0, new PipelineBuffer(new[] {
            new object[] { "washers", 500, 0.02m, new DateTime(2024, 3, 5, 14, 0, 0), true, Encoding.Unicode.GetBytes("second buffer") } }));
        dest.ReleaseConnections();
        // Prints the value kept under key 103 of PerfCounters after the two buffers, which held
        // three rows in all.
        Console.WriteLine("Rows counted by the host: " + dest.ComponentMetaData.PerfCounters[103u]);

        using (var conn = new AseConnection(connStr))
        {
            conn.Open();
            AseCommand select = conn.CreateCommand();
            select.CommandText = "SELECT * FROM orders";
            // A separate connection reads the table back and prints each row joined with " | ".
            using (AseDataReader reader = select.ExecuteReader(CommandBehavior.Default))
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    Console.WriteLine(string.Join(" | ", row));
                }
        }
    }
}
