using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's main window as the program makes it (MainWindowViewModel on the window's
    /// view manager): a ribbon command opens the new-supplier screen through ShowUncachedView, the
    /// factory the program registers for the screen's view model builds its view on the window,
    /// and the view is shown.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class MainWindowJobTests
    {
        [Fact]
        public void ARibbonCommandOpensItsScreenOnTheWindow()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                var window = new WindowStandIn();
                var main = new MainWindowViewModel(window, new RalnoRa.ViewModel.SchedulerViewModel(), new RalnoRa.ViewModel.UserTasksViewModel());
                Services.ViewFactoryService.Register<CustomerViewModel>(new FactoryStandIn(window));
                try
                {
                    Assert.Same(main.Menu, MainWindowViewModel.GetMainMenuDelegate());
                    main.ShowUncachedView(new CommandParameter(typeof(CustomerViewModel)) { CommandId = "NewSupplier", ExtraData = 1 });
                    IView shown = Assert.Single(window.Shown);
                    Assert.IsType<CustomerViewModel>(shown.ViewModel);
                    Assert.True(window.ViewExists(shown.ViewId));
                }
                finally
                {
                    Services.ViewFactoryService.Unregister<CustomerViewModel>();
                    MainWindowViewModel.GetMainMenuDelegate = null;
                }
            }
        }

        [Fact]
        public void TheUsersDynamicReportIsOnTheRibbonAndOpensOnTheReportScreen()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, GroupId = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                var reports = new DynamicReportProvider<DynamicReportData>();
                var mine = new DynamicReportData { Name = "Vendas do dia", ReportType = (int)GCReportType.DynamicReport, PermissionType = 1, UserId = 1, Query = new ReportQuery { Sql = "select 1 as Total" } };
                Assert.True(new RalnoRa.Presenter.DynamicReportPresenter().Save(mine, true));
                Assert.True(reports.Save(new DynamicReportData { Name = "De outro", ReportType = (int)GCReportType.DynamicReport, PermissionType = 1, UserId = 2, Query = new ReportQuery { Sql = "select 2 as Total" } }, true));
                var window = new WindowStandIn();
                var main = new MainWindowViewModel(window, new RalnoRa.ViewModel.SchedulerViewModel(), new RalnoRa.ViewModel.UserTasksViewModel());
                Services.ViewFactoryService.Register<ReportViewModel>(new FactoryStandIn(window));
                try
                {
                    main.BuildDynamicReportsMenus();
                    MenuButton button = Assert.Single(main.DynamicReportsGroup.Items.OfType<MenuButton>());
                    Assert.Equal("Vendas do dia", button.Caption);

                    CommandBroker.Command(button.CommandID).Execute(button.CommandParameter);
                    var report = Assert.IsType<ReportViewModel>(Assert.Single(window.Shown).ViewModel);
                    Assert.Contains("Vendas do dia", report.Title);
                }
                finally
                {
                    Services.ViewFactoryService.Unregister<ReportViewModel>();
                    MainWindowViewModel.GetMainMenuDelegate = null;
                }
            }
        }

        [Fact]
        public void ADashboardMarkedForTheRibbonOpensInTheDashboardViewer()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, GroupId = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                var dashboards = new RalnoRa.Presenter.DynamicDashboardPresenter();
                var sales = new RalnoRa.GC.Core.Model.DynamicDashboardData { Name = "Vendas", AddToRibbon = true };
                Assert.True(dashboards.Save(sales, true));
                Assert.True(dashboards.Save(new RalnoRa.GC.Core.Model.DynamicDashboardData { Name = "Fora da barra" }, true));
                var window = new WindowStandIn();
                var main = new MainWindowViewModel(window, new RalnoRa.ViewModel.SchedulerViewModel(), new RalnoRa.ViewModel.UserTasksViewModel());
                Services.ViewFactoryService.Register<DefaultGenericDashboardViewModel>(new FactoryStandIn(window));
                try
                {
                    main.BuildDynamicDashboard();
                    var buttons = main.DynamicDashboardGroup.Items.OfType<MenuButton>().ToList();
                    Assert.Equal(new[] { "DynamicDashboardConfig", "dynamicDashboard_" + sales.Guid }, buttons.Select(x => x.Key));

                    CommandBroker.Command(buttons[1].CommandID).Execute(buttons[1].CommandParameter);
                    var viewer = Assert.IsType<DefaultGenericDashboardViewModel>(Assert.Single(window.Shown).ViewModel);
                    Assert.Equal("Vendas", viewer.Title);
                }
                finally
                {
                    Services.ViewFactoryService.Unregister<DefaultGenericDashboardViewModel>();
                    MainWindowViewModel.GetMainMenuDelegate = null;
                }
            }
        }

        private sealed class WindowStandIn : IViewManager
        {
            public readonly List<IView> Shown = new List<IView>();
            private readonly Dictionary<string, IView> _views = new Dictionary<string, IView>();

            public void AppendView(ViewModelBase viewModel, IView view) => _views[view.ViewId] = view;
            public void RegisterView(IView view) => _views[view.ViewId] = view;
            public bool ViewExists(string viewId) => _views.ContainsKey(viewId);
            public void ShowView(string viewId, object entityObject = null) => Shown.Add(_views[viewId]);
            public IView GetView(string viewId) => _views[viewId];
            public void ShowNewView(object entityObject, IView view) => Shown.Add(view);
            public void PreloadView(ViewModelBase viewModel, IView view) => RegisterView(view);
            public void ShowCachedView(string viewId, object entityObject = null) => ShowView(viewId, entityObject);
            public void ReplaceViewId(string oldViewId, string newViewId) { }
            public List<IView> GetLoadedViews() => new List<IView>(_views.Values);
        }

        private sealed class FactoryStandIn : ViewFactory
        {
            public FactoryStandIn(IViewManager manager) : base(manager) { }

            public override IView CreateOrAppendView(ViewModelBase viewModel)
            {
                var view = new ViewStandIn(viewModel, (WindowStandIn)ViewManager);
                ViewManager.AppendView(viewModel, view);
                return view;
            }
        }

        private sealed class ViewStandIn : IView
        {
            private readonly WindowStandIn _window;

            public ViewStandIn(ViewModelBase viewModel, WindowStandIn window)
            {
                ViewModel = viewModel;
                _window = window;
            }

            public event EventHandler<ViewClosedEventArgs> ViewClosed;
            public object Ribbon => null;
            public string ViewId => ViewModel.ViewId;
            public void Show() => _window.ShowNewView(null, this);
            public void Show(object entity) => _window.ShowNewView(entity, this);
            public void Close() { }
            public WindowTypes Type => WindowTypes.Entity;
            public ViewModelBase ViewModel { get; }
        }
    }
}
