/*
 * Manages one SQLite connection per instance. Open builds the connection string from the database
 * name, puts bare file names under a fixed database folder, and notes whether the file existed
 * beforehand. The command helpers run SQL directly on that connection, so Open must come first; on
 * failure they log the SQL text and the exception, then rethrow. Transactions are counted by depth
 * under a lock, so nested start/commit pairs share one SQLite transaction that only the outermost
 * commit completes. CreateDatabase moves the connection to another file by closing and reopening
 * it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using System.IO;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.Security.Cryptography;
using Mono.Data.Sqlite;

namespace RalnoRa.Data
{
	public partial class SqliteDA
	{
		public SqliteDA () {}

		/// <summary>
		/// Only stores the name and options; nothing connects until Open is called.
		/// </summary>
		public SqliteDA (string database, string extraOptions) 
		{
			_database = database;
			_extraOptions = extraOptions;
		}

		private SqliteConnection _connection;
		private string _connectionString;
		/// <summary>
		/// Set to true by Open when the target file did not exist before connecting, which means
		/// opening the connection created it.
		/// </summary>
		private bool _flagNewDatabase = false;
		private string _userName;
		private string _password;
		private string _database;
		private string _server;
		private int _port;
		private string _extraOptions;
		private RalnoRa.Entities.DemoDataBE _demoData;
		private List<RalnoRa.Entities.XConfigRegionBE> GlobalListRegions;

		public string UserName {get{return _userName;} set{_userName = value;} }
		public string Password {get{return _password;} set{_password = value;} }
		public string Database {get{return _database;} set{_database = value;} }

		private SqliteTransaction _transaction;
		/// <summary>
		/// Depth of nested StartTransaction calls; only the call that raises it from 0 to 1 begins
		/// a real SQLite transaction.
		/// </summary>
		private int _transactionCounter = 0;
	
		public string Server {get{return _server;} set{_server = value;} }
		public int Port {get{return _port;} set{_port = value;} }
		public string ExtraOptions {get{return _extraOptions;} set{_extraOptions = value;} }

		/// <summary>
		/// Static, so one lock is shared by every SqliteDA instance, even though each instance has
		/// its own counter and transaction.
		/// </summary>
		private static readonly object transactionLock = new object();

		public event EventHandler<IncrementSplashArgs> IncrementedSplash;
		public event EventHandler<SetSplashCounterArgs> SetSplashCounter;

		public void Open ()
		{
			string local_database = _database;
			// Backslashes become slashes so the check below treats Windows paths as paths:
			// "data\app.db" becomes "data/app.db" and is used as given, while "app.db" has no
			// slash and is prefixed with PathDatabase.
			local_database = local_database.Replace ("\\", "/");
			_connectionString = "Data Source=<<DATABASENAME>>,version=3";
			if (local_database.IndexOf ("/") <= -1) {
				local_database = RalnoRa.Utils.Constant.PathDatabase + _database;
			} 	
			_connectionString = _connectionString.Replace("<<DATABASENAME>>",local_database);
			_connectionString = _connectionString.Replace("<<EXTRAOPTIONS>>",_extraOptions);

			_connection = new SqliteConnection(_connectionString);
			try
			{
				// The folder must exist and the file check must run before _connection.Open,
				// because opening is what creates a missing file.
				if(!Directory.Exists(RalnoRa.Utils.Constant.PathDatabase)) {
					Directory.CreateDirectory (RalnoRa.Utils.Constant.PathDatabase);
				}
				if (!File.Exists(local_database)) {
					_flagNewDatabase = true; // It is a new database
				}
				_connection.Open();
			}
			catch (Exception ex)
			{
				// Log connection failed
				RalnoRa.Utils.Log.Write(ex);
				// Log connection string
				RalnoRa.Utils.Log.Write("Failed to open connection with Connection String: " + _connectionString);
				throw ex;
			}
		}
        public void Close() 
        {
			try
            {
                _connection.Close();
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }
		public string CurrentDatabase() 
		{
			string databaseName = "";
			try
            {
                // Returns the connection's own Database value rather than _database.
                databaseName = _connection.Database.ToString();
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
			return databaseName;
		}
		public void SetCurrentDatabase(string databaseName)
		{
			try
            {
                _connection.ChangeDatabase(databaseName);
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
		}
		/// <summary>
		/// Trace: Start (1, begins), Start (2), Commit (2 falls to else, becomes 1), Commit (1 with
		/// a live transaction, commits, 0).
		/// </summary>
		public void StartTransaction()
		{
			lock (transactionLock)
			{
				_transactionCounter++;
				if (_transactionCounter == 1)
				{
					//Connection must be open
					if (_connection.State != ConnectionState.Open)
						Open();
					
					_transaction = _connection.BeginTransaction();
				}
			}
		}
		public void CommitTransaction()
		{
			lock (transactionLock)
			{
				if ((_transaction != null)
					&& (_transactionCounter==1))
				{
					_transactionCounter = 0;
					_transaction.Commit();
					_transaction = null;
				}
				else
				{
					// This branch also runs when no transaction exists; the counter is never
					// lowered below zero, so a later start still reaches 1 and begins a transaction.
					if (_transactionCounter > 0)
						_transactionCounter--;
				}
			}
		}
		/// <summary>
		/// Undoes the whole transaction whatever the nesting depth and resets the counter, so the
		/// remaining outer commits fall into the else branch and only decrement. If Rollback
		/// throws, the error is swallowed and the counter and transaction are left unchanged.
		/// </summary>
		public void RollbackTransaction()
		{
			lock (transactionLock)
			{
				try
				{
					if (_transaction != null)
					{
						_transaction.Rollback();
						_transactionCounter = 0;
						_transaction = null;
					}
				}
				catch (Exception)
				{}
			}
		}
		
		public Object ExecuteScalarCommand(string sqlCommandText)
        {
        	return ExecuteScalarCommand(sqlCommandText, null);
        }
        /// <summary>
        /// Passing null parameters skips AddRange, which is how the one-argument overload reuses
        /// this method.
        /// </summary>
        public Object ExecuteScalarCommand(string sqlCommandText, IDbDataParameter[] parameters)
        {
            try
            {
                SqliteCommand command = new SqliteCommand(sqlCommandText, _connection);
                if (parameters != null)
                    command.Parameters.AddRange(parameters);
                return command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                RalnoRa.Utils.Log.Write (sqlCommandText);
                throw ex;
            }
        }
        
        public int ExecuteCommand(string sqlCommandText)
        {
            int rowsAffected = 0;
            try
            {
                SqliteCommand command = new SqliteCommand(sqlCommandText, _connection);
                rowsAffected = command.ExecuteNonQuery();
                return rowsAffected;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(sqlCommandText);
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Unlike the parameterless overload, this one writes the SQL text to the log before
        /// running it when the profiler flag is on.
        /// </summary>
        public int ExecuteCommand(string sqlCommandText, IDbDataParameter[] parameters)
        {
            int rowsAffected = 0;
            try
            {
                SqliteCommand command = new SqliteCommand(sqlCommandText, _connection);
                command.Parameters.AddRange(parameters);
                if (RalnoRa.Utils.GlobalVars.RunProfiler) {
                		RalnoRa.Utils.Log.Write (sqlCommandText);
                }
                rowsAffected = command.ExecuteNonQuery();
                return rowsAffected;
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(sqlCommandText);
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }
        public SqliteParameter CreateParameter(string ParameterName, Object ParameterValue)
        {
            // A Guid is passed as its ToString text, the hyphenated 36-character form, and not as
            // the Guid object; null and all other values go to the second branch unchanged.
            if (ParameterValue != null && ParameterValue.GetType().Equals(typeof(Guid)))
                return new SqliteParameter(ParameterName, ParameterValue.ToString());
            else
                return new SqliteParameter(ParameterName, ParameterValue);
        }
        /// <summary>
        /// Because Open resolves names, a bare name such as "other.db" ends up under PathDatabase,
        /// and _flagNewDatabase is set if that file did not exist yet.
        /// </summary>
        public void CreateDatabase(string databaseName)
        {
            try
            {
                // SQLite has no CREATE DATABASE or USE: a database is a file, made when a connection
                // opens it, so this object's connection is moved to the file of that name.
                if (_connection != null)
                    _connection.Close();
                _database = databaseName;
                Open();
            }
            catch (Exception ex)
            {
                RalnoRa.Utils.Log.Write(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Wraps the name in double quotes and doubles any quote inside it, so my"tbl becomes
        /// "my""tbl"; null returns an empty string, not a quoted identifier.
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            if (identifier == null)
                return "";
            return "\"" + identifier.Replace("\"", "\"\"") + "\"";
        }

    }
}
