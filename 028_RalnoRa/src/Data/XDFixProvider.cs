using System;
using RalnoRa.Entities;
using System.Data;
using System.Data.Common;
using System.Threading;

namespace RalnoRa.Data
{
    public class XDFixProvider
    {
        public enum XDFixExecutionResult
        {
            Sucess,
            ConnectionError,
            QueryNotFound,
            PasswordError,
            AlreadyExecuted
        }

        private DbUniversal _context;
        private MySqlDA _externalDatabase = new MySqlDA();

        /// <summary>The fixes database's server, this machine unless set.</summary>
        public static string Server { get; set; } = "127.0.0.1";

        public XDFixProvider(DbUniversal context)
        {
            this._context              = context;
            this._externalDatabase.Server     = Server;
            this._externalDatabase.Port       = 3306;
            this._externalDatabase.Database   = "remotefix";
            this._externalDatabase.UserName   = "remotefix";
            this._externalDatabase.Password   = "<FIX_DATABASE_PASSWORD>";
        }

        private bool InitializeExternalConnection()
        {
            for (int i = 0; i < 2; i++)
            {
                try
                {
                    this._externalDatabase.Open();
                    return true;
                }
                catch
                {
                    Thread.Sleep(500);
                    continue;
                }
            }

            return false;
        }

        /// <summary>
        /// Executes a query from XDFix database, and returns query execution result
        /// </summary>
        public XDFixExecutionResult Execute(int id, string password)
        {
            #region Open Connection

            if (!this.InitializeExternalConnection())
                return XDFixExecutionResult.ConnectionError;

            #endregion
            #region Initialize DataRow

            DbParameter[] parameters = new DbParameter[2];
            parameters[0] = new MySql.Data.MySqlClient.MySqlParameter("@p_id", id);
            parameters[1] = new MySql.Data.MySqlClient.MySqlParameter("@p_date", DateTime.UtcNow);
            
            string sqlQuery = "SELECT * FROM XDFix WHERE Id=@p_id;";
            string updQuery = "UPDATE XDFix SET Executed = 1, ExecutionDate=@p_date WHERE Id=@p_id;";
            DataRow row     = this._externalDatabase.GetDataRow(sqlQuery, parameters);

            if (row == null)
                return XDFixExecutionResult.QueryNotFound;

            #endregion
            #region Evaluate Password

            string validPassword = row["Password"].ToString();

            if (!validPassword.Equals(password, StringComparison.InvariantCultureIgnoreCase))
                return XDFixExecutionResult.PasswordError;

            if (DbUtil.GetBoolean(1, row["Executed"]))
                return XDFixExecutionResult.AlreadyExecuted;

            #endregion
            #region Execute Query

            string sqlText = row["QueryText"].ToString();

            try
            {
                this._context.StartTransaction();
                this._context.ExecuteCommand(sqlText);
                this._context.CommitTransaction();

                try
                {
                    this._externalDatabase.ExecuteCommand(updQuery, parameters);
                }
                catch 
                {

                }

                return XDFixExecutionResult.Sucess;
            }
            catch (Exception ex)
            {
                this._context.RollbackTransaction();
                this._externalDatabase.Close();

                throw ex;
            }

            #endregion
        }
    }
}
