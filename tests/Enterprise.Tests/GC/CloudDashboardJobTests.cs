using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Widgets;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// A cloud dashboard set up on its screen (CloudDashboardViewModel): a widget of a kind with a
    /// value for its report's parameter kept with the dashboard and read back on another screen;
    /// a widget without its kind refused; a widget deleted.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class CloudDashboardJobTests
    {
        [Fact]
        public void AWidgetIsKeptWithItsDashboardAndDeleted()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    var screen = new CloudDashboardViewModel();
                    screen.NewEntity(null);
                    screen.WidgetNew();
                    screen.WidgetSave(false);
                    Assert.Single(dispatcher.Messages);
                    Assert.Empty(screen.Dashboard.Widgets);

                    screen.SelectedWidgetRecord.WidgetTypeName = "ReportWidgetFactory";
                    screen.SelectedWidgetRecord.ParametersConfig = new Dictionary<string, WidgetReportParameter> { { "From", new WidgetReportParameter { IsFunction = true, Value = "Today" } } };
                    screen.WidgetSave(false);
                    Assert.Null(screen.SelectedWidgetRecord);

                    var other = new CloudDashboardViewModel { Dashboard = ConfigHelper.Load<CloudDashboard>(screen.Dashboard.Id) };
                    CloudWidget widget = other.Widgets.Single();
                    Assert.Equal("ReportWidgetFactory", widget.WidgetTypeName);
                    Assert.Equal("Today", widget.ParametersConfig["From"].Value);

                    other.SelectedWidgetRecord = widget;
                    other.WidgetDelete();
                    Assert.Empty(new CloudDashboardViewModel { Dashboard = ConfigHelper.Load<CloudDashboard>(screen.Dashboard.Id) }.Widgets);
                    Assert.Null(ConfigHelper.Load<CloudWidget>(widget.Id));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
