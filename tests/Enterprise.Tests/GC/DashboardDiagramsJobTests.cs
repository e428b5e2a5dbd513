using System;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The dashboard's sales by hour (XYDiagram3D's view model over SalesByHour, as Diagrams makes it): two sales of
    /// item A (10.00) saved through the sales screen are read back from the back office's MariaDB database as one point, the hour they were
    /// closed in, with their summed total.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class DashboardDiagramsJobTests
    {
        [Fact]
        public void TheSalesByHourSumTheSalesOfTheHour()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { AskUpdateConfirmation = true } };
                    IniFile.TerminalConfiguration.DefaultWarehouseId = 1;
                    int firstHour = DateTime.Now.Hour;
                    for (int i = 0; i < 2; i++)
                    {
                        var screen = new SalesDocumentViewModel(EDocumentType.Sales);
                        screen.AccountId = "C1";
                        SalesDocumentDetailManager lines = screen.PresenterRetail.SalesManager.DetailManager;
                        screen.SelectNewDetail();
                        Assert.True(lines.SetItemID("A"), string.Join("\n", dispatcher.Messages));
                        Assert.True(lines.ValidateDetail(true), string.Join("\n", dispatcher.Messages));
                        lines.Commit(true, false, true);
                        bool saved = false;
                        screen.DocumentFinished += (s, e) => saved = true;
                        screen.SaveDocument(new CommandParameter("save"));
                        Assert.True(saved, string.Join("\n", dispatcher.Messages));
                    }
                    int lastHour = DateTime.Now.Hour;

                    var viewModel = new XYDiagram3DViewModel<SalesByHour>(new SalesByHour());

                    ChartPointData point = Assert.Single(viewModel.Values.Cast<ChartPointData>());
                    Assert.Contains(point.Argument, new[] { firstHour.ToString(), lastHour.ToString() });
                    Assert.Equal(20m, point.Value);
                    Assert.Equal(nameof(ChartPointData.Argument), viewModel.ArgDataMember);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
