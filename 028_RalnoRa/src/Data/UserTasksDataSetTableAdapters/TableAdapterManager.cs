/*
 * Coordinates the table adapters for the Resources, TaskDependencies and Tasks tables of a
 * UserTasksDataSet, so that UpdateAll can write every pending change inside a single database
 * transaction. UpdateAll checks that the adapters share one connection, opens it if it is closed,
 * and points each adapter at that connection and transaction. It then sends inserts and updates in
 * the order set by UpdateOrder, and deletes last in reverse table order. Row changes are accepted
 * only after commit; on failure the transaction is rolled back and the dataset is restored either
 * from a backup copy or by marking inserted rows as Added again. In every case the finally block
 * gives each adapter back its earlier connection and its AcceptChangesDuringUpdate setting.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Generic;
using System.Data;

namespace RalnoRa.Data.UserTasksDataSetTableAdapters
{
    /// <summary>
    ///TableAdapterManager is used to coordinate TableAdapters in the dataset to enable Hierarchical Update scenarios
    ///</summary>
    public class TableAdapterManager : Component
    {
        #region Enums with order of updates
        /// <summary>
        /// Chooses whether UpdateAll sends inserts or updates first; deletes come after both in
        /// either case.
        /// </summary>
        public enum UpdateOrderOption
        {
            /// <summary>
            /// The field is never initialized, so this first member is the default order.
            /// </summary>
            InsertUpdateDelete,
            UpdateInsertDelete
        }
        #endregion

        /// <summary>
        /// Read by UpdateAll to choose the order of the insert and update passes.
        /// </summary>
        private UpdateOrderOption _updateOrder;

        #region TableAdapter property declarations

        /// <summary>
        /// Each of the three adapters may be left null; every pass and check in this class skips a
        /// null adapter.
        /// </summary>
        private ResourcesTableAdapter _resourcesTableAdapter;
        private TaskDependenciesTableAdapter _taskDependenciesTableAdapter;
        private TasksTableAdapter _tasksTableAdapter;

        #endregion

        #region TableAdapterManager Optimization Control options
        /// <summary>
        /// When true, UpdateAll copies the whole dataset before writing so a failure can restore it
        /// in full; when false, only inserted rows are reset.
        /// </summary>
        private bool _backupDataSetBeforeUpdate;
        #endregion

        /// <summary>
        /// An explicit connection; when set it takes priority in Connection and makes
        /// MatchTableAdapterConnection accept any adapter.
        /// </summary>
        private IDbConnection _connection;

        #region Constructor

        /// <summary>
        /// Initialize TableAdapterManager.
        /// </summary>
        public TableAdapterManager()
        {
        }
        #endregion

        #region Public Properties


        /// <summary>
        /// The update order. Inserts first is default order.
        /// </summary>
        public UpdateOrderOption UpdateOrder
        {
            get { return _updateOrder; }
            set { _updateOrder = value; }
        }

        /// <summary>
        /// Get/set ResourcesTableAdapter instance.
        /// </summary>
        public ResourcesTableAdapter ResourcesTableAdapter
        {
            get { return _resourcesTableAdapter; }
            set { _resourcesTableAdapter = value; }
        }
        /// <summary>
        /// Get/set TaskDependenciesTableAdapter instance.
        /// </summary>
        public TaskDependenciesTableAdapter TaskDependenciesTableAdapter
        {
            get { return _taskDependenciesTableAdapter; }
            set { _taskDependenciesTableAdapter = value; }
        }
        /// <summary>
        /// Get/set TasksTableAdapter instance.
        /// </summary>
        public TasksTableAdapter TasksTableAdapter
        {
            get { return _tasksTableAdapter; }
            set { _tasksTableAdapter = value; }
        }

        /// <summary>
        /// Get/set the backup update mode.  Clone of the dataset is expensive, but is required for proper restoration of the original dataset.
        /// </summary>
        public bool BackupDataSetBeforeUpdate
        {
            get { return _backupDataSetBeforeUpdate; }
            set { _backupDataSetBeforeUpdate = value; }
        }

        /// <summary>
        /// Get/set the IDBConnection instance.
        /// </summary>
        public IDbConnection Connection
        {
            // Falls back in a fixed order: the explicit connection, then the Resources,
            // TaskDependencies and Tasks adapters' connections, else null. Example: with no
            // explicit connection and only the Tasks adapter set, the Tasks adapter's connection
            // is returned.
            get
            {
                if (_connection != null)
                {
                    return _connection;
                }
                if ((_resourcesTableAdapter != null) &&
                    (_resourcesTableAdapter.Connection != null))
                {
                    return _resourcesTableAdapter.Connection;
                }
                if ((_taskDependenciesTableAdapter != null) &&
                    (_taskDependenciesTableAdapter.Connection != null))
                {
                    return _taskDependenciesTableAdapter.Connection;
                }
                if ((_tasksTableAdapter != null) &&
                    (_tasksTableAdapter.Connection != null))
                {
                    return _tasksTableAdapter.Connection;
                }
                return null;
            }
            set { _connection = value; }
        }

        /// <summary>
        /// Returns - the number of table adapter instances managed by the TableAdapterManager.
        /// </summary>
        public int TableAdapterInstanceCount
        {
            // Counts the non-null adapter fields, so the result is between 0 and 3.
            get
            {
                int count = 0;
                if (_resourcesTableAdapter != null)
                    count++;
                if (_taskDependenciesTableAdapter != null)
                    count++;
                if (_tasksTableAdapter != null)
                    count++;
                return count;
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        ///  Update all updated records...
        /// </summary>       
        private int UpdateUpdatedRows(UserTasksDataSet dataSet, List<System.Data.DataRow> allChangedRows, List<System.Data.DataRow> allAddedRows)
        {
            // Sends rows in ModifiedCurrent state table by table in Resources, TaskDependencies,
            // Tasks order, after dropping any row already sent as an insert in this call. Sent
            // rows go into allChangedRows so AcceptChanges can be called on them after commit, and
            // the result is the sum of the counts the adapters return.
            int result = 0;

            if (this._resourcesTableAdapter != null)
            {
                // Select with no filter and no sort returns every row whose state matches the
                // given DataViewRowState.
                System.Data.DataRow[] updatedRows = dataSet.Resources.Select(null, null, System.Data.DataViewRowState.ModifiedCurrent);
                updatedRows = GetRealUpdatedRows(updatedRows, allAddedRows);
                // A table with no matching rows makes no adapter call and adds nothing to the
                // result.
                if ((updatedRows != null) && (0 < updatedRows.Length))
                {
                    result += this._resourcesTableAdapter.Update(updatedRows);
                    allChangedRows.AddRange(updatedRows);
                }
            }
            if (this._taskDependenciesTableAdapter != null)
            {
                System.Data.DataRow[] updatedRows = dataSet.TaskDependencies.Select(null, null, System.Data.DataViewRowState.ModifiedCurrent);
                updatedRows = GetRealUpdatedRows(updatedRows, allAddedRows);
                if ((updatedRows != null) && (0 < updatedRows.Length))
                {
                    result += this._taskDependenciesTableAdapter.Update(updatedRows);
                    allChangedRows.AddRange(updatedRows);
                }
            }
            if (this._tasksTableAdapter != null)
            {
                System.Data.DataRow[] updatedRows = dataSet.Tasks.Select(null, null, System.Data.DataViewRowState.ModifiedCurrent);
                updatedRows = GetRealUpdatedRows(updatedRows, allAddedRows);
                if ((updatedRows != null) && (0 < updatedRows.Length))
                {
                    result += this._tasksTableAdapter.Update(updatedRows);
                    allChangedRows.AddRange(updatedRows);
                }
            }
            return result;
        }

        /// <summary>
        ///  Insert all added records...
        /// </summary>       
        private int UpdateInsertedRows(UserTasksDataSet dataSet, List<System.Data.DataRow> allAddedRows)
        {
            // Uses the same table order as the update pass. Inserted rows go into allAddedRows,
            // which filters later updates and decides which rows are accepted after commit or
            // re-marked as Added after a failure.
            int result = 0;
            if (this._resourcesTableAdapter != null)
            {
                System.Data.DataRow[] addedRows = dataSet.Resources.Select(null, null, System.Data.DataViewRowState.Added);
                if ((addedRows != null) && (0 < addedRows.Length))
                {
                    result += this._resourcesTableAdapter.Update(addedRows);
                    allAddedRows.AddRange(addedRows);
                }
            }
            if (this._taskDependenciesTableAdapter != null)
            {
                System.Data.DataRow[] addedRows = dataSet.TaskDependencies.Select(null, null, System.Data.DataViewRowState.Added);
                if ((addedRows != null) && (0 < addedRows.Length))
                {
                    result += this._taskDependenciesTableAdapter.Update(addedRows);
                    allAddedRows.AddRange(addedRows);
                }
            }
            if (this._tasksTableAdapter != null)
            {
                System.Data.DataRow[] addedRows = dataSet.Tasks.Select(null, null, System.Data.DataViewRowState.Added);
                if ((addedRows != null) && (0 < addedRows.Length))
                {
                    result += this._tasksTableAdapter.Update(addedRows);
                    allAddedRows.AddRange(addedRows);
                }
            }
            return result;
        }

        /// <summary>
        /// Delete all deleted records...
        /// </summary>     
        private int UpdateDeletedRows(UserTasksDataSet dataSet, List<System.Data.DataRow> allChangedRows)
        {
            // Runs in the reverse table order, Tasks, then TaskDependencies, then Resources, so
            // rows of later tables are deleted before rows of earlier ones.
            int result = 0;
            if (this._tasksTableAdapter != null)
            {
                System.Data.DataRow[] deletedRows = dataSet.Tasks.Select(null, null, System.Data.DataViewRowState.Deleted);
                if ((deletedRows != null) && (0 < deletedRows.Length))
                {
                    result += this._tasksTableAdapter.Update(deletedRows);
                    allChangedRows.AddRange(deletedRows);
                }
            }
            if (this._taskDependenciesTableAdapter != null)
            {
                System.Data.DataRow[] deletedRows = dataSet.TaskDependencies.Select(null, null, System.Data.DataViewRowState.Deleted);
                if ((deletedRows != null) && (0 < deletedRows.Length))
                {
                    result += this._taskDependenciesTableAdapter.Update(deletedRows);
                    allChangedRows.AddRange(deletedRows);
                }
            }
            if (this._resourcesTableAdapter != null)
            {
                System.Data.DataRow[] deletedRows = dataSet.Resources.Select(null, null, System.Data.DataViewRowState.Deleted);
                if ((deletedRows != null) && (0 < deletedRows.Length))
                {
                    result += this._resourcesTableAdapter.Update(deletedRows);
                    allChangedRows.AddRange(deletedRows);
                }
            }
            return result;
        }

        /// <summary>
        /// Remove inserted rows that become updated rows before the insert update. 
        /// For backwards compatibitlity with insert, update, and delete behavior.
        /// </summary>
        private System.Data.DataRow[] GetRealUpdatedRows(System.Data.DataRow[] updatedRows, List<System.Data.DataRow> allAddedRows)
        {
            // Returns the input unchanged when either list is null or empty. Example: updated rows
            // {A, B} with allAddedRows {B} give {A}. Contains scans the list, so the cost grows
            // with the product of the two sizes.
            if (updatedRows == null || updatedRows.Length < 1 ||
                allAddedRows == null || allAddedRows.Count < 1)
            {
                return updatedRows;
            }
            List<System.Data.DataRow> realUpdatedRows = new List<System.Data.DataRow>();
            for (int i = 0; i < updatedRows.Length; i++)
            {
                System.Data.DataRow row = updatedRows[i];
                if(allAddedRows.Contains(row) == false)
                    realUpdatedRows.Add(row);
            }
            return realUpdatedRows.ToArray();
        }
        #endregion

        #region UpdateAll

        /// <summary>
        /// Update all changes to dataset.
        /// </summary>
        public virtual int UpdateAll(UserTasksDataSet dataSet)
        {
            // A null dataset is rejected before any connection is touched.
            if (dataSet == null)
                throw new ArgumentNullException("dataSet");
            // With no pending changes nothing is opened and 0 is returned.
            if (dataSet.HasChanges() == false)
                return 0;

            // Each non-null adapter must pass MatchTableAdapterConnection, which compares its
            // connection string with that of Connection.
            if ((this._resourcesTableAdapter != null) &&
                 (this.MatchTableAdapterConnection(this._resourcesTableAdapter.Connection) == false))
            {
                throw new ArgumentException("All TableAdapters managed by a TableAdapterManager must use the same connection string.");
            }
            if ((this._taskDependenciesTableAdapter != null) &&
                 (this.MatchTableAdapterConnection(this._taskDependenciesTableAdapter.Connection) == false))
            {
                throw new ArgumentException("All TableAdapters managed by a TableAdapterManager must use the same connection string.");
            }
            if ((this._tasksTableAdapter != null) &&
                 (this.MatchTableAdapterConnection(this._tasksTableAdapter.Connection) == false))
            {
                throw new ArgumentException("All TableAdapters managed by a TableAdapterManager must use the same connection string.");
            }

            // Resolved through the Connection getter's fallback order, so it may be an adapter's
            // own connection.
            IDbConnection workConnection = this.Connection;
            if (workConnection == null)
            {
                throw new System.ApplicationException("TableAdapterManager contains no connection information. Set each TableAdapterManager TableAdapter property to a valid TableAdapter instance.");
            }

            // Switch to Open to use transactions.
            bool workConnOpened = false;
            // A broken connection is closed first so the Closed check below reopens it.
            if ((workConnection.State & ConnectionState.Broken) == ConnectionState.Broken)
            {
                workConnection.Close();
            }

            // Only a connection opened here is closed again in finally; one that was already open
            // stays open.
            if (workConnection.State == System.Data.ConnectionState.Closed)
            {
                workConnection.Open();
                workConnOpened = true;
            }

            // Start a transaction
            IDbTransaction workTransaction = workConnection.BeginTransaction();
            if (workTransaction == null)
            {
                throw new System.ApplicationException("The transaction cannot begin. The current data connection does not support transactions or the current state is not allowing the transaction to begin.");
            }

            // allChangedRows gathers updated and deleted rows and allAddedRows gathers inserted
            // ones; neither is accepted until after the commit.
            List<System.Data.DataRow> allChangedRows = new List<System.Data.DataRow>();
            List<System.Data.DataRow> allAddedRows = new List<System.Data.DataRow>();
            List<System.Data.Common.DataAdapter> adaptersWithAcceptChangesDuringUpdate = new List<System.Data.Common.DataAdapter>();
            // Keyed by adapter object, so finally can hand each adapter back the connection it had
            // before this call.
            Dictionary<object, IDbConnection> revertConnections = new Dictionary<object, IDbConnection>();
            int result = 0;
            DataSet backupDataSet = null;
            // Merge into an empty DataSet copies the rows along with their row states, so the
            // backup still holds the pending changes.
            if (this.BackupDataSetBeforeUpdate)
            {
                // Backup the dataset before the update finishes.
                backupDataSet = new DataSet();
                backupDataSet.Merge(dataSet);
            }
            try
            {
                // ---- Prepare for update -----------
                //
                if (this._resourcesTableAdapter != null)
                {
                    // The adapters' Connection and Transaction are cast to the MySql client types,
                    // so workConnection must be a MySqlConnection and the transaction a
                    // MySqlTransaction.
                    revertConnections.Add(this._resourcesTableAdapter, this._resourcesTableAdapter.Connection);
                    this._resourcesTableAdapter.Connection = (MySql.Data.MySqlClient.MySqlConnection)workConnection;
                    this._resourcesTableAdapter.Transaction = (MySql.Data.MySqlClient.MySqlTransaction)workTransaction;
                    // Turning AcceptChangesDuringUpdate off keeps row states as they are during
                    // each Update call, so nothing is accepted before the commit. Only adapters
                    // that had it on are recorded, and finally turns just those back on.
                    if (this._resourcesTableAdapter.Adapter.AcceptChangesDuringUpdate)
                    {
                        this._resourcesTableAdapter.Adapter.AcceptChangesDuringUpdate = false;
                        adaptersWithAcceptChangesDuringUpdate.Add(this._resourcesTableAdapter.Adapter);
                    }
                }
                if (this._taskDependenciesTableAdapter != null)
                {
                    revertConnections.Add(this._taskDependenciesTableAdapter, this._taskDependenciesTableAdapter.Connection);
                    this._taskDependenciesTableAdapter.Connection = (MySql.Data.MySqlClient.MySqlConnection)workConnection;
                    this._taskDependenciesTableAdapter.Transaction = (MySql.Data.MySqlClient.MySqlTransaction)workTransaction;
                    if (this._taskDependenciesTableAdapter.Adapter.AcceptChangesDuringUpdate)
                    {
                        this._taskDependenciesTableAdapter.Adapter.AcceptChangesDuringUpdate = false;
                        adaptersWithAcceptChangesDuringUpdate.Add(this._taskDependenciesTableAdapter.Adapter);
                    }
                }
                if (this._tasksTableAdapter != null)
                {
                    revertConnections.Add(this._tasksTableAdapter, this._tasksTableAdapter.Connection);
                    this._tasksTableAdapter.Connection = (MySql.Data.MySqlClient.MySqlConnection)workConnection;
                    this._tasksTableAdapter.Transaction = (MySql.Data.MySqlClient.MySqlTransaction)workTransaction;
                    if (this._tasksTableAdapter.Adapter.AcceptChangesDuringUpdate)
                    {
                        this._tasksTableAdapter.Adapter.AcceptChangesDuringUpdate = false;
                        adaptersWithAcceptChangesDuringUpdate.Add(this._tasksTableAdapter.Adapter);
                    }
                }
                // 
                //---- Perform updates -----------

                if (this.UpdateOrder == UpdateOrderOption.UpdateInsertDelete)
                {
                    result += this.UpdateUpdatedRows(dataSet, allChangedRows, allAddedRows);
                    result += this.UpdateInsertedRows(dataSet, allAddedRows);
                }
                else
                {
                    result += this.UpdateInsertedRows(dataSet, allAddedRows);
                    result += this.UpdateUpdatedRows(dataSet, allChangedRows, allAddedRows);
                }
                // Deletes always run after inserts and updates, whatever UpdateOrder says.
                result += this.UpdateDeletedRows(dataSet, allChangedRows);

                // 
                //---- Commit updates -----------
                workTransaction.Commit();
                // Accepting only after a successful commit keeps the dataset's row states in line
                // with what the database holds.
                if (0 < allAddedRows.Count)
                {
                    System.Data.DataRow[] rows = new System.Data.DataRow[allAddedRows.Count];
                    allAddedRows.CopyTo(rows);
                    foreach (System.Data.DataRow row in rows)
                    {
                        row.AcceptChanges();
                    }
                }
                if (0 < allChangedRows.Count)
                {
                    System.Data.DataRow[] rows = new System.Data.DataRow[allChangedRows.Count];
                    allChangedRows.CopyTo(rows);
                    foreach (System.Data.DataRow row in rows)
                    {
                        row.AcceptChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                // Rolls back all passes together, so a failure in the delete pass also undoes the
                // inserts and updates.
                workTransaction.Rollback();
                if(this.BackupDataSetBeforeUpdate)
                {
                    Debug.Assert(backupDataSet != null);
                    // Clear then Merge replaces every row with the backup copy, including its
                    // pending state, so the same UpdateAll can be retried.
                    dataSet.Clear();
                    dataSet.Merge(backupDataSet);
                }
                else if (0 < allAddedRows.Count)
                {
                    // Without a backup only inserted rows are reset: AcceptChanges then SetAdded
                    // leaves each row Added with its current values, so a retry inserts it again;
                    // updated and deleted rows keep their pending states.
                    System.Data.DataRow[] rows = new System.Data.DataRow[allAddedRows.Count];
                    allAddedRows.CopyTo(rows);
                    foreach (System.Data.DataRow row in rows)
                    {
                        row.AcceptChanges();
                        row.SetAdded();
                    }
                }
                throw ex;
            }
            finally
            {
                // Runs on success and failure alike, so a connection opened here never stays open.
                if (workConnOpened)
                {
                    workConnection.Close();
                }

                if (this._resourcesTableAdapter != null)
                {
                    // Reads back the connection stored under this adapter before the passes; the
                    // Transaction is cleared so later calls do not use the finished one.
                    this._resourcesTableAdapter.Connection = (MySql.Data.MySqlClient.MySqlConnection)revertConnections[this._resourcesTableAdapter];
                    this._resourcesTableAdapter.Transaction = null;
                }
                if (this._taskDependenciesTableAdapter != null)
                {
                    this._taskDependenciesTableAdapter.Connection = (MySql.Data.MySqlClient.MySqlConnection)revertConnections[this._taskDependenciesTableAdapter];
                    this._taskDependenciesTableAdapter.Transaction = null;
                }
                if (this._tasksTableAdapter != null)
                {
                    this._tasksTableAdapter.Connection = (MySql.Data.MySqlClient.MySqlConnection)revertConnections[this._tasksTableAdapter];
                    this._tasksTableAdapter.Transaction = null;
                }
                // Restores AcceptChangesDuringUpdate to true only on the adapters that had it on
                // before this call.
                if (0 < adaptersWithAcceptChangesDuringUpdate.Count)
                {
                    System.Data.Common.DataAdapter[] adapters = new System.Data.Common.DataAdapter[adaptersWithAcceptChangesDuringUpdate.Count];
                    adaptersWithAcceptChangesDuringUpdate.CopyTo(adapters);
                    foreach (System.Data.Common.DataAdapter adapter in adapters)
                    {
                        adapter.AcceptChangesDuringUpdate = true;
                    }
                }
            }
            return result;
        }
        #endregion

        #region Helper functions

        /// <summary>
        /// Update Order Option
        /// </summary>
        protected virtual void SortSelfReferenceRows(System.Data.DataRow[] rows, System.Data.DataRelation relation, bool childFirst)
        {
            // Sorts the array in place with SelfReferenceComparer, so rows linked through one
            // self-referencing relation are ordered by depth within the same tree.
            Array.Sort(rows, new SelfReferenceComparer(relation, childFirst));
        }

        /// <summary>
        /// Check for Self Referenced rows
        /// </summary>
        private class SelfReferenceComparer : object, System.Collections.Generic.IComparer<System.Data.DataRow>
        {
            #region Private member

            /// <summary>
            /// The relation whose parent links are followed to find each row's root.
            /// </summary>
            private System.Data.DataRelation _relation;
            /// <summary>
            /// -1 when childFirst is set, so deeper rows sort before their ancestors; +1 puts
            /// parents first. It multiplies the depth comparison in Compare.
            /// </summary>
            private int _childFirst;
            #endregion

            #region Public instance constructor
            internal SelfReferenceComparer(System.Data.DataRelation relation, bool childFirst)
            {
                this._relation = relation;
                if (childFirst)
                {
                    this._childFirst = -1;
                }
                else
                {
                    this._childFirst = 1;
                }
            }
            #endregion

            #region IComparer Members

            private System.Data.DataRow GetRoot(System.Data.DataRow row, out int distance)
            {
                // Walks parent links upward with Default row versions, counting steps in distance;
                // traversedRows stops the walk if the links form a cycle. Example: C under B under
                // A gives root A with distance 2.
                Debug.Assert(row != null);
                System.Data.DataRow root = row;
                distance = 0;

                IDictionary<System.Data.DataRow, System.Data.DataRow> traversedRows = new Dictionary<System.Data.DataRow, System.Data.DataRow>();
                traversedRows[row] = row;

                System.Data.DataRow parent = row.GetParentRow(this._relation, System.Data.DataRowVersion.Default);
                while ((parent != null) && (!(traversedRows.ContainsKey(parent))))
                {
                    distance++;
                    root = parent;
                    traversedRows[parent] = parent;
                    parent = parent.GetParentRow(this._relation, System.Data.DataRowVersion.Default);
                }
                // When the current versions show no parent, as with a row whose current link is
                // gone, the walk is redone with Original versions so the row still gets its old
                // depth.
                if (distance == 0)
                {
                    traversedRows.Clear();
                    traversedRows[row] = row;
                    parent = row.GetParentRow(this._relation, System.Data.DataRowVersion.Original);
                    while ((parent != null) && (!(traversedRows.ContainsKey(parent))))
                    {
                        distance++;
                        root = parent;
                        traversedRows[parent] = parent;
                        parent = parent.GetParentRow(this._relation, System.Data.DataRowVersion.Original);
                    }
                }
                return root;
            }

            public int Compare(System.Data.DataRow row1, System.Data.DataRow row2)
            {
                // The same row compares equal, and a null row sorts before any other row.
                if (ReferenceEquals(row1, row2))
                {
                    return 0;
                }
                if (row1 == null)
                {
                    return -1;
                }
                if (row2 == null)
                {
                    return 1;
                }

                int distance1 = 0;
                System.Data.DataRow root1 = this.GetRoot(row1, out distance1);
                int distance2 = 0;
                System.Data.DataRow root2 = this.GetRoot(row2, out distance2);

                // Rows sharing a root are ordered by depth times _childFirst. Example with
                // childFirst true: distances 2 and 1 give 1 times -1, so the deeper row comes
                // first.
                if (ReferenceEquals(root1, root2))
                {
                    return this._childFirst * distance1.CompareTo(distance2);
                }
                else
                {
                    Debug.Assert((root1.Table != null) && (root2.Table != null));
                    // Rows in different trees are ordered by their roots' positions in their
                    // tables; this branch never returns 0.
                    if (root1.Table.Rows.IndexOf(root1) < root2.Table.Rows.IndexOf(root2))
                    {
                        return -1;
                    }
                    else
                    {
                        return 1;
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Check connection
        /// </summary>
        protected virtual bool MatchTableAdapterConnection(IDbConnection inputConnection)
        {
            // With an explicit connection set, every adapter is accepted, because UpdateAll uses
            // that connection for all of them anyway.
            if (this._connection != null)
            {
                return true;
            }
            // A missing connection on either side is not treated as a mismatch.
            if ((this.Connection == null) ||
             (inputConnection == null))
            {
                return true;
            }
            // Ordinal comparison, so connection strings that differ only in case or spacing count
            // as different.
            if (String.Equals(this.Connection.ConnectionString, inputConnection.ConnectionString, StringComparison.Ordinal))
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
