/*
 * Wraps an ADO.NET provider picked by its invariant name. The constructor resolves a
 * DbProviderFactory, creates a connection that is not yet opened, and keeps the factory for
 * building adapters, parameters and commands. Callers open the connection, run queries through
 * GetDataTable or statements through ExecuteCommand, then close it. Errors do not escape: the
 * query methods return null and ExecuteCommand returns -1, so callers have to test those values.
 */
using System.Data;
using System.Data.Common;

namespace DiscoCardVerification
{
    public abstract class Database
    {
        /// <summary>
        /// One connection is shared by every command built here and by every controller handed this
        /// instance.
        /// </summary>
        public DbConnection Connection { get; set; }

        private readonly DbProviderFactory dbFactory;

        protected Database(string connectionString, string providerName)
        {
            // GetFactory throws if the provider name is not registered, so construction fails
            // before any connection exists.
            dbFactory = DbProviderFactories.GetFactory(providerName);
            Connection = dbFactory.CreateConnection();
            Connection.ConnectionString = connectionString;
        }

        public void OpenConnection()
        {
            // The state check lets callers call this repeatedly without reopening an open
            // connection.
            if (Connection.State != ConnectionState.Open)
                Connection.Open();
        }
        public void CloseConnection()
        {
            // This closes the shared connection unconditionally, including for any other user of
            // this instance.
            Connection.Close();
        }

        public DataTable GetDataTable(string sqlCommandText)
        {
            DbCommand cmd = Connection.CreateCommand();

            try
            {
                cmd.CommandText = sqlCommandText;
                cmd.Connection = Connection;

                return GetDataTable(cmd);
            }
            catch
            {
                // Any error, including one during command setup, yields null instead of an
                // exception.
                return null;
            }

        }
        public DataTable GetDataTable(string sqlCommandText, IDbDataParameter[] param)
        {
            DbCommand cmd = Connection.CreateCommand();

            try
            {
                cmd.CommandText = sqlCommandText;
                cmd.Connection = Connection;
                // A null param array makes AddRange throw, and the catch turns that into null.
                cmd.Parameters.AddRange(param);

                return GetDataTable(cmd);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Fill opens a closed connection itself and closes it again afterwards, and it leaves an
        /// already open one open.
        /// </summary>
        private DataTable GetDataTable(DbCommand cmd)
        {
            DataSet ds = new DataSet();
            try
            {
                DbDataAdapter da = dbFactory.CreateDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(ds);
                // A statement that returns no result set leaves the DataSet empty, which gives
                // null. Only the first of several result sets is returned.
                if (ds.Tables.Count > 0)
                    return ds.Tables[0];
                else
                    return null;
            }
            catch
            {
                return null;
            }
        }
		
        public IDbDataParameter CreateParameter(string name, object value)
        {
            DbParameter parameter = dbFactory.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            return parameter;
        }

        /// <summary>
        /// ExecuteNonQuery needs the connection already open. A closed connection lands in the
        /// catch. ExecuteNonQuery itself also returns -1 for statements that report no affected
        /// rows.
        /// </summary>
        public int ExecuteCommand(string sqlCommandText, params IDbDataParameter[] param)
        {
            try
            {
                DbCommand cmd = dbFactory.CreateCommand();
                cmd.Connection = Connection;
                cmd.CommandText = sqlCommandText;
                cmd.Parameters.AddRange(param);

                return cmd.ExecuteNonQuery();
            }
            catch
            {
                return -1;
            }
        }
    }
}
