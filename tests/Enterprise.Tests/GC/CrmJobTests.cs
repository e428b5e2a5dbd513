using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The CRM tab of the ribbon: a history entry written on its screen (CrmEditViewModel), refused
    /// while it lacks its note; the CRM screen's panels chosen and ordered (CrmViewConfigViewModel)
    /// and read back in that order.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class CrmJobTests
    {
        [Fact]
        public void ACrmEntryIsWrittenOnItsScreenOnceItHasItsNote()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    var screen = new CrmEditViewModel();
                    screen.Record.CustomerKeyId = "C1";
                    screen.Record.CustomerName = "Cliente um";
                    screen.Record.StateId = 1;
                    screen.SaveEntity(new CommandParameter("save"));
                    Assert.Empty(new CrmProvider().GetAllCustomerHistoryTasks("C1"));

                    screen.Record.Obs = "Pediu proposta";
                    screen.SaveEntity(new CommandParameter("save"));
                    Assert.Equal("Pediu proposta", Assert.Single(new CrmProvider().GetAllCustomerHistoryTasks("C1")).Obs);
                    Assert.False(screen.IsNew);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        [Fact]
        public void TheCrmPanelsAreKeptInTheirChosenOrder()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                var reports = new DynamicReportProvider<DynamicReportData>();
                Assert.True(reports.Save(new DynamicReportData { Name = "Vendas", ReportType = (int)GCReportType.DynamicReport }, true));
                Assert.True(reports.Save(new DynamicReportData { Name = "Compras", ReportType = (int)GCReportType.DynamicChart }, true));

                var config = new CrmViewConfigViewModel();
                foreach (var panel in config.AvailablePanels.ToList())
                {
                    config.SelectedAvailableNode = panel;
                    config.MoveToVisiblePanels();
                }
                config.SelectedVisibleNode = config.VisiblePanels.Single(x => x.Caption == "Compras");
                config.MoveOrderUp();
                Assert.True(config.Save());

                var reopened = new CrmViewConfigViewModel();
                Assert.Equal(new[] { "Compras", "Vendas" }, reopened.VisiblePanels.Select(x => x.Caption));
                Assert.Empty(reopened.AvailablePanels);
                Assert.Equal(1, ConfigHelper.Load<int>("CrmViewConfigChanged", SecondaryIdMode.Type));
            }
        }
    }
}
