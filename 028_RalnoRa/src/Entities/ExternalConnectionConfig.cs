using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using RalnoRa.Utils;
using System.Security.Cryptography;
using Newtonsoft.Json;
using MySql.Data.MySqlClient;
using System.IO;


namespace RalnoRa.Entities
{
    /// <summary>
    /// Database Connection information. Used to connect to an external database
    /// </summary>
    public class ExternalConnectionConfig : IConfig, IConfigExtended
    {
        private string _guid;
        private string _name;
        private string _description;
        private ExtConnType _connType;
        private int _port;
        private string _user;
        private string _dbName;
        private string _server;
        private string _password;
        /// <summary>
        /// Verification user for this connection
        /// </summary>
        private int _userId;
        /// <summary>
        /// Needed to store who can read/write on this connection
        /// </summary>
        private PermissionTypes _permissionType;
        /// <summary>
        /// Needed to set the Authenticaion mode between Windows and SQL Server
        /// </summary>
        private AuthenticationMode _authenticationMode = AuthenticationMode.SqlServer;

        /// <summary>
        /// Contains external database information
        /// </summary>
        public ExternalConnectionConfig()
        {
        }
        /// <summary>
        /// GUID valid for like non DB connections
        /// </summary>
        public string Guid { get { return _guid; } set { _guid = value; } }
        /// <summary>
        /// Friendly name for the end user to recognize this connection inside Orgium
        /// </summary>
        public string Name { get { return _name; } set { _name = value; } }
        /// <summary>
        /// Description of the connection
        /// </summary>
        public string Description { get { return _description; } set { _description = value; } }
        /// <summary>
        /// Connection type (MySQL, SQLServer, Access)
        /// </summary>
        public ExtConnType ConnType { get { return _connType; } set { _connType = value; } }
        /// <summary>
        /// Port for RDBMS (MySQL, SQLServer, etc)
        /// </summary>
        public int Port { get { return _port; } set { _port = value; } }
        /// <summary>
        /// Username for RDBMS
        /// </summary>
        public string User { get { return _user; } set { _user = value; } }
        /// <summary>
        /// Database catalog/path for RDBMS (DB File Name for NoSql, MySQL and Access, Catalog for SQL Server)
        /// </summary>
        public string DbName { get { return _dbName; } set { _dbName = value; } }
        /// <summary>
        /// Server instance name (IP, machine name, host name)
        /// </summary>
        public string Server { get { return _server; } set { _server = value; } }
        /// <summary>
        /// Password for RDBMS
        /// </summary>
        public string Password { get { return _password; } set { _password = value; } }

        public string Id { get { return "ExternalConnectionConfig";} }
        public int UserId { get { return _userId; } set { _userId = value; } }
        public string SecondaryId { get { return _guid; } }
        public PermissionTypes PermissionType { get { return _permissionType; } set { _permissionType = value; } }
        public AuthenticationMode AuthenticationMode { get { return _authenticationMode; } set { _authenticationMode = value; } }

        /// <summary>
        /// Convert this external database config into a string that can be written to a file or send over the network
        /// </summary>
        /// <returns>A string that represents this object</returns>
        public string Serialize()
        {
            // this is never null inside an instance method, so the empty-string branch is never
            // taken. Password is written into the JSON as plain text.
            return this == null ? "" : JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Set this external database config properties from a string
        /// </summary>
        /// <param name="objectString">The string that was retrieved from some source</param>
        public bool Deserialize(string objectString)
        {
            bool flag = false;
            ExternalConnectionConfig _tmpObj = null;

            try
            {
                _tmpObj = JsonConvert.DeserializeObject<ExternalConnectionConfig>(objectString);
            }
            catch (Exception) { }

            if (_tmpObj != null)
            {
                Guid = _tmpObj.Guid;
                Name = _tmpObj.Name;
                Description = _tmpObj.Description;
                ConnType = _tmpObj.ConnType;
                DbName = _tmpObj.DbName;
                Server = _tmpObj.Server;
                User = _tmpObj.User;
                Port = _tmpObj.Port;
                Password = _tmpObj.Password;
                UserId = _tmpObj.UserId;
                PermissionType = _tmpObj.PermissionType;
                AuthenticationMode = _tmpObj.AuthenticationMode;
                flag = true;
            }

            return flag;
        }

        /// <summary>
        /// SQL Server here always uses user and password, unlike CreateConnection which honours
        /// AuthenticationMode. Unknown types give an empty string.
        /// </summary>
        public string GetConnectionString()
        {
            string connString = string.Empty;
            switch (ConnType)
            {
                case ExtConnType.MySQL:
                    // Values are inserted unescaped, so a ';' in a password or name breaks the
                    // string.
                    connString = string.Format("server={0};port={1};uid={2};pwd={3};database={4};", Server, Port, User, Password, DbName);
                    break;
                case ExtConnType.SQLServer:
                    connString = string.Format("user id={0};password={1};server={2};database={3};", User, Password, Server, DbName);
                    break;
                case ExtConnType.Access:
                    // The provider is chosen by operating system bitness, not process bitness.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        connString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + DbName;
                    }
                    else
                    {
                        connString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DbName;
                    }
                    break;
                default:
                    break;
            }

            return connString;
        }

        /// <summary>
        /// Creates a database connection using the database information provided in this instance
        /// </summary>
        /// <returns>A <system.Data.Common.DbConnection DbConnection > </returns>
        public DbConnection CreateConnection()
        {
            DbConnection dbcon = null;

            string connString;
            switch (ConnType)
            {
                case ExtConnType.MySQL:
                    connString = BuildConnectionString("server", Server, "port", Port, "uid", User, "pwd", Password, "database", DbName);
                    dbcon = new MySqlConnection(connString);
                    break;
                case ExtConnType.SQLServer:
                    string connectionString = string.Empty;
                    if (_authenticationMode == AuthenticationMode.WindowsAuthentication)// Windows Authentication
                    {
                        connectionString = BuildConnectionString("Data Source", Server, "Initial Catalog", DbName, "Integrated Security", "SSPI");
                    }
                    else //SQL Server and mixed mode authentication: the configured user id and password are the login
                    {
                        connectionString = BuildConnectionString("Data Source", Server, "Initial Catalog", DbName, "User id", User, "Password", Password);
                    }
                    dbcon = new SqlConnection(connectionString);
                    break;
                case ExtConnType.Access:
                    if (Environment.Is64BitOperatingSystem)
                    {
                        connString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + DbName;
                        dbcon = new OleDbConnection(connString);
                    }
                    else
                    {
                        connString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + DbName;
                        dbcon = new OleDbConnection(connString);
                    }
                    break;
                default:
                    break;
            }

            return dbcon;
        }


        /// <summary>
        /// Shallow copy; all fields are strings or value types, so copies share nothing mutable.
        /// </summary>
        public ExternalConnectionConfig Clone()
        {
            return (ExternalConnectionConfig)this.MemberwiseClone();
        }

        private static string BuildConnectionString(params object[] pairs)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                builder[(string)pairs[i]] = pairs[i + 1];
            }
            return builder.ConnectionString;
        }
    }
}
