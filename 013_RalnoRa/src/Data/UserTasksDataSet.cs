using System;
using System.Data;

namespace RalnoRa.Data
{
    /// <summary>
    /// The typed DataSet of the user tasks (the back office's task list and Gantt planning): the
    /// tasks (table UserTask), the tasks with a reminder for the current user (UserTaskReminders),
    /// the resources the tasks are planned on (UserTaskResources) and the dependencies between
    /// tasks (UserTaskDependencies). The adapters of UserTasksDataSetTableAdapters fill and save
    /// its tables; the views bind to them by these table names.
    /// </summary>
    public class UserTasksDataSet : DataSet
    {
        public UserTasksDataSet()
        {
            DataSetName = "UserTasksDataSet";
            Tasks = new TasksDataTable { TableName = "UserTask" };
            TasksReminders = new TasksDataTable { TableName = "UserTaskReminders" };
            Resources = new ResourcesDataTable { TableName = "UserTaskResources" };
            TaskDependencies = new TaskDependenciesDataTable { TableName = "UserTaskDependencies" };
            Tables.Add(Tasks);
            Tables.Add(TasksReminders);
            Tables.Add(Resources);
            Tables.Add(TaskDependencies);
        }

        public TasksDataTable Tasks { get; }

        public TasksDataTable TasksReminders { get; }

        public ResourcesDataTable Resources { get; }

        public TaskDependenciesDataTable TaskDependencies { get; }

        /// <summary>
        /// Adds the key column: new rows get negative ids until the database gives them theirs.
        /// </summary>
        private static void AddIdColumn(DataTable table)
        {
            DataColumn id = table.Columns.Add("Id", typeof(int));
            id.AutoIncrement = true;
            id.AutoIncrementSeed = -1;
            id.AutoIncrementStep = -1;
            id.AllowDBNull = false;
            table.PrimaryKey = new[] { id };
        }

        /// <summary>
        /// The columns of TasksTableAdapter's query.
        /// </summary>
        public class TasksDataTable : TypedTableBase<TasksRow>
        {
            public TasksDataTable()
            {
                AddIdColumn(this);
                Columns.Add("ResourceId", typeof(int));
                Columns.Add("Subject", typeof(string));
                Columns.Add("Description", typeof(string));
                Columns.Add("StartTime", typeof(DateTime));
                Columns.Add("EndTime", typeof(DateTime));
                Columns.Add("AllDay", typeof(bool)).DefaultValue = false;
                Columns.Add("Label", typeof(int));
                Columns.Add("Location", typeof(string));
                Columns.Add("PercentComplete", typeof(int)).DefaultValue = 0;
                Columns.Add("RecurrenceInfo", typeof(string));
                Columns.Add("ReminderInfo", typeof(string));
                Columns.Add("EventType", typeof(int)).DefaultValue = 0;
                Columns.Add("AssignTo", typeof(int)).DefaultValue = 0;
                Columns.Add("FollowUp", typeof(int)).DefaultValue = 0;
                Columns.Add("Priority", typeof(int)).DefaultValue = 0;
                Columns.Add("CreateUser", typeof(int)).DefaultValue = 0;
                Columns.Add("CreateDate", typeof(DateTime));
                Columns.Add("ChangeUser", typeof(int)).DefaultValue = 0;
                Columns.Add("SyncStamp", typeof(DateTime));
                Columns.Add("HasFiles", typeof(bool)).DefaultValue = false;
                Columns.Add("EstimatedDays", typeof(int)).DefaultValue = 0;
            }

            public TasksRow NewTasksRow()
            {
                return (TasksRow)NewRow();
            }

            public void AddTasksRow(TasksRow row)
            {
                Rows.Add(row);
            }

            public void RemoveTasksRow(TasksRow row)
            {
                Rows.Remove(row);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new TasksRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(TasksRow);
            }
        }

        public class TasksRow : DataRow
        {
            internal TasksRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int Id { get => (int)this["Id"]; set => this["Id"] = value; }
            public int ResourceId { get => (int)this["ResourceId"]; set => this["ResourceId"] = value; }
            public string Subject { get => this["Subject"] as string; set => this["Subject"] = value; }
            public string Description { get => this["Description"] as string; set => this["Description"] = value; }
            public DateTime StartTime { get => (DateTime)this["StartTime"]; set => this["StartTime"] = value; }
            public DateTime EndTime { get => (DateTime)this["EndTime"]; set => this["EndTime"] = value; }
            public bool AllDay { get => (bool)this["AllDay"]; set => this["AllDay"] = value; }
            public int Label { get => (int)this["Label"]; set => this["Label"] = value; }
            public string Location { get => this["Location"] as string; set => this["Location"] = value; }
            public int PercentComplete { get => (int)this["PercentComplete"]; set => this["PercentComplete"] = value; }
            public int AssignTo { get => (int)this["AssignTo"]; set => this["AssignTo"] = value; }
            public int FollowUp { get => (int)this["FollowUp"]; set => this["FollowUp"] = value; }
            public int Priority { get => (int)this["Priority"]; set => this["Priority"] = value; }
            public int CreateUser { get => (int)this["CreateUser"]; set => this["CreateUser"] = value; }
            public DateTime CreateDate { get => (DateTime)this["CreateDate"]; set => this["CreateDate"] = value; }
            public int ChangeUser { get => (int)this["ChangeUser"]; set => this["ChangeUser"] = value; }
            public DateTime SyncStamp { get => (DateTime)this["SyncStamp"]; set => this["SyncStamp"] = value; }
            public bool HasFiles { get => (bool)this["HasFiles"]; set => this["HasFiles"] = value; }
            public int EstimatedDays { get => (int)this["EstimatedDays"]; set => this["EstimatedDays"] = value; }
        }

        /// <summary>
        /// The columns of ResourcesTableAdapter's query; resources nest through ParentId.
        /// </summary>
        public class ResourcesDataTable : TypedTableBase<ResourcesRow>
        {
            public ResourcesDataTable()
            {
                AddIdColumn(this);
                Columns.Add("ParentId", typeof(int)).DefaultValue = 0;
                Columns.Add("Description", typeof(string));
                Columns.Add("DaysPlanned", typeof(int)).DefaultValue = 0;
            }

            public int Count => Rows.Count;

            public ResourcesRow NewResourcesRow()
            {
                return (ResourcesRow)NewRow();
            }

            public void AddResourcesRow(ResourcesRow row)
            {
                Rows.Add(row);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return new ResourcesRow(builder);
            }

            protected override Type GetRowType()
            {
                return typeof(ResourcesRow);
            }
        }

        public class ResourcesRow : DataRow
        {
            internal ResourcesRow(DataRowBuilder builder) : base(builder)
            {
            }

            public int Id { get => (int)this["Id"]; set => this["Id"] = value; }
            public int ParentId { get => (int)this["ParentId"]; set => this["ParentId"] = value; }
        }

        /// <summary>
        /// The columns of TaskDependenciesTableAdapter's query: task Dependent follows task Parent
        /// (Type: how the two are linked).
        /// </summary>
        public class TaskDependenciesDataTable : DataTable
        {
            public TaskDependenciesDataTable()
            {
                AddIdColumn(this);
                Columns.Add("Parent", typeof(int));
                Columns.Add("Dependent", typeof(int));
                Columns.Add("Type", typeof(int)).DefaultValue = 0;
            }
        }
    }
}
