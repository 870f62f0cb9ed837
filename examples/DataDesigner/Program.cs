// Example host for the 006 data-designer provider: does the IDE's part only. It opens a data connection over the
// client stand-in, creates each provider class by its registered name, gives it its site, calls it as the designer
// would and prints what comes back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualStudio.Data;
using Microsoft.VisualStudio.Data.AdoDotNet;
using Microsoft.VisualStudio.OLE.Interop;
using Sybase.Data.AseClient;

static class Program
{
    /// <summary>
    /// Site handed to every provider object that implements IObjectWithSite. It stays null until
    /// the DataConnection is built, so the connection properties object, created first, gets a null
    /// site.
    /// </summary>
    static DataConnection site;

    /// <summary>
    /// Builds the assembly-qualified type name from the short name, so "AseDataSourceInformation"
    /// becomes "Sybase.VSIntegration4.ASE.AseDataSourceInformation, Sybase.VSIntegration4.ASE".
    /// Because throwOnError is true, an unknown name throws rather than giving null. Activator
    /// picks the constructor that matches args, and the cast throws if the class is not a T.
    /// </summary>
    static T Create<T>(string name, params object[] args)
    {
        object o = Activator.CreateInstance(Type.GetType("Sybase.VSIntegration4.ASE." + name + ", Sybase.VSIntegration4.ASE", true), args);
        if (o is IObjectWithSite) ((IObjectWithSite)o).SetSite(site);
        return (T)o;
    }

    static void Main(string[] args)
    {
        // The first command-line argument, if given, replaces this default connection string.
        string cs = args.Length > 0 ? args[0] : "Server=localhost;Port=5000;User ID=dbo;Initial Catalog=designer";
        var props = Create<AdoDotNetConnectionProperties>("AseDataConnectionProperties", cs);
        Console.WriteLine("Connection properties: {0}; complete: {1}", string.Join(", ", props.GetBasicProperties()), props.IsComplete);

        // The provider's registration supplies the static source information; the default catalog is the connection's database.
        var conn = new AseConnection(cs);
        // Each line of the file beside the executable is split at its first '=' only, so "A=b=c"
        // gives key A and value "b=c". A line with no '=' has no second part and makes p[1] throw.
        // A repeated key makes ToDictionary throw.
        var registration = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataSourceInformation.txt"))
            .Select(l => l.Split(new[] { '=' }, 2)).ToDictionary(p => p[0], p => (object)p[1]);
        // This overwrites any DefaultCatalog from the file with the database named by the
        // connection, which has not been opened.
        registration["DefaultCatalog"] = conn.Database;
        site = new DataConnection(conn, registration);
        // These two objects are created after the site exists, so SetSite gives them the live
        // DataConnection.
        site.SourceInformation = Create<DataSourceInformation>("AseDataSourceInformation");
        site.ObjectItemComparer = Create<DataObjectItemComparer>("AseDataObjectItemComparer");
        string catalog = (string)site.SourceInformation["DefaultCatalog"];
        // A missing DefaultSchema gives null, which prints as "(none)".
        Console.WriteLine("DefaultCatalog: {0}; DefaultSchema: {1}", catalog, site.SourceInformation["DefaultSchema"] ?? "(none)");

        var converter = Create<DataObjectIdentifierConverter>("AseDataObjectIdentifierConverter");
        var resolver = Create<DataObjectIdentifierResolver>("AseDataObjectIdentifierResolver");
        // The bracketed three-part name is split. The parts are then expanded and contracted by
        // the resolver, and each result is joined again by the converter, so the three printed
        // lines show the whole round trip.
        object[] parts = converter.ConvertToArray("Column", "dbo.[order].[my col]");
        Console.WriteLine("Split: {0}", string.Join(" | ", parts.Select(p => p ?? "(null)")));
        object[] full = resolver.ExpandIdentifier("Column", parts);
        Console.WriteLine("Expanded: {0}", converter.ConvertToString("Column", full));
        Console.WriteLine("Contracted: {0}", converter.ConvertToString("Column", resolver.ContractIdentifier("Column", full)));

        var mapper = Create<AdoDotNetObjectConceptMapper>("AseDataObjectConceptMapper");
        foreach (string type in new[] { "int", "varchar", "money", "unsigned bigint" })
            Console.WriteLine("Column type {0}: {1}, {2}, {3}", type, mapper.MapValuesToConcept("Column", "ProviderDataType", new object[] { type }),
                mapper.MapValuesToConcept("Column", "ProviderDbType", new object[] { type }), mapper.MapValuesToConcept("Column", "FrameworkDataType", new object[] { type }));

        var dsRef = new List<KeyValuePair<string, object[]>>();
        var builder = Create<DSRefBuilder>("AseDSRefBuilder");
        // Both tables differ only in their catalog: the first uses the default catalog and the
        // second does not. The printed DSRef shows how the builder handles each case.
        builder.AppendToDSRef(dsRef, "Table", new object[] { catalog, "dbo", "orders" }, null);
        builder.AppendToDSRef(dsRef, "Table", new object[] { "other", "dbo", "orders" }, null);
        Console.WriteLine("DSRef: {0}", string.Join("; ", dsRef.Select(n => n.Key + " " + string.Join(".", n.Value))));

        var enumerator = Create<DataObjectEnumerator>("AseDataObjectEnumerator");
        // The empty string stands for the root object type.
        foreach (string type in new[] { "", "Catalog", "Schema", "DataType", "Default", "ProxyTable", "Rule", "StoredProcedure", "StoredProcedureParameter",
            "StoredProcedureColumn", "Table", "Column", "CheckConstraint", "ForeignKey", "Index", "PrimaryKey", "Trigger", "UniqueConstraint",
            "UserDefinedFunction", "UserDefinedFunctionParameter", "UserDefinedType", "View", "ViewColumn", "InsteadOfTrigger", "WebServicesAsTable",
            "TableUniqueKey", "TableUniqueKeyColumn", "TableForeignKey", "TableForeignKeyColumn" })
        {
            try
            {
                // Every type gets the same restriction array: catalog, null, "orders",
                // "pk_orders".
                DataReader reader = enumerator.EnumerateObjects(type, null, new object[] { catalog, null, "orders", "pk_orders" }, null, null);
                int rows = 0;
                for (; reader.Read(); rows++)
                    Console.WriteLine("  {0}", string.Join(", ", Enumerable.Range(0, reader.ItemCount).Select(i => reader.GetItemName(i) + "=" + reader.GetItem(reader.GetItemName(i)))));
                // If Read or GetItem throws, Close is skipped; the catch only reports the error.
                reader.Close();
                Console.WriteLine("Enumerate {0}: runs, {1} row(s)", type == "" ? "(root)" : type, rows);
            }
            catch (Exception e)
            {
                // A failure is printed and the loop goes on to the next type.
                Console.WriteLine("Enumerate {0}: fails: {1}: {2}", type == "" ? "(root)" : type, e.GetType().Name, e.Message);
            }
        }
    }
}
