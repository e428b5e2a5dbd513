namespace RalnoRa.Data.UserTasksDataSetTableAdapters {
    using MySql.Data.MySqlClient;

    /// <summary>
    /// Reads and saves the task resources (table UserTaskResources) of UserTasksDataSet.
    /// </summary>
    public class ResourcesTableAdapter : UserTasksTableAdapterBase {

        public ResourcesTableAdapter()
            : base("UserTaskResources", ("ParentId", MySqlDbType.Int32), ("Description", MySqlDbType.String), ("DaysPlanned", MySqlDbType.Int32)) {
        }

        public virtual int Fill(UserTasksDataSet.ResourcesDataTable dataTable) {
            return FillTable(dataTable);
        }

        public virtual int Update(UserTasksDataSet.ResourcesDataTable dataTable) {
            return UpdateTable(dataTable);
        }
    }
}
