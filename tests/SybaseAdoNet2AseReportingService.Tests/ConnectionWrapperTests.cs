/*
 * Exercises the report-server data extension's connection wrapper end to end against a database
 * file in a per-instance temp folder. Open builds wrappers, records them for cleanup and appends
 * credentials. Run builds positional @p0, @p1… parameters from its arguments and returns a reader,
 * and Rows drains and disposes it into strings. Tests that check persisted data read it back
 * through a second Open on the same file, so only what the first connection committed is visible.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.ReportingServices.DataProcessing;
using Sybase.AdoNet2.AseReportingServices;
using Sybase.Data.AseClient;
using Xunit;

namespace SybaseAdoNet2AseReportingService.Tests
{
    /// <summary>Drives the data extension as the report server does, over a SQLite file in a temp folder.</summary>
    public class ConnectionWrapperTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder per test instance keeps tests from sharing the database file, since
        /// xUnit builds a new instance for each test.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "rs005_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every wrapper made by Open or added by a test lands here so Dispose can close it before
        /// the folder holding the database file is deleted.
        /// </summary>
        private readonly List<SybaseClientConnectionWrapper> _opened = new List<SybaseClientConnectionWrapper>();

        public ConnectionWrapperTests() { Directory.CreateDirectory(_dir); }

        public void Dispose()
        {
            // Connections are disposed first and the folder removed afterwards, because the
            // database file lives inside it.
            _opened.ForEach(c => c.Dispose());
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// Passing null skips the credentials, which lets a test check that opening without a user
        /// name fails.
        /// </summary>
        private SybaseClientConnectionWrapper Open(string user = "rs")
        {
            // All wrappers in one test name the same reports.db, so rows written through one
            // connection can be read through another.
            var connection = new SybaseClientConnectionWrapper { ConnectionString = "Server=localhost;Port=5000;Database=" + Path.Combine(_dir, "reports.db") };
            _opened.Add(connection);
            // Credentials are set after ConnectionString; the credential tests show the wrapper
            // appends them when its ConnectionString is read.
            if (user != null) { connection.UserName = user; connection.Password = "pw"; }
            connection.Open();
            return connection;
        }

        private static IDataReader Run(IDbConnection connection, IDbTransaction transaction, string sql, params object[] values)
        {
            IDbCommand command = connection.CreateCommand();
            // Assigned only when given, so commands run outside a transaction leave the property
            // untouched.
            if (transaction != null) command.Transaction = transaction;
            command.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                IDataParameter p = command.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = values[i];
                command.Parameters.Add(p);
            }
            // The caller owns the returned reader and must dispose it, which the DDL and insert
            // calls do straight away.
            return command.ExecuteReader(CommandBehavior.SingleResult);
        }

        /// <summary>
        /// Each row becomes its values joined by '|' in the invariant culture, so a decimal 80
        /// prints as "80" on any machine. The reader is disposed once it is drained.
        /// </summary>
        private static List<string> Rows(IDataReader reader)
        {
            var rows = new List<string>();
            using (reader)
                while (reader.Read())
                    rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i), System.Globalization.CultureInfo.InvariantCulture))));
            return rows;
        }

        [Fact]
        public void Connection_OpensWithAppendedCredentials_AndRefusesIntegratedSecurityAndImpersonation()
        {
            SybaseClientConnectionWrapper connection = Open();
            // The user and password were appended to the given string, ending in a trailing
            // semicolon.
            Assert.EndsWith(";User id=rs;Password=pw;", connection.ConnectionString);
            Assert.Single(Rows(Run(connection, null, "select 1")));
            // With no user name nothing is appended, and opening fails with the client's
            // AseException.
            Assert.Throws<AseException>(() => Open(null));
            // Setting false is accepted; only enabling integrated security or setting
            // impersonation is refused.
            connection.IntegratedSecurity = false;
            Assert.Throws<NotSupportedException>(() => connection.IntegratedSecurity = true);
            Assert.Throws<NotSupportedException>(() => connection.Impersonate = "someone");
        }

        [Fact]
        public void Command_WithParameter_ReturnsRowsNamesAndTypes()
        {
            SybaseClientConnectionWrapper connection = Open();
            Run(connection, null, "create table sales (region varchar(20), amount money, qty int)").Dispose();
            Run(connection, null, "insert into sales values (@p0, @p1, @p2)", "North", 120.5m, 3).Dispose();
            Run(connection, null, "insert into sales values (@p0, @p1, @p2)", "South", 80m, 7).Dispose();

            IDbCommand command = connection.CreateCommand();
            command.CommandText = "select region, amount, qty from sales where qty > @min";
            IDataParameter min = command.CreateParameter();
            min.ParameterName = "@min";
            min.Value = 5;
            command.Parameters.Add(min);
            // The collection holds exactly the one parameter added, as the same object.
            Assert.Same(min, Assert.Single(command.Parameters.Cast<object>()));
            using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
            {
                Assert.Equal(new[] { "region", "amount", "qty" }, new[] { reader.GetName(0), reader.GetName(1), reader.GetName(2) });
                // Field types follow the declared columns, with money read back as decimal.
                Assert.Equal(new[] { typeof(string), typeof(decimal), typeof(int) }, new[] { reader.GetFieldType(0), reader.GetFieldType(1), reader.GetFieldType(2) });
                // Name lookup ignores case, and unknown or null names give -1 rather than
                // throwing.
                Assert.Equal(2, reader.GetOrdinal("QTY"));
                Assert.Equal(-1, reader.GetOrdinal("missing"));
                Assert.Equal(-1, reader.GetOrdinal(null));
                // Only the South row has qty above 5, and its 80 prints without trailing zeros.
                Assert.Equal(new[] { "South|80|7" }, Rows(reader));
            }
        }

        [Fact]
        public void Transaction_CommitKeepsAndRollbackDiscards()
        {
            SybaseClientConnectionWrapper connection = Open();
            Run(connection, null, "create table t (v varchar(10))").Dispose();
            IDbTransaction kept = connection.BeginTransaction();
            Run(connection, kept, "insert into t values (@p0)", "kept").Dispose();
            kept.Commit();
            IDbTransaction dropped = connection.BeginTransaction();
            Run(connection, dropped, "insert into t values (@p0)", "dropped").Dispose();
            dropped.Rollback();
            // A fresh connection sees only committed rows, so the rolled-back insert is absent.
            Assert.Equal(new[] { "kept" }, Rows(Run(Open(), null, "select v from t")));
        }

        [Fact]
        public void Credentials_AppendedOnlyWithUserName_AndWithoutDoubleSeparator()
        {
            var connection = new SybaseClientConnectionWrapper();
            // A new wrapper has no connection string until one is assigned.
            Assert.Null(connection.ConnectionString);
            connection.ConnectionString = "Database=x";
            Assert.Equal("Database=x", connection.ConnectionString);
            connection.Password = "pw";
            // A password alone appends nothing; credentials only follow once a user name is set.
            Assert.Equal("Database=x", connection.ConnectionString);
            connection.ConnectionString = "Database=x; ";
            connection.UserName = "u";
            // The string already ends in "; ", so no second separator is inserted before User id.
            Assert.Equal("Database=x; User id=u;Password=pw;", connection.ConnectionString);
            connection = new SybaseClientConnectionWrapper { ConnectionString = "Database=x", UserName = "u" };
            // A missing password still yields an empty Password= entry once a user name exists.
            Assert.Equal("Database=x;User id=u;Password=;", connection.ConnectionString);
        }

        [Fact]
        public void Credentials_WithSeparatorAndEqualsSign_OpenAndReachTheClientAsGiven()
        {
            var connection = new SybaseClientConnectionWrapper { ConnectionString = "Server=localhost;Database=" + Path.Combine(_dir, "reports.db"), UserName = "rs", Password = "a;b=c;d" };
            _opened.Add(connection);
            connection.Open();
            // Parsing the result with DbConnectionStringBuilder must give back the password
            // exactly. A value containing ';' and '=' therefore has to be appended quoted or
            // escaped rather than pasted raw.
            Assert.Equal("a;b=c;d", new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connection.ConnectionString }["Password"]);
        }

        [Fact]
        public void CommitAndRollback_AfterClose_DoNothing_AndCloseTwiceIsSafe()
        {
            SybaseClientConnectionWrapper connection = Open();
            Run(connection, null, "create table t (v varchar(10))").Dispose();
            IDbTransaction transaction = connection.BeginTransaction();
            Run(connection, transaction, "insert into t values (@p0)", "lost").Dispose();
            connection.Close();
            // After Close, Commit and Rollback return without throwing, and a second Close is
            // accepted too.
            transaction.Commit();
            transaction.Rollback();
            connection.Close();
            // The uncommitted insert is lost when the connection closes, so a fresh connection
            // finds the table empty.
            Assert.Empty(Rows(Run(Open(), null, "select v from t")));
        }
    }
}
