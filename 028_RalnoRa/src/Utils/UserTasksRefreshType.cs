
namespace RalnoRa.Utils
{
	/// <summary>
	/// Provides information about User Tasks refresh.
	/// </summary>
	/// <seealso cref="UserTasksService.RefreshData(UserTasksRefreshType)" />
	public enum UserTasksRefreshType
	{
		/// <summary>
		/// Specifies no refresh.
		/// </summary>
		NavBar,
		/// <summary>
		/// Specifies to refresh task's table.
		/// </summary>
		TasksTable,
		/// <summary>
		/// Specifies to refresh task's dependencies' table.
		/// </summary>
		DependenciesTable,
		/// <summary>
		/// Specifies to refresh task's resources' table.
		/// </summary>
		ResourcesTable,
		/// <summary>
		/// Specifies to refresh task's table, dependencies' table and resources' table.
		/// </summary>
		AllTables,
		/// <summary>
		/// Specifies to refresh tasks's table and resources' table.
		/// </summary>
		TasksAndResourcesTable,
		/// <summary>
		/// Specifies to refresh the tasks' categories.
		/// </summary>
		Categories,

		// The names the back office's task views (RalnoRa.GC) give the same refreshes.
		RefreshNavBar = NavBar,
		RefreshTasks = TasksTable,
		RefreshDependencies = DependenciesTable,
		RefreshResources = ResourcesTable,
		RefreshAll = AllTables,
		RefreshResourcesAndTasks = TasksAndResourcesTable,
		/// <summary>The gantt's labels (the tasks' categories).</summary>
		RefreshGanttLabels = Categories,
		// Raised by the gantt after it stored a table (DataOperationsManager.OnUpdate).
		Tasks = TasksTable,
		TaskDependencies = DependenciesTable,
		EmployeeTasks = ResourcesTable,
		/// <summary>Tasks stored with the resources' planned days changed.</summary>
		DaysPlanned = TasksAndResourcesTable,

		/// <summary>
		/// Specifies to refresh the tasks' settings.
		/// </summary>
		RefreshConfigurations = 7,
		/// <summary>
		/// A task window stored or deleted its task: the panel shows the tasks again.
		/// </summary>
		UserTasksRestricted = 8,
		/// <summary>
		/// The resources manager changed the resources: the gantt's resources tree shows them again.
		/// </summary>
		ChartGanttTreeList = 9
	}
}
