// Stand-in for the ASE ADO.NET client's connection: the database named in the connection string is a SQLite file on this machine (Microsoft.Data.Sqlite does the work).
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace Sybase.Data.AseClient
{
    public sealed class AseConnection : DbConnection
    {
        internal readonly SqliteConnection Db = new SqliteConnection();
        internal AseTransaction Current;
        private string _connectionString = "", _database;

        /// <summary>Loads the native SQLite for this machine from runtimes/ beside this assembly's own file (a test runner may run a shadow copy elsewhere).</summary>
        static AseConnection()
        {
            string dir = Path.GetDirectoryName(new Uri(typeof(AseConnection).Assembly.CodeBase).LocalPath);
            string arch = RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
            IntPtr library = NativeLibrary.Load(Path.Combine(dir, "runtimes", "linux-" + arch, "native", "libe_sqlite3.so"));
            SQLite3Provider_dynamic_cdecl.Setup("e_sqlite3", NativeLibrary.Setup(library));
            raw.SetProvider(new SQLite3Provider_dynamic_cdecl());
        }

        public AseConnection() { }
        public AseConnection(string connectionString) { ConnectionString = connectionString; }

        /// <summary>Server keys as the client takes them (Server/Data Source, Port, Database/Initial Catalog, User ID/UID, Password/PWD, ...).
        /// The database maps to the file NAME.db in the folder named by ASE_DATA_DIR (else the current folder); a rooted path is used as it is.</summary>
        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value ?? ""; _database = null; }
        }

        private string Key(params string[] names)
        {
            var b = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            foreach (string n in names)
                if (b.TryGetValue(n, out object v) && v.ToString().Length > 0) return v.ToString();
            return null;
        }

        public override string Database => _database ?? Key("Database", "Initial Catalog", "DB") ?? "master";
        public override string DataSource => Key("Server", "Data Source", "DataSource");
        public override string ServerVersion => Db.ServerVersion;
        public override ConnectionState State => Db.State;

        /// <summary>The SQLite file that holds the current database.</summary>
        internal string FileName
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("ASE_DATA_DIR") ?? Directory.GetCurrentDirectory();
                return Path.Combine(dir, Path.HasExtension(Database) ? Database : Database + ".db");
            }
        }

        public override void Open()
        {
            if (Key("User ID", "UID", "UserID", "User") == null)
                throw new AseException("Login failed: no user name given.", null);
            Db.ConnectionString = new SqliteConnectionStringBuilder { DataSource = FileName }.ToString();
            AseCommand.Run(() => { Db.Open(); return 0; });
        }

        public override void Close()
        {
            Current = null;
            Db.Close();
        }

        public override void ChangeDatabase(string databaseName)
        {
            Close();
            _database = databaseName;
            Open();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            return Current = new AseTransaction(this, AseCommand.Run(() => Db.BeginTransaction(isolationLevel)));
        }

        public new AseCommand CreateCommand() => new AseCommand { Connection = this };
        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing) { Close(); Db.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
