using RalnoRa.GC.Core.Model;
using static RalnoRa.Framework.Services;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// A stored dashboard opened in the dashboard viewer; with defaultWidgets, a dashboard without
    /// widgets of its own shows the default ones (DefaultWidgetsKeys) the user may use.
    /// </summary>
    public class DefaultGenericDashboardViewModel : GenericDashboardViewModel
    {
        public DefaultGenericDashboardViewModel(DynamicDashboardData dash, bool defaultWidgets) : base(dash)
        {
            if (!defaultWidgets || Dash.Widgets.Count > 0)
                return;
            foreach (string key in DefaultWidgetsKeys)
            {
                var factory = WidgetService.GetService(key);
                if (factory != null && Framework.SystemSettings.CurrentUser.CheckActionPermission("Widget_" + factory.WidgetKeyId))
                    Dash.Widgets.Add(factory.BuildWidget(0, false));
            }
        }

        public override string Title => DashboardData?.Name ?? Dash.Name;
    }
}
