/*
 * Routes the program's database operations to one of five backend accessors. The choice comes from
 * the integer in _dbType, compared against the DbTypes constants. The connection settings are held
 * in fields filled by the constructors or properties. Open reads them, builds the matching
 * accessor and opens it. Most later calls switch on the same _dbType and forward their arguments
 * to that accessor. Open must run first, because the accessor fields start null and only Open
 * assigns them. MySQL and SQLite serve every operation, while the other three types serve only
 * connection, database selection, initialization and the command, DataSet, DataTable and DataRow
 * calls.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using MySql.Data.MySqlClient;
using Mono.Data.Sqlite;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class DbUniversal
    {
        /// <summary>
        /// Accessor used whenever _dbType is MYSQL. It stays null until Open runs with that type,
        /// and every MYSQL branch below dereferences it without a null check.
        /// </summary>
        private MySqlDA _mySql;
        /// <summary>
        /// Accessor for SQLITE, built from only the database and extra options.
        /// InitializeTemporaryDatabase also uses it directly, whatever _dbType holds.
        /// </summary>
        private SqliteDA _sqlite;
        /// <summary>
        /// Accessor for SQLSERVER. Besides _odbc, it is the only accessor that also receives the
        /// driver string.
        /// </summary>
        private SqlAzureDA _sqlAzure;
        /// <summary>
        /// Accessor for POSTGRES, built from the same six settings as the MySQL one: user,
        /// password, database, server, port and extra options.
        /// </summary>
        private PgSqlDA _pgsql;
        /// <summary>
        /// Accessor used for the ORACLE type. Open builds an OdbcDA for it and passes the driver
        /// string along with the connection settings.
        /// </summary>
        private OdbcDA _odbc;

        /// <summary>
        /// Selects the branch in every switch below. Any value matching none of the five DbTypes
        /// cases makes Open and each dispatching method throw the "DbUniversal not Initialized"
        /// exception.
        /// </summary>
        private int _dbType;
        /// <summary>
        /// This and the settings below are read only when Open builds an accessor. Changing them on
        /// an open instance has no effect until Open is called again.
        /// </summary>
        private string _userName;
        private string _password;
        private string _database;
        private string _server;
        /// <summary>
        /// Passed to every server-based accessor. The SQLite accessor never receives it.
        /// </summary>
        private int _port;
        /// <summary>
        /// Handed unchanged to all five accessors, including SQLite.
        /// </summary>
        private string _extraOptions;
        /// <summary>
        /// Read only by the SQLSERVER and ORACLE branches of Open.
        /// </summary>
        private string _driver;

        /// <summary>
        /// Leaves _dbType at 0, the strings null and the port 0. DbType and the needed settings
        /// must therefore be assigned through the properties before Open can build an accessor.
        /// </summary>
        public DbUniversal()
        {

        }

        /// <summary>
        /// Sets only the backend type. The user, password, database, server, options and driver
        /// stay null and the port stays 0 until assigned through the properties.
        /// </summary>
        public DbUniversal(int dbType)
        {
            _dbType = dbType;
        }

        /// <summary>
        /// Captures every setting Open needs. Clone uses this constructor to build a copy with
        /// identical values.
        /// </summary>
        public DbUniversal(int dbType,
                           string userName, string password, string database, 
                           string server, int port, string extraOptions,
                           string driver) 
        {
            _dbType = dbType;
            _userName = userName;
            _password = password;
            _database = database;
            _server = server;
            _port = port;
            _extraOptions = extraOptions;
            _driver = driver;
        }

        /// <summary>
        /// Changing the type after Open sends later calls to a different accessor field, which
        /// stays null until Open runs again. For example, an instance opened as MYSQL and then
        /// switched to SQLITE fails on its next call, because _sqlite was never built.
        /// </summary>
        public int DbType
        {
            // Returns the stored integer as is. It is not checked against the DbTypes constants
            // until Open or another dispatching call runs its switch.
            get { return _dbType; }
            set { _dbType = value; }
        }

        /// <summary>
        /// The credentials are read by Open for the MySQL, SQL Server, Postgres and ODBC accessors.
        /// The SQLite accessor is built without them.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set { _userName = value; }
        }

        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// For SQLite this is the location setting Open passes, together with ExtraOptions. The
        /// server-based accessors receive it alongside the server and port.
        /// </summary>
        public string Database
        {
            get { return _database; }
            set { _database = value; }
        }

        /// <summary>
        /// Not used by the SQLite branch of Open. The other four types each receive it.
        /// </summary>
        public string Server
        {
            get { return _server; }
            set { _server = value; }
        }

        /// <summary>
        /// Left at 0 by the two shorter constructors. Whatever value is set reaches the
        /// server-based accessors unchanged, with no range check here.
        /// </summary>
        public int Port
        {
            get { return _port; }
            set { _port = value; }
        }

        public string ExtraOptions
        {
            get { return _extraOptions; }
            set { _extraOptions = value; }
        }

        /// <summary>
        /// Only the SQLSERVER and ORACLE accessors receive this value. For the other three types it
        /// is stored but never read.
        /// </summary>
        public string Driver
        {
            get { return _driver; }
            set { _driver = value; }
        }

        /// <summary>
        /// Returns a new instance with the same settings and its own freshly built accessor. The
        /// accessor is opened once, so a failing connection throws from Clone itself.
        /// </summary>
        public DbUniversal Clone()
        {
            // Copies the raw settings rather than any accessor, so the clone never shares an
            // accessor object with this instance.
            DbUniversal du = new DbUniversal(_dbType, _userName, _password, _database, _server,_port, _extraOptions, _driver);
            // Runs the copy's own Open, which builds and opens a new accessor according to the
            // copied _dbType.
            du.Open();
            // The check reads the program-wide Utils.IniFile.DbType rather than the copied
            // _dbType. If the global setting is SQLITE, the clone stays open whatever its own
            // type. If it is anything else, the clone is closed before it is returned.
            if (Utils.IniFile.DbType != DbTypes.SQLITE)
            { //database sqlite has only one database, no need to be closed!
                du.Close();
            }
            // The copy's accessor field is set after the Open above. The caller therefore gets an
            // instance whose Close can be called without failing on a null accessor.
            return du;
        }

        /// <summary>
        /// Builds a new accessor for the current _dbType from the stored settings and opens it.
        /// Each call assigns a fresh object to the field for that type.
        /// </summary>
        public void Open()
        {
            try
            {
                // Only the field that matches _dbType is assigned. The other four fields keep
                // whatever they held before, normally null.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        // MySQL gets user, password, database, server, port and extra options, but
                        // not the driver.
                        _mySql = new MySqlDA(_userName, _password, _database, _server, _port, _extraOptions);
                        _mySql.Open();
                        break;
                    case DbTypes.SQLITE:
                        // SQLite takes only the database and extra options. The user, password,
                        // server, port and driver are ignored for this type.
                        _sqlite = new SqliteDA(_database, _extraOptions);
                        _sqlite.Open();
                        break;
                    case DbTypes.SQLSERVER:
                        // The SQLSERVER type uses an SqlAzureDA, which receives the full settings
                        // including the driver.
                        _sqlAzure = new SqlAzureDA(_userName, _password, _database, _server, _port, _extraOptions, _driver);
                        _sqlAzure.Open();
                        break;
                    case DbTypes.POSTGRES:
                        _pgsql = new PgSqlDA(_userName, _password, _database, _server, _port, _extraOptions);
                        _pgsql.Open();
                        break;
                    case DbTypes.ORACLE:
                        // The ORACLE type is served by an OdbcDA, built with the same seven
                        // settings as the SQLSERVER branch.
                        _odbc = new OdbcDA(_userName, _password, _database, _server, _port, _extraOptions, _driver);
                        _odbc.Open();
                        break;
                    default:
                        // Reached when _dbType matches none of the five constants. No accessor is
                        // created, so every later call would fail as well.
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                // Rethrows the caught exception object, so callers see the accessor's own
                // exception type, such as a provider connection error.
                throw ex;
            }
        }

        /// <summary>
        /// Closes the accessor that Open built for _dbType. Without a prior Open the field is null,
        /// and the call fails with a NullReferenceException that the catch passes on.
        /// </summary>
        public void Close()
        {
            try
            {
                // The field is chosen by the current _dbType, not by which accessor was opened.
                // The type must therefore not change between Open and Close.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        _mySql.Close();
                        break;
                    case DbTypes.SQLITE:
                        _sqlite.Close();
                        break;
                    case DbTypes.SQLSERVER:
                        _sqlAzure.Close();
                        break;
                    case DbTypes.POSTGRES:
                        _pgsql.Close();
                        break;
                    case DbTypes.ORACLE:
                        _odbc.Close();
                        break;
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Only the MySQL accessor answers this query. SQLite and the other three server types
        /// throw NotImplementedException, and an unknown type throws the generic exception.
        /// </summary>
        public bool DatabaseExists(string databaseName)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.DatabaseExists(databaseName);
                    case DbTypes.SQLITE:
                        throw new NotImplementedException();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asks the active accessor which database it currently targets. This works for all five
        /// types once Open has assigned the matching field.
        /// </summary>
        public string CurrentDatabase()
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CurrentDatabase();
                    case DbTypes.SQLITE:
                        return _sqlite.CurrentDatabase();
                    case DbTypes.SQLSERVER:
                        return _sqlAzure.CurrentDatabase();
                    case DbTypes.POSTGRES:
                        return _pgsql.CurrentDatabase();
                    case DbTypes.ORACLE:
                        return _odbc.CurrentDatabase();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Exposes the underlying connection only for MySQL. Every other type, SQLite included,
        /// lands in the default branch and gets the "DbUniversal not Initialized" exception even
        /// when it is open.
        /// </summary>
        public DbConnection CurrentConnection()
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.CurrentConnection();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Switches the target database on the already open connection for types 1 to 5.
        /// </summary>
        public void SetCurrentDatabase(string databaseName)
        {
            try
            {
                // The stored _database field is not updated here. A later Open or Clone therefore
                // connects to the originally configured database, not the one chosen by this call.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        _mySql.SetCurrentDatabase(databaseName);
                        break;
                    case DbTypes.SQLITE:
                        _sqlite.SetCurrentDatabase(databaseName);
                        break;
                    case DbTypes.SQLSERVER:
                        _sqlAzure.SetCurrentDatabase(databaseName);
                        break;
                    case DbTypes.POSTGRES:
                        _pgsql.SetCurrentDatabase(databaseName);
                        break;
                    case DbTypes.ORACLE:
                        _odbc.SetCurrentDatabase(databaseName);
                        break;
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Transactions are supported only for MySQL and SQLite. No transaction object is returned,
        /// so StartTransaction, CommitTransaction and RollbackTransaction must all be called on the
        /// same instance and accessor.
        /// </summary>
        public void StartTransaction()
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        // The transaction state stays inside the MySQL accessor. Later commands on
                        // this instance run through the same accessor until commit or rollback.
                        _mySql.StartTransaction();
                        break;
                    case DbTypes.SQLITE:
                        _sqlite.StartTransaction();
                        break;
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Takes no transaction argument, so it acts on whatever state StartTransaction left in the
        /// active MySQL or SQLite accessor.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        _mySql.CommitTransaction();
                        break;
                    case DbTypes.SQLITE:
                        _sqlite.CommitTransaction();
                        break;
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Discards the work begun by StartTransaction on the same accessor. SQL Server, Postgres
        /// and Oracle throw before touching any database.
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        _mySql.RollbackTransaction();
                        break;
                    case DbTypes.SQLITE:
                        _sqlite.RollbackTransaction();
                        break;
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds a provider-specific DbParameter for the parameterized Execute, GetDataSet,
        /// GetDataTable, GetDataRow and GetDataReader overloads. Only MySQL and SQLite can produce
        /// one here.
        /// </summary>
        public DbParameter CreateParameter(string ParameterName, object ParameterValue)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        // The name and value go to the MySQL accessor as given. No prefix or type
                        // conversion is applied at this level.
                        return _mySql.CreateParameter(ParameterName, ParameterValue);
                    case DbTypes.SQLITE:
                        return _sqlite.CreateParameter(ParameterName, ParameterValue);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Prepares the schema through the active accessor. The argument list depends on the type:
        /// MySQL gets the most, SQLite only the UI logic, and the other three types none.
        /// </summary>
        public void InitializeDatabase(Utils.ILogicUI logic, bool skipWindows)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        // MySQL also receives skipWindows and three values read from
                        // Utils.SolroMex: XDProgram, ClientCountryCode cast to Utils.CountryCode,
                        // and ClientVat. The skipWindows flag reaches no other accessor.
                        _mySql.InitializeDatabase(logic, skipWindows, Utils.SolroMex.XDProgram, (Utils.CountryCode)Utils.SolroMex.ClientCountryCode, Utils.SolroMex.ClientVat);
                        break;
                    case DbTypes.SQLITE:
                        // SQLite gets only the logic object, so skipWindows and the SolroMex
                        // values play no part for this type.
                        _sqlite.InitializeDatabase(logic);
                        break;
                    case DbTypes.SQLSERVER:
                        _sqlAzure.InitializeDatabase();
                        break;
                    case DbTypes.POSTGRES:
                        _pgsql.InitializeDatabase();
                        break;
                    case DbTypes.ORACLE:
                        _odbc.InitializeDatabase();
                        break;
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception)
            {
                // The bare throw passes the exception on with its original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Checks the database through the MySQL or SQLite accessor. The other three server types
        /// throw NotImplementedException without contacting the server.
        /// </summary>
        public void VerifyDatabase()
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        _mySql.VerifyDatabase();
                        break;
                    case DbTypes.SQLITE:
                        _sqlite.VerifyDatabase();
                        break;
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Delegates removal of all stored data to the MySQL or SQLite accessor. For the other
        /// three types the call throws before anything is deleted.
        /// </summary>
        public void ClearAllData()
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        _mySql.ClearAllData();
                        break;
                    case DbTypes.SQLITE:
                        _sqlite.ClearAllData();
                        break;
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Always initializes through the SQLite accessor and never consults _dbType. The instance
        /// must have been opened with type SQLITE, otherwise _sqlite is null and the call fails.
        /// </summary>
        public void InitializeTemporaryDatabase(Utils.ILogicUI logic)
        {
            try
            {
                // Uses the same one-argument SQLite InitializeDatabase that the SQLITE branch of
                // InitializeDatabase calls.
                _sqlite.InitializeDatabase(logic);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs a statement given as raw text on any of the five backends and returns the
        /// accessor's integer result. Any values in the text are sent as written, so untrusted
        /// input belongs in the parameterized overload.
        /// </summary>
        public int ExecuteCommand(string sqlCommandText)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ExecuteCommand(sqlCommandText);
                    case DbTypes.SQLITE:
                        return _sqlite.ExecuteCommand(sqlCommandText);
                    case DbTypes.SQLSERVER:
                        return _sqlAzure.ExecuteCommand(sqlCommandText);
                    case DbTypes.POSTGRES:
                        return _pgsql.ExecuteCommand(sqlCommandText);
                    case DbTypes.ORACLE:
                        return _odbc.ExecuteCommand(sqlCommandText);                   
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Runs the specified sql query and returns the single scalar value
        /// </summary>
        public object ExecuteScalarCommand(string sqlCommandText)
        {
            try
            {
                // Only MySQL and SQLite handle scalar queries. For the other three types the call
                // falls to the default branch and throws the "DbUniversal not Initialized"
                // exception rather than NotImplementedException.
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ExecuteScalarCommand(sqlCommandText);
                    case DbTypes.SQLITE:
                        return _sqlite.ExecuteScalarCommand(sqlCommandText);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parameterized scalar query with the same two supported backends as the plain one.
        /// Because the array is params, calling it with no parameters passes an empty array to the
        /// accessor.
        /// </summary>
        public object ExecuteScalarCommand(string sqlCommandText, params IDbDataParameter[] parameters)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ExecuteScalarCommand(sqlCommandText, parameters);
                    case DbTypes.SQLITE:
                        return _sqlite.ExecuteScalarCommand(sqlCommandText, parameters);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parameterized non-query forwarded to all five backends. It returns the accessor's
        /// integer result just as the plain ExecuteCommand does.
        /// </summary>
        public int ExecuteCommand(string sqlCommandText, params IDbDataParameter[] parameters)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        // The array is handed over as received. Parameters built by
                        // CreateParameter on a MySQL instance come from the MySQL accessor.
                        return _mySql.ExecuteCommand(sqlCommandText, parameters);
                    case DbTypes.SQLITE:
                        return _sqlite.ExecuteCommand(sqlCommandText, parameters);
                    case DbTypes.SQLSERVER:
                        return _sqlAzure.ExecuteCommand(sqlCommandText, parameters);
                    case DbTypes.POSTGRES:
                        return _pgsql.ExecuteCommand(sqlCommandText, parameters);
                    case DbTypes.ORACLE:
                        return _odbc.ExecuteCommand(sqlCommandText, parameters);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fills a DataSet from the query through the active accessor. All five types are
        /// dispatched.
        /// </summary>
        public DataSet GetDataSet(string sqlCommandText)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetDataSet(sqlCommandText);
                    case DbTypes.SQLITE:
                        return _sqlite.GetDataSet(sqlCommandText);
                    case DbTypes.SQLSERVER:
                        return _sqlAzure.GetDataSet(sqlCommandText);
                    case DbTypes.POSTGRES:
                        return _pgsql.GetDataSet(sqlCommandText);
                    case DbTypes.ORACLE:
                        return _odbc.GetDataSet(sqlCommandText);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Unlike the GetDataTable, GetDataRow and ExecuteCommand overloads, this parameter array
        /// is not params, so callers must pass an array explicitly.
        /// </summary>
        public DataSet GetDataSet(string sqlCommandText, IDbDataParameter[] parameters)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetDataSet(sqlCommandText, parameters);
                    case DbTypes.SQLITE:
                        return _sqlite.GetDataSet(sqlCommandText, parameters);
                    case DbTypes.SQLSERVER:
                        return _sqlAzure.GetDataSet(sqlCommandText, parameters);
                    case DbTypes.POSTGRES:
                        return _pgsql.GetDataSet(sqlCommandText, parameters);
                    case DbTypes.ORACLE:
                        return _odbc.GetDataSet(sqlCommandText, parameters);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns a single DataTable for the query. All five types are dispatched to their
        /// accessors.
        /// </summary>
        public DataTable GetDataTable(string sqlCommandText)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetDataTable(sqlCommandText);
                    case DbTypes.SQLITE:
                        return _sqlite.GetDataTable(sqlCommandText);
                    case DbTypes.SQLSERVER:
                        return _sqlAzure.GetDataTable(sqlCommandText);
                    case DbTypes.POSTGRES:
                        return _pgsql.GetDataTable(sqlCommandText);
                    case DbTypes.ORACLE:
                        return _odbc.GetDataTable(sqlCommandText);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns a reader from the MySQL or SQLite accessor. Nothing in this method closes it, so
        /// disposing the returned reader is left to the caller.
        /// </summary>
        public DbDataReader GetDataReader(string sqlCommandText)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetDataReader(sqlCommandText);
                    case DbTypes.SQLITE:
                        return _sqlite.GetDataReader(sqlCommandText);
                    case DbTypes.SQLSERVER:
                        // Readers are not available for SQL Server, Postgres or Oracle. Callers on
                        // those types must use GetDataTable or GetDataSet instead.
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parameter overload of the reader call. Its array is not params, and the three other
        /// server types throw NotImplementedException.
        /// </summary>
        public DbDataReader GetDataReader(string sqlCommandText, IDbDataParameter[] parameters)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetDataReader(sqlCommandText, parameters);
                    case DbTypes.SQLITE:
                        return _sqlite.GetDataReader(sqlCommandText, parameters);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parameterized table query for all five types. The params array means a call with only
        /// the SQL text reaches this overload with an empty array, unless the one-argument
        /// GetDataTable is chosen first.
        /// </summary>
        public DataTable GetDataTable(string sqlCommandText, params IDbDataParameter[] parameters)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetDataTable(sqlCommandText, parameters);
                    case DbTypes.SQLITE:
                        return _sqlite.GetDataTable(sqlCommandText, parameters);
                    case DbTypes.SQLSERVER:
                        return _sqlAzure.GetDataTable(sqlCommandText, parameters);
                    case DbTypes.POSTGRES:
                        return _pgsql.GetDataTable(sqlCommandText, parameters);
                    case DbTypes.ORACLE:
                        return _odbc.GetDataTable(sqlCommandText, parameters);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Fetches a single DataRow through the accessor for any of the five types. How an empty or
        /// multi-row result is mapped to the returned row is decided inside each accessor.
        /// </summary>
        public DataRow GetDataRow(string sqlCommandText)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetDataRow(sqlCommandText);
                    case DbTypes.SQLITE:
                        return _sqlite.GetDataRow(sqlCommandText);
                    case DbTypes.SQLSERVER:
                        return _sqlAzure.GetDataRow(sqlCommandText);
                    case DbTypes.POSTGRES:
                        return _pgsql.GetDataRow(sqlCommandText);
                    case DbTypes.ORACLE:
                        return _odbc.GetDataRow(sqlCommandText);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Parameterized form of GetDataRow, dispatched to all five types with the array passed
        /// through unchanged.
        /// </summary>
        public DataRow GetDataRow(string sqlCommandText, params IDbDataParameter[] parameters)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetDataRow(sqlCommandText, parameters);
                    case DbTypes.SQLITE:
                        return _sqlite.GetDataRow(sqlCommandText, parameters);
                    case DbTypes.SQLSERVER:
                        return _sqlAzure.GetDataRow(sqlCommandText, parameters);
                    case DbTypes.POSTGRES:
                        return _pgsql.GetDataRow(sqlCommandText, parameters);
                    case DbTypes.ORACLE:
                        return _odbc.GetDataRow(sqlCommandText, parameters);
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region XConfigTaxesBE
        /// <summary>
        /// Loads every XConfigTaxesBE record through the MySQL or SQLite accessor. The other three
        /// types throw NotImplementedException.
        /// </summary>
        public List<XConfigTaxesBE> GetAllXConfigTaxesBE()
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetAllXConfigTaxesBE();
                    case DbTypes.SQLITE:
                        return _sqlite.GetAllXConfigTaxesBE();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region XConfig
        /// <summary>
        /// Insert, update, delete and select for XConfigBE share one pattern. MySQL and SQLite
        /// receive the entity unchanged, the other three server types throw
        /// NotImplementedException, and any unknown type throws the generic exception.
        /// </summary>
        public int XConfigInsert(XConfigBE xconf)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        // Returns the MySQL accessor's integer result for the insert as is.
                        return _mySql.XConfigInsert(xconf);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigInsert(xconf);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Updates the XConfigBE through the MySQL or SQLite accessor and returns that accessor's
        /// integer result.
        /// </summary>
        public int XConfigUpdate(XConfigBE xconf)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigUpdate(xconf);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigUpdate(xconf);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes through the MySQL or SQLite accessor. The whole XConfigBE is passed, not just an
        /// id.
        /// </summary>
        public int XConfigDelete(XConfigBE xconf)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigDelete(xconf);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigDelete(xconf);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads an XConfigBE by integer id from the MySQL or SQLite accessor and returns whatever
        /// object the accessor yields.
        /// </summary>
        public XConfigBE XConfigSelect(int xconfId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigSelect(xconfId);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigSelect(xconfId);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Forwards the entity and the Utils.CounterType to the MySQL or SQLite accessor and
        /// returns the XConfigBE it gives back.
        /// </summary>
        public XConfigBE XConfigIncrementCounter(XConfigBE xconf, Utils.CounterType counterType)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.XConfigIncrementCounter(xconf, counterType);
                    case DbTypes.SQLITE:
                        return _sqlite.XConfigIncrementCounter(xconf, counterType);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Config
        /// <summary>
        /// Config operations take the IConfig interface, so one set of methods serves every
        /// configuration entity type. Only MySQL and SQLite handle them.
        /// </summary>
        public int ConfigInsert(IConfig config)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ConfigInsert(config);
                    case DbTypes.SQLITE:
                        return _sqlite.ConfigInsert(config);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Updates a configuration entity through the MySQL or SQLite accessor and returns that
        /// accessor's integer result.
        /// </summary>
        public int ConfigUpdate(IConfig config)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ConfigUpdate(config);
                    case DbTypes.SQLITE:
                        return _sqlite.ConfigUpdate(config);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes a configuration entity through the MySQL or SQLite accessor. The other three
        /// server types throw.
        /// </summary>
        public int ConfigDelete(IConfig config)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ConfigDelete(config);
                    case DbTypes.SQLITE:
                        return _sqlite.ConfigDelete(config);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns only a bool, so any values that are loaded can reach the caller only through the
        /// IConfig object passed in.
        /// </summary>
        public bool ConfigSelect(IConfig config)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ConfigSelect(config);
                    case DbTypes.SQLITE:
                        return _sqlite.ConfigSelect(config);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the accessor's bool for the given configuration. It is answered by the MySQL or
        /// SQLite accessor only.
        /// </summary>
        public bool ConfigExists(IConfig config)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ConfigExists(config);
                    case DbTypes.SQLITE:
                        return _sqlite.ConfigExists(config);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// The constraint requires T to implement IConfig and have a public parameterless
        /// constructor. MySQL receives userToFilter, while SQLite calls its parameterless
        /// GetAll&lt;T&gt; and ignores the user, so the same user may get different lists depending
        /// on the backend.
        /// </summary>
        public List<T> GetAll<T>(UserBE userToFilter) where T : IConfig, new()
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.GetAll<T>(userToFilter);
                    case DbTypes.SQLITE:
                        // userToFilter is not forwarded on this path. A null user behaves the same
                        // as any other user for SQLite.
                        return _sqlite.GetAll<T>();
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region UserGroups
        /// <summary>
        /// User group operations follow the same MySQL and SQLite dispatch as the other entities.
        /// The other three types throw NotImplementedException.
        /// </summary>
        public int UserGroupInsert(UserGroupBE userGroup)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.UserGroupInsert(userGroup);
                    case DbTypes.SQLITE:
                        return _sqlite.UserGroupInsert(userGroup);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Updates the UserGroupBE through the active MySQL or SQLite accessor and returns that
        /// accessor's integer result.
        /// </summary>
        public int UserGroupUpdate(UserGroupBE userGroup)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.UserGroupUpdate(userGroup);
                    case DbTypes.SQLITE:
                        return _sqlite.UserGroupUpdate(userGroup);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes by passing the whole UserGroupBE to the MySQL or SQLite accessor.
        /// </summary>
        public int UserGroupDelete(UserGroupBE userGroup)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.UserGroupDelete(userGroup);
                    case DbTypes.SQLITE:
                        return _sqlite.UserGroupDelete(userGroup);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads one user group by integer id from the MySQL or SQLite accessor.
        /// </summary>
        public UserGroupBE UserGroupSelect(int userGroupId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.UserGroupSelect(userGroupId);
                    case DbTypes.SQLITE:
                        return _sqlite.UserGroupSelect(userGroupId);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region ItemType
        /// <summary>
        /// ItemTypeBE insert, dispatched to MySQL or SQLite. Its integer return is the accessor's
        /// result, unchanged.
        /// </summary>
        public int ItemTypeInsert(ItemTypeBE itemType)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemTypeInsert(itemType);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemTypeInsert(itemType);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Updates an ItemTypeBE through the active MySQL or SQLite accessor.
        /// </summary>
        public int ItemTypeUpdate(ItemTypeBE itemType)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemTypeUpdate(itemType);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemTypeUpdate(itemType);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes an ItemTypeBE through the MySQL or SQLite accessor. The other types throw before
        /// any database access.
        /// </summary>
        public int ItemTypeDelete(ItemTypeBE itemType)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemTypeDelete(itemType);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemTypeDelete(itemType);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Selects an ItemTypeBE by integer id through the MySQL or SQLite accessor.
        /// </summary>
        public ItemTypeBE ItemTypeSelect(int itemTypeId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.ItemTypeSelect(itemTypeId);
                    case DbTypes.SQLITE:
                        return _sqlite.ItemTypeSelect(itemTypeId);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Warehouse
        /// <summary>
        /// WarehouseBE insert, dispatched to MySQL or SQLite. The three other server types throw
        /// NotImplementedException.
        /// </summary>
        public int WarehouseInsert(WarehouseBE warehouse)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.WarehouseInsert(warehouse);
                    case DbTypes.SQLITE:
                        return _sqlite.WarehouseInsert(warehouse);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Updates a WarehouseBE through the active MySQL or SQLite accessor and returns its
        /// integer result.
        /// </summary>
        public int WarehouseUpdate(WarehouseBE warehouse)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.WarehouseUpdate(warehouse);
                    case DbTypes.SQLITE:
                        return _sqlite.WarehouseUpdate(warehouse);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes a WarehouseBE by passing the whole entity to the MySQL or SQLite accessor.
        /// </summary>
        public int WarehouseDelete(WarehouseBE warehouse)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.WarehouseDelete(warehouse);
                    case DbTypes.SQLITE:
                        return _sqlite.WarehouseDelete(warehouse);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads a WarehouseBE by integer id through the MySQL or SQLite accessor.
        /// </summary>
        public WarehouseBE WarehouseSelect(int warehouseId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.WarehouseSelect(warehouseId);
                    case DbTypes.SQLITE:
                        return _sqlite.WarehouseSelect(warehouseId);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region SalePoint
        /// <summary>
        /// A single call covers both insert and update, unlike the XConfig, UserGroup, ItemType and
        /// Warehouse regions, which have separate Insert and Update methods. The choice between the
        /// two is made inside the accessor.
        /// </summary>
        public int SalePointInsertOrUpdate(SalePointBE salePoint)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SalePointInsertOrUpdate(salePoint);
                    case DbTypes.SQLITE:
                        return _sqlite.SalePointInsertOrUpdate(salePoint);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Deletes a SalePointBE through the MySQL or SQLite accessor and returns the accessor's
        /// integer result.
        /// </summary>
        public int SalePointDelete(SalePointBE salePoint)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SalePointDelete(salePoint);
                    case DbTypes.SQLITE:
                        return _sqlite.SalePointDelete(salePoint);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Looks up a sale point by both its id and a config id. Both are passed unchanged to the
        /// MySQL or SQLite accessor.
        /// </summary>
        public SalePointBE SalePointSelect(int salePointId, int configId)
        {
            try
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.SalePointSelect(salePointId, configId);
                    case DbTypes.SQLITE:
                        return _sqlite.SalePointSelect(salePointId, configId);
                    case DbTypes.SQLSERVER:
                        throw new NotImplementedException();
                    case DbTypes.POSTGRES:
                        throw new NotImplementedException();
                    case DbTypes.ORACLE:
                        throw new NotImplementedException();
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

    }
}
