using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DevExpress.Spreadsheet.Functions;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Utils.SpreadSheet;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// A list's grid sent to the Excel report screen (ViewHelper.ShowExcelView, as EntityListViewModel sends it):
    /// refused without the screen's permission; else the screen's view model opens the grid in the sheet once loaded.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ExcelReportJobTests
    {
        [Fact]
        public void AListsGridOpensInTheSpreadsheet()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            var window = new WindowStandIn();
            Services.ViewFactoryService.Register<SpreadSheetViewModel>(new FactoryStandIn(window));
            try
            {
                var grid = new MemoryStream(new byte[] { 1, 2, 3 });
                SystemSettings.CurrentUser = new UserBE { Id = 2, Preferences = new Preferences() };
                new ViewHelper().ShowExcelView(grid);
                Assert.Empty(window.Views);
                Assert.NotEmpty(dispatcher.Messages);

                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                new ViewHelper().ShowExcelView(grid);
                var sheet = (SpreadSheetViewModel)window.Views.Single().ViewModel;
                var opened = new List<Stream>();
                sheet.ImportXLS += opened.Add;
                sheet.CheckXLS();
                sheet.CheckXLS();
                Assert.Same(grid, opened.Single());
            }
            finally
            {
                Services.ViewFactoryService.Unregister<SpreadSheetViewModel>();
                MessageDispatcher.Dispatcher = previous;
            }
        }

        [Fact]
        public void ASheetQueryReturnsATextParameterAsTyped()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (new SalesDatabase(DatabaseType.MySql))
            {
                IFunction dbExecute = new DbExecuteFunction();
                var result = dbExecute.Evaluate(new List<ParameterValue>
                {
                    new ParameterValue { TextValue = "SELECT '@1'" },
                    new ParameterValue { TextValue = @"O'Brien, C:\Docs" }
                }, new EvaluationContext());
                Assert.Equal(@"O'Brien, C:\Docs", result.TextValue);
            }
        }

        private sealed class WindowStandIn : IViewManager
        {
            public readonly List<IView> Views = new List<IView>();

            public void AppendView(ViewModelBase viewModel, IView view) => Views.Add(view);
            public void RegisterView(IView view) => Views.Add(view);
            public bool ViewExists(string viewId) => Views.Any(x => x.ViewId == viewId);
            public void ShowView(string viewId, object entityObject = null) { }
            public IView GetView(string viewId) => Views.First(x => x.ViewId == viewId);
            public void ShowNewView(object entityObject, IView view) { }
            public void PreloadView(ViewModelBase viewModel, IView view) => Views.Add(view);
            public void ShowCachedView(string viewId, object entityObject = null) { }
            public void ReplaceViewId(string oldViewId, string newViewId) { }
            public List<IView> GetLoadedViews() => Views;
        }

        private sealed class FactoryStandIn : ViewFactory
        {
            public FactoryStandIn(IViewManager manager) : base(manager) { }

            public override IView CreateOrAppendView(ViewModelBase viewModel)
            {
                var view = new ViewStandIn(viewModel);
                ViewManager.AppendView(viewModel, view);
                return view;
            }
        }

        private sealed class ViewStandIn : IView
        {
            public ViewStandIn(ViewModelBase viewModel) => ViewModel = viewModel;
            public event EventHandler<ViewClosedEventArgs> ViewClosed;
            public object Ribbon => null;
            public string ViewId => ViewModel.ViewId;
            public void Show() { }
            public void Show(object entity) { }
            public void Close() { }
            public WindowTypes Type => WindowTypes.Report;
            public ViewModelBase ViewModel { get; }
        }
    }
}
