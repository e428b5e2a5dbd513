/*
 * Builds document panels that host dashboards, returning null when there is nothing to show. One
 * overload accepts only the string "true" and hosts the standard dashboard. The other loads a
 * stored dynamic dashboard by Guid. Each result is named "Dashboard" and tagged with its source,
 * the flag text or the dashboard's Guid.
 */
using DevExpress.Xpf.Docking;
using System;
using RalnoRa.Data;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views.CustomControls
{
    public static class DashBoard
    {
        public static DocumentPanel Selector(String dashboardPanel)
        {
            DocumentPanel ShowDashboardPanelResult = null;

            // Any value other than exactly "true", including null, yields no panel.
            if (dashboardPanel == "true")
            {
                CustomDocumentPanel itemDashboard = new("Dashboard");
                itemDashboard.Content = new DashboardView(new DashboardViewModel());
                ShowDashboardPanelResult = itemDashboard;
            }

            if (ShowDashboardPanelResult != null)
            {
                ShowDashboardPanelResult.Tag = dashboardPanel;
            }

            return ShowDashboardPanelResult;
        }

        public static DocumentPanel Selector(Guid guid)
        {
            DocumentPanel ShowDynamicDashboardPanelResult = null;

            // Returns no panel when the provider finds no dashboard for this Guid.
            DynamicDashboardData dynamicDashboard = new DynamicDashboardProvider<DynamicDashboardData>().Get(guid);

            if (dynamicDashboard != null)
            {
                DynamicDashboardViewerView dynamicDashboardViewerView = new(new DefaultGenericDashboardViewModel(dynamicDashboard, false));

                CustomDocumentPanel itemDocModuleView = new("Dashboard");
                itemDocModuleView.Content = dynamicDashboardViewerView;
                ShowDynamicDashboardPanelResult = itemDocModuleView;
            }

            if (ShowDynamicDashboardPanelResult != null && dynamicDashboard != null)
            {
                ShowDynamicDashboardPanelResult.Tag = dynamicDashboard.Guid.ToString();
            }

            return ShowDynamicDashboardPanelResult;
        }
    }
}
