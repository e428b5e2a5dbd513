/*
 * Wraps a single ODBC connection. Settings come from the constructor or the properties: driver,
 * server, port, database, credentials and extra options. Open builds a connection string from them
 * and opens it, and the command and query methods then run SQL over that same connection until
 * Close. Open must be called first, since every other method uses the _connection field it creates
 * and that field starts as null. Queries fill a DataSet through an OdbcDataAdapter and return the
 * whole set, its first table or that table's first row, with null where nothing exists. Every
 * method catches exceptions and throws them on to its caller.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Text.RegularExpressions;

namespace RalnoRa.Data
{
	/// <summary>
	/// Esta clase Permite Acceder Atraves de ODBC a diferentes BD... 
    /// En particular al elegir el driver del gestor de Bases de datos 
    /// MSSQl...
    /// MySql...
    /// Oracle...
	/// </summary>
	public class OdbcDA 
	{
        #region attributes
        // Objeto de coneccion...
        OdbcConnection _connection;
        /// <summary>
        /// Open rebuilds _connectionString on every call, so property changes made after
        /// construction take effect at the next Open.
        /// </summary>
        private string _connectionString;
        private string _userName;
        private string _password;
        private string _database;
        private string _server;
        private int _port;
        /// <summary>
        /// Appended as is at the very end of the connection string, after the Pwd pair.
        /// </summary>
        private string _extraOptions;
        private string _driver;
        #endregion attributes

        #region constructors
        /// <summary>
        /// Leaves every setting at its default. Open then puts an empty value in place of each null
        /// string field and 0 in place of the port.
        /// </summary>
        public OdbcDA()
        {
        }
        public OdbcDA(string userName, string password, string database, string server, int port, string extraOptions, string driver)
        {
            _userName = userName;
            _password = password;
            _database = database;
            _server = server;
            _port = port;
            _extraOptions = extraOptions;
            _driver = driver;
        }
        #endregion constructors

        #region properties
        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                this._userName = value;
            }
        }

        public string Password
        {
            get
            {
                return this._password;
            }
            set
            {
                this._password = value;
            }
        }

        public string Database
        {
            get
            {
                return this._database;
            }
            set
            {
                this._database = value;
            }
        }

        public string Server
        {
            get
            {
                return this._server;
            }
            set
            {
                this._server = value;
            }
        }

        public int Port
        {
            get
            {
                return this._port;
            }
            set
            {
                this._port = value;
            }
        }

        public string ExtraOptions
        {
            get
            {
                return this._extraOptions;
            }
            set
            {
                this._extraOptions = value;
            }
        }

        public string Driver
        {
            get
            {
                return this._driver;
            }
            set
            {
                this._driver = value;
            }
        }
        #endregion

        #region methods

        #region conection
        /// <summary>
        /// funcion de apertura de la conexion
        /// </summary>
        public void Open()
        {
            // Each placeholder is replaced in turn. For example, driver MyDriver, server db1, port
            // 1500 and database shop give Driver={MyDriver};Server=db1,1500;Database=shop;...
            // Values are inserted unescaped, so a value containing a semicolon or a brace changes
            // which keys the string holds.
            _connectionString = "Driver={<<DRIVER>>};Server=<<SERVER>>,<<PORT>>;Database=<<DATABASENAME>>;Uid=<<USERNAME>>;Pwd=<<PASSWORD>>;<<EXTRAOPTIONS>>";

            _connectionString = _connectionString.Replace("<<DRIVER>>", _driver);
            _connectionString = _connectionString.Replace("<<SERVER>>", _server);
            _connectionString = _connectionString.Replace("<<PORT>>", _port.ToString());
            _connectionString = _connectionString.Replace("<<DATABASENAME>>", _database);
            _connectionString = _connectionString.Replace("<<USERNAME>>", _userName);
            _connectionString = _connectionString.Replace("<<PASSWORD>>", _password);
            _connectionString = _connectionString.Replace("<<EXTRAOPTIONS>>", _extraOptions);

            // Crea el objeto de connexion ODBC...
            _connection = new OdbcConnection(_connectionString);

            // Abre la connexion...
            try
            {
                // Driver, server and credential errors surface here as exceptions, which propagate
                // to the caller.
                _connection.Open();
            }
            catch(Exception ex)				
            {
                throw ex;
            }
        }
        /// <summary>
        /// cierra la conexión...
        /// </summary>
		public void Close()
		{
            try
            {
                // Acts on the connection created by the latest Open; before any Open, _connection
                // is null and this call throws.
                _connection.Close();
            }
			catch(Exception ex)
			{
				throw ex;
			}
        }
        /// <summary>
        /// Recupera la Base de datos
        /// </summary>
		public string CurrentDatabase()
		{
            String returnValue;

			try
			{
                // Reports the database the open connection is currently using. That follows any
                // SetCurrentDatabase call, not the Database property of this class.
                returnValue= _connection.Database.ToString();
            }
			catch(Exception ex)
			{
				throw ex;
			}
               
            return returnValue;
		}

		public void SetCurrentDatabase(string databaseName)
		{
			try
			{
                // Switches only the live connection. The _database field keeps its old value, so a
                // later Open reconnects to that database instead.
                _connection.ChangeDatabase(databaseName);
            }
			catch(Exception ex)
			{
				throw ex;
            }
        }
        #endregion

        #region command
        /// <summary>
        /// metodo que ejecuta el comando SQL
        /// </summary>
        public int ExecuteCommand(string sqlCommandText)
        {
            OdbcCommand myCmd;
            Int32 returnValue;
            try
            {
                // Each call builds a new command on the shared connection and returns the
                // affected-row count from ExecuteNonQuery.
                myCmd = new OdbcCommand(sqlCommandText, _connection);
                returnValue= myCmd.ExecuteNonQuery();                
            }
            catch(Exception ex)
            {
                throw ex;
            }
            return returnValue;
        }
        /// <summary>
        /// metodo que ejecuta el comando SQL con los parámetros asociados 
        /// </summary>
        public int ExecuteCommand(string sqlCommandText, IDbDataParameter[] parameters)
        {
            OdbcCommand myCmd;
            Int32 returnValue;

            try
            {
                myCmd = new OdbcCommand(sqlCommandText, _connection);
                // Unlike the query overloads, parameters is not tested for null here. A caller
                // with no parameters uses the one-argument overload.
                myCmd.Parameters.AddRange(parameters);

                returnValue = myCmd.ExecuteNonQuery();
            }
            catch(Exception ex)
            {
                throw ex;
            }

            return returnValue;
        }
        #endregion

        #region database
        /// <summary>
        /// metodo que crea la BD
        /// </summary>
        public void CreateDatabase(string databaseName)
        {
            try
            {
                // The name must be one or more letters, digits, underscores or dollar signs,
                // because it is concatenated into the SQL text rather than passed as a parameter.
                // For example sales_2 passes, while my-db or an empty string throws
                // ArgumentException.
                if (databaseName == null || !Regex.IsMatch(databaseName, "^[A-Za-z0-9_$]+$"))
                {
                    throw new ArgumentException("Invalid database name.", "databaseName");
                }
                this.ExecuteCommand("create database " + databaseName + ";");
                // After creation the connection switches to the new database, so the commands that
                // follow run there.
                this.SetCurrentDatabase(databaseName);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Inicializa la BD
        /// </summary>
        public void InitializeDatabase()
        {
            string[] sql = null;

            try
            {
                // Para MSSQL *****************************************
                sql = new string[1];
                // A single T-SQL batch that builds a statement as a string and runs it through
                // sp_executesql. The inner if not exists on sys.tables means a second run leaves
                // an existing customers table untouched.
                sql[0] = "declare @sql nvarchar(4000); set @sql = 'if not exists(select 1 from sys.tables where name=''customers'')  \t\t\t\t\tbegin  \t\t\t\t\t\tcreate table customers \t\t\t\t\t\t( \t\t\t\t\t\t\tnumber int not null, \t\t\t\t\t\t\tname varchar(80) not null, \t\t\t\t\t\t\tpostalCode varchar(80) null, \t\t\t\t\t\t\tbirthDate datetime null, \t\t\t\t\t\t\tbalance decimal(12,2) null \t\t\t\t\t\t\tconstraint PK_customers primary key clustered (number) \t\t\t\t\t\t) \t\t\t\t\tend '; execute sp_executesql @sql; ";

                // Statements run in array order, and an exception stops the loop; statements
                // already executed are not undone.
                for (int i = 0; i < sql.Length; i++)
                {
                    this.ExecuteCommand(sql[i]);
                }
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region selects
        private DataSet getDataSet(OdbcCommand cmd)
        {
            DataSet returnValue = new DataSet();

            try
            {
                OdbcDataAdapter da = new OdbcDataAdapter(cmd);
                // Fill adds one DataTable per result set the command returns, so a batch of
                // several selects yields several tables in the DataSet.
                da.Fill(returnValue);
                return returnValue;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetDataSet(string sqlCommandText)
        {
            // The command is created without a connection and attached just before execution, so
            // _connection must already be open at that point.
            OdbcCommand cmd = new OdbcCommand();

            try
            {
                cmd.CommandText = sqlCommandText;
                cmd.Connection = _connection;
                return this.getDataSet(cmd);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public DataSet GetDataSet(string sqlCommandText, IDbDataParameter[] parameters)
        {
            OdbcCommand cmd = new OdbcCommand();

            try
            {
                cmd.CommandText = sqlCommandText;
                // A null parameters array is allowed here and simply adds no parameters.
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }
                cmd.Connection = _connection;
                return this.getDataSet(cmd);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        private DataTable getDataTable(OdbcCommand cmd)
        {
            DataSet ds = new DataSet();

            try
            {
                OdbcDataAdapter da = new OdbcDataAdapter(cmd);
                da.Fill(ds);
                // Only the first result set is returned; a command that produces no result set
                // gives null rather than an empty table.
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
                else return null;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetDataTable(string sqlCommandText)
        {
            OdbcCommand cmd = new OdbcCommand();

            try
            {
                cmd.CommandText = sqlCommandText;
                cmd.Connection = _connection;
                return this.getDataTable(cmd);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public DataTable GetDataTable(string sqlCommandText, IDbDataParameter[] parameters)
        {
            OdbcCommand cmd = new OdbcCommand();

            try
            {
                cmd.CommandText = sqlCommandText;
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }
                cmd.Connection = _connection;
                return this.getDataTable(cmd);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        private DataRow getDataRow(OdbcCommand cmd)
        {
            DataSet ds = new DataSet();

            try
            {
                OdbcDataAdapter da = new OdbcDataAdapter(cmd);
                da.Fill(ds);
                if (ds.Tables.Count > 0)
                {
                    // Returns the first row of the first table, or null when there is no table or
                    // the table has no rows. Any further rows are filled but not returned.
                    if (ds.Tables[0].Rows.Count > 0)
                        return ds.Tables[0].Rows[0];
                    else return null;
                }
                else return null;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public DataRow GetDataRow(string sqlCommandText)
        {
            OdbcCommand cmd = new OdbcCommand();

            try
            {
                cmd.CommandText = sqlCommandText;
                cmd.Connection = _connection;
                return this.getDataRow(cmd);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }

        public DataRow GetDataRow(string sqlCommandText, IDbDataParameter[] parameters)
        {
            OdbcCommand cmd = new OdbcCommand();

            try
            {
                cmd.CommandText = sqlCommandText;
                if (parameters != null)
                {
                    cmd.Parameters.AddRange(parameters);
                }
                cmd.Connection = _connection;
                return this.getDataRow(cmd);
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        #endregion
        #endregion methods
    }
}
