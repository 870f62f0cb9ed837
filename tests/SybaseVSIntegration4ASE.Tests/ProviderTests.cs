/*
 * Tests the data-designer provider classes by creating each from its type name in the provider
 * assembly and siting it on one shared DataConnection. The constructor sets ASE_DATA_DIR to a
 * fresh temp folder and loads registration values from DataSourceInformation.txt. It forces the
 * default catalog and schema, then attaches the provider's source information and item comparer to
 * the site. Resolvers, DSRef building and comparisons therefore see designer and dbo as defaults.
 * Most enumeration queries throw an AseException whose message carries the SQL built for it, which
 * the tests inspect as text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using Microsoft.VisualStudio.OLE.Interop;
using Sybase.Data.AseClient;
using Xunit;

// Drives the provider's classes as the data designer does: each is created by its registered name and sited with a
// data connection over the client stand-in (a SQLite file in a temporary folder).
public class ProviderTests : IDisposable
{
    /// <summary>
    /// Server, Port and User ID here are the three keys the properties test treats as required.
    /// </summary>
    const string Cs = "Server=localhost;Port=5000;User ID=dbo;Initial Catalog=designer";
    readonly string _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ddex-" + Guid.NewGuid().ToString("N"))).FullName;
    readonly DataConnection _site;

    public ProviderTests()
    {
        // Each test instance gets its own data folder through this variable.
        Environment.SetEnvironmentVariable("ASE_DATA_DIR", _dir);
        // Each line splits at its first '=' only, so a value may itself contain '='.
        var registration = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataSourceInformation.txt"))
            .Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => (object)p[1]);
        // These override the file's values, so expansion and contraction use designer and dbo.
        registration["DefaultCatalog"] = "designer";
        registration["DefaultSchema"] = "dbo"; // the provider's own query ("SELECT [Schema] = user") fails in SQLite
        _site = new DataConnection(new AseConnection(Cs), registration);
        // Created after the site exists, because Create sites each object on _site.
        _site.SourceInformation = Create<DataSourceInformation>("AseDataSourceInformation");
        _site.ObjectItemComparer = Create<DataObjectItemComparer>("AseDataObjectItemComparer");
    }

    /// <summary>
    /// Disposes the provider's underlying connection before the folder is removed.
    /// </summary>
    public void Dispose()
    {
        ((IDisposable)_site.ConnectionSupport.ProviderObject).Dispose();
        Directory.Delete(_dir, true);
    }

    T Create<T>(string name, params object[] args)
    {
        // With throwOnError true, a wrong name fails at once. args go to the matching constructor,
        // and any object that accepts a site is given _site.
        object o = Activator.CreateInstance(Type.GetType("Sybase.VSIntegration4.ASE." + name + ", Sybase.VSIntegration4.ASE", true), args);
        (o as IObjectWithSite)?.SetSite(_site);
        return (T)o;
    }

    [Fact]
    public void ConnectionProperties_ListBasicOnes_AndAreCompleteOnlyWithServerPortAndUser()
    {
        var props = Create<AdoDotNetConnectionProperties>("AseDataConnectionProperties", Cs);
        Assert.Equal(new[] { "Server", "Port", "User ID", "Password", "Initial Catalog", "Persist Security Info", "QuotedIdentifier", "EnableTracing", "Dynamic_Prepare" },
            props.GetBasicProperties());
        Assert.True(props.IsComplete);
        foreach (string key in new[] { "Server", "Port", "User ID" })
        {
            // Each required key is checked both reset and set to empty; either leaves the
            // properties incomplete. The string is restored before the next key.
            props.Reset(key);
            Assert.False(props.IsComplete);
            props.ConnectionString = Cs;
            props[key] = "";
            Assert.False(props.IsComplete);
            props.ConnectionString = Cs;
        }
    }

    [Fact]
    public void Identifiers_SplitQuoteExpandContractAndCompare()
    {
        var converter = Create<DataObjectIdentifierConverter>("AseDataObjectIdentifierConverter");
        var resolver = Create<DataObjectIdentifierResolver>("AseDataObjectIdentifierResolver");
        // Brackets and double quotes both delimit names, and a doubled closing character escapes
        // itself: [my]]tab] gives my]tab and "a""b" gives a"b. Missing leading parts become null.
        object[] parts = converter.ConvertToArray("Column", "dbo.[my]]tab].\"a\"\"b\"");
        Assert.Equal(new object[] { null, "dbo", "my]tab", "a\"b" }, parts);
        Assert.Equal(new object[] { null, null, "t", "c" }, converter.ConvertToArray("Column", "t.c"));
        // Only order and 1st col are bracketed; designer, dbo and plain_1 are left bare.
        Assert.Equal("designer.dbo.[order].[1st col].plain_1", converter.ConvertToString("TableUniqueKeyColumn", new object[] { "designer", "dbo", "order", "1st col", "plain_1" }));

        // Missing leading parts are filled from the default catalog and schema set in the
        // constructor.
        object[] full = resolver.ExpandIdentifier("Column", new object[] { "orders", "id" });
        Assert.Equal(new object[] { "designer", "dbo", "orders", "id" }, full);
        // Contraction drops leading parts that match the defaults ignoring case, and keeps them
        // when they differ.
        Assert.Equal(new object[] { null, null, "orders", "id" }, resolver.ContractIdentifier("Column", new object[] { "DESIGNER", "DBO", "orders", "id" }));
        Assert.Equal(new object[] { "other", "guest", "orders", "id" }, resolver.ContractIdentifier("Column", new object[] { "other", "guest", "orders", "id" }));
        // Part 2 compares to ORDERS ignoring case, while part 3, id, does not equal orders.
        Assert.Equal(0, _site.ObjectItemComparer.Compare("Table", full, 2, "ORDERS"));
        Assert.NotEqual(0, _site.ObjectItemComparer.Compare("Table", full, 3, "orders"));
    }

    [Fact]
    public void Identifiers_RejectBadInput()
    {
        var converter = Create<DataObjectIdentifierConverter>("AseDataObjectIdentifierConverter");
        var resolver = Create<DataObjectIdentifierResolver>("AseDataObjectIdentifierResolver");
        // Four parts are too many for a table, an unclosed bracket is malformed, an unknown type
        // is unsupported, and three parts can't expand a schema.
        Assert.Throws<FormatException>(() => converter.ConvertToArray("Table", "a.b.c.d"));
        Assert.Throws<FormatException>(() => converter.ConvertToArray("Table", "[open"));
        Assert.Throws<NotSupportedException>(() => converter.ConvertToArray("Nothing", "a"));
        Assert.Throws<InvalidOperationException>(() => resolver.ExpandIdentifier("Schema", new object[] { "a", "b", "c" }));
        Assert.Throws<NotSupportedException>(() => resolver.ContractIdentifier("Nothing", new object[] { "a" }));
    }

    [Fact]
    public void ConceptMapping_GivesProviderDbAndFrameworkTypes_ForColumnsOfTablesAndViews()
    {
        var mapper = Create<AdoDotNetObjectConceptMapper>("AseDataObjectConceptMapper");
        foreach (string type in new[] { "Table", "Column", "View", "ViewColumn" })
        {
            // All four object types share one mapping, e.g. money to DbType.Decimal and unsigned
            // bigint to ulong.
            Assert.Equal(AseDbType.Integer, mapper.MapValuesToConcept(type, "ProviderDataType", new object[] { "int" }));
            Assert.Equal(DbType.Decimal, mapper.MapValuesToConcept(type, "ProviderDbType", new object[] { "money" }));
            Assert.Equal(typeof(ulong), mapper.MapValuesToConcept(type, "FrameworkDataType", new object[] { "unsigned bigint" }));
            Assert.Equal(new object[] { DbType.UInt64, DbType.UInt32, DbType.UInt16, DbType.Time },
                new[] { "unsigned bigint", "uint", "usmallint", "time" }.Select(t => mapper.MapValuesToConcept(type, "ProviderDbType", new object[] { t })));
        }
        object[] values = { "int" };
        // An unmapped object type or concept returns the very same array, unchanged.
        Assert.Same(values, mapper.MapValuesToConcept("StoredProcedureParameter", "ProviderDataType", values));
        Assert.Same(values, mapper.MapValuesToConcept("Column", "Other", values));
    }

    [Fact]
    public void DSRef_SkipsTablesAndViewsOutsideTheDefaultCatalog()
    {
        var builder = Create<DSRefBuilder>("AseDSRefBuilder");
        var dsRef = new List<KeyValuePair<string, object[]>>();
        // Designer matches designer ignoring case and is kept, the view column in other is
        // dropped, and the procedure is kept despite its catalog.
        builder.AppendToDSRef(dsRef, "Table", new object[] { "Designer", "dbo", "t" }, null);
        builder.AppendToDSRef(dsRef, "ViewColumn", new object[] { "other", "dbo", "v", "c" }, null);
        builder.AppendToDSRef(dsRef, "StoredProcedure", new object[] { "other", "dbo", "p" }, null);
        Assert.Equal(new[] { "Table Designer.dbo.t", "StoredProcedure other.dbo.p" }, dsRef.Select(n => n.Key + " " + string.Join(".", n.Value)));
    }

    DataReader Enumerate(string type, params object[] restrictions)
    {
        // A new enumerator is created per call, with the other arguments passed as null.
        return Create<DataObjectEnumerator>("AseDataObjectEnumerator").EnumerateObjects(type, null, restrictions, null, null);
    }

    [Fact]
    public void Enumeration_SendsEachTypesSqlToTheProvider_WhereSqliteRunsOnlyTheDataTypeQuery()
    {
        _site.Open();
        var db = (AseConnection)_site.ConnectionSupport.ProviderObject;
        var create = db.CreateCommand();
        // A hand-built systypes table lets the data-type query run, and only one of its three rows
        // comes back.
        create.CommandText = "CREATE TABLE systypes (name varchar(30), usertype int)";
        create.ExecuteNonQuery();
        foreach (var row in new object[][] { new object[] { "int", 7 }, new object[] { "intn", 13 }, new object[] { "mytype", 100 } })
        {
            var insert = db.CreateCommand();
            insert.CommandText = "INSERT INTO systypes VALUES (@n, @u)";
            insert.Parameters.Add(new AseParameter { ParameterName = "@n", Value = row[0] });
            insert.Parameters.Add(new AseParameter { ParameterName = "@u", Value = row[1] });
            insert.ExecuteNonQuery();
        }
        DataReader types = Enumerate("DataType");
        Assert.True(types.Read());
        Assert.False(types.Read());
        types.Close();

        // In the default catalog the query reads designer's sysobjects with no USE, and a null
        // schema restriction becomes the wildcard '%'.
        string sql = Assert.Throws<AseException>(() => Enumerate("Table", "designer", null)).Message;
        Assert.Contains("FROM   [designer].dbo.sysobjects o", sql);
        Assert.Contains("u.name like '%'", sql);
        Assert.DoesNotContain("USE", sql);
        // Another catalog wraps the query in USE [other] and switches back to designer at the end;
        // the {schema} restriction also becomes '%'.
        sql = Assert.Throws<AseException>(() => Enumerate("View", "other", "{schema}", "v")).Message;
        Assert.Contains("[SQL: USE [other] \n", sql);
        Assert.Contains("[other].dbo.sysobjects o", sql);
        Assert.Contains("u.name like '%'", sql);
        Assert.EndsWith(" \nUSE [designer]]", sql);
        // An empty type name ignores the restriction and queries the root by the initial catalog.
        sql = Assert.Throws<AseException>(() => Enumerate("", "ignored")).Message;
        Assert.Contains("[InitialCatalog] = 'designer'", sql);
        // Inside a string literal the quote is doubled, o''cat, while inside brackets it is left
        // as is.
        sql = Assert.Throws<AseException>(() => Enumerate("Column", "o'cat", "dbo", "t")).Message;
        Assert.Contains("[Catalog] = 'o''cat'", sql);
        Assert.Contains("USE [o'cat]", sql);
    }

    [Fact]
    public void Enumeration_RejectsUnknownTypesAndIncompleteRestrictions_AndAlwaysUnlocksTheConnection()
    {
        // A null type, an unknown type and a procedure column query with a null schema each fail
        // before any SQL runs; the Catalog query fails in the database.
        Assert.Throws<ArgumentNullException>(() => Enumerate(null));
        Assert.Throws<NotSupportedException>(() => Enumerate("Nothing"));
        Assert.Throws<NotSupportedException>(() => Enumerate("StoredProcedureColumn", "designer", null, "p"));
        Assert.Throws<AseException>(() => Enumerate("Catalog"));
        // Another thread must take and release the provider lock within five seconds, showing the
        // failed enumerations released it.
        var other = new System.Threading.Thread(() => { _site.GetLockedProviderObject(); _site.UnlockProviderObject(); });
        other.Start();
        Assert.True(other.Join(5000));

        // A procedure the server can't describe yields its column table empty, not an error.
        DataReader columns = Enumerate("StoredProcedureColumn", "designer", "dbo", "p");
        // The reader still has 12 columns even though it holds no rows.
        Assert.Equal(12, columns.ItemCount);
        Assert.False(columns.Read());
    }
}
