using System.Data;
using System.Data.Common;

namespace RalnoRa.Data
{
    /// <summary>
    /// Connection, commands and reads over an ADO.NET provider factory, for the engines
    /// DbUniversal reaches with plain SQL only (SQL Azure, PostgreSQL). The schema of the product
    /// is created only on MySQL and SQLite: these engines work on a database made outside it.
    /// </summary>
    public abstract class ProviderFactoryDA
    {
        private readonly DbProviderFactory _factory;
        private DbConnection _connection;

        protected ProviderFactoryDA(DbProviderFactory factory, string userName, string password, string database, string server, int port, string extraOptions)
        {
            _factory = factory;
            UserName = userName;
            Password = password;
            Database = database;
            Server = server;
            Port = port;
            ExtraOptions = extraOptions;
        }

        public string UserName { get; set; }
        public string Password { get; set; }
        public string Database { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string ExtraOptions { get; set; }

        /// <summary>
        /// The connection string of the engine, from the settings above.
        /// </summary>
        protected abstract string BuildConnectionString();

        public void Open()
        {
            _connection = _factory.CreateConnection();
            _connection.ConnectionString = BuildConnectionString();
            _connection.Open();
        }

        public void Close()
        {
            _connection.Close();
        }

        public string CurrentDatabase()
        {
            return _connection.Database;
        }

        public void SetCurrentDatabase(string databaseName)
        {
            _connection.ChangeDatabase(databaseName);
        }

        /// <summary>
        /// Nothing to create: see the class summary.
        /// </summary>
        public void InitializeDatabase()
        {
        }

        private DbCommand NewCommand(string sqlCommandText, IDbDataParameter[] parameters)
        {
            DbCommand command = _connection.CreateCommand();
            command.CommandText = sqlCommandText;
            if (parameters != null)
            {
                foreach (IDbDataParameter parameter in parameters)
                {
                    DbParameter copy = command.CreateParameter();
                    copy.ParameterName = parameter.ParameterName;
                    copy.Value = parameter.Value;
                    command.Parameters.Add(copy);
                }
            }
            return command;
        }

        public int ExecuteCommand(string sqlCommandText)
        {
            return ExecuteCommand(sqlCommandText, null);
        }

        public int ExecuteCommand(string sqlCommandText, IDbDataParameter[] parameters)
        {
            using (DbCommand command = NewCommand(sqlCommandText, parameters))
            {
                return command.ExecuteNonQuery();
            }
        }

        public DataSet GetDataSet(string sqlCommandText)
        {
            return GetDataSet(sqlCommandText, null);
        }

        public DataSet GetDataSet(string sqlCommandText, IDbDataParameter[] parameters)
        {
            var dataSet = new DataSet();
            using (DbCommand command = NewCommand(sqlCommandText, parameters))
            using (DbDataAdapter adapter = _factory.CreateDataAdapter())
            {
                adapter.SelectCommand = command;
                adapter.Fill(dataSet);
            }
            return dataSet;
        }

        public DataTable GetDataTable(string sqlCommandText)
        {
            return GetDataTable(sqlCommandText, null);
        }

        /// <summary>
        /// The first result set, or null when there is none.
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
    }
}
