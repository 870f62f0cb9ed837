/*
 * Stand-in for the client library's connection: every connection, whatever its host and port, reaches
 * the in-memory database of its namespace (Database.Get) through a Session of its own.
 */
using System;
using System.Data;
using System.Data.Common;

namespace InterSystems.Data.CacheClient
{
	/// <summary>The parameters a connection is made with.</summary>
	public class ConnectionParameters
	{
		public string host, port, Namespace, user, password;
	}

	public partial class CacheADOConnection : DbConnection
	{
		internal ConnectionParameters Params = new ConnectionParameters { Namespace = "USER", user = "", password = "" };
		internal Session Session;
		string connectionString = "";

		public CacheADOConnection() { }

		public CacheADOConnection(string host, string port, string nmspace, string user, string password, string sixth)
		{
			Params = new ConnectionParameters { host = host, port = port, Namespace = nmspace, user = user, password = password };
		}

		public override string ConnectionString
		{
			get => connectionString;
			set
			{
				var b = new DbConnectionStringBuilder { ConnectionString = value };
				string Key(string k, string dflt) => b.TryGetValue(k, out object v) ? Convert.ToString(v).Trim() : dflt;
				Params = new ConnectionParameters { host = Key("Server", "localhost"), port = Key("Port", "1972"), Namespace = Key("Namespace", "USER"), user = Key("User ID", ""), password = Key("Password", "") };
				connectionString = value;
			}
		}

		internal bool IsClosed => Session == null;

		public override ConnectionState State => IsClosed ? ConnectionState.Closed : ConnectionState.Open;
		public override string Database => Params.Namespace;
		public override string DataSource => Params.host;
		public override string ServerVersion => Engine.ProductVersion;

		public override void Open()
		{
			if (!IsClosed) throw new InvalidOperationException("Connection already open");
			Session = new Session(CacheClient.Database.Get(Params.Namespace));
		}

		public override void Close()
		{
			Session?.Close();
			Session = null;
		}

		public override void ChangeDatabase(string databaseName)
		{
			Params.Namespace = databaseName;
			if (Session != null) Session.Db = CacheClient.Database.Get(databaseName);
		}

		/// <summary>
		/// Creating a command through the DbConnection base (CreateCommand) throws
		/// NotSupportedException in this stub, unlike the client library, whose connection returns
		/// a new command bound to it.
		/// </summary>
		protected override DbCommand CreateDbCommand() => throw new NotSupportedException();

		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => BeginTransaction();
	}
}
