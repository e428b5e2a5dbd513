namespace RalnoRa.Data.UserTasksDataSetTableAdapters {
    using MySql.Data.MySqlClient;

    /// <summary>
    /// Reads and saves the dependencies between tasks (table UserTaskDependencies) of UserTasksDataSet.
    /// </summary>
    public class TaskDependenciesTableAdapter : UserTasksTableAdapterBase {

        public TaskDependenciesTableAdapter()
            : base("UserTaskDependencies", ("Parent", MySqlDbType.Int32), ("Dependent", MySqlDbType.Int32), ("Type", MySqlDbType.Int32)) {
        }

        public virtual int Fill(UserTasksDataSet.TaskDependenciesDataTable dataTable) {
            return FillTable(dataTable);
        }

        public virtual int Update(UserTasksDataSet.TaskDependenciesDataTable dataTable) {
            return UpdateTable(dataTable);
        }
    }
}
