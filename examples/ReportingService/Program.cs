// Example host for 005: does the report server's part with the data extension (connect with credentials, transaction, query with a parameter, read).
using System;
using System.IO;
using Microsoft.ReportingServices.DataProcessing;
using Sybase.AdoNet2.AseReportingServices;

static class Program
{
    static void Main(string[] args)
    {
        string db = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "reporting_example.db");
        // Records whether the file existed before connecting. Only a missing file gets the table
        // and rows, so later runs reuse the existing data.
        bool fresh = !File.Exists(db);
        using (SybaseClientConnectionWrapper connection = new SybaseClientConnectionWrapper())
        {
            connection.ConnectionString = "Server=localhost;Port=5000;Database=" + db;
            connection.UserName = "report";
            connection.Password = "secret";
            connection.Open();
            Console.WriteLine(connection.LocalizedName + ": " + connection.ConnectionString);
            // One transaction covers the creation, the inserts and the query, and is committed
            // after the reader is disposed.
            IDbTransaction transaction = connection.BeginTransaction();
            if (fresh)
            {
                Execute(connection, transaction, "create table sales (region varchar(20), amount money, sold datetime)");
                // Each row gives region, amount and sold in that order, matching the parameter
                // names in Execute by position.
                foreach (object[] row in new[] { new object[] { "North", 120.5m, new DateTime(2024, 1, 5) }, new object[] { "South", 80m, new DateTime(2024, 2, 9) }, new object[] { "West", 310.25m, new DateTime(2024, 3, 1) } })
                    Execute(connection, transaction, "insert into sales values (@region, @amount, @sold)", row);
            }
            IDbCommand command = connection.CreateCommand();
            command.Transaction = transaction;
            // With @min at 100, a fresh database yields North (120.5) and then West (310.25);
            // South (80) is filtered out.
            command.CommandText = "select region, amount, sold from sales where amount >= @min order by amount";
            IDataParameter min = command.CreateParameter();
            min.ParameterName = "@min";
            min.Value = 100m;
            command.Parameters.Add(min);
            using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
            {
                for (int i = 0; i < reader.FieldCount; i++)
                    Console.Write((i > 0 ? " | " : "") + reader.GetName(i) + " (" + reader.GetFieldType(i).Name + ")");
                Console.WriteLine();
                while (reader.Read())
                    for (int i = 0; i < reader.FieldCount; i++)
                        Console.Write(reader.GetValue(i) + (i + 1 < reader.FieldCount ? " | " : Environment.NewLine));
            }
            transaction.Commit();
            connection.Close();
        }
    }

    /// <summary>
    /// Parameters are named by position from the fixed list. No values means no parameters, as for
    /// the create statement, and more than three values would index past the list. The statement
    /// runs through ExecuteReader, and the reader is disposed at once.
    /// </summary>
    static void Execute(IDbConnection connection, IDbTransaction transaction, string sql, params object[] values)
    {
        IDbCommand command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = sql;
        string[] names = { "@region", "@amount", "@sold" };
        for (int i = 0; i < values.Length; i++)
        {
            IDataParameter parameter = command.CreateParameter();
            parameter.ParameterName = names[i];
            parameter.Value = values[i];
            command.Parameters.Add(parameter);
        }
        command.ExecuteReader(CommandBehavior.SingleResult).Dispose();
    }
}
