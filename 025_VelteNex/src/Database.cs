/*
 * Wraps an ADO.NET connection built from a provider factory looked up by name. Subclasses only
 * build a provider-specific connection string and pass a fixed provider name to the base
 * constructor. GetDataTable and ExecuteCommand log failures and return null or -1 instead of
 * throwing.
 */
using System;
using System.Data;
using System.Data.Common;
using RalnoRa.Utils;
using Function = VelteNex.Common;

namespace VelteNex
{
	/// <summary>
	/// This is the Database class
	/// </summary>
	public abstract class Database
	{
		private DbConnection connection;
		private DbProviderFactory dbFactory;

		public DbConnection Connection
		{
			get { return this.connection; }
			set { this.connection = value; }
		}



		public Database(string connectionString, string providerName)
		{
			// The factory is kept because getDataTable and ExecuteCommand create adapters and
			// commands from it.
			this.dbFactory = DbProviderFactories.GetFactory(providerName);
			this.connection = this.dbFactory.CreateConnection();
			this.connection.ConnectionString = connectionString;
		}

		public void OpenConnection()
		{
			// This makes up to three attempts and stops after the first successful Open. If the
			// connection is already open, each pass does nothing. Failures are only logged, so
			// callers must check State afterwards.
			for (int i = 0; i < 3; i++)
			{
				try
				{
					if (this.connection.State != ConnectionState.Open)
					{
						this.connection.Open();
						break;
					}
				}
				catch (Exception Ex)
				{
					Function.Log(Ex.Message);
				}
			}
		}

		public void CloseConnection()
		{
			try
			{
				if (Connection.State != ConnectionState.Closed)
				{
					Connection.Close();
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		public DataTable GetDataTable(string sqlCommandText)
		{
			DbCommand cmd = connection.CreateCommand();
			try
			{
				cmd.CommandText = sqlCommandText;
				cmd.Connection = Connection;
				// The adapter's Fill opens a closed connection itself and closes it again
				// afterwards.
				return getDataTable(cmd);
			}
			catch (Exception Ex)
			{
				Function.Log(Ex.Message);
				return null;
			}
		}

		private DataTable getDataTable(DbCommand cmd)
		{
			DataSet dataSet = new DataSet();
			try
			{
				DbDataAdapter myAdapter = this.dbFactory.CreateDataAdapter();
				myAdapter.SelectCommand = cmd;
				myAdapter.Fill(dataSet);
				// A statement that returns no result set fills no table, so null means either no
				// rows source or a failure.
				if (dataSet.Tables.Count > 0)
				{
					return dataSet.Tables[0];
				}
				else { return null; }
			}
			catch (Exception Ex)
			{
				Function.Log(Ex.Message);
				return null;
			}
		}
		public int ExecuteCommand(string sqlCommandText)
		{
			try
			{
				DbCommand cmd = this.dbFactory.CreateCommand();
				cmd.Connection = connection;
				cmd.CommandText = sqlCommandText;
				// ExecuteNonQuery needs an open connection, so OpenConnection must run first.
				return cmd.ExecuteNonQuery();
			}
			catch (Exception Ex)
			{
				Function.Log(Ex.Message);
				return -1;
			}
		}
	}

	/// <summary>
	/// This is the MySQL class
	/// </summary>
	public class MySQL : Database
	{
		private const string PROVIDER_NAME = "MySqlConnector";

		public MySQL(string host, int port, string username, string password, string databaseName) : base(CreateMySQLConnectionString(host, port, username, password, databaseName), PROVIDER_NAME)
		{

		}

		private static string CreateMySQLConnectionString(string hostPort, int port, string username, string password, string databaseName)
		{
			string plainPassword = IniFile.ParsePassword(password);

			// For example, host "db" and port 3306 give "SERVER=db;Port=3306;DATABASE=…".
			return "SERVER=" + hostPort + ";Port=" + port + ";DATABASE=" + databaseName
			    + ";UID=" + username + ";PASSWORD=" + plainPassword +";POOLING=True";
		}


	}

	/// <summary>
	/// This is the SQLite.
	/// </summary>
	public class SQLite : Database
	{
		private const string PROVIDER_NAME = "Mono.Data.Sqlite";

		public SQLite(string stringURI) : base(CreateSQLiteConnectionString(stringURI), PROVIDER_NAME)
		{
		}

		private static string CreateSQLiteConnectionString(string stringURI)
		{
			// For example, "app.db" gives "Data Source =app.db".
			return "Data Source =" + stringURI;
		}
	}

}
