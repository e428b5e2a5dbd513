/*
 * Hosts a master-detail grid of businesses and their documents, with tri-state selection
 * checkboxes and saved grid layouts. The view model talks to the view through events: some ask for
 * or push grid layout strings, some open view and filter dialogs, and
 * RequestExecuteCommandParameter runs named actions. Checking a business row cascades to its
 * documents, and a document change rolls up into its business row's state. Each of those changes
 * then rolls up into the grid header through VerifyMainGridHeader. The layout captured once on
 * load serves as the original settings, and on Close the current layout is persisted in the
 * background.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors.Validation;
using System.IO;
using System.ComponentModel;
using Newtonsoft.Json;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.GC.Widgets;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Core.Presenter;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for B2BConsoleView.xaml
    /// </summary>
    public partial class B2BConsoleView : UserControl, IView<B2BConsoleViewModel>
    {
        #region -= Members =-

        /// <summary>
        /// View model passed to the constructor; it becomes the DataContext and the source of every
        /// event this view handles, and the finalizer sets it to null after detaching.
        /// </summary>
        private B2BConsoleViewModel _viewModel;

        /// <summary>
        /// Base64 grid layout captured once in ViewLoaded, after the view model has loaded its
        /// views and before the column tweaks are applied; both layout getter events return this
        /// same string.
        /// </summary>
        private string _originalGridSettings;
        /// <summary>
        /// Set by VerifyMainGridHeader just before it changes GridHeaderIsChecked, so that a header
        /// value change it causes is not pushed back down to every row;
        /// CheckBoxBusinessHeader_ValueChanged clears it on every call.
        /// </summary>
        private bool _gridHeaderChangedByCode;

        #endregion

        #region -= Constructors =-

        /// <summary>
        /// Binds the view model as DataContext and subscribes every handler before the control is
        /// loaded, so view-model requests raised later always find a listener.
        /// </summary>
        public B2BConsoleView(B2BConsoleViewModel viewModel)
        {
            this.InitializeComponent();

            _viewModel = viewModel;
            this.DataContext = _viewModel;

            _viewModel.MenuChanged += new EventHandler<EntityListMenuChangedEventArgs>(MenuChanged);

            _viewModel.SetGridSettings += new EventHandler(SetGridSettings);
            _viewModel.GetLayoutSettings += new EntityListViewModel.GetLayoutSettingsHandler(GetLayoutSettings);
            _viewModel.GetOriginalGridSettings += new EntityListViewModel.GetOriginalGridSettingsHandler(GetOriginalGridSettings);

            _viewModel.ManageViewsRequest += new EventHandler<EventArgs>(ManageViewsRequest);
            _viewModel.SaveActualViewRequest += new EventHandler<EventArgs>(SaveActualViewRequest);
            _viewModel.UpdateViewRequest += new EventHandler<EventArgs>(UpdateViewRequest);

            _viewModel.ManageFiltersRequest += new EventHandler<EventArgs>(ManageFiltersRequest);
            _viewModel.SaveActualFilterRequest += new EventHandler<EventArgs>(SaveActualFilterRequest);
            _viewModel.QuickFilterRequest += new EventHandler<EventArgs>(QuickFilterRequest);

            _viewModel.RequestExecuteCommandParameter += new EventHandler<EventArgs>(RequestExecuteCommandParameter);

            this.Loaded += new RoutedEventHandler(ViewLoaded);
        }
       
        /// <summary>
        /// Detaches the same handlers the constructor attached; each removal uses a new delegate
        /// with the same target and method, which delegate equality treats as the one added.
        /// </summary>
        ~B2BConsoleView()
        {
            if (_viewModel == null) return;
            _viewModel.MenuChanged -= new EventHandler<EntityListMenuChangedEventArgs>(MenuChanged);

            _viewModel.SetGridSettings -= new EventHandler(SetGridSettings);
            _viewModel.GetLayoutSettings -= new EntityListViewModel.GetLayoutSettingsHandler(GetLayoutSettings);
            _viewModel.GetOriginalGridSettings -= new EntityListViewModel.GetOriginalGridSettingsHandler(GetOriginalGridSettings);

            _viewModel.ManageViewsRequest -= new EventHandler<EventArgs>(ManageViewsRequest);
            _viewModel.SaveActualViewRequest -= new EventHandler<EventArgs>(SaveActualViewRequest);
            _viewModel.UpdateViewRequest -= new EventHandler<EventArgs>(UpdateViewRequest);

            _viewModel.ManageFiltersRequest -= new EventHandler<EventArgs>(ManageFiltersRequest);
            _viewModel.SaveActualFilterRequest -= new EventHandler<EventArgs>(SaveActualFilterRequest);
            _viewModel.QuickFilterRequest -= new EventHandler<EventArgs>(QuickFilterRequest);

            _viewModel.RequestExecuteCommandParameter -= new EventHandler<EventArgs>(RequestExecuteCommandParameter);

            this.Loaded -= new RoutedEventHandler(ViewLoaded);

            _viewModel = null;
        }

        /// <summary>
        /// Runs once: the handler removes itself first. LoadViews runs before the layout snapshot,
        /// so the snapshot reflects whatever LoadViews applied, and the column tweaks run after it,
        /// so they are not part of the original layout.
        /// </summary>
        private void ViewLoaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(ViewLoaded);

            _viewModel.LoadViews();

            _originalGridSettings = SaveGridLayoutToBase64();
            AddGridVisualTweaks();
        }

        #endregion

        #region -= Control Event Handlers =-

        /// <summary>
        /// Header checkbox changed: when the change came from the user and is a plain true or
        /// false, writes it to every visible business row and to each document under it. A null
        /// (indeterminate) value changes nothing.
        /// </summary>
        private void CheckBoxBusinessHeader_ValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
        {
            if (!_gridHeaderChangedByCode)
            {
                // The VisibleRowCount guard also makes an empty grid a no-op.
                if (e.NewValue is bool && BusinessesGrid.VisibleRowCount > 0)
                {
                    // Pending cell edits are committed first so the loop sees current row values.
                    BusinessesGrid.View.CommitEditing();

                    for (Int32 i = 0; i < BusinessesGrid.VisibleRowCount; i++)
                    {
                        if (BusinessesGrid.GetRow(i) is CheckableNullable<B2BBusinessDocuments>)
                        {
                            CheckableNullable<B2BBusinessDocuments> checkable = BusinessesGrid.GetRow(i) as CheckableNullable<B2BBusinessDocuments>;
                            checkable.IsChecked = (Boolean)e.NewValue;
                            
                            foreach (B2BDocument document in checkable.Value.CheckableDocuments)
                            {
                                document.IsChecked = (Boolean)e.NewValue;
                            }
                        }
                    }
                }
            }

            // Reset on every call, so the flag set in VerifyMainGridHeader suppresses only the one
            // change event that follows it.
            _gridHeaderChangedByCode = false;
        }

        /// <summary>
        /// A business row's IsChecked cell changed: commits the edit, copies a boolean value onto
        /// all documents of that business, and then recomputes the header state from all rows.
        /// </summary>
        private void CheckBoxBusiness_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if ((e.Column as GridColumn).FieldName == "IsChecked")
            {
                BusinessesGrid.View.CommitEditing();

                // A null value, the tri-state middle, leaves the documents as they are but still
                // triggers the header recomputation.
                if (e.Value is Boolean && e.Row != null)
                {
                    if (e.Row is CheckableNullable<B2BBusinessDocuments>)
                    {
                        (e.Row as CheckableNullable<B2BBusinessDocuments>).Value.CheckableDocuments.ToList().ForEach(d => d.IsChecked = (bool)e.Value);
                    }
                }

                VerifyMainGridHeader();
            }
        }

        /// <summary>
        /// A document checkbox changed inside a detail grid: recounts the checked documents of that
        /// detail and sets the owning business row to true, false or null. The header is then
        /// re-derived from the business rows.
        /// </summary>
        private void CheckBoxDocument_CellValueChanging(object sender, CellValueChangedEventArgs e)
        {
            if ((e.Column as GridColumn).FieldName == "IsChecked" && e.Source != null)
            {
                if (e.Source is TableView)
                {
                    var detailGrid = (e.Source as TableView).Grid;

                    if (detailGrid != null)
                    {
                        // Both the detail and the master grid commit editing so the count and the
                        // master row read settled values.
                        detailGrid.View.CommitEditing();

                        BusinessesGrid.View.CommitEditing();
                        // The master row is found through the detail grid's master row handle, so
                        // only the business owning this detail is updated.
                        CheckableNullable<B2BBusinessDocuments> masterRow = BusinessesGrid.GetRow(detailGrid.GetMasterRowHandle()) as CheckableNullable<B2BBusinessDocuments>;

                        if (masterRow != null)
                        {
                            Int32 total = 0;

                            if (detailGrid.VisibleRowCount > 0)
                            {
                                for (Int32 i = 0; i < detailGrid.VisibleRowCount; i++)
                                {
                                    if (detailGrid.GetRow(i) is Checkable && (detailGrid.GetRow(i) as Checkable).IsChecked)
                                    {
                                        total++;
                                    }
                                }                                
                            }

                            // Example: 3 visible documents with 3 checked sets the master to true,
                            // 0 checked sets false, and 1 or 2 checked sets null. With no visible
                            // documents, total and VisibleRowCount are both 0, so this first
                            // branch applies and the master becomes true.
                            if (total == detailGrid.VisibleRowCount)
                            {
                                // Each branch writes only when the value differs.
                                if (masterRow.IsChecked != true)
                                {
                                    masterRow.IsChecked = true;
                                }
                            }
                            else if (total == 0)
                            {
                                if (masterRow.IsChecked != false)
                                {
                                    masterRow.IsChecked = false;
                                }
                            }
                            else
                            {
                                if (masterRow.IsChecked != null)
                                {
                                    masterRow.IsChecked = null;
                                }
                            }

                            VerifyMainGridHeader();
                        }
                    }                    
                }
            }
        }
        #endregion

        #region -= Widget Event Handlers =-

        /// <summary>
        /// Dispatches a named action carried by a CommandParameter sender; any other sender, or an
        /// unrecognised Action, does nothing.
        /// </summary>
        private void RequestExecuteCommandParameter(object sender, EventArgs e)
        {
            if (sender is CommandParameter)
            {
                switch ((sender as CommandParameter).Action)
                {
                    case "VerifyMainGridHeader":
                        {
                            VerifyMainGridHeader();
                            break;
                        }
                    // ActionCategory holds the depth to expand. A missing or non-numeric value
                    // falls back to 0, which collapses every master row. The tree depth passed is
                    // 2: businesses and their documents.
                    case "ExpandMasterDetailLevel":
                        {
                            if (!String.IsNullOrEmpty((sender as CommandParameter).ActionCategory) && Int32.TryParse((sender as CommandParameter).ActionCategory, out Int32 expandGridLevel))
                            {
                                ToggleGridDetailsToLevel(BusinessesGrid, 2, expandGridLevel);
                            }
                            else
                            {
                                ToggleGridDetailsToLevel(BusinessesGrid, 2, 0);
                            }

                            break;
                        }
                    // These cases each open a modal dialog with ShowDialog, so the call returns
                    // only when that dialog closes.
                    case "ZENSALIAConsoleOperationsShowShareableAuthCode":
                        {
                            new B2BShareCodeView().ShowDialog();
                            break;
                        }
                    case "ZENSALIAConsoleOperationsSubscriptionsManager":
                        {
                            new B2BSubscriptionsView().ShowDialog();
                            break;
                        }
                    case "ZENSALIAConsoleOperationsAuthorizationsManager":
                        {
                            new B2BAuthorizationsView().ShowDialog();
                            break;
                        }
                    case "ZENSALIAConsoleConfigurationsGeneral":
                        {
                            new B2BGeneralSettingsView().ShowDialog();
                            break;
                        }
                    case "ZENSALIAConsoleConfigurationsDocuments":
                        {
                            new B2BDocumentsMappingView().ShowDialog();
                            break;
                        }
                    case "ZENSALIAConsoleConfigurationsEntityDocuments":
                        {
                            new B2BEntityDocumentMappingView().ShowDialog();
                            break;
                        }
                    default:
                        {
                            break;
                        }
                    
                }
            }
        }

        /// <summary>
        /// Rebuilds the ribbon from the changed menu, tagged with this view's id and the view model
        /// type's display name; a null menu leaves the ribbon untouched.
        /// </summary>
        private void MenuChanged(object sender, EntityListMenuChangedEventArgs e)
        {
            if (e.ChangedMenu != null)
            {
                RibbonBuilder.Refresh(MainRibbon, e.ChangedMenu, new Tuple<String, String>(_viewModel.ViewId, _viewModel.GetType().GetClassDisplayName(false)));
            }
        }

        /// <summary>
        /// Pushes a fresh Base64 snapshot of the current grid layout into the view model on
        /// request.
        /// </summary>
        private void SetGridSettings(object sender, EventArgs e)
        {
            _viewModel.GridSettings = SaveGridLayoutToBase64();
        }

        /// <summary>
        /// Returns the load-time layout, not the current one.
        /// </summary>
        private String GetLayoutSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }

        /// <summary>
        /// Opens the view manager keyed by "&lt;ModelType.Name&gt;.EntityList.InitialView"; the
        /// same key pattern is passed by SaveActualViewRequest.
        /// </summary>
        private void ManageViewsRequest(object sender, EventArgs e)
        {
            ViewManagerView managerView = new ViewManagerView(_viewModel, _viewModel.ModelType, _viewModel.ModelType.Name + ".EntityList.InitialView", true);
            managerView.ShowDialog();
        }

        /// <summary>
        /// Passes the grid itself so the dialog can work with its current layout.
        /// </summary>
        private void SaveActualViewRequest(object sender, EventArgs e)
        {
            SaveActualView saveActualView = new SaveActualView(_viewModel, _viewModel.ModelType, BusinessesGrid, _viewModel.ModelType.Name + ".EntityList.InitialView");
            saveActualView.ShowDialog();
        }

        /// <summary>
        /// Re-applies the stored view whose id equals the view model's AppliedView. When none
        /// matches, the grid is left as it is.
        /// </summary>
        private void UpdateViewRequest(object sender, EventArgs e)
        {
            RalnoRa.GC.Core.Model.LayoutView layoutView = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));
            
            if (layoutView != null)
            {
                GetLayoutSettings(layoutView);
            }
        }

        /// <summary>
        /// Same value as GetLayoutSettings: the layout captured in ViewLoaded.
        /// </summary>
        private String GetOriginalGridSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }

        /// <summary>
        /// Quick filter works directly on BusinessesGrid for the view model's model type.
        /// </summary>
        private void QuickFilterRequest(object sender, EventArgs e)
        {
            FastFilterView quickFilterView = new FastFilterView(BusinessesGrid, _viewModel.ModelType, null);
            quickFilterView.ShowDialog();
        }

        /// <summary>
        /// Opened with a null filter here and with the current GridFilter in
        /// SaveActualFilterRequest; the constructor arguments are otherwise the same.
        /// </summary>
        private void ManageFiltersRequest(object sender, EventArgs e)
        {
            FilterManagerView managerView = new FilterManagerView(_viewModel, false, null);
            managerView.ShowDialog();
        }

        private void SaveActualFilterRequest(object sender, EventArgs e)
        {
            FilterManagerView managerView = new FilterManagerView(_viewModel, false, _viewModel.GridFilter);
            managerView.ShowDialog();
        }
        #endregion

        #region -= Implementation of IView =-

        /// <summary>
        /// Raised at the end of Close with the view model's view id.
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public Object Ribbon
        {
            get
            {
                return MainRibbon;
            }
        }

        public String ViewId
        {
            get
            {
                return _viewModel.ViewId;
            }
        }

        public void Show()
        {

        }

        public void Show(object Entity)
        {

        }

        /// <summary>
        /// Close order: persist the layout, mark the hosting DocumentPanel as closed when the
        /// parent chain is ContentPresenter then DocumentPanel, notify the view model, then raise
        /// ViewClosed. SaveSettings returns before its background save has finished.
        /// </summary>
        public void Close()
        {
            SaveSettings();

            ContentPresenter parent = this.Parent as ContentPresenter;

            if (parent != null)
            {
                DevExpress.Xpf.Docking.DocumentPanel documentPanel = parent.Parent as DevExpress.Xpf.Docking.DocumentPanel;

                if (documentPanel != null)
                {
                    documentPanel.Closed = true;
                }
            }

            _viewModel.OnViewClosed();

            if (ViewClosed != null)
            {
                ViewClosed(this, new ViewClosedEventArgs(_viewModel.ViewId));
            }
        }

        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Listing;
            }
        }

        /// <summary>
        /// Exposes the view model as the base type here and as B2BConsoleViewModel through the
        /// explicit interface property below; both return the same instance.
        /// </summary>
        public ViewModelBase ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        B2BConsoleViewModel IView<B2BConsoleViewModel>.ViewModel
        {
            get
            {
                return _viewModel;
            }
        }
        #endregion

        #region -= Properties =-

        /// <summary>
        /// Row indicator template for BusinessesGrid; MasterDetailRowIndicatorContentTemplate
        /// differs only by passing true as the third argument.
        /// </summary>
        public DataTemplate GridRowIndicatorContentTemplate
        {
            get
            {
                return RowIndicatorContent.ContentTemplate(BusinessesGrid, null, false, false);
            }
        }

        public DataTemplate MasterDetailRowIndicatorContentTemplate
        {
            get
            {
                return RowIndicatorContent.ContentTemplate(BusinessesGrid, null, true, false);
            }
        }

        #endregion

        #region -= Custom Methods =-
        /// <summary>
        /// Normalises the grid before capturing its layout, then stores that layout against the
        /// applied view on a BackgroundWorker.
        /// </summary>
        private void SaveSettings()
        {
            // The search text is cleared, and the search control's filter condition and operator
            // type are copied onto the view, before the layout is serialised.
            BusinessesGrid.View.SearchString = null;

            var mySearchControl = BusinessesGrid.View.SearchControl;

            BusinessesGrid.View.SearchPanelFindFilter = mySearchControl.FilterCondition;
            BusinessesGrid.View.SearchPanelCriteriaOperatorType = mySearchControl.CriteriaOperatorType;

            // Sort order is removed from every column that is not grouped, inside a data-update
            // bracket; grouped columns keep their sort. Any exception here is swallowed and saving
            // continues.
            try
            {
                BusinessesGrid.BeginDataUpdate();

                foreach (GridColumn column in BusinessesGrid.Columns)
                {
                    if (column.SortOrder != DevExpress.Data.ColumnSortOrder.None && !column.IsGrouped)
                    {
                        column.SortOrder = DevExpress.Data.ColumnSortOrder.None;
                    }
                }

                BusinessesGrid.EndDataUpdate();
            }

            catch
            {
            }

            // The layout is captured on the calling thread; the worker only receives the finished
            // string.
            String layoutSettings = SaveGridLayoutToBase64();

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += (s, args) =>
            {
                // An empty AppliedView saves nothing. View id "0" is the default view, stored as
                // JSON under "<ModelType.Name>.EntityList.DefaultView". Any other id updates that
                // view's FilterAndViewSettings record.
                if (!String.IsNullOrEmpty(_viewModel.AppliedView))
                {
                    if (_viewModel.AppliedView.Equals("0"))
                    {
                        RalnoRa.GC.Core.Model.LayoutView defaultView = _viewModel.Views.SingleOrDefault(v => v.ViewID.Equals("0"));

                        if (defaultView != null)
                        {
                            defaultView.LayoutSettings = layoutSettings;

                            DefaultViewConfig defaultViewConfig = new DefaultViewConfig(_viewModel.ModelType.Name + ".EntityList.DefaultView");
                            defaultViewConfig.ViewData = JsonConvert.SerializeObject(defaultView);

                            DefaultViewConfigPresenter defaultViewPresenter = new DefaultViewConfigPresenter();
                            defaultViewPresenter.Save(defaultViewConfig);
                        }
                    }
                    else
                    {
                        FilterAndViewSettingsPresenter filterAndViewSettingsPresenter = new FilterAndViewSettingsPresenter();
                        FilterAndViewSettings filterAndViewSettings = filterAndViewSettingsPresenter.Get(_viewModel.AppliedView);

                        if (filterAndViewSettings != null)
                        {
                            // The stored JSON is deserialised into a LayoutView, only its
                            // LayoutSettings is replaced, and the result is serialised back. If
                            // deserialisation yields null, the record is still saved unchanged.
                            RalnoRa.GC.Core.Model.LayoutView layoutView = JsonConvert.DeserializeObject<RalnoRa.GC.Core.Model.LayoutView>(filterAndViewSettings.FilterAndViewData);

                            if (layoutView != null)
                            {
                                layoutView.LayoutSettings = layoutSettings;
                                filterAndViewSettings.FilterAndViewData = JsonConvert.SerializeObject(layoutView);
                            }

                            filterAndViewSettingsPresenter.Save(filterAndViewSettings, false);
                        }
                    }
                }
            };

            // Returns at once; the save finishes on a thread-pool thread after Close has
            // continued.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Serialises the grid layout into memory and returns it as Base64. This is the format
        /// GetLayoutSettings decodes with Convert.FromBase64String.
        /// </summary>
        private String SaveGridLayoutToBase64()
        {
            String gridLayoutString = String.Empty;
            using (MemoryStream stream = new MemoryStream())
            {
                BusinessesGrid.SaveLayoutToStream(stream);
                gridLayoutString = Convert.ToBase64String(stream.ToArray());
            }

            return gridLayoutString;
        }

        /// <summary>
        /// Gives each column a Name derived from its FieldName, with dots replaced by underscores
        /// and an "f_" prefix when the first character parses as a digit. Example: "Address.City"
        /// becomes "Address_City" and "1Total" becomes "f_1Total".
        /// </summary>
        private void SetGridColumnsName(GridControl grid)
        {
            if (grid != null)
            {
                if (grid.Columns != null)
                {
                    foreach (GridColumn column in grid.Columns)
                    {
                        // An empty FieldName makes Substring throw; the catch then leaves that
                        // column's Name as it was and moves on.
                        try
                        {
                            if (Int32.TryParse(column.FieldName.Substring(0, 1), out Int32 startsWithNumber))
                            {
                                column.Name = "f_" + column.FieldName.Replace(".", "_");
                            }
                            else
                            {
                                column.Name = column.FieldName.Replace(".", "_");
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a stored view: the grid must already be loaded and the view must carry layout
        /// settings, otherwise nothing changes. The Base64 layout is restored, column visibility is
        /// reset, and the view's filter is copied into the view model.
        /// </summary>
        private void GetLayoutSettings(RalnoRa.GC.Core.Model.LayoutView lv)
        {
            if (BusinessesGrid != null && BusinessesGrid.IsLoaded && lv.LayoutSettings != null)
            {
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(lv.LayoutSettings)))
                {
                    BusinessesGrid.RestoreLayoutFromStream(stream);

                    // View "0", or a view without a Details entry for the model type's full name,
                    // gets the model's default column visibility. A view with such an entry gets
                    // its listed visible columns.
                    if (lv.ViewID.Equals("0"))
                    {
                        Column.UpdateDefaultVisility(_viewModel.ModelColumns, new List<Column>(_viewModel.ModelType.GetColumns(BrowsableFlagTypes.General)));
                    }
                    else if (lv.Details.ContainsKey(_viewModel.ModelType.FullName))
                    {
                        Column.UpdateVisility(_viewModel.ModelColumns, lv.Details[_viewModel.ModelType.FullName].VisibleColumns, false);
                    }
                    else
                    {
                        Column.UpdateDefaultVisility(_viewModel.ModelColumns, new List<Column>(_viewModel.ModelType.GetColumns(BrowsableFlagTypes.General)));
                    }

                    _viewModel.GridFilter = lv.AppliedFilter;
                }

                // The loading panel is hidden only on this path, that is, when a layout was
                // actually restored.
                BusinessesGrid.ShowLoadingPanel = false;
            }
        }

        /// <summary>
        /// Here levels is how many grid levels exist below and including this grid, and level is
        /// how many of them to leave expanded. Example with levels 2: level 1 expands every
        /// business row and collapses their document rows. Level 2 expands both. Level 0 or below
        /// collapses everything.
        /// </summary>
        private void ToggleGridDetailsToLevel(GridControl grid, Int32 levels, Int32 level)
        {
            if (level > 0)
            {
                for (Int32 i = 0; i < grid.VisibleRowCount; i++)
                {
                    Int32 rowHandle = grid.GetRowHandleByVisibleIndex(i);

                    if (!grid.IsMasterRowExpanded(rowHandle))
                    {
                        grid.ExpandMasterRow(rowHandle);
                    }

                    // Recursion stops when levels reaches 1, so the innermost grid is only
                    // expanded or collapsed and never searched for details.
                    if (levels > 1)
                    {
                        // If a row has no detail GridControl yet, only that row is skipped and the
                        // remaining rows of this grid are still visited.
                        if (!(grid.GetDetail(rowHandle, null) is GridControl detailGrid))
                        {
                            continue;
                        }

                        ToggleGridDetailsToLevel(detailGrid, levels - 1, level - 1);
                    }
                }
            }
            else
            {
                for (Int32 i = 0; i < grid.VisibleRowCount; i++)
                {
                    Int32 rowHandle = grid.GetRowHandleByVisibleIndex(i);

                    // When collapsing, the detail grid is handled before its parent row, while
                    // that parent row may still be expanded.
                    if (levels > 1)
                    {
                        if (grid.GetDetail(rowHandle, null) is GridControl detailGrid)
                        {
                            ToggleGridDetailsToLevel(detailGrid, levels - 1, level);
                        }
                    }
                    
                    if (grid.IsMasterRowExpanded(rowHandle))
                    {
                        grid.CollapseMasterRow(rowHandle);
                    }
                }
            }
        }

        /// <summary>
        /// Locks down the IsChecked selection column of both grids. It stays editable but cannot be
        /// filtered, grouped, moved, resized, searched or sorted, is 25 wide and pinned left. Only
        /// the main grid gets the "CheckBoxColumnHeader" header template. Afterwards every column
        /// in all three grids gets a Name.
        /// </summary>
        private void AddGridVisualTweaks()
        {
            // Inclui coluna de seleção no grid principal.
            if (BusinessesGrid.Columns != null)
            {
                if (BusinessesGrid.Columns.Count > 0)
                {
                    GridColumn colSelect = BusinessesGrid.Columns.FirstOrDefault(x => x.FieldName == "IsChecked");

                    if (colSelect != null)
                    {
                        colSelect.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                        colSelect.AllowGrouping = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.AllowMoving = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.AllowSearchPanel = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.Width = 25;
                        colSelect.Fixed = FixedStyle.Left;
                        colSelect.HeaderTemplate = BusinessesGrid.FindResource("CheckBoxColumnHeader") as DataTemplate;
                    }
                }
            }

            // Inclui coluna de seleção no grid secundário.
            if (DocumentsGrid.Columns != null)
            {
                if (DocumentsGrid.Columns.Count > 0)
                {
                    GridColumn colSelect = DocumentsGrid.Columns.FirstOrDefault(x => x.FieldName == "IsChecked");

                    if (colSelect != null)
                    {
                        colSelect.AllowColumnFiltering = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.AllowEditing = DevExpress.Utils.DefaultBoolean.True;
                        colSelect.AllowGrouping = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.AllowMoving = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.AllowResizing = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.AllowSearchPanel = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.AllowSorting = DevExpress.Utils.DefaultBoolean.False;
                        colSelect.Width = 25;
                        colSelect.Fixed = FixedStyle.Left;
                    }
                }
            }

            SetGridColumnsName(BusinessesGrid);
            SetGridColumnsName(DocumentsGrid);
            SetGridColumnsName(DetailsGrid);
        }

        /// <summary>
        /// Derives the tri-state header from the business rows: checked counts 1, indeterminate
        /// counts 0.5, unchecked counts 0. Example: 4 rows with 2 checked, 1 null and 1 unchecked
        /// give 2.5, which is neither 4 nor 0, so the header becomes null.
        /// </summary>
        private void VerifyMainGridHeader()
        {
            Single header = 0;

            for (Int32 i = 0; i < BusinessesGrid.VisibleRowCount; i++)
            {
                // A row that is not CheckableNullable adds nothing, so the header cannot reach
                // true while such a row is visible.
                if (BusinessesGrid.GetRow(i) is CheckableNullable)
                {
                    var checkable = BusinessesGrid.GetRow(i) as CheckableNullable;

                    if (checkable.IsChecked == true)
                    {
                        header++;
                    }
                    else if (checkable.IsChecked == null)
                    {
                        header = header + 0.5f;
                    }
                }
            }

            // Only all-checked rows can sum exactly to VisibleRowCount, because any null row
            // contributes less than 1. An empty grid gives 0 == 0, so it takes this first branch
            // and sets true.
            if (header == BusinessesGrid.VisibleRowCount)
            {
                if (_viewModel.GridHeaderIsChecked != true)
                {
                    // The flag is set only when a change is actually written, so
                    // CheckBoxBusinessHeader_ValueChanged skips the push-down to rows for exactly
                    // that change.
                    _gridHeaderChangedByCode = true;
                    _viewModel.GridHeaderIsChecked = true;
                }
            }
            else if (header == 0)
            {
                if (_viewModel.GridHeaderIsChecked != false)
                {
                    _gridHeaderChangedByCode = true;
                    _viewModel.GridHeaderIsChecked = false;
                }
            }
            else
            {
                if (_viewModel.GridHeaderIsChecked != null)
                {
                    _gridHeaderChangedByCode = true;
                    _viewModel.GridHeaderIsChecked = null;
                }
            }
        }

        #endregion
    }
}
