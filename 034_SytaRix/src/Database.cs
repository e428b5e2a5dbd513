using System;
using System.Data.Common;
using RalnoRa.Entities;

namespace SytaRix
{
    /// <summary>
    /// The board's database (the card terminal's Database over a provider) with the board's
    /// models: the open lines and the kitchen requests.
    /// </summary>
    public abstract class Database : DiscoCardVerification.Database
    {
        protected Database(string connectionString, string providerName) : base(connectionString, providerName)
        {
            KitchenRequestsModel = new KitchenRequestsModel(this);
        }

        public abstract DocumentsBodysModelSQL DocumentsBodysModel { get; }

        public KitchenRequestsModel KitchenRequestsModel { get; }
    }

    public class SQLite : Database
    {
        private readonly DocumentsBodysModelSQL documentsBodysModel;

        public SQLite(string databaseUri) : base("Data Source=" + databaseUri, "Mono.Data.Sqlite")
        {
            documentsBodysModel = new DocumentsBodysModelSQLite(this);
        }

        public override DocumentsBodysModelSQL DocumentsBodysModel => documentsBodysModel;
    }

    public class MySQL : Database
    {
        private readonly DocumentsBodysModelSQL documentsBodysModel;

        public MySQL(string host, int port, string username, string password, string databaseName)
            : base("Server=" + host + ";Port=" + port + ";Database=" + databaseName + ";User ID=" + username + ";Password=" + password + ";charset=utf8", "MySqlConnector")
        {
            // The lines' queries are plain SQL, the same on both engines.
            documentsBodysModel = new DocumentsBodysModelSQLite(this);
        }

        public override DocumentsBodysModelSQL DocumentsBodysModel => documentsBodysModel;
    }

    /// <summary>
    /// The table KitchenRequests through which the board tells the POS what the kitchen prepared
    /// (one row per line of a closed table).
    /// </summary>
    public class KitchenRequestsModel
    {
        private readonly Database database;

        public KitchenRequestsModel(Database database)
        {
            this.database = database;
        }

        public void CreateKitchenRequestsTable()
        {
            database.OpenConnection();
            database.ExecuteCommand("CREATE TABLE IF NOT EXISTS KitchenRequests (XconfigSaleZoneAreaObjectId INT, ItemKeyId VARCHAR(25), ItemDescription VARCHAR(255), " +
                                    "Quantity DECIMAL(18,6), TerminalId INT, EmployeeId INT, Observation VARCHAR(255), Date DATETIME)");
            database.CloseConnection();
        }

        public void DropKitchenRequestsTable()
        {
            database.OpenConnection();
            database.ExecuteCommand("DROP TABLE IF EXISTS KitchenRequests");
            database.CloseConnection();
        }

        /// <summary>Writes the request; false when the database refuses it.</summary>
        public bool InsertKitchenRequest(KitchenRequestBE request)
        {
            try
            {
                database.OpenConnection();
                using (DbCommand command = database.Connection.CreateCommand())
                {
                    command.CommandText = "INSERT INTO KitchenRequests (XconfigSaleZoneAreaObjectId, ItemKeyId, ItemDescription, Quantity, TerminalId, EmployeeId, Observation, Date) " +
                                          "VALUES (@table, @item, @description, @quantity, @terminal, @employee, @observation, @date)";
                    AddParameter(command, "@table", request.XconfigSaleZoneAreaObjectId);
                    AddParameter(command, "@item", request.ItemKeyId);
                    AddParameter(command, "@description", request.ItemDescription);
                    AddParameter(command, "@quantity", request.Quantity);
                    AddParameter(command, "@terminal", request.TerminalId);
                    AddParameter(command, "@employee", request.EmployeeId);
                    AddParameter(command, "@observation", request.Observation);
                    AddParameter(command, "@date", request.Date);
                    return command.ExecuteNonQuery() == 1;
                }
            }
            catch (Exception ex)
            {
                Functions.Functions.Log(ex);
                return false;
            }
            finally
            {
                database.CloseConnection();
            }
        }

        private static void AddParameter(DbCommand command, string name, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }
}
