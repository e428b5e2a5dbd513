using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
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
    /// and read back in that order; the CRM screen's customers narrowed by a saved query and a search,
    /// walked by the customer panel's buttons, and its panels handed to the screen in that order.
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
        public void TheCrmScreenListsTheCustomersOfItsQueryAndHandsOverItsPanels()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                var customers = new EntityPresenter();
                Entity beta = customers.CreateNewEntity();
                beta.KeyId = "C2";
                beta.Name = "Beta Lda";
                beta.City = "Braga";
                Assert.True(customers.Save(beta, true));
                Assert.True(new CrmQueryProvider().Save(new CrmQuery { Id = 1, Type = CrmQuery.QueryType.ListView, Description = "So C2", Query = "WHERE KEYID IN ( 'C2' )" }, true));
                var reports = new DynamicReportProvider<DynamicReportData>();
                var report = new DynamicReportData { Name = "Vendas", ReportType = (int)GCReportType.DynamicReport };
                Assert.True(reports.Save(report, true));
                ConfigHelper.Save(new CrmViewConfig { Panels = { new CrmViewPanel { Guid = report.Guid, Caption = "Vendas", PanelType = CrmViewPanelType.DynamicReport, ViewModel = typeof(ReportViewModel), Order = 1 } } }, SecondaryIdMode.Type);
                Services.CrmViewService.Register<CustomerViewModel>(new PanelFactory(guid => new CustomerViewModel(true)));
                Services.CrmViewService.Register<ReportViewModel>(new PanelFactory(guid => guid == null ? null : new ReportViewModel(guid)));
                try
                {
                    var crm = new CrmViewModel();
                    Assert.Equal(new[] { "0", "C1", "C2" }, crm.Customers.Select(x => x.KeyId).OrderBy(x => x));
                    crm.CurrentCustomerQuery = crm.QueryListCustomers.Single(x => x.Description == "So C2");
                    Assert.Equal("C2", Assert.Single(crm.Customers).KeyId);
                    crm.CurrentCustomerQuery = null;
                    crm.SearchFilter("braga");
                    Assert.Equal("C2", Assert.Single(crm.Customers).KeyId);
                    crm.SearchFilter("");
                    crm.CurrentCustomer = crm.Customers[0];
                    crm.Navigate(new CommandParameter("next"));
                    Assert.Same(crm.Customers[1], crm.CurrentCustomer);

                    var screen = new PanelsScreen();
                    var order = new List<Tuple<string, int>>();
                    bool loaded = false;
                    crm.ViewManager = screen;
                    crm.CheckPanelOrder += (s, e) => order.Add(Tuple.Create(e.ViewId, e.Order));
                    crm.ViewsLoaded += (s, e) => loaded = true;
                    crm.OnViewLoaded();
                    Assert.True(loaded);
                    Assert.Equal(new[] { typeof(CustomerViewModel), typeof(ReportViewModel) }, screen.Preloaded.Select(x => x.GetType()));
                    Assert.Equal(Tuple.Create(screen.Preloaded[1].ViewId, 2), Assert.Single(order));

                    // The customer panel follows the CRM's customer, as the screen links it.
                    var customerPanel = (CustomerViewModel)screen.Preloaded[0];
                    crm.LinkTo(customerPanel, "CurrentCustomer", "MasterViewData", true);
                    crm.CurrentCustomer = crm.Customers.Single(x => x.KeyId == "C2");
                    Assert.Equal("Beta Lda", customerPanel.Customer.Name);

                    Assert.Single(crm.CrmViews).Order = 4;
                    crm.SaveViewConfig();
                    Assert.Equal(4, Assert.Single(ConfigHelper.Load<CrmViewConfig>(SecondaryIdMode.Type).Panels).Order);

                    // A panel taken out in the panels dialog is closed on the screen; the default views stay.
                    var closed = new List<string>();
                    crm.ClosePanel += (s, e) => closed.Add(e.ViewId);
                    crm.CrmViewConfig = new CrmViewConfig();
                    crm.UpdateLinkedViews();
                    Assert.Equal(screen.Preloaded[1].ViewId, Assert.Single(closed));
                    Assert.Empty(crm.CrmViews);
                }
                finally
                {
                    Services.CrmViewService.Unregister<CustomerViewModel>();
                    Services.CrmViewService.Unregister<ReportViewModel>();
                }
            }
        }

        /// <summary>A CRM view model factory of the test: the plain view model with no guid, else the guid's.</summary>
        private sealed class PanelFactory : CrmViewModelFactory
        {
            private readonly Func<string, ViewModelBase> _create;

            public PanelFactory(Func<string, ViewModelBase> create)
            {
                _create = create;
            }

            public override ViewModelBase GetNew() => _create(null);

            public override ViewModelBase GetNew(string reportGuid) => _create(reportGuid);
        }

        /// <summary>The CRM screen as its view model sees it: the panels handed to it.</summary>
        private sealed class PanelsScreen : IViewManager
        {
            public List<ViewModelBase> Preloaded { get; } = new List<ViewModelBase>();

            public void PreloadView(ViewModelBase ViewModel, IView view) => Preloaded.Add(ViewModel);

            public void AppendView(ViewModelBase ViewModel, IView view) { }

            public void RegisterView(IView view) { }

            public bool ViewExists(string ViewId) => false;

            public void ShowView(string ViewId, object EntityObject = null) { }

            public IView GetView(string ViewId) => null;

            public void ShowNewView(object EntityObject, IView view) { }

            public void ShowCachedView(string ViewId, object EntityObject = null) { }

            public void ReplaceViewId(string oldViewId, string newViewId) { }

            public List<IView> GetLoadedViews() => new List<IView>();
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
