/*
 * Tests the bulk-load destination component by playing the pipeline host by hand. Provided
 * attaches metadata and a buffer manager, then calls ProvideComponentProperties. Each test sets
 * TableName, adds input columns and registers a buffer layout keyed by lineage IDs. Run-time tests
 * follow the host's order: Validate, AcquireConnections, PreExecute, one or more ProcessInput
 * calls, then ReleaseConnections. They then read the target table back through a separate
 * AseConnection with Query, on a database file in a random temp folder deleted by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.SqlServer.Dts.Pipeline;
using Microsoft.SqlServer.Dts.Pipeline.Wrapper;
using Microsoft.SqlServer.Dts.Runtime;
using Microsoft.SqlServer.Dts.Runtime.Wrapper;
using Sybase.AdoNet4.AseDestination;
using Sybase.Data.AseClient;
using Xunit;

public class AseDestinationTests : IDisposable
{
    /// <summary>
    /// The folder is created as the field initializes, so each test starts with an empty directory.
    /// </summary>
    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    /// <summary>
    /// The component's connection and the verifying connections all name the same etl.db file.
    /// </summary>
    string ConnStr => "Server=localhost;User ID=sa;Database=" + Path.Combine(_dir, "etl.db");

    public void Dispose() => Directory.Delete(_dir, true);

    // The host's design-time steps: attach metadata and a buffer manager, let the component provide its properties.
    static AseDestination Provided()
    {
        var dest = new AseDestination { ComponentMetaData = new IDTSComponentMetaData100 { Name = "dest" }, BufferManager = new IDTSBufferManager100() };
        dest.ProvideComponentProperties();
        return dest;
    }

    /// <summary>
    /// Returns each row as an array. DBNull is turned into null before read is called, so read only
    /// sees non-null values and can pick a typed getter by column index.
    /// </summary>
    List<object[]> Query(string sql, Func<AseDataReader, int, object> read)
    {
        using (var conn = new AseConnection(ConnStr))
        {
            conn.Open();
            AseCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            var rows = new List<object[]>();
            using (AseDataReader r = cmd.ExecuteReader(CommandBehavior.Default))
                while (r.Read())
                    rows.Add(Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? null : read(r, i)).ToArray());
            return rows;
        }
    }

    [Fact]
    public void DesignTime_ProvidesInputConnectionAndTableName_ValidateNeedsTableName()
    {
        AseDestination dest = Provided();
        IDTSComponentMetaData100 md = dest.ComponentMetaData;
        IDTSInput100 input = Assert.Single(md.InputCollection);
        Assert.Equal("Input", input.Name);
        Assert.True(input.HasSideEffects);
        // The component provides one runtime connection slot named AseConnection and a single
        // TableName property, empty by default.
        Assert.Equal("AseConnection", Assert.Single(md.RuntimeConnectionCollection).Name);
        IDTSCustomProperty100 table = Assert.Single(md.CustomPropertyCollection);
        Assert.Equal("TableName", table.Name);
        Assert.Equal("", table.Value);

        // An empty TableName breaks validation and records one error prefixed with the component's
        // name.
        Assert.Equal(DTSValidationStatus.VS_ISBROKEN, dest.Validate());
        Assert.Equal("dest: Destination table name is missing.", Assert.Single(md.Errors));

        md.CustomPropertyCollection["TableName"].Value = "orders";
        Assert.Equal(DTSValidationStatus.VS_ISVALID, dest.Validate());
        // A valid result adds no error; the earlier one is still in the list.
        Assert.Single(md.Errors);
    }

    [Fact]
    public void ProvideComponentProperties_AgainStartsFromCleanState()
    {
        AseDestination dest = Provided();
        dest.ComponentMetaData.CustomPropertyCollection["TableName"].Value = "orders";
        // A second call resets inputs, connections and properties rather than adding to them, so
        // TableName is empty again.
        dest.ProvideComponentProperties();
        Assert.Single(dest.ComponentMetaData.InputCollection);
        Assert.Single(dest.ComponentMetaData.RuntimeConnectionCollection);
        Assert.Equal("", Assert.Single(dest.ComponentMetaData.CustomPropertyCollection).Value);
    }

    [Fact]
    public void RunTime_LoadsMappedTypesFromBuffersIntoTable()
    {
        var guid = Guid.NewGuid();
        var date = new DateTime(2024, 2, 29);
        var stamp = new DateTime(2024, 3, 1, 9, 30, 15);
        // name, host type, declared server type, value in the buffer, value read back
        var cols = new (string, DataType, string, object, object)[]
        {
            ("wstr", DataType.DT_WSTR, "varchar(20)", "wide", "wide"),
            ("str", DataType.DT_STR, "varchar(20)", "narrow", "narrow"),
            ("txt", DataType.DT_TEXT, "text", Encoding.Default.GetBytes("long text"), "long text"),
            ("ntxt", DataType.DT_NTEXT, "unitext", Encoding.Unicode.GetBytes("ünïcode"), "ünïcode"),
            ("i1", DataType.DT_I1, "smallint", (sbyte)-5, (short)-5),
            ("i2", DataType.DT_I2, "smallint", (short)-300, (short)-300),
            ("i4", DataType.DT_I4, "int", 70000, 70000),
            ("i8", DataType.DT_I8, "bigint", 1L << 40, 1L << 40),
            ("u1", DataType.DT_UI1, "bigint", (byte)200, 200L),
            ("u2", DataType.DT_UI2, "bigint", (ushort)60000, 60000L),
            ("u4", DataType.DT_UI4, "bigint", 4000000000u, 4000000000L),
            ("u8", DataType.DT_UI8, "bigint", 1UL << 50, 1L << 50),
            ("r4", DataType.DT_R4, "real", 1.5f, 1.5f),
            ("r8", DataType.DT_R8, "float", 2.25, 2.25),
            ("num", DataType.DT_NUMERIC, "numeric(10,2)", 12.34m, 12.34m),
            ("cy", DataType.DT_CY, "money", 9.99m, 9.99m),
            ("bit", DataType.DT_BOOL, "bit", true, true),
            ("d", DataType.DT_DBDATE, "date", date, date),
            ("ts", DataType.DT_DBTIMESTAMP, "datetime", stamp, stamp),
            ("tm", DataType.DT_DBTIME, "time", new TimeSpan(10, 20, 30), new TimeSpan(10, 20, 30)),
            ("g", DataType.DT_GUID, "uniqueidentifier", guid, guid),
            ("bin", DataType.DT_BYTES, "varbinary(8)", new byte[] { 1, 2, 3 }, new byte[] { 1, 2, 3 }),
            ("img", DataType.DT_IMAGE, "image", new byte[] { 9, 8 }, new byte[] { 9, 8 }),
        };
        using (var conn = new AseConnection(ConnStr))
        {
            conn.Open();
            AseCommand create = conn.CreateCommand();
            // Builds the table from the tuples' names and declared server types. Unsigned host
            // types go to bigint columns, so 4000000000u fits and reads back as a long.
            create.CommandText = "CREATE TABLE t (" + string.Join(", ", cols.Select(c => c.Item1 + " " + c.Item3)) + ")";
            create.ExecuteNonQuery();
        }

        AseDestination dest = Provided();
        IDTSComponentMetaData100 md = dest.ComponentMetaData;
        md.CustomPropertyCollection["TableName"].Value = "t";
        IDTSInput100 input = md.InputCollection[0];
        // Each input column gets lineage ID 100 plus its index; the buffer is laid out by these
        // IDs, not by column position.
        for (int i = 0; i < cols.Length; i++)
        {
            IDTSInputColumn100 col = input.InputColumnCollection.New();
            (col.Name, col.DataType, col.LineageID) = (cols[i].Item1, cols[i].Item2, 100 + i);
        }
        // The buffer lays the columns out in reverse order of the input columns.
        input.Buffer = dest.BufferManager.RegisterBufferType(Enumerable.Range(100, cols.Length).Reverse().ToArray());
        // The component reaches the database through an ADO.NET connection manager wrapped in a
        // ConnectionManager with the same connection string.
        md.RuntimeConnectionCollection[0].ConnectionManager = new ConnectionManager { Name = "ASE", InnerObject = new ConnectionManagerAdoNet { ConnectionString = ConnStr } };

        Assert.Equal(DTSValidationStatus.VS_ISVALID, dest.Validate());
        dest.AcquireConnections(null);
        dest.PreExecute();
        // Values are reversed to match the reversed buffer layout. Rows only land in the right
        // columns if the component maps each input column to its buffer slot by lineage ID.
        object[] values = cols.Select(c => c.Item4).Reverse().ToArray();
        // The first buffer holds a full row and an all-null row, and the second repeats the full
        // row: three rows over two calls.
        dest.ProcessInput(0, new PipelineBuffer(new[] { values, new object[cols.Length] }));
        dest.ProcessInput(0, new PipelineBuffer(new[] { values }));
        dest.ReleaseConnections();

        // Counter 103 holds the rows written, 3 across both buffers.
        Assert.Equal(3u, md.PerfCounters[103u]);
        // Guid and time columns need their own getters; time comes back as text and is parsed into
        // a TimeSpan.
        List<object[]> rows = Query("SELECT * FROM t", (r, i) =>
            cols[i].Item2 == DataType.DT_GUID ? r.GetGuid(i) : cols[i].Item2 == DataType.DT_DBTIME ? TimeSpan.Parse(r.GetString(i)) : r.GetValue(i));
        Assert.Equal(3, rows.Count);
        // Read-back values can differ in type from the buffer where a column widens: sbyte -5
        // returns as short -5, and byte 200 as long 200.
        Assert.Equal(cols.Select(c => c.Item5).ToArray(), rows[0]);
        // The row from the second buffer equals the first.
        Assert.Equal(rows[0], rows[2]);
        // Nulls stay null, except the decimal types, which load as 0.
        Assert.Equal(cols.Select(c => c.Item2 == DataType.DT_NUMERIC || c.Item2 == DataType.DT_CY ? (object)0m : null).ToArray(), rows[1]);
    }

    [Fact]
    public void RunTime_FailedBulkCopy_ReachesTheHost_AndCountsNoRows()
    {
        using (var conn = new AseConnection(ConnStr))
        {
            conn.Open();
            AseCommand create = conn.CreateCommand();
            create.CommandText = "CREATE TABLE t (qty int NOT NULL)";
            create.ExecuteNonQuery();
        }
        AseDestination dest = Provided();
        IDTSComponentMetaData100 md = dest.ComponentMetaData;
        md.CustomPropertyCollection["TableName"].Value = "t";
        IDTSInputColumn100 col = md.InputCollection[0].InputColumnCollection.New();
        (col.Name, col.DataType, col.LineageID) = ("qty", DataType.DT_I4, 100);
        md.InputCollection[0].Buffer = dest.BufferManager.RegisterBufferType(100);
        md.RuntimeConnectionCollection[0].ConnectionManager = new ConnectionManager { Name = "ASE", InnerObject = new ConnectionManagerAdoNet { ConnectionString = ConnStr } };
        dest.AcquireConnections(null);
        dest.PreExecute();
        // The second row's null breaks the NOT NULL column, so the load throws to the caller.
        Assert.ThrowsAny<Exception>(() => dest.ProcessInput(0, new PipelineBuffer(new[] { new object[] { 1 }, new object[] { null } })));
        dest.ReleaseConnections();
        // No rows-written counter is recorded after the failure.
        Assert.False(md.PerfCounters.ContainsKey(103u));
        // The valid first row is missing too, so the failed buffer leaves nothing in the table.
        Assert.Empty(Query("SELECT * FROM t", (r, i) => r.GetValue(i)));
    }

    [Fact]
    public void AcquireConnections_NonAdoNetManager_FiresError()
    {
        AseDestination dest = Provided();
        dest.ComponentMetaData.RuntimeConnectionCollection[0].ConnectionManager = new ConnectionManager { Name = "FlatFile", InnerObject = new object() };
        // The exception itself is ignored; the test checks only the error reported through the
        // metadata.
        Record.Exception(() => dest.AcquireConnections(null));
        // The message names the connection manager, FlatFile, whose inner object is not an ADO.NET
        // manager.
        Assert.Equal("dest: The ConnectionManager FlatFile is not an ADO.NET connection.", Assert.Single(dest.ComponentMetaData.Errors));
    }
}
