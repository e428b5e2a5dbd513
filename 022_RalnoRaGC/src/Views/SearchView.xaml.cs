/*
 * Hosts a modal search window over a DevExpress grid bound to a SearchViewModel's values, where
 * the user picks an entity with Enter, double-click or OK, or backs out with Escape or Cancel; the
 * outcome is reported through the view model's Success flag. The view model drives the window
 * through events that refresh the data, rebuild the filter and extra-option menus and request
 * closure. On Loaded, per-user settings (visible columns, their order and widths, search options,
 * window size, tree mode) are restored and the initial search string is re-applied; OK, Cancel,
 * row double-click and window close save them again. A cached instance is hidden rather than
 * closed so it can be shown again, optionally dropping its search text and filter. A
 * column-settings panel slides in over the grid and back out, and while it is visible OK and
 * Cancel act on the panel instead of the selection.
 */
using DevExpress.Xpf.Grid;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using FilterCondition = DevExpress.Data.Filtering.FilterCondition;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for SearchView.xaml
    /// </summary>
    public partial class SearchView : DXWindow, IView
    {
        /// <summary>
        /// Per-user layout filled by LoadSettings and rewritten by the save methods; it stays null
        /// until a load succeeds or a save creates it.
        /// </summary>
        private SearchViewSettings _viewSettings;
        /// <summary>
        /// The grid's own search box, captured on Loaded; KeyDown uses it to tell keys typed into
        /// the search box from keys meant for the grid.
        /// </summary>
        private IInputElement _searchGridSearchBox;
        private SearchViewModel _viewModel;
        private StringAsIntegerComparer _comparer;
        /// <summary>
        /// Window style helper whose owner logic Show uses to re-attach a cached window each time
        /// it is shown.
        /// </summary>
        private DXToolWindow _dxWindow;
        /// <summary>
        /// Written back to the view model on Loaded, only after LoadSettings has run.
        /// </summary>
        private string _initialSearchString;
        /// <summary>
        /// When true, closing hides the window instead of closing it, and Show sets its owner
        /// again.
        /// </summary>
        private bool _cached = false;

        /// <summary>
        /// The search of the view model's entities; a cached one (its factory keeps it for the next
        /// search) is hidden when it closes. What was typed before it opened is searched once its
        /// settings are loaded.
        /// </summary>
        public SearchView(SearchViewModel viewModel, bool cached)
        {
            _viewModel = viewModel;
            _cached = cached;
            _initialSearchString = viewModel.SearchString;
            // Created before InitializeComponent, and kept for the lifetime of the window.
            _dxWindow = new DXToolWindow(this, new DXToolWindowStyle());
            InitializeComponent();
            DataContext = _viewModel;
            // Each handler below rebuilds one part of the window from the view model's current
            // state when the view model raises the matching event.
            _viewModel.RefreshData += RefreshDataGrid;
            _viewModel.RefreshFiltersMenu += RefreshFiltersMenu;
            _viewModel.RefreshExtraOptionsMenu += RefreshExtraOptionsMenu;
            _viewModel.ViewClosureRequest += ViewModel_ViewClosureRequested;
            Loaded += SearchView_Loaded;
            RegisterCommands();
            VerifySpyPlugin();
        }

        /// <summary>
        /// Non-cached form: closing the view really closes the window.
        /// </summary>
        public SearchView(SearchViewModel viewModel) : this(viewModel, false)
        {

        }

        List<KeyValuePair<char, string>> _pressedKeys;

        /// <summary>
        /// Refreshs the data grid.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void RefreshDataGrid(object sender, EventArgs e)
        {
            // Grid members are only touched on the UI thread; calls from other threads are
            // marshalled synchronously at Background priority and run the same steps.
            if (Dispatcher.CheckAccess())
            {
                // BeginDataUpdate and EndDataUpdate batch the change so the grid updates once.
                SearchGrid.BeginDataUpdate();
                // If the grid already shows a collection with the same hash code it is only
                // re-read; otherwise the view model's collection is bound as the new source.
                if (SearchGrid.ItemsSource.GetHashCode() == _viewModel.Values.GetHashCode())
                {
                    SearchGrid.RefreshData();
                }
                else
                {
                    SearchGrid.ItemsSource = _viewModel.Values;
                }

                SearchGrid.EndDataUpdate();
            }
            else
            {
                Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    SearchGrid.BeginDataUpdate();
                    if (SearchGrid.ItemsSource.GetHashCode() == _viewModel.Values.GetHashCode())
                    {
                        SearchGrid.RefreshData();
                    }
                    else
                    {
                        SearchGrid.ItemsSource = _viewModel.Values;
                    }

                    SearchGrid.EndDataUpdate();
                }
                ));
            }
        }

        /// <summary>
        /// Adds a right-click hook only when the app setting "Spy Enable" parses as true and a
        /// named plugin assembly exists under the plugins folder; the hook forwards a mouse-down to
        /// the main window view model's SpyEvent.
        /// </summary>
        private void VerifySpyPlugin()
        {
            var myConfig = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Reflection.Assembly.GetExecutingAssembly().Location);

            bool isEnabledSpy = false;
            // An absent key leaves the hook off, and so does a value that fails to convert or any
            // error while reading the setting.
            try
            {
                if (myConfig.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                {
                    isEnabledSpy = Convert.ToBoolean(myConfig.AppSettings.Settings["Spy Enable"].Value);
                }
            }
            catch
            {
                isEnabledSpy = false;
            }

            if (isEnabledSpy)
            {
                // A relative path, so the file check resolves it against the process's current
                // directory.
                string src = "plugins" + Path.DirectorySeparatorChar;

                if (File.Exists(src + "RalnoRa.Localize.Custom.dll"))
                {
                    this.MouseRightButtonDown += (a, b) =>
                    {
                        (System.Windows.Application.Current.MainWindow.DataContext as MainWindowViewModel).SpyEvent.MouseDown();
                    };
                }
            }
        }

        private void SearchView_Loaded(object sender, RoutedEventArgs e)
        {
            // Column names come from field names with dots turned into underscores, e.g.
            // "Customer.Name" becomes "Customer_Name"; a failure on any column is swallowed and
            // the loop moves on.
            foreach (GridColumn gridColumn in SearchGrid.Columns)
            {
                try
                {
                    gridColumn.Name = gridColumn.FieldName.Replace(".", "_");
                }
                catch
                {

                }
            }

            // Captured here, once the view has loaded, for the focus checks in KeyDown.
            _searchGridSearchBox = this.SearchGrid.View.SearchControl;
            // Settings are applied before the initial search string is restored and before focus
            // moves to the grid.
            LoadSettings();
            _viewModel.SearchString = _initialSearchString;

            SearchGrid.Focus();
        }

        private void SearchView_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = false;

            // Escape and Enter are acted on only while keyboard focus is outside the grid's search
            // box, or when no search box was found.
            if (_searchGridSearchBox == null || !_searchGridSearchBox.IsKeyboardFocusWithin)
            {
                if (e.Key == Key.Escape)
                {
                    // Escape cancels: Success is false, and a cached window also drops its search
                    // text and filter.
                    _viewModel.Success = false;
                    CloseView(true);
                    e.Handled = true;
                }
                else if (e.Key == Key.Enter)
                {
                    // With nothing selected, Enter accepts the focused row, so Enter right after
                    // typing picks the current item.
                    if (SearchGrid.SelectedItem == null)
                    {
                        SearchGrid.SelectedItem = SearchGrid.CurrentItem;
                    }

                    _viewModel.Success = true;
                    // False here lets a cached window keep its search text when the user's
                    // keep-text preference is on.
                    CloseView(false);
                    e.Handled = true;
                }
            }
            else // if arrow down is pressed while searchgrid search box is focused put the focus on the grid table view instead
            {
                if (e.Key == Key.Down)
                {
                    e.Handled = true;
                    SearchGrid.Focus();
                    SearchGrid.View.Focus();
                }
            }
        }

        #region IView Members

        /// <summary>
        /// Subscriptions are discarded, so this view never raises ViewClosed.
        /// </summary>
        event EventHandler<ViewClosedEventArgs> IView.ViewClosed
        {
            add { }
            remove { }
        }

        object IView.Ribbon
        {
            get { return null; }
        }

        /// <summary>
        /// Also the id under which RegisterCommands registers the shortcut commands.
        /// </summary>
        string IView.ViewId
        {
            get { return "Search"; }
        }

        void IView.Show()
        {
            (this as IView).Show(null);
        }

        /// <summary>
        /// Resets Success, picks an initial selection, then blocks in ShowDialog until the window
        /// closes or hides.
        /// </summary>
        void IView.Show(object Entity)
        {
            _viewModel.Success = false;
            // An entity passed in wins; otherwise the first row is chosen when the view model's
            // values form a non-empty list.
            if (Entity != null)
            {
                _viewModel.SelectedEntity = Entity;
            }
            else if (_viewModel.Values != null && _viewModel.Values is IList)
            {
                var entities = (IList)_viewModel.Values;
                if (entities.Count > 0)
                {
                    // The grid's first visible row reflects its current sort and filter; the raw
                    // list's first item is used when no row is visible.
                    if (SearchGrid.VisibleRowCount > 0)
                    {
                        _viewModel.SelectedEntity = SearchGrid.GetRow(0);
                    }
                    else
                    {
                        _viewModel.SelectedEntity = entities[0];
                    }
                }
            }

            // A cached window is re-owned on every show because hiding it in CloseView or OnClose
            // sets Owner to null.
            if (_cached)
            {
                _dxWindow.DXWindowStyle.Owner = null;
                _dxWindow.DXWindowStyle.SetOwner(true);
                this.Owner = _dxWindow.DXWindowStyle.Owner;
            }


            ShowDialog();
        }

        void IView.Close()
        {
            CloseView(false);
        }

        /// <summary>
        /// A non-cached window is closed. A cached one is hidden and detached from its owner, and
        /// its search text and filter criteria are cleared on cancel or when the keep-text
        /// preference is off; accepting with the preference on keeps the typed text for the next
        /// show.
        /// </summary>
        private void CloseView(bool isCancel)
        {
            if (_cached)
            {
                SearchGrid.View.Focus();
                this.Hide();
                this.Owner = null;
                if (isCancel || !SystemSettings.CurrentUser.Preferences.KeepFilterTextOnQuicksearch)
                {
                    SearchGrid.View.SearchString = null;
                    SearchGrid.FilterCriteria = null;
                }
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Row double-click handler: accepts and saves settings, then closes as OK does; a call
        /// with a null sender skips the accept and the save and only closes.
        /// </summary>
        private void CloseView(object sender, RowDoubleClickEventArgs e)
        {
            if (sender != null)
            {
                _viewModel.Success = true;
                SaveAllSettings();
            }
            CloseView(false);
        }

        /// <summary>
        /// With the column-settings panel hidden, OK accepts the selection and closes; with it
        /// shown, OK applies the chosen columns through the view model, saves only the column list
        /// and slides the panel away without closing.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            if (ColumnSettings.Visibility == Visibility.Hidden)
            {
                _viewModel.Success = true;
                // save the change in width
                SaveAllSettings();
                CloseView(false);
            }
            else
            {
                _viewModel.ApplyColumnSettings();
                // ok was clicked so also save the columns
                SaveColumnsSettings();
                SlideOut();
            }
        }

        /// <summary>
        /// With the panel hidden, Cancel rejects and closes as a cancel; with it shown, the panel
        /// slides away without its edits being applied.
        /// </summary>
        private void CancelClick(object sender, RoutedEventArgs e)
        {
            if (ColumnSettings.Visibility == Visibility.Hidden)
            {
                _viewModel.Success = false;
                // also save the current column width
                SaveAllSettings();
                CloseView(true);
            }
            else
            {
                SlideOut();
            }

        }
        #endregion

        /// <summary>
        /// A closure asked for by the view model always leaves Success false; a cached window is
        /// also treated as a cancel and drops its search text.
        /// </summary>
        private void ViewModel_ViewClosureRequested(object sender, ViewClosureRequestEventArgs e)
        {
            _viewModel.Success = false;
            CloseView(_cached);
        }

        private void SlideIn(object sender, ItemClickEventArgs e)
        {
            // The grid's visible columns, in display order, are copied into the view model's
            // column list before it is handed to the panel, so the panel opens on what the grid
            // currently shows.
            var tableColumns = _viewModel.TableViewColumns.ToList();
            Column.UpdateVisility(tableColumns, SearchGrid.Columns.Where(x => x.Visible).OrderBy(x => x.VisibleIndex).Select(x => x.FieldName).ToList(), true);
            ColumnSettings.ViewModel = _viewModel.SettingsViewModel;
            ColumnSettings.ViewModel.Columns = tableColumns;
            // The panel starts at MarginOut, off to the right, before the SlideIn storyboard moves
            // it in; the menu bar stays hidden while the panel is up.
            ColumnSettings.Margin = MarginOut;
            ColumnSettings.Visibility = Visibility.Visible;
            var sb = this.Resources["SlideIn"] as Storyboard;
            sb.Completed += slideIn_Completed;
            sb.Begin();
            MenuBar.Visibility = Visibility.Hidden;
        }

        void slideIn_Completed(object sender, EventArgs e)
        {
            // The grid is hidden only after the slide finishes, so it stays visible during the
            // animation.
            SearchGrid.Visibility = Visibility.Hidden;
        }

        private void SlideOut()
        {
            // The grid is shown again first; the animation target is then set to MarginOut using
            // the window width at that moment, so the panel slides back off-screen.
            SearchGrid.Visibility = Visibility.Visible;
            var sb = this.Resources["SlideOut"] as Storyboard;
            ((ThicknessAnimation)(sb.Children[0])).To = MarginOut;
            sb.Completed += slideOut_Completed;
            sb.Begin();
        }

        void slideOut_Completed(object sender, EventArgs e)
        {
            // Panel and menu bar swap back only once the animation has ended.
            ColumnSettings.Visibility = Visibility.Hidden;
            MenuBar.Visibility = Visibility.Visible;
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Saves only the visible field names, in column collection order, and nulls the stored
        /// widths so LoadSettings skips restoring widths that would no longer line up.
        /// </summary>
        public void SaveColumnsSettings()
        {
            if (_viewSettings == null)
            {
                _viewSettings = new SearchViewSettings();
            }
            else
            {
                _viewSettings.VisibleColumnsWidths = null;
            }
            _viewSettings.VisibleColumns = SearchGrid.Columns.Where(x => x.Visible).Select(x => x.FieldName).ToList();
            ConfigHelper.Save(this.GetSettingsId(), _viewSettings, SecondaryIdMode.User);
        }

        /// <summary>
        /// Records window size, search options, visible columns with their actual widths, and the
        /// tree toggle; names and widths are both ordered by VisibleIndex, so entry i of one
        /// belongs to entry i of the other.
        /// </summary>
        public void SaveAllSettings()
        {
            if (_viewSettings == null)
            {
                _viewSettings = new SearchViewSettings();
            }

            _viewSettings.WindowWidth = this.ActualWidth;
            _viewSettings.WindowHeight = this.ActualHeight;

            _viewSettings.SearchColumn = SearchGrid.View.SearchColumns;
            // The settings type and the grid's search control use separate CriteriaOperatorType
            // enums, cast both ways here and in LoadSettings.
            _viewSettings.CriteriaOperatorType = (RalnoRa.Utils.CriteriaOperatorType)SearchGrid.View.SearchControl.CriteriaOperatorType;
            _viewSettings.FilterCondition = SearchGrid.View.SearchControl.FilterCondition;
            _viewSettings.VisibleColumns = SearchGrid.Columns.Where(x => x.Visible).OrderBy(x => x.VisibleIndex).Select(x => x.FieldName).ToList();
            _viewSettings.VisibleColumnsWidths = SearchGrid.Columns.Where(x => x.Visible).OrderBy(x => x.VisibleIndex).Select(x => x.ActualWidth).ToList();
            _viewSettings.IsTreeListView = TreeView.IsChecked.Value;

            ConfigHelper.Save(this.GetSettingsId(), _viewSettings, SecondaryIdMode.User);
        }

        /// <summary>
        /// Dynamic reports key their settings by the view model's ViewId; other searches use the
        /// view model type name and the model type name, e.g. view model class X over model Y gives
        /// "X.Y".
        /// </summary>
        private string GetSettingsId()
        {
            if (_viewModel.ModelType == typeof(DynamicReport))
            {
                return _viewModel.ViewId;
            }
            else
            {
                var typeName = _viewModel.GetType().Name;
                return $"{typeName}.{_viewModel.ModelType.Name}";
            }

        }

        /// <summary>
        /// A load failure is logged and leaves the earlier settings in place; with none, the grid
        /// keeps its XAML layout.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                _viewSettings = ConfigHelper.Load<SearchViewSettings>(this.GetSettingsId(), SecondaryIdMode.User);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            if (_viewSettings != null)
            {

                // A missing or empty column list leaves columns, order and widths as they are.
                if (_viewSettings.VisibleColumns != null && _viewSettings.VisibleColumns.Count > 0)
                {
                    // BeginInit and EndInit batch the visibility, order and width changes.
                    this.SearchGrid.BeginInit();
                    for (int i = 0; i < SearchGrid.Columns.Count; i++)
                    {
                        // Stored columns are shown at their stored position; every other column is
                        // hidden with VisibleIndex -2, and stored names with no matching column
                        // are ignored.
                        if (_viewSettings.VisibleColumns.Contains(SearchGrid.Columns[i].FieldName))
                        {
                            SearchGrid.Columns[i].Visible = true;
                            SearchGrid.Columns[i].VisibleIndex = _viewSettings.VisibleColumns.IndexOf(SearchGrid.Columns[i].FieldName);
                        }
                        else
                        {
                            SearchGrid.Columns[i].Visible = false;
                            SearchGrid.Columns[i].VisibleIndex = -2;
                        }
                    }

                    // Widths are restored only when there is exactly one per stored column,
                    // matched by index; a stored width of 0 becomes 100.
                    if (_viewSettings.VisibleColumnsWidths != null && _viewSettings.VisibleColumnsWidths.Count == _viewSettings.VisibleColumns.Count)
                    {
                        for (int i = 0; i < _viewSettings.VisibleColumns.Count; i++)
                        {
                            var column = SearchGrid.Columns.FirstOrDefault(x => x.FieldName == _viewSettings.VisibleColumns[i]);
                            if (column != null)
                            {
                                column.Width = _viewSettings.VisibleColumnsWidths[i] == 0 ? 100 : _viewSettings.VisibleColumnsWidths[i];
                            }
                        }
                    }

                    this.SearchGrid.EndInit();
                }

                if (_viewSettings.SearchColumn != null)
                {
                    SearchGrid.View.SearchColumns = _viewSettings.SearchColumn;
                }
                if (_viewSettings.CriteriaOperatorType.HasValue)
                {
                    SearchGrid.View.SearchControl.CriteriaOperatorType = (DevExpress.Xpf.Editors.CriteriaOperatorType)_viewSettings.CriteriaOperatorType.Value;
                }
                if (_viewSettings.FilterCondition.HasValue)
                {
                    SearchGrid.View.SearchControl.FilterCondition = _viewSettings.FilterCondition.Value;
                }

                bool _hasChangedResolution = false;
                // A stored size is applied only when it is positive and differs from the current
                // one; any change triggers recentring on an owner that has a measured size.
                if (_viewSettings.WindowWidth > 0 && _viewSettings.WindowWidth != this.ActualWidth)
                {
                    this.Width = _viewSettings.WindowWidth;
                    _hasChangedResolution = true;
                }
                if (_viewSettings.WindowHeight > 0 && _viewSettings.WindowHeight != this.ActualHeight)
                {
                    this.Height = _viewSettings.WindowHeight;
                    _hasChangedResolution = true;
                }

                if (_hasChangedResolution && this.Owner != null)
                {
                    if (this.Owner.ActualWidth > 0 && this.Owner.ActualHeight > 0)
                    {
                        // E.g. an owner at Left 100 that is 1000 wide, with a window 400 wide,
                        // gives Left 100 + 500 - 200 = 400.
                        this.Left = (this.Owner.Left + (this.Owner.ActualWidth / 2)) - (this.ActualWidth / 2);
                        this.Top = (this.Owner.Top + (this.Owner.ActualHeight / 2)) - (this.ActualHeight / 2);
                    }
                }

                // Tree mode is restored only if it was saved on and the view model allows it; the
                // tree view expands all nodes on its first Loaded, then removes the handler so
                // this runs once.
                if (_viewSettings.IsTreeListView && _viewModel.AllowTreeViewSearch)
                {
                    TreeListView view = (TreeListView)this.TryFindResource("SearchTreeView");
                    if (view != null)
                    {
                        RoutedEventHandler handler = null;
                        handler = (sender, args) =>
                        {
                            view.Loaded -= handler;

                            view.ExpandAllNodes();
                        };
                        view.Loaded += handler;

                        SearchGrid.View = view;
                        TreeView.IsChecked = true;
                    }
                }
            }
        }
        /// <summary>
        /// RegisterCommands looks up shortcut keys under this same Listing type.
        /// </summary>
        public WindowTypes Type
        {
            get { return WindowTypes.Listing; }
        }


        private void ShowVideoHelp_Click(object sender, ItemClickEventArgs e)
        {
            // Opens the help video with the system's default handler.
            Process.Start("http://youtu.be/PGp_w5PNihA");
        }

        /// <summary>
        /// The view model creates a new entity, then the window closes as a cancel, so Success
        /// stays false.
        /// </summary>
        private void AddEntity_Click(object sender, ItemClickEventArgs e)
        {
            _viewModel.Success = false;
            _viewModel.NewEntity();
            CloseView(true);
        }

        private void RemoveEntity_Click(object sender, ItemClickEventArgs e)
        {
            // Deletes only when the user answers Yes to a translated confirmation whose default is
            // No.
            if (MessageDispatcher.Show(Language.Translate(326), Language.Translate(37217), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes)
            {
                _viewModel.DeleteEntity();
            }
        }

        public Thickness MarginOut
        {
            get
            {
                // Pushes the panel one window width to the right, with a right margin of minus
                // twice the width plus 10; a window 800 wide gives (800, 0, -1610, 0).
                return new Thickness(this.ActualWidth, 0, -((2 * this.ActualWidth) + 10), 0);
            }
        }

        private void QuickFilterRequest(object sender, ItemClickEventArgs e)
        {
            // The quick filter dialog works on the grid directly; when it returns true the view
            // model's search string is cleared.
            var view = new FastFilterView(SearchGrid, _viewModel.ModelType, null);
            var result = view.ShowDialog();
            if (result.GetValueOrDefault())
            {
                _viewModel.SearchString = null;
            }
        }

        private void ManageFiltersRequest(object sender, ItemClickEventArgs e)
        {
            var view = new FilterManagerView(_viewModel, false, null);
            view.ShowDialog();
        }

        private void ApplyFilterRequest(object sender, ItemClickEventArgs e)
        {
            // Applies a saved filter by the id held in the menu item's Tag; items without a string
            // Tag are ignored.
            if (e.Item != null && e.Item.Tag != null && e.Item.Tag is string)
            {
                _viewModel.AppliedFilter = (string)e.Item.Tag;
            }
        }

        private void CleanFilterRequest(object sender, ItemClickEventArgs e)
        {
            // Clears both the filter and the search text, whatever the keep-text preference says.
            SearchGrid.FilterCriteria = null;
            SearchGrid.View.SearchString = null;
        }

        private void RegisterCommands()
        {
            var commandKeys = new List<string>() {
                "quickfilter",
                "ManagerFilters",
                "CleanFilter"
            };

            // One command per key, each routed to Command, with the key as its description and its
            // shortcut taken from the global table for listing windows.
            var commands = commandKeys.Select(x => new DelegateCommand<CommandParameter>(x, (Action<CommandParameter>)Command) { Description = x, ActionKeys = GlobalVars.DictionaryShortcutKeys.GetShortcutKey(WindowTypes.Listing, x) }).ToArray();
            foreach (var command in commands)
            {
                CommandBroker.RegisterViewCommand(((IView)this).ViewId, command);
            }
            // KeyUp is passed to the app's shortcut manager so registered shortcuts fire.
            KeyUp += App.ShortcutKeyManager.KeyUpShortcut;
        }

        private void Command(CommandParameter obj)
        {
            // Shortcut commands call the menu handlers with null sender and arguments, which those
            // handlers do not read; unknown ids are ignored.
            switch (obj.CommandId)
            {
                case "quickfilter":
                    this.QuickFilterRequest(null, null);
                    break;
                case "ManagerFilters":
                    this.ManageFiltersRequest(null, null);
                    break;
                case "CleanFilter":
                    this.CleanFilterRequest(null, null);
                    break;
                default:
                    break;
            }
        }

        private void RefreshFiltersMenu(object sender, EventArgs e)
        {
            // Rebuilds the saved-filter menu from the view model's filters, one button per filter
            // tagged with its id for ApplyFilterRequest.
            SavedFilters.ItemLinks.Clear();
            foreach (var filter in _viewModel.Filters)
            {
                var item = new BarButtonItem { Tag = filter.FilterID, Content = filter.Description, BarItemDisplayMode = BarItemDisplayMode.Content };
                item.ItemClick += ApplyFilterRequest;
                SavedFilters.ItemLinks.Add(item);
            }
        }

        private void RefreshExtraOptionsMenu(object sender, EventArgs e)
        {
            // A null or empty option list returns early, leaving any earlier menu items in place.
            if (_viewModel.ExtraOptions == null || _viewModel.ExtraOptions.Count == 0)
            {
                return;
            }

            ExtraOptions.ItemLinks.Clear();
            foreach (var extraAction in _viewModel.ExtraOptions)
            {
                // Each option supplies text, an image URI and an action; the bitmap is frozen
                // before use as the glyph.
                BitmapImage bitmap = new BitmapImage(extraAction.Item2);
                bitmap.Freeze();
                var item = new BarButtonItem { Content = extraAction.Item1, BarItemDisplayMode = BarItemDisplayMode.ContentAndGlyph, Glyph = bitmap };
                item.ItemClick += (_, _) =>
                {
                    // On click the action gets the view model and the grid's selected item; a null
                    // action does nothing.
                    extraAction.Item3?.Invoke(_viewModel, SearchGrid.SelectedItem);
                };
                ExtraOptions.ItemLinks.Add(item);
            }
        }

        private void SearchView_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter, Return and Escape bypass the shortcut manager so SearchView_KeyDown handles
            // them.
            if (e.Key != Key.Enter && e.Key != Key.Return && e.Key != Key.Escape)
            {
                App.ShortcutKeyManager.KeyDownShortcut(sender, e);
            }
        }

        protected override void OnClose()
        {
            // Window close always saves settings first; a view model marked Cached then hides the
            // window and detaches its owner instead of closing, clearing search text only when the
            // keep-text preference is off.
            this.SaveAllSettings();

            if (_viewModel.Cached)
            {
                Hide();
                this.Owner = null;

                if (!SystemSettings.CurrentUser.Preferences.KeepFilterTextOnQuicksearch)
                {
                    SearchGrid.View.SearchString = null;
                    SearchGrid.FilterCriteria = null;
                }
            }
            else
            {
                base.OnClose();
            }
        }

        private void TreeViewCheckedChanged(object sender, ItemClickEventArgs e)
        {
            // Checked switches to the "SearchTreeView" resource, expanded once on its first load,
            // and a missing resource leaves the current view; unchecked returns to
            // "SearchTableView".
            if (((BarCheckItem)e.Item).IsChecked.GetValueOrDefault())
            {
                TreeListView view = (TreeListView)this.TryFindResource("SearchTreeView");
                if (view != null)
                {
                    RoutedEventHandler handler = null;
                    handler = (s, a) =>
                    {
                        view.Loaded -= handler;

                        view.ExpandAllNodes();
                    };
                    view.Loaded += handler;

                    this.SearchGrid.View = view;
                }
            }
            else
            {
                this.SearchGrid.View = (TableView)this.FindResource("SearchTableView");
            }
        }
    }
}
