namespace RalnoRa.Data.UserTasksDataSetTableAdapters {
    using System.Linq;
    using MySql.Data.MySqlClient;
    using RalnoRa.Utils;

    /// <summary>
    /// Reads and saves one table of UserTasksDataSet whose key is the auto-increment Id, in the form
    /// of TasksTableAdapter; a new row gets back the Id the database gave it.
    /// </summary>
    public abstract class UserTasksTableAdapterBase : global::System.ComponentModel.Component {

        private readonly string _table;
        private readonly (string Name, MySqlDbType Type)[] _columns;

        protected UserTasksTableAdapterBase(string table, params (string Name, MySqlDbType Type)[] columns) {
            _table = table;
            _columns = columns;
        }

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
            string columns = string.Join(", ", _columns.Select(c => c.Name));
            string select = "SELECT Id, " + columns + " FROM " + _table;
            this._adapter = new MySqlDataAdapter();
            this._selectCommand = new MySqlCommand(select, this.Connection);
            this._adapter.InsertCommand = new MySqlCommand("INSERT INTO " + _table + " (" + columns + ") VALUES (" + string.Join(", ", _columns.Select(c => "@p_" + c.Name)) + "); " +
                                                           select + " WHERE Id = LAST_INSERT_ID();", this.Connection);
            AddColumnParameters(this._adapter.InsertCommand);
            this._adapter.UpdateCommand = new MySqlCommand("UPDATE " + _table + " SET " + string.Join(", ", _columns.Select(c => c.Name + " = @p_" + c.Name)) + " WHERE Id = @p_Original_Id", this.Connection);
            AddColumnParameters(this._adapter.UpdateCommand);
            this._adapter.UpdateCommand.Parameters.Add(new MySqlParameter("@p_Original_Id", MySqlDbType.Int32, 0, "Id") { SourceVersion = global::System.Data.DataRowVersion.Original });
            this._adapter.DeleteCommand = new MySqlCommand("DELETE FROM " + _table + " WHERE Id = @p_Original_Id", this.Connection);
            this._adapter.DeleteCommand.Parameters.Add(new MySqlParameter("@p_Original_Id", MySqlDbType.Int32, 0, "Id") { SourceVersion = global::System.Data.DataRowVersion.Original });
        }

        private void AddColumnParameters(MySqlCommand command) {
            foreach (var column in _columns) {
                command.Parameters.Add(new MySqlParameter("@p_" + column.Name, column.Type, 0, column.Name));
            }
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

        protected int FillTable(global::System.Data.DataTable dataTable) {
            this.OpenConnection();
            dataTable.Clear();
            this.Adapter.SelectCommand = this._selectCommand;
            int returnValue = this.Adapter.Fill(dataTable);
            this.CloseConnection();
            return returnValue;
        }

        protected int UpdateTable(global::System.Data.DataTable dataTable) {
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
