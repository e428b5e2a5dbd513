/*
 * Runs a budget editor: a user control bound to a BudgetViewModel that holds a DevExpress dock
 * layout, a budget grid and a chart. The constructor records the dock layout as default settings
 * and subscribes to view-model events. Through these the view model asks the view to restore a
 * saved grid layout, refresh data, rebuild ribbon menus, open view-management or password dialogs,
 * or return serialized grid layouts; the finalizer removes these subscriptions. On the first
 * Loaded event it snapshots the grid layout, has the view model load its views, then restores the
 * dock layout. SaveSettings writes back the dock layout and the current grid layout, while grid,
 * chart and key handlers forward edits, column focus and shortcuts to the view model.
 */
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.TreeList;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para BudgetView.xaml
    /// </summary>
    public partial class BudgetView : UserControl, IView<BudgetViewModel>, IViewConfig
    {
        private BudgetViewModel _viewModel;
        /// <summary>
        /// Dock layout as it stands right after InitializeComponent, before any saved layout is
        /// applied; LoadSettings falls back to it when asked to restore defaults.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        private TabbedGroup _reportsPanel;
        /// <summary>
        /// Base64 grid layout captured once on Loaded; both GetLayoutSettings and
        /// GetOriginalGridSettings hand back this same value, and it stays null if Loaded has not
        /// run or the snapshot failed.
        /// </summary>
        private string _originalGridSettings = null;

        public BudgetView(BudgetViewModel ViewModel)
        {
            _viewModel = ViewModel;

            InitializeComponent();

            // The layout is saved before DataContext is set and before any restore, so the
            // defaults reflect the layout declared in XAML.
            var stream = new MemoryStream();
            uiLayoutManager.SaveLayoutToStream(stream);

            // Panel names and count are stored with the layout so LoadSettings can reject saved
            // layouts whose panel count no longer matches.
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()),
                uiLayoutManager.GetPanelsName(), uiLayoutManager.GetPanelsCount());

            this.DataContext = _viewModel;

            this.Loaded += View_Loaded;
            _viewModel.UpdateViewRequest += viewModel_UpdateViewRequest;
            _viewModel.RequestGridRefreshData += RequestGridRefreshData;
            _viewModel.MenuChanged += viewModel_MenuChanged;
            _viewModel.GetLayoutSettings += _viewModel_GetLayoutSettings;
            _viewModel.SetGridSettings += _viewModel_SetGridSettings;
            _viewModel.ManageViewsRequest += viewModel_ManageViewsRequest;
            _viewModel.SaveActualViewRequest += viewModel_SaveActualViewRequest;
            _viewModel.GetOriginalGridSettings += _viewModel_GetOriginalGridSettings;
            _viewModel.RequestPasswordSelection += _viewModel_RequestPasswordSelection;
        }

        /// <summary>
        /// Removes the nine view-model handlers attached in the constructor; the Loaded handler
        /// removes itself on first use.
        /// </summary>
        ~BudgetView()
        {
            _viewModel.UpdateViewRequest -= viewModel_UpdateViewRequest;
            _viewModel.RequestGridRefreshData -= RequestGridRefreshData;
            _viewModel.MenuChanged -= viewModel_MenuChanged;
            _viewModel.GetLayoutSettings -= _viewModel_GetLayoutSettings;
            _viewModel.SetGridSettings -= _viewModel_SetGridSettings;
            _viewModel.ManageViewsRequest -= viewModel_ManageViewsRequest;
            _viewModel.SaveActualViewRequest -= viewModel_SaveActualViewRequest;
            _viewModel.GetOriginalGridSettings -= _viewModel_GetOriginalGridSettings;
            _viewModel.RequestPasswordSelection -= _viewModel_RequestPasswordSelection;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, so unhooking keeps
            // this initialization to a single run.
            this.Loaded -= View_Loaded;
            GridBudgetItems.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
            // The grid snapshot is taken before the view model loads its views, so it holds the
            // grid as it is before this method's later calls change it.
            LoadGridSettings();
            _viewModel.LoadViews();
            _viewModel.OnViewLoaded();
            // The dock layout is restored last, after the view model has its views and has been
            // told the view is loaded.
            LoadSettings(LoadSettingsMode.All);
        }

        private void LoadGridSettings()
        {
            try
            {
                var stream = new MemoryStream();
                GridBudgetItems.SaveLayoutToStream(stream);
                // If saving the layout throws, the error is logged and _originalGridSettings keeps
                // its previous value.
                _originalGridSettings = Convert.ToBase64String(stream.ToArray());
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        #region IView<BudgetViewModel> Members

        public BudgetViewModel ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon { get { return MainRibbon; } }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public void Show()
        {
        }

        public void Show(object Entity)
        {
        }

        public void Close()
        {
            // Walks ContentPresenter then DocumentPanel up the parent chain; if either link is
            // missing or anything throws, the panel is left as is and closing still continues.
            try
            {
                var container = this.Parent as ContentPresenter;
                if (container != null)
                {
                    var panel = container.Parent as DocumentPanel;
                    if (panel != null)
                    {
                        panel.Closed = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            // The view model is notified before ViewClosed is raised, so subscribers see a view
            // model that has already handled its own close.
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                var args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        public RalnoRa.Utils.WindowTypes Type { get { return RalnoRa.Utils.WindowTypes.Entity; } }
        ViewModelBase IView.ViewModel { get { return _viewModel; } }

        public IView Iview { get { return this; } }
        public object RootGroup { get { return uiRootGroup; } }

        public EntityModelSettings DefaultSettings { get { return _defaultSettings; } }

        public object ExtraFieldsPanel
        {
            get
            {
                return uiLayoutManager.GetItem(RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName);
            }
        }

        public bool AllowIncludeReports
        {
            get { return true; }
        }

        public object DockLayoutManager { get { return uiLayoutManager; } }
        public ViewModelBase ViewModelBase
        {
            get
            {
                return _viewModel;
            }
        }

        public void SaveSettings()
        {
            try
            {
                var stream = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(stream);

                // The dock layout goes first, through the shared helper, together with the view
                // model.
                RalnoRa.GC.Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(stream.ToArray()));

                // Limpiar el estado de ordenación antes de guardar
                try
                {
                    // Sorting is cleared on every column that is not grouped, so the stored grid
                    // layout carries no sort order except on grouped columns, which keep theirs. A
                    // failure here is ignored so the grid layout is still saved.
                    GridBudgetItems.BeginDataUpdate();
                    foreach (GridColumn column in GridBudgetItems.Columns)
                    {
                        if (column.SortOrder != DevExpress.Data.ColumnSortOrder.None && !column.IsGrouped)
                        {
                            column.SortOrder = DevExpress.Data.ColumnSortOrder.None;
                        }
                    }
                    GridBudgetItems.EndDataUpdate();
                }
                catch
                { }

                var gridStream = new MemoryStream();
                GridBudgetItems.SaveLayoutToStream(gridStream);
                var gridSettings = Convert.ToBase64String(gridStream.ToArray());

                // With no applied view, the grid layout is serialized but stored nowhere.
                if (!string.IsNullOrEmpty(_viewModel.AppliedView))
                {
                    // View id "0" is the default view, which is kept per user under the key ViewId
                    // + ".DefaultView" rather than in the filter-and-view store.
                    if (_viewModel.AppliedView.Equals("0"))
                    {
                        var layoutview = _viewModel.Views.SingleOrDefault(v => v.ViewID.Equals("0"));
                        if (layoutview != null)
                        {
                            layoutview.LayoutSettings = gridSettings;
                            ConfigHelper.Save(_viewModel.ViewId + ".DefaultView", layoutview, SecondaryIdMode.User);
                        }
                    }
                    else
                    {
                        // Any other view is a stored record whose FilterAndViewData is JSON of a
                        // LayoutView. Only its LayoutSettings are replaced before reserializing.
                        // If deserialization yields null, the record is saved with its data
                        // unchanged.
                        var presenter = new FilterAndViewSettingsPresenter();
                        var filterAndView = presenter.Get(_viewModel.AppliedView);
                        RalnoRa.GC.Core.Model.LayoutView layoutView;
                        if (filterAndView != null)
                        {
                            layoutView = JsonConvert.DeserializeObject<RalnoRa.GC.Core.Model.LayoutView>(filterAndView.FilterAndViewData);
                            if (layoutView != null)
                            {
                                layoutView.LayoutSettings = gridSettings;
                                filterAndView.FilterAndViewData = JsonConvert.SerializeObject(layoutView);
                            }

                            presenter.Save(filterAndView, false);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                // The shared helper restores first, then the layout chosen below is applied on top
                // of it.
                RalnoRa.GC.Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, _defaultSettings);

                EntityModelSettings modelSettings;
                if (loadMode == LoadSettingsMode.RestoreDefault)
                {
                    modelSettings = _defaultSettings;
                }
                else
                {
                    modelSettings = EntityModelSettings.Load(_viewModel);
                }

                // A stored layout is applied only when its panel count equals the current count.
                // For example, settings saved with 4 panels are ignored if the layout now has 5.
                if (modelSettings != null && modelSettings.PanelsCount == uiLayoutManager.GetPanelsCount())
                {
                    // Restoring defaults skips the CanRestoreLayout check, because the default
                    // layout was taken from this same control.
                    if (RalnoRa.GC.Utils.Utils.CanRestoreLayout(uiLayoutManager, modelSettings) || loadMode == LoadSettingsMode.RestoreDefault)
                    {
                        var ms = new MemoryStream(Convert.FromBase64String(modelSettings.LayoutManagerString));
                        ms.Seek(0, SeekOrigin.Begin);
                        uiLayoutManager.RestoreLayoutFromStream(ms);
                    }
                }

                if (_reportsPanel != null)
                {
                    // After a layout load, the reports panel is emptied whenever it has been set.
                    _reportsPanel.Items.Clear();
                }
            }
            catch (Exception ex)
            {
                // Errors are printed to the console only, and the layout stays in whatever state
                // it reached.
                System.Console.WriteLine(ex);
            }
        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        #endregion IView<BudgetViewModel> Members

        public bool UseViewId
        {
            get
            {
                return false;
            }
        }

        private void viewModel_UpdateViewRequest(object sender, EventArgs e)
        {
            // If AppliedView is null, no view matches and nothing is restored. SingleOrDefault
            // throws if two views share the applied id.
            RalnoRa.GC.Core.Model.LayoutView layoutview = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));
            if (layoutview != null)
            {
                GetLayoutSettings(layoutview);
            }
        }

        /// <summary>
        /// First replaces the grid layout with the view's base64 LayoutSettings, then syncs column
        /// visibility. The default view "0" resets visibility from the view model's column list,
        /// while other views must have a Details entry keyed by the entity's full type name, or the
        /// indexer throws.
        /// </summary>
        private void GetLayoutSettings(RalnoRa.GC.Core.Model.LayoutView lv)
        {
            var ms = new MemoryStream(Convert.FromBase64String(lv.LayoutSettings));
            GridBudgetItems.RestoreLayoutFromStream(ms);
            if (lv.ViewID.Equals("0"))
            {
                RalnoRa.Framework.Column.UpdateDefaultVisility(_viewModel.ModelColumns, new List<Framework.Column>(_viewModel.ColumnList));
            }
            else
            {
                RalnoRa.Framework.Column.UpdateVisility(_viewModel.ModelColumns, lv.Details[_viewModel.EntityBase.FullName].VisibleColumns, false);
            }
            if (_viewModel.BindingDetailDescriptor != null)
            {
                // Detail grids whose type name has no entry in Details keep their current columns
                // and filter.
                foreach (GridDetailDescriptor detailView in _viewModel.BindingDetailDescriptor)
                {
                    if (lv.Details.ContainsKey(detailView.ModelType.FullName))
                    {
                        var detailLayoutView = lv.Details[detailView.ModelType.FullName];
                        Framework.Column.UpdateVisility(detailView.Columns, detailLayoutView.VisibleColumns, false);
                        detailView.AppliedFilter = detailLayoutView.AppliedFilter;
                    }
                }
            }
        }

        private void RequestGridRefreshData(object sender, RequestEventArgsViewModel e)
        {
            GridBudgetItems.RefreshData();
        }

        private void viewModel_MenuChanged(object sender, ReportMenuChangedEventArgs e)
        {
            if (e.ChangedMenu != null)
            {
                RalnoRa.GC.Utils.RibbonBuilder.Refresh(MainRibbon, e.ChangedMenu, new Tuple<string, string>(_viewModel.ViewId, _viewModel.GetType().GetClassDisplayName(false)));
            }
        }

        private string _viewModel_GetLayoutSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }

        private void _viewModel_SetGridSettings(object sender, EventArgs e)
        {
            var stream = new MemoryStream();
            GridBudgetItems.SaveLayoutToStream(stream);
            // Pushes the grid's current layout into the view model, unlike the two handlers that
            // return the snapshot taken on Loaded.
            _viewModel.GridSettings = Convert.ToBase64String(stream.ToArray());
        }

        private void viewModel_ManageViewsRequest(object sender, EventArgs e)
        {
            // The key EntityBase.Name + ".InitialView" is the same one SaveActualView receives
            // below. ShowDialog blocks until the window closes.
            ViewManagerView wnd = new ViewManagerView(_viewModel, _viewModel, _viewModel.EntityBase, _viewModel.EntityBase.Name + ".InitialView");

            wnd.ShowDialog();
        }

        private void viewModel_SaveActualViewRequest(object sender, EventArgs e)
        {
            // The grid itself is passed, so the dialog can read the current layout directly.
            SaveActualView wnd = new SaveActualView(_viewModel, _viewModel.EntityBase, GridBudgetItems, _viewModel.EntityBase.Name + ".InitialView");

            wnd.ShowDialog();
        }

        private string _viewModel_GetOriginalGridSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }

        private void _viewModel_RequestPasswordSelection(object sender, PasswordSelectionEventArgs e)
        {
            try
            {
                PasswordSelectionView view = new PasswordSelectionView(new PasswordSelectionViewModel(e));

                // Handled becomes true only when the dialog returns true; false or null leaves it
                // as it was.
                if (view.ShowDialog().GetValueOrDefault())
                {
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                // An exception while building or showing the dialog marks the request unhandled
                // and logs the error.
                e.Handled = false;
                Log.Write(ex);
            }
        }

        private void btNew_KeyDown(object sender, KeyEventArgs e)
        {
            // The Enter key pressed on the button creates a new budget with the "save" parameter.
            if (e.Key != Key.Enter)
            {
                return;
            }
            _viewModel.CreateNewBudget(new CommandParameter("save"));
        }

        private void TableView_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            // Any edit marks the budget as changed. A negative decimal, for example -50, also
            // calls switchBalanceType, while a value of 0 does not.
            _viewModel.HasChanges = true;

            if (e.Value != null && e.Value.GetType() == typeof(decimal) &&
                (decimal)e.Value < 0)
            {
                _viewModel.switchBalanceType();
            }
            // Only this grid overload asks the view model to refresh the chart; the tree-list
            // overload below does not.
            _viewModel.RaisePropertyChart();

        }

        private void LeftButtonClick(object sender, RoutedEventArgs e)
        {
            _viewModel.PreviousBudget();
        }

        private void RightButtonClick(object sender, RoutedEventArgs e)
        {
            _viewModel.NextBudget();
        }

        private void GridBudgetItems_CurrentColumnChanged(object sender, DevExpress.Xpf.Grid.CurrentColumnChangedEventArgs e)
        {
            // A null new column, such as when focus leaves all columns, leaves the selection and
            // month summary unchanged.
            if (e.NewColumn != null)
            {
                _viewModel.SelectedColumnIndex = e.NewColumn.VisibleIndex;
                _viewModel.SelectedColumnProperty = e.NewColumn.FieldName;
                _viewModel.UpdateSummaryMonthData();
            }

        }

        /// <summary>
        /// Overload for tree-list cell edits with the same change and sign handling as the grid
        /// version, but without the chart refresh.
        /// </summary>
        private void TableView_CellValueChanged(object sender, TreeListCellValueChangedEventArgs e)
        {
            _viewModel.HasChanges = true;

            if (e.Value != null && e.Value.GetType() == typeof(decimal) &&
                (decimal)e.Value < 0)
            {
                _viewModel.switchBalanceType();
            }
        }

        private void chart_MouseDown(object sender, MouseButtonEventArgs e)
        {
            SeriesPoint point = chart.CalcHitInfo(e.GetPosition(chart)).SeriesPoint;
            if (point != null)
            {
                DateTime argument = (DateTime)point.DateTimeArgument;
                // Maps the clicked point's month to an odd grid column: January gives 1, March
                // gives 5 and December gives 23.
                int columnIndex = (int)(argument.Month * 2 - 1);

                // The grid is focused before its current column is set, so the selected month
                // column becomes the active cell.
                GridBudgetItems.Focus();
                GridBudgetItems.CurrentColumn = GridBudgetItems.Columns[columnIndex];
            }



        }

        private void TreeListView_KeyDown(object sender, KeyEventArgs e)
        {
            // The current column is cast to GridColumn, so this handler relies on the grid's
            // columns being GridColumn instances.
            var column = (GridColumn)GridBudgetItems.CurrentColumn;

            // Only integer columns react. C switches the balance type when the cell holds 1, D
            // when it holds 2, and other keys or values do nothing.
            if (column.FieldType == typeof(int))
            {

                if (e.Key == Key.C || e.Key == Key.D)
                {
                    if (e.Key == Key.C && (int)GridBudgetItems.CurrentCellValue == 1)
                    {
                        _viewModel.switchBalanceType();
                    }
                    else if (e.Key == Key.D && (int)GridBudgetItems.CurrentCellValue == 2)
                    {
                        _viewModel.switchBalanceType();
                    }
                }
                
            }
            
        }

    }
}
