using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Factories;

namespace RalnoRa.GC.Widgets
{
    /// <summary>
    /// The back office's cloud dashboards (Services.CloudDashboardService): the dashboards and widgets the cloud
    /// dashboard screen keeps through ConfigHelper (CloudDashboard and CloudWidget, each under its id). The widget kinds
    /// are the dashboard's report and chart widgets: RegisterCloudWidgets gives each report the main window registered
    /// as a widget a cloud widget kind (Services.CloudWidgetService).
    /// </summary>
    public class CloudDashboardService : ICloudDashboardService
    {
        /// <summary>The user's own dashboard, else the one for everyone (owner 0), else none.</summary>
        public CloudDashboard GetCloudDashboard(int userId)
        {
            List<CloudDashboard> dashboards = GetDashboards();
            return dashboards.FirstOrDefault(x => x.OwnerId == userId) ?? dashboards.FirstOrDefault(x => x.OwnerId == 0);
        }

        public CloudDashboard GetCloudDashboard(string dashboardId)
        {
            return string.IsNullOrEmpty(dashboardId) ? null : ConfigHelper.Load<CloudDashboard>(dashboardId);
        }

        public List<CloudDashboard> GetDashboards()
        {
            return (ConfigHelper.GetAll<CloudDashboard>() ?? new List<CloudDashboard>()).Where(x => x != null).ToList();
        }

        public ICloudWidget GetWidget(string id)
        {
            return string.IsNullOrEmpty(id) ? null : ConfigHelper.Load<CloudWidget>(id);
        }

        /// <summary>
        /// Each report of the dashboard's widgets (ReportWidgetFactory and ChartReportWidgetFactory registered in
        /// Services.WidgetService) becomes a cloud widget kind, keyed by the report's type; run after the widgets are
        /// registered.
        /// </summary>
        public static void RegisterCloudWidgets()
        {
            foreach (string key in Services.WidgetService.GetServiceKeys())
            {
                Type factoryType = Services.WidgetService.GetService(key)?.GetType();
                if (factoryType == null || !factoryType.IsGenericType)
                    continue;
                Type definition = factoryType.GetGenericTypeDefinition();
                if (definition != typeof(ReportWidgetFactory<>) && definition != typeof(ChartReportWidgetFactory<>))
                    continue;

                Type reportType = factoryType.GetGenericArguments()[0];
                Services.CloudWidgetService.ServiceProviders[reportType] = new ReportCloudWidgetFactory(reportType);
            }
        }
    }
}
