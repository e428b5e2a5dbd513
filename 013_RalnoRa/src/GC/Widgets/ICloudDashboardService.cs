using System.Collections.Generic;

namespace RalnoRa.GC.Widgets
{
	/// <summary>
	/// Service to provide help managing dashboards
	/// </summary>
	public interface ICloudDashboardService
	{
		/// <summary>
		/// Get the cloud dashboard of a user
		/// </summary>
		/// <param name="userId">The id of the user</param>
		/// <returns>The current CloudDashboard</returns>
		CloudDashboard GetCloudDashboard(int userId);

		/// <summary>
		/// Get a cloud dashboard by id
		/// </summary>
		/// <param name="dashboardId">The id of the dashboard</param>
		/// <returns>The cloud dashboard with the given id</returns>
		CloudDashboard GetCloudDashboard(string dashboardId);

		/// <summary>
		/// Get the saved dashboards, both for the user selected and for all other users.
		/// </summary>
		/// <returns>the dashboards list</returns>
		List<CloudDashboard> GetDashboards();

		/// <summary>
		/// Gets a widget with the given id.
		/// </summary>
		/// <param name="id">The identifier of the widget to read.</param>
		/// <returns>The widget with the given id.</returns>
		ICloudWidget GetWidget(string id);
	}
}
