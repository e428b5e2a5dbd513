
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
		Categories
	}
}
