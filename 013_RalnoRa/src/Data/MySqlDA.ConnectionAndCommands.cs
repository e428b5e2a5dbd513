using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using MySqlConnector;
using RalnoRa.Entities;
using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    /// <summary>
    /// Connection, commands, reads and schema checks of the MySQL access object. One shared
    /// connection serves the commands; each data reader gets a connection of its own, closed with
    /// the reader.
    /// </summary>
    public partial class MySqlDA
    {
        private MySqlConnection _connection;
        private string _connectionString;
        private string _userName;
        private string _password;
        private string _database;
        private string _server;
        private int _port;
        private string _extraOptions;
        private DemoDataBE _demoData;
        private List<XConfigRegionBE> GlobalListRegions;
        private Dictionary<string, string> _mysqlConfigurationDictionary = new Dictionary<string, string>();

        private MySqlTransaction _transaction;
        private int _transactionCounter = 0;
        private static readonly object transactionLock = new object();

        public MySqlDA() { }

        public MySqlDA(string userName, string password, string database, string server, int port, string extraOptions)
        {
            _userName = userName;
            _password = password;
            _database = database;
            _server = server;
            _port = port;
            _extraOptions = extraOptions;
        }

        /// <summary>
        /// 1, the MySQL value of DbUniversal.DbType.
        /// </summary>
        int ISqlDA.DatabaseType
        {
            get { return DatabaseType.MySql; }
        }

        public string UserName { get { return _userName; } set { _userName = value; } }
        public string Database { get { return _database; } set { _database = value; } }
        public string Server { get { return _server; } set { _server = value; } }
        public int Port { get { return _port; } set { _port = value; } }
        public string ExtraOptions { get { return _extraOptions; } set { _extraOptions = value; } }

        /// <summary>
        /// Builds the connection string from the settings. The password is kept in the string
        /// (Persist Security Info) because the start-up code opens new connections from
        /// CurrentConnection().ConnectionString.
        /// </summary>
        public void InitConnectionString()
        {
            _connectionString = BuildConnectionString(_database);
        }

        private string BuildConnectionString(string database)
        {
            string connectionString = "Server=<<SERVER>>;Port=<<PORT>>;Database=<<DATABASENAME>>;User ID=<<USERNAME>>;Password=<<PASSWORD>>;Persist Security Info=true;Allow User Variables=true;DefaultCommandTimeout=<<DBCOMTIMEOUT>>;ConnectionLifetime=<<DBLIFE>>;convertzerodatetime=true;charset=utf8;<<EXTRAOPTIONS>>";
            connectionString = connectionString.Replace("<<SERVER>>", _server);
            connectionString = connectionString.Replace("<<PORT>>", _port.ToString());
            connectionString = connectionString.Replace("<<DATABASENAME>>", database);
            connectionString = connectionString.Replace("<<USERNAME>>", _userName);
            connectionString = connectionString.Replace("<<PASSWORD>>", _password);
            connectionString = connectionString.Replace("<<DBCOMTIMEOUT>>", IniFile.DbCommandTimeout.ToString());
            connectionString = connectionString.Replace("<<DBLIFE>>", IniFile.DbConnectionLifetime.ToString());
            connectionString = connectionString.Replace("<<EXTRAOPTIONS>>", _extraOptions);
            return connectionString;
        }

        /// <summary>
        /// Opens the shared connection. While the schema does not exist yet (first start) the
        /// connection is opened on the server alone, so InitializeDatabase can create it.
        /// </summary>
        public void Open()
        {
            InitConnectionString();
            try
            {
                _connection = new MySqlConnection(_connectionString);
                try
                {
                    _connection.Open();
                }
                catch (MySqlException ex) when (ex.Number == 1049)
                {
                    // 1049: unknown database.
                    _connectionString = BuildConnectionString("");
                    _connection = new MySqlConnection(_connectionString);
                    _connection.Open();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Log.Write("Failed to open connection with server: " + _server + ":" + _port);
                // The start-up listens to this to stop trying (its handler throws
                // ConnectionRetriesExceeded).
                Db.OnConnectionRetriesExceeded(this, EventArgs.Empty);
                throw;
            }
        }

        public void Close()
        {
            try
            {
                if (_connection != null)
                {
                    _connection.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// A new connection with the same settings, not opened.
        /// </summary>
        public IDbConnection GetNew()
        {
            if (_connectionString == null)
            {
                InitConnectionString();
            }
            return new MySqlConnection(_connectionString);
        }

        /// <summary>
        /// The shared connection, opened when it is closed.
        /// </summary>
        public MySqlConnection CurrentConnection()
        {
            EnsureOpen();
            return _connection;
        }

        IDbConnection ISqlDA.CurrentConnection()
        {
            return CurrentConnection();
        }

        public string CurrentDatabase()
        {
            return _connection.Database;
        }

        public void SetCurrentDatabase(string databaseName)
        {
            EnsureOpen();
            _connection.ChangeDatabase(databaseName);
        }

        private void EnsureOpen()
        {
            if (_connection == null)
            {
                Open();
            }
            else if (_connection.State != ConnectionState.Open)
            {
                // A closed connection may also be disposed (the schema creation disposes its
                // server connection), so a new one is made; it opens on the schema when that
                // exists by now.
                Open();
            }
        }

        #region Transactions

        public bool HasActiveTransactions()
        {
            return _transaction != null;
        }

        /// <summary>
        /// Nested starts only raise a counter; the outermost start begins the transaction and the
        /// matching outermost commit ends it.
        /// </summary>
        public void StartTransaction()
        {
            lock (transactionLock)
            {
                _transactionCounter++;
                if (_transactionCounter == 1)
                {
                    EnsureOpen();
                    _transaction = _connection.BeginTransaction();
                }
            }
        }

        public void CommitTransaction()
        {
            lock (transactionLock)
            {
                if (_transaction != null && _transactionCounter == 1)
                {
                    _transactionCounter = 0;
                    _transaction.Commit();
                    _transaction = null;
                }
                else if (_transactionCounter > 0)
                {
                    _transactionCounter--;
                }
            }
        }

        /// <summary>
        /// Any rollback discards the whole outer transaction.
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
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
                _transaction = null;
                _transactionCounter = 0;
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Guids are sent as their text form, as they are stored.
        /// </summary>
        public MySqlParameter CreateParameter(string parameterName, object parameterValue)
        {
            if (parameterValue is Guid)
            {
                return new MySqlParameter(parameterName, parameterValue.ToString());
            }
            return new MySqlParameter(parameterName, parameterValue);
        }

        DbParameter ISqlDA.CreateParameter(string parameterName, object parameterValue)
        {
            return CreateParameter(parameterName, parameterValue);
        }

        private MySqlCommand NewCommand(string sqlCommandText, IDbDataParameter[] parameters, MySqlConnection connection)
        {
            var command = new MySqlCommand(sqlCommandText, connection);
            if (connection == _connection)
            {
                command.Transaction = _transaction;
            }
            if (parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    if (parameter == null)
                    {
                        continue;
                    }
                    // Parameters made by the older MySql.Data classes are carried over by name and
                    // value.
                    command.Parameters.Add(parameter as MySqlParameter ?? new MySqlParameter(parameter.ParameterName, parameter.Value));
                }
            }
            if (GlobalVars.RunProfiler)
            {
                Log.Write(sqlCommandText);
            }
            return command;
        }

        public object ExecuteScalarCommand(string sqlCommandText)
        {
            return ExecuteScalarCommand(sqlCommandText, null);
        }

        public object ExecuteScalarCommand(string sqlCommandText, IDbDataParameter[] parameters)
        {
            try
            {
                EnsureOpen();
                using (var command = NewCommand(sqlCommandText, parameters, _connection))
                {
                    return command.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                Log.Write(sqlCommandText);
                throw;
            }
        }

        public int ExecuteCommand(string sqlCommandText)
        {
            return ExecuteCommand(sqlCommandText, null);
        }

        public int ExecuteCommand(string sqlCommandText, IDbDataParameter[] parameters)
        {
            try
            {
                EnsureOpen();
                using (var command = NewCommand(sqlCommandText, parameters, _connection))
                {
                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Log.Write(sqlCommandText);
                Log.Write(ex);
                throw;
            }
        }

        public void CreateDatabase(string databaseName)
        {
            ExecuteCommand("create database if not exists `" + databaseName.Replace("`", "``") + "` CHARACTER SET utf8 COLLATE utf8_general_ci;");
            SetCurrentDatabase(databaseName);
        }

        #endregion

        #region Reads

        public DataSet GetDataSet(string sqlCommandText)
        {
            return GetDataSet(sqlCommandText, null);
        }

        public DataSet GetDataSet(string sqlCommandText, IDbDataParameter[] parameters)
        {
            try
            {
                EnsureOpen();
                var dataSet = new DataSet();
                using (var command = NewCommand(sqlCommandText, parameters, _connection))
                using (var adapter = new MySqlDataAdapter(command))
                {
                    adapter.Fill(dataSet);
                }
                return dataSet;
            }
            catch (Exception ex)
            {
                Log.Write(sqlCommandText);
                Log.Write(ex);
                throw;
            }
        }

        public DataTable GetDataTable(string sqlCommandText)
        {
            return GetDataTable(sqlCommandText, null);
        }

        /// <summary>
        /// The first result set, or null when the command gives none.
        /// </summary>
        public DataTable GetDataTable(string sqlCommandText, IDbDataParameter[] parameters)
        {
            DataSet dataSet = GetDataSet(sqlCommandText, parameters);
            return dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
        }

        public DataRow GetDataRow(string sqlCommandText)
        {
            return GetDataRow(sqlCommandText, null);
        }

        /// <summary>
        /// The first row of the first result set, or null when there is none.
        /// </summary>
        public DataRow GetDataRow(string sqlCommandText, IDbDataParameter[] parameters)
        {
            DataTable table = GetDataTable(sqlCommandText, parameters);
            return table != null && table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        public DbDataReader GetDataReader(string sqlCommandText)
        {
            return GetDataReader(sqlCommandText, null);
        }

        /// <summary>
        /// Runs on a connection of its own, so the reader can stay open while other commands use
        /// the shared one; disposing the reader closes that connection.
        /// </summary>
        public DbDataReader GetDataReader(string sqlCommandText, IDbDataParameter[] parameters)
        {
            var connection = new MySqlConnection(CurrentConnection().ConnectionString);
            try
            {
                connection.Open();
                var command = NewCommand(sqlCommandText, parameters, connection);
                return command.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                connection.Dispose();
                Log.Write(sqlCommandText);
                Log.Write(ex);
                throw;
            }
        }

        #endregion

        #region Schema

        private bool SchemaQueryHasRows(string sql, params MySqlParameter[] parameters)
        {
            DataTable table = GetDataTable(sql, parameters);
            return table != null && table.Rows.Count > 0;
        }

        public bool DatabaseExists(string databaseName)
        {
            return SchemaQueryHasRows("select 1 from information_schema.SCHEMATA where SCHEMA_NAME = @p_schema;", new MySqlParameter("@p_schema", databaseName));
        }

        public bool TableExists(string tableName)
        {
            return SchemaQueryHasRows("select 1 from information_schema.TABLES where TABLE_SCHEMA = @p_schema and TABLE_NAME = @p_table;",
                new MySqlParameter("@p_schema", _database), new MySqlParameter("@p_table", tableName));
        }

        public bool ViewExists(string viewName)
        {
            return SchemaQueryHasRows("select 1 from information_schema.VIEWS where TABLE_SCHEMA = @p_schema and TABLE_NAME = @p_view;",
                new MySqlParameter("@p_schema", _database), new MySqlParameter("@p_view", viewName));
        }

        public bool ColumnExists(string tableName, string columnName)
        {
            return SchemaQueryHasRows("select 1 from information_schema.COLUMNS where TABLE_SCHEMA = @p_schema and TABLE_NAME = @p_table and COLUMN_NAME = @p_column;",
                new MySqlParameter("@p_schema", _database), new MySqlParameter("@p_table", tableName), new MySqlParameter("@p_column", columnName));
        }

        public bool IndexExists(string tableName, string indexName)
        {
            return SchemaQueryHasRows("select 1 from information_schema.STATISTICS where TABLE_SCHEMA = @p_schema and TABLE_NAME = @p_table and INDEX_NAME = @p_index;",
                new MySqlParameter("@p_schema", _database), new MySqlParameter("@p_table", tableName), new MySqlParameter("@p_index", indexName));
        }

        /// <summary>
        /// Foreign key, unique and primary key constraints of the table.
        /// </summary>
        public bool ConstraintExists(string tableName, string constraintName)
        {
            return SchemaQueryHasRows("select 1 from information_schema.TABLE_CONSTRAINTS where CONSTRAINT_SCHEMA = @p_schema and TABLE_NAME = @p_table and CONSTRAINT_NAME = @p_constraint;",
                new MySqlParameter("@p_schema", _database), new MySqlParameter("@p_table", tableName), new MySqlParameter("@p_constraint", constraintName));
        }

        /// <summary>
        /// The column names in table order; empty when the table does not exist.
        /// </summary>
        public List<string> GetTableColumns(string tableName)
        {
            var columns = new List<string>();
            DataTable table = GetDataTable("select COLUMN_NAME from information_schema.COLUMNS where TABLE_SCHEMA = @p_schema and TABLE_NAME = @p_table order by ORDINAL_POSITION;",
                new IDbDataParameter[] { new MySqlParameter("@p_schema", _database), new MySqlParameter("@p_table", tableName) });
            foreach (DataRow row in table.Rows)
            {
                columns.Add(row[0].ToString());
            }
            return columns;
        }

        /// <summary>
        /// Drops every index of the table but the primary key; GetIndexesCreationString builds
        /// them again.
        /// </summary>
        public void DropAllIndexesFrom(string databaseName, string tableName)
        {
            DataTable indexes = GetDataTable("select distinct INDEX_NAME from information_schema.STATISTICS where TABLE_SCHEMA = @p_schema and TABLE_NAME = @p_table and INDEX_NAME <> 'PRIMARY';",
                new IDbDataParameter[] { new MySqlParameter("@p_schema", databaseName), new MySqlParameter("@p_table", tableName) });
            foreach (DataRow row in indexes.Rows)
            {
                ExecuteCommand("alter table `" + databaseName.Replace("`", "``") + "`.`" + tableName.Replace("`", "``") + "` drop index `" + row[0].ToString().Replace("`", "``") + "`;");
            }
        }

        /// <summary>
        /// Drops the views of the schema; MySqlInitViews creates them again after the tables.
        /// </summary>
        public void DropAllTableViews()
        {
            DataTable views = GetDataTable("select TABLE_NAME from information_schema.VIEWS where TABLE_SCHEMA = @p_schema;",
                new IDbDataParameter[] { new MySqlParameter("@p_schema", _database) });
            foreach (DataRow row in views.Rows)
            {
                ExecuteCommand("drop view if exists `" + row[0].ToString().Replace("`", "``") + "`;");
            }
        }

        /// <summary>
        /// Reads the server settings the configuration checks test: version_major, version_minor
        /// (from the version, e.g. 10.11.6-MariaDB), have_innodb and lower_case_table_names.
        /// </summary>
        public void BuildMySQLConfigurationDictionary()
        {
            _mysqlConfigurationDictionary = new Dictionary<string, string>();
            DataTable variables = GetDataTable("show variables where Variable_name in ('version', 'have_innodb', 'lower_case_table_names');");
            foreach (DataRow row in variables.Rows)
            {
                _mysqlConfigurationDictionary[row[0].ToString()] = row[1].ToString();
            }
            string[] version = _mysqlConfigurationDictionary["version"].Split('.', '-');
            _mysqlConfigurationDictionary["version_major"] = version[0];
            _mysqlConfigurationDictionary["version_minor"] = version.Length > 1 ? version[1] : "0";
            if (!_mysqlConfigurationDictionary.ContainsKey("have_innodb"))
            {
                // Servers after 5.5 always hold InnoDB and no longer report it.
                _mysqlConfigurationDictionary["have_innodb"] = "YES";
            }
        }

        #endregion

        public void InitializeDatabase(ILogicUI logicUI)
        {
            InitializeDatabase(logicUI, false, SolroMex.XDProgram, (CountryCode)SolroMex.ClientCountryCode, SolroMex.ClientVat);
        }
    }
}
