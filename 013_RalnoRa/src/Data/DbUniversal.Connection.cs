using System;
using RalnoRa.License;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public partial class DbUniversal
    {
        /// <summary>
        /// Same as the full constructor, for engines that take no driver (MySQL, SQLite).
        /// </summary>
        public DbUniversal(int dbType, string userName, string password, string database, string server, int port, string extraOptions)
            : this(dbType, userName, password, database, server, port, extraOptions, null)
        {
        }

        /// <summary>
        /// Wraps an access object that is already open (MySQL or SQLite), so providers can run on
        /// its connection and inside its transaction.
        /// </summary>
        public DbUniversal(ISqlDA connection)
            : this(connection.DatabaseType, connection.UserName, connection.Password, connection.Database, connection.Server, connection.Port, connection.ExtraOptions, null)
        {
            _mySql = connection as MySqlDA;
            _sqlite = connection as SqliteDA;
        }

        /// <summary>
        /// Sets up the access object of the engine from the values given, so providers can run on
        /// this instance: the step the 2018 callers (024) name before the first query, which is
        /// Open.
        /// </summary>
        public void InitConnectionString()
        {
            Open();
        }

        /// <summary>
        /// The open access object of the current engine (MySQL or SQLite).
        /// </summary>
        public ISqlDA Connection()
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    return _mySql;
                case DbTypes.SQLITE:
                    return _sqlite;
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        /// <summary>
        /// The access object under this instance, as DbContexts pools it.
        /// </summary>
        public ISqlDA GetUnderlyingConnection()
        {
            return Connection();
        }

        /// <summary>
        /// How many transactions are open (nested starts count one each) on the access object.
        /// </summary>
        public int TransactionCount
        {
            get
            {
                switch (_dbType)
                {
                    case DbTypes.MYSQL:
                        return _mySql.TransactionCount;
                    case DbTypes.SQLITE:
                        return _sqlite.TransactionCount;
                    default:
                        throw new Exception("DbUniversal not Initialized");
                }
            }
        }

        /// <summary>
        /// Creates or upgrades the schema for the given program, country and client.
        /// </summary>
        public void InitializeDatabase(ILogicUI logic, bool skipWindows, XDProg program, CountryCode countryCode, string clientVat)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    _mySql.InitializeDatabase(logic, skipWindows, program, countryCode, clientVat);
                    break;
                case DbTypes.SQLITE:
                    _sqlite.InitializeDatabase(logic, skipWindows, program, countryCode, clientVat);
                    break;
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }

        /// <summary>
        /// Clears the documents and movements; keepCounters and keepATSeries keep the document
        /// numbering.
        /// </summary>
        public void ClearAllData(bool keepCounters, bool keepATSeries)
        {
            switch (_dbType)
            {
                case DbTypes.MYSQL:
                    _mySql.ClearAllData(keepCounters, keepATSeries);
                    break;
                case DbTypes.SQLITE:
                    _sqlite.ClearAllData(keepCounters, keepATSeries);
                    break;
                default:
                    throw new Exception("DbUniversal not Initialized");
            }
        }
    }
}
