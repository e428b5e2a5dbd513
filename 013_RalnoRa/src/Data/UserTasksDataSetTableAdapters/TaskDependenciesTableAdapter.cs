namespace RalnoRa.Data.UserTasksDataSetTableAdapters {
    using MySql.Data.MySqlClient;
    using RalnoRa.Utils;

    /// <summary>
    /// Reads and saves the dependencies between tasks (table UserTaskDependencies) of
    /// UserTasksDataSet, in the form of TasksTableAdapter. A new dependency gets back the Id the
    /// database gave it.
    /// </summary>
    public class TaskDependenciesTableAdapter : global::System.ComponentModel.Component {

        private MySqlDataAdapter _adapter;
        private MySqlConnection _connection;
        private MySqlTransaction _transaction;
        private MySqlCommand _selectCommand;

        public MySqlDataAdapter Adapter {
            get {
                if ((this._adapter == null)) {
                    this.InitAdapter();
                }
                return this._adapter;
            }
        }

        public MySqlConnection Connection {
            get {
                this.InitConnection();
                return this._connection;
            }
            set {
                this._connection = value;
                this.Adapter.InsertCommand.Connection = value;
                this.Adapter.DeleteCommand.Connection = value;
                this.Adapter.UpdateCommand.Connection = value;
                this._selectCommand.Connection = value;
            }
        }

        internal MySqlTransaction Transaction {
            get {
                return this._transaction;
            }
            set {
                this._transaction = value;
                this.Adapter.InsertCommand.Transaction = value;
                this.Adapter.DeleteCommand.Transaction = value;
                this.Adapter.UpdateCommand.Transaction = value;
                this._selectCommand.Transaction = value;
            }
        }

        private void InitAdapter() {
            this._adapter = new MySqlDataAdapter();
            this._selectCommand = new MySqlCommand("SELECT Id, Parent, Dependent, Type FROM UserTaskDependencies", this.Connection);
            this._adapter.InsertCommand = new MySqlCommand(@"INSERT INTO UserTaskDependencies (Parent, Dependent, Type)
                                                             VALUES (@p_Parent, @p_Dependent, @p_Type);
                                                             SELECT Id, Parent, Dependent, Type FROM UserTaskDependencies WHERE Id = LAST_INSERT_ID();", this.Connection);
            AddColumnParameters(this._adapter.InsertCommand);
            this._adapter.UpdateCommand = new MySqlCommand(@"UPDATE UserTaskDependencies
                                                                SET Parent = @p_Parent,
                                                                    Dependent = @p_Dependent,
                                                                    Type = @p_Type
                                                              WHERE Id = @p_Original_Id", this.Connection);
            AddColumnParameters(this._adapter.UpdateCommand);
            this._adapter.UpdateCommand.Parameters.Add(new MySqlParameter("@p_Original_Id", MySqlDbType.Int32, 0, "Id") { SourceVersion = global::System.Data.DataRowVersion.Original });
            this._adapter.DeleteCommand = new MySqlCommand("DELETE FROM UserTaskDependencies WHERE Id = @p_Original_Id", this.Connection);
            this._adapter.DeleteCommand.Parameters.Add(new MySqlParameter("@p_Original_Id", MySqlDbType.Int32, 0, "Id") { SourceVersion = global::System.Data.DataRowVersion.Original });
        }

        private static void AddColumnParameters(MySqlCommand command) {
            command.Parameters.Add(new MySqlParameter("@p_Parent", MySqlDbType.Int32, 0, "Parent"));
            command.Parameters.Add(new MySqlParameter("@p_Dependent", MySqlDbType.Int32, 0, "Dependent"));
            command.Parameters.Add(new MySqlParameter("@p_Type", MySqlDbType.Int32, 0, "Type"));
        }

        private void InitConnection() {
            if ((this._connection == null)) {
                this._connection = new MySqlConnection(Db.CurrentDatabase.CurrentConnection().ConnectionString);
            }
        }

        private void OpenConnection() {
            if ((this._connection != null)) {
                if ((this._connection.State == global::System.Data.ConnectionState.Closed)) {
                    this._connection.Open();
                }
                string database = GlobalVars.IsOffline ? IniFile.DbName + "_offline" : IniFile.DbName;
                if (_connection.Database != database) {
                    _connection.ChangeDatabase(database);
                }
            }
        }

        /// <summary>
        /// A connection that carries the TableAdapterManager's transaction stays open for the
        /// other adapters and the commit.
        /// </summary>
        private void CloseConnection() {
            if ((this._connection != null) && (this._transaction == null)) {
                if ((this._connection.State == global::System.Data.ConnectionState.Open)) {
                    this._connection.Close();
                }
            }
        }

        public virtual int Fill(UserTasksDataSet.TaskDependenciesDataTable dataTable) {
            this.OpenConnection();
            dataTable.Clear();
            this.Adapter.SelectCommand = this._selectCommand;
            int returnValue = this.Adapter.Fill(dataTable);
            this.CloseConnection();
            return returnValue;
        }

        public virtual int Update(UserTasksDataSet.TaskDependenciesDataTable dataTable) {
            this.OpenConnection();
            int returnValue = this.Adapter.Update(dataTable);
            this.CloseConnection();
            return returnValue;
        }

        public virtual int Update(global::System.Data.DataRow[] dataRows) {
            this.OpenConnection();
            int returnValue = this.Adapter.Update(dataRows);
            this.CloseConnection();
            return returnValue;
        }
    }
}
