/*
 * Loads and saves UserTask rows for the signed-in user through a MySQL data adapter. The base
 * select reads tasks whose resource grants that user one of the listed permission values. The
 * connection, adapter and select commands are created lazily on first use. The adapter's insert
 * and update commands and both select commands share one current-user parameter object, which
 * UpdateParameters fills before each Fill, FillReminders or Update. Each of those calls asks
 * OpenConnection to open and point the connection at the online or offline database, runs the
 * adapter, and then closes the connection unless a transaction is set.
 */
namespace RalnoRa.Data.UserTasksDataSetTableAdapters {
    using MySql.Data.MySqlClient;
    using System.Data;
    using System.Data.Common;
    using RalnoRa.Utils;

    /// <summary>
    /// Represents the connection and commands used to retrieve and save data.
    ///</summary>
    [global::System.ComponentModel.DesignerCategoryAttribute("Code")]
    [global::System.ComponentModel.ToolboxItem(true)]
    [global::System.ComponentModel.DataObjectAttribute(true)]
    [global::System.ComponentModel.DesignerAttribute("Microsoft.VSDesigner.DataSource.Design.TableAdapterDesigner, Microsoft.VSD" +
        "esigner", typeof(global::System.ComponentModel.Design.IDesigner))]
    [global::System.ComponentModel.Design.HelpKeywordAttribute("vs.data.TableAdapter")]
    public class TasksTableAdapter : global::System.ComponentModel.Component {

        /// <summary>
        /// Built on the first read of Adapter. InitAdapter sets up its table mapping and its
        /// insert, update and delete commands once, and every later save reuses them.
        /// </summary>
        private global::MySql.Data.MySqlClient.MySqlDataAdapter _adapter;
        /// <summary>
        /// Created from the current database's connection string on the first read of Connection,
        /// or replaced through the setter; every command of this adapter runs on it.
        /// </summary>
        private global::MySql.Data.MySqlClient.MySqlConnection _connection;
        /// <summary>
        /// Non-null while a caller has set Transaction; in that state CloseConnection leaves the
        /// connection open.
        /// </summary>
        private global::MySql.Data.MySqlClient.MySqlTransaction _transaction;
        /// <summary>
        /// Index 0 holds the general task select and index 1 the reminder select. Fill and
        /// FillReminders pick a command by these indexes, so the order must stay as
        /// InitCommandCollection builds it.
        /// </summary>
        private global::MySql.Data.MySqlClient.MySqlCommand[] _commandCollection;
  
        /// <summary>
        /// The constructor sets this to true, so each fill empties the target table first unless a
        /// caller turns it off.
        /// </summary>
        private bool _clearBeforeFill;
        private string _baseTasksQuery = @"SELECT 
                                               UserTask.Id,
                                               UserTask.TaskResourceId AS ResourceId,
                                               UserTask.Subject,
                                               UserTask.Description,
                                               UserTask.StartTime,
                                               UserTask.EndTime,
                                               UserTask.AllDay,
                                               UserTask.Label,
                                               UserTask.Location,
                                               UserTask.PercentComplete,
                                               UserTask.RecurrenceInfo,
                                               UserTask.ReminderInfo,
                                               UserTask.EventType,
                                               UserTask.AssignTo,
                                               UserTask.FollowUp,
                                               UserTask.Priority,
                                               UserTask.CreateUser,
                                               UserTask.CreateDate,
                                               UserTask.ChangeUser,
                                               UserTask.SyncStamp,
                                               UserTask.HasFiles,
                                               UserTask.EstimatedDays
                                           FROM
                                               UserTask
                                                   INNER JOIN
                                               usertaskpermission AS permissions ON UserTask.TaskResourceId = permissions.TaskResourceId
                                           WHERE
                                               permissions.Permission IN (1 , 3, 7) AND permissions.userId = @p_user ";
        /// <summary>
        /// Filled in the constructor, because a field initializer cannot read another instance
        /// field such as _baseTasksQuery.
        /// </summary>
        private string _baseTasksRemindersQuery = "";
        /// <summary>
        /// UpdateParameters sets this to the local time before each call, and it is attached to
        /// both select commands.
        /// </summary>
        private global::MySql.Data.MySqlClient.MySqlParameter _dateTimeNowParameter = new global::MySql.Data.MySqlClient.MySqlParameter("@p_now", global::MySql.Data.MySqlClient.MySqlDbType.DateTime);
        /// <summary>
        /// One instance is shared by both select commands and by the insert and update commands, so
        /// the single assignment in UpdateParameters sets the user for all of them. Its Value stays
        /// unset until UpdateParameters runs.
        /// </summary>
        private MySql.Data.MySqlClient.MySqlParameter _currentUserParameter = new global::MySql.Data.MySqlClient.MySqlParameter("@p_user", global::MySql.Data.MySqlClient.MySqlDbType.Int32);

        public TasksTableAdapter() {
            // Narrows the base query to tasks assigned to the current user that carry non-empty
            // reminder data. @p_user now appears twice in the text, and the one shared parameter
            // binds both places.
            this._baseTasksRemindersQuery = this._baseTasksQuery + " AND UserTask.AssignTo = @p_user AND UserTask.ReminderInfo IS NOT NULL AND UserTask.ReminderInfo <> ''";
            this.ClearBeforeFill = true;
        }

        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public global::MySql.Data.MySqlClient.MySqlDataAdapter Adapter {
            get {
                // The first read builds the adapter with its mapping and save commands. The select
                // command is not set here; each fill assigns it.
                if ((this._adapter == null)) {
                    this.InitAdapter();
                }
                return this._adapter;
            }
        }
        
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Visible)]
        public global::MySql.Data.MySqlClient.MySqlConnection Connection {
            get {
                // Creates the connection on the first read only; later reads return the same
                // object.
                this.InitConnection();
                return this._connection;
            }
            set {
                // The value is stored before Adapter is read. If the adapter does not exist yet,
                // InitAdapter reads Connection and so already picks up this value. Reading Adapter
                // and CommandCollection here also creates them if needed, so every command ends up
                // on the new connection.
                this._connection = value;
                if ((this.Adapter.InsertCommand != null)) {
                    this.Adapter.InsertCommand.Connection = value;
                }
                if ((this.Adapter.DeleteCommand != null)) {
                    this.Adapter.DeleteCommand.Connection = value;
                }
                if ((this.Adapter.UpdateCommand != null)) {
                    this.Adapter.UpdateCommand.Connection = value;
                }
                // CommandCollection builds the array on its first read here; slots that are still
                // null are skipped.
                for (int i = 0; (i < this.CommandCollection.Length); i = (i + 1)) {
                    if ((this.CommandCollection[i] != null)) {
                        ((global::MySql.Data.MySqlClient.MySqlCommand)(this.CommandCollection[i])).Connection = value;
                    }
                }
            }
        }
        
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Visible)]
        internal global::MySql.Data.MySqlClient.MySqlTransaction Transaction {
            get {
                return this._transaction;
            }
            set {
                // Every select command and each save command receives the transaction, so fills
                // and saves run inside it. Reading CommandCollection and Adapter here creates them
                // first if needed. Setting null detaches the commands again and lets
                // CloseConnection close the connection.
                this._transaction = value;
                for (int i = 0; (i < this.CommandCollection.Length); i = (i + 1)) {
                    this.CommandCollection[i].Transaction = this._transaction;
                }
                if (((this.Adapter != null) 
                            && (this.Adapter.DeleteCommand != null))) {
                    this.Adapter.DeleteCommand.Transaction = this._transaction;
                }
                if (((this.Adapter != null) 
                            && (this.Adapter.InsertCommand != null))) {
                    this.Adapter.InsertCommand.Transaction = this._transaction;
                }
                if (((this.Adapter != null) 
                            && (this.Adapter.UpdateCommand != null))) {
                    this.Adapter.UpdateCommand.Transaction = this._transaction;
                }
            }
        }
        
        protected global::MySql.Data.MySqlClient.MySqlCommand[] CommandCollection {
            get {
                // Lazy creation: both select commands are built together the first time any caller
                // needs one.
                if ((this._commandCollection == null)) {
                    this.InitCommandCollection();
                }
                return this._commandCollection;
            }
        }
        
        [global::System.ComponentModel.DesignerSerializationVisibility(global::System.ComponentModel.DesignerSerializationVisibility.Hidden)]
        public bool ClearBeforeFill {
            get {
                return this._clearBeforeFill;
            }
            set {
                this._clearBeforeFill = value;
            }
        }

        /// <summary>
        /// Builds the adapter used by all fills and saves: a same-name column mapping from source
        /// table "Table" to the UserTask data set table, plus the delete, insert and update
        /// commands. Their parameters read row values by source column name, so renaming a data
        /// table column means renaming it here and in the mapping too.
        /// </summary>
        private void InitAdapter() {
            this._adapter = new global::MySql.Data.MySqlClient.MySqlDataAdapter();
            global::System.Data.Common.DataTableMapping tableMapping = new global::System.Data.Common.DataTableMapping();
            // "Table" is the default name DbDataAdapter gives the first result set, so the loaded
            // rows map onto UserTask.
            tableMapping.SourceTable = "Table";
            tableMapping.DataSetTable = "UserTask";
            tableMapping.ColumnMappings.Add("Id", "Id");
            // ResourceId is the alias the select gives TaskResourceId; the insert and update
            // commands write it back to the TaskResourceId column.
            tableMapping.ColumnMappings.Add("ResourceId", "ResourceId");
            tableMapping.ColumnMappings.Add("Subject", "Subject");
            tableMapping.ColumnMappings.Add("Description", "Description");
            tableMapping.ColumnMappings.Add("StartTime", "StartTime");
            tableMapping.ColumnMappings.Add("EndTime", "EndTime");
            tableMapping.ColumnMappings.Add("AllDay", "AllDay");
            tableMapping.ColumnMappings.Add("Label", "Label");
            tableMapping.ColumnMappings.Add("Location", "Location");
            tableMapping.ColumnMappings.Add("PercentComplete", "PercentComplete");
            tableMapping.ColumnMappings.Add("RecurrenceInfo", "RecurrenceInfo");
            tableMapping.ColumnMappings.Add("ReminderInfo", "ReminderInfo");
            tableMapping.ColumnMappings.Add("EventType", "EventType");
            tableMapping.ColumnMappings.Add("AssignTo", "AssignTo");
            tableMapping.ColumnMappings.Add("FollowUp", "FollowUp");
            tableMapping.ColumnMappings.Add("Priority", "Priority");
            tableMapping.ColumnMappings.Add("CreateUser", "CreateUser");
            tableMapping.ColumnMappings.Add("CreateDate", "CreateDate");
            tableMapping.ColumnMappings.Add("ChangeUser", "ChangeUser");
            tableMapping.ColumnMappings.Add("SyncStamp", "SyncStamp");
            tableMapping.ColumnMappings.Add("HasFiles", "HasFiles");
            tableMapping.ColumnMappings.Add("EstimatedDays", "EstimatedDays");
            this._adapter.TableMappings.Add(tableMapping);
            this._adapter.DeleteCommand = new global::MySql.Data.MySqlClient.MySqlCommand();
            this._adapter.DeleteCommand.Connection = this.Connection;
            this._adapter.DeleteCommand.CommandText = @"DELETE FROM UserTask 
                                                        WHERE Id = ?";
            this._adapter.DeleteCommand.CommandType = global::System.Data.CommandType.Text;
            // Reads Id from the row's Original version, so the row as loaded from the database is
            // deleted even if its Id was changed in memory.
            this._adapter.DeleteCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("Original_Id", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Id", global::System.Data.DataRowVersion.Original, null));
            this._adapter.InsertCommand = new global::MySql.Data.MySqlClient.MySqlCommand();
            this._adapter.InsertCommand.Connection = this.Connection;
            // CreateUser and ChangeUser both take @p_user, and CreateDate takes the server's
            // now(), so no row values are sent for them. Id and SyncStamp are not in the column
            // list.
            this._adapter.InsertCommand.CommandText = @"INSERT INTO UserTask 
                                                           (TaskResourceId, Subject,  Description, 
                                                            StartTime, EndTime, AllDay, 
                                                            Label, Location, PercentComplete, 
                                                            RecurrenceInfo, ReminderInfo, EventType,
                                                            AssignTo, FollowUp, Priority,
                                                            CreateUser, CreateDate, ChangeUser, 
                                                            HasFiles, EstimatedDays) 
                                                        VALUES 
                                                           (@p_ResourceId, @p_Subject, @p_Description, 
                                                            @p_StartTime, @p_EndTime, @p_AllDay, 
                                                            @p_Label, @p_Location, @p_PercentComplete, 
                                                            @p_RecurrenceInfo, @p_ReminderInfo, @p_EventType, 
                                                            @p_AssignTo, @p_FollowUp, @p_Priority, 
                                                            @p_user, now(), @p_user, 
                                                            @p_HasFiles, @p_EstimatedDays)";
            this._adapter.InsertCommand.CommandType = global::System.Data.CommandType.Text;
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_ResourceId", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "ResourceId", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_Subject", global::MySql.Data.MySqlClient.MySqlDbType.String, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Subject", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_Description", global::MySql.Data.MySqlClient.MySqlDbType.String, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Description", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_StartTime", global::MySql.Data.MySqlClient.MySqlDbType.DateTime, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "StartTime", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_EndTime", global::MySql.Data.MySqlClient.MySqlDbType.DateTime, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "EndTime", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_AllDay", global::MySql.Data.MySqlClient.MySqlDbType.Int16, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "AllDay", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_Label", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Label", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_Location", global::MySql.Data.MySqlClient.MySqlDbType.String, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Location", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_PercentComplete", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "PercentComplete", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_RecurrenceInfo", global::MySql.Data.MySqlClient.MySqlDbType.String, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "RecurrenceInfo", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_ReminderInfo", global::MySql.Data.MySqlClient.MySqlDbType.String, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "ReminderInfo", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_EventType", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "EventType", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_AssignTo", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "AssignTo", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_FollowUp", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "FollowUp", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_Priority", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Priority", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_HasFiles", global::MySql.Data.MySqlClient.MySqlDbType.Int16, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "HasFiles", global::System.Data.DataRowVersion.Current, null));
            this._adapter.InsertCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("@p_EstimatedDays", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "EstimatedDays", global::System.Data.DataRowVersion.Current, null));
            // Supplies @p_user from the shared parameter rather than from a row column, so its
            // value comes from UpdateParameters.
            this._adapter.InsertCommand.Parameters.Add(this._currentUserParameter);
            this._adapter.UpdateCommand = new global::MySql.Data.MySqlClient.MySqlCommand();
            this._adapter.UpdateCommand.Connection = this.Connection;
            // The parameters below are added in the same order as the ? placeholders. A column
            // added to the SET list therefore needs its parameter inserted at the matching
            // position. SyncStamp is cleared on every update.
            this._adapter.UpdateCommand.CommandText = @"UPDATE UserTask 
                                                         SET TaskResourceId = ?, 
                                                             Subject = ?, 
                                                             Description = ?, 
                                                             StartTime = ?,
                                                             EndTime = ?,
                                                             AllDay = ?, 
                                                             Label = ?, 
                                                             Location = ?, 
                                                             PercentComplete = ?, 
                                                             RecurrenceInfo = ?, 
                                                             ReminderInfo = ?, 
                                                             EventType = ?,
                                                             AssignTo = ?,
                                                             FollowUp = ?,
                                                             Priority = ?,
                                                             ChangeUser = ?,
                                                             SyncStamp = null,
                                                             HasFiles = ?,
                                                             EstimatedDays = ?
                                                          WHERE Id = ?";
            this._adapter.UpdateCommand.CommandType = global::System.Data.CommandType.Text;
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("ResourceId", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "ResourceId", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("Subject", global::MySql.Data.MySqlClient.MySqlDbType.String, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Subject", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("Description", global::MySql.Data.MySqlClient.MySqlDbType.String, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Description", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("StartTime", global::MySql.Data.MySqlClient.MySqlDbType.DateTime, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "StartTime", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("EndTime", global::MySql.Data.MySqlClient.MySqlDbType.DateTime, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "EndTime", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("AllDay", global::MySql.Data.MySqlClient.MySqlDbType.Int16, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "AllDay", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("Label", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Label", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("Location", global::MySql.Data.MySqlClient.MySqlDbType.String, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Location", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("PercentComplete", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "PercentComplete", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("RecurrenceInfo", global::MySql.Data.MySqlClient.MySqlDbType.String, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "RecurrenceInfo", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("ReminderInfo", global::MySql.Data.MySqlClient.MySqlDbType.String, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "ReminderInfo", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("EventType", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "EventType", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("AssignTo", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "AssignTo", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("FollowUp", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "FollowUp", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("Priority", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Priority", global::System.Data.DataRowVersion.Current, null));
            // Fills the sixteenth placeholder, ChangeUser, with the current user id instead of a
            // row value.
            this._adapter.UpdateCommand.Parameters.Add(this._currentUserParameter);
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("HasFiles", global::MySql.Data.MySqlClient.MySqlDbType.Int16, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "HasFiles", global::System.Data.DataRowVersion.Current, null));
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("EstimatedDays", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "EstimatedDays", global::System.Data.DataRowVersion.Current, null));
            // The WHERE key comes from the Original Id, as in the delete command, so the row is
            // still found after its Id is edited.
            this._adapter.UpdateCommand.Parameters.Add(new global::MySql.Data.MySqlClient.MySqlParameter("Original_Id", global::MySql.Data.MySqlClient.MySqlDbType.Int32, 0, global::System.Data.ParameterDirection.Input, false, ((byte)(0)), ((byte)(0)), "Id", global::System.Data.DataRowVersion.Original, null));

        }

        /// <summary>
        /// Takes the connection string from Db.CurrentDatabase at the moment of first use. A later
        /// change of the current database does not reach a connection that already exists.
        /// </summary>
        private void InitConnection() {
            if ((this._connection == null)) {
                this._connection = new global::MySql.Data.MySqlClient.MySqlConnection(Db.CurrentDatabase.CurrentConnection().ConnectionString);
            }
        }

        /// <summary>
        /// Opens a closed connection and then selects the database by mode. If GlobalVars.IsOffline
        /// is set, it switches to IniFile.DbName plus "_offline" (for a name shop, that gives
        /// shop_offline); otherwise it switches to IniFile.DbName. The switch is skipped when the
        /// connection is already on that database. If no connection has been created yet, the
        /// method does nothing.
        /// </summary>
        private void OpenConnection() {
            if ((this._connection != null)) {
                if ((this._connection.State ==  global::System.Data.ConnectionState.Closed)) {
                    this._connection.Open();
                }
                // Opening the connection here makes the database switch take effect before the
                // command runs. The adapter then finds the connection open and leaves it open, so
                // CloseConnection decides when it closes.
                if (GlobalVars.IsOffline) {
                    if (_connection.Database != (IniFile.DbName + "_offline")) {
                        _connection.ChangeDatabase(IniFile.DbName + "_offline");
                    }
                } else
                    if (_connection.Database != (IniFile.DbName)) {
                        _connection.ChangeDatabase(IniFile.DbName);
                    }
            }
        }

        private void CloseConnection() {
            // A connection that carries the TableAdapterManager's transaction stays open for the
            // other adapters and the commit.
            if ((this._connection != null) && (this._transaction == null)) {
                if ((this._connection.State ==  global::System.Data.ConnectionState.Open)) {
                    this._connection.Close();
                }
            }
        }

        /// <summary>
        /// Builds both select commands on the current connection, each carrying the shared time and
        /// user parameters. Index 1 starts from _baseTasksRemindersQuery, which already contains
        /// its own copy of the base text, so text set on index 0 by UpdateSelectQuery does not
        /// reach the reminder select.
        /// </summary>
        private void InitCommandCollection() {
            this._commandCollection = new global::MySql.Data.MySqlClient.MySqlCommand[2];
            this._commandCollection[0] = new global::MySql.Data.MySqlClient.MySqlCommand();
            this._commandCollection[0].Connection = this.Connection;
            this._commandCollection[0].CommandText = this._baseTasksQuery;
            this._commandCollection[0].CommandType = global::System.Data.CommandType.Text;
            this._commandCollection[0].Parameters.Add(this._dateTimeNowParameter);
            this._commandCollection[0].Parameters.Add(this._currentUserParameter);
            this._commandCollection[1] = new global::MySql.Data.MySqlClient.MySqlCommand();
            this._commandCollection[1].Connection = this.Connection;
            this._commandCollection[1].CommandText = this._baseTasksRemindersQuery;
            this._commandCollection[1].CommandType = global::System.Data.CommandType.Text;
            this._commandCollection[1].Parameters.Add(this._dateTimeNowParameter);
            this._commandCollection[1].Parameters.Add(this._currentUserParameter);
        }

        /// <summary>
        /// Runs at the start of every fill and update, so the shared parameters carry the current
        /// time and the id of SystemSettings.CurrentUser when the command executes, even after the
        /// signed-in user changes.
        /// </summary>
        private void UpdateParameters() {
            this._dateTimeNowParameter.Value = System.DateTime.Now;
            this._currentUserParameter.Value = RalnoRa.Framework.SystemSettings.CurrentUser.Id;
        }

        /// <summary>
        /// Rebuilds the general select as the base text plus the given text. Each TaskResourceId is
        /// prefixed with UserTask because the joined permission table has a column of the same
        /// name. For example, "AND TaskResourceId = 5" becomes "AND UserTask.TaskResourceId = 5"
        /// after the base WHERE clause, so the text should start with a condition joiner. The
        /// change applies to every later Fill until the next call, and a null query throws at
        /// Replace.
        /// </summary>
        public void UpdateSelectQuery(string query) {
            this.CommandCollection[0].CommandText = this._baseTasksQuery + query.Replace("TaskResourceId", "UserTask.TaskResourceId");
         }

        
        /// <summary>
        /// Loads the general select into dataTable and returns the number of rows the adapter
        /// reports as added or refreshed. Parameters are set before the connection opens. The table
        /// is emptied only when ClearBeforeFill is true; otherwise the loaded rows go in alongside
        /// the rows already present.
        /// </summary>
        public virtual int Fill(UserTasksDataSet.TasksDataTable dataTable) {
            this.UpdateParameters();
            this.OpenConnection();
            if ((this.ClearBeforeFill == true)) {
                dataTable.Clear();
            }

            // The select command is reassigned on every fill because Fill and FillReminders share
            // one adapter.
            this.Adapter.SelectCommand = this.CommandCollection[0];
            int returnValue =  this.Adapter.Fill(dataTable);
            this.CloseConnection();
            return returnValue;
        }

        /// <summary>
        /// Follows the same sequence as Fill but runs the reminder select at index 1, which is not
        /// affected by text from UpdateSelectQuery.
        /// </summary>
        public virtual int FillReminders(UserTasksDataSet.TasksDataTable dataTable) {
            this.UpdateParameters();
            this.OpenConnection();
            if ((this.ClearBeforeFill == true)) {
                dataTable.Clear();
            }
            this.Adapter.SelectCommand = this.CommandCollection[1];
            int returnValue = this.Adapter.Fill(dataTable);
            this.CloseConnection();
            return returnValue;
        }

        /// <summary>
        /// Sends each added, changed or deleted row in dataTable through the insert, update or
        /// delete command and returns the number of rows the adapter reports as updated.
        /// UpdateParameters must run first, because the insert and update commands take the user id
        /// from the shared parameter. If an update or delete affects no row, the adapter raises a
        /// concurrency exception.
        /// </summary>
        public virtual int Update(UserTasksDataSet.TasksDataTable dataTable) {
            this.UpdateParameters();
            this.OpenConnection();
            int returnValue = this.Adapter.Update(dataTable);
            this.CloseConnection();
            return returnValue;
        }

        /// <summary>
        /// Works like the table overload but saves only the given rows; the adapter skips any
        /// unchanged rows among them.
        /// </summary>
        public virtual int Update(global::System.Data.DataRow[] dataRows) {
            this.UpdateParameters();
            this.OpenConnection();
            int returnValue = this.Adapter.Update(dataRows);
            this.CloseConnection();
            return returnValue;
        }
    }
}
