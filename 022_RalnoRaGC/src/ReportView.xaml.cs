/*
 * Hosts a report grid (`ReportList`) bound to a `ReportViewModel` and answers the view model's
 * events with dialogs for filters, views, sorting, summaries, export, quick print, password
 * selection and dynamic fields. The constructor attaches every handler, and the finalizer detaches
 * the same set. On the first `Loaded` the view reads its persisted panel and info-row settings,
 * snapshots the grid layout as Base64 into `_originalGridSettings`, and then asks the view model
 * to load its views. Layouts travel as Base64 strings of the grid's saved layout stream:
 * `SaveGridLayoutToBase64` produces them, and `GetLayoutSettings` restores a `LayoutView`'s string
 * and reapplies its column visibility, filter and sort. `SaveSettings` clears non-group sorting,
 * snapshots the layouts and persists them on a `BackgroundWorker`, while the bottom info row of
 * `MainGrid` is animated open or shut using height and visibility fields shared with
 * `LoadSettings`.
 */
using DevExpress.Xpf.Grid;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.ProgressDialog;
using RalnoRa.GC.Views;
using RalnoRa.GC.Views.CustomControls;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.Utils.Printing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RalnoRa.GC.Utils.WaitingDialog;
using RalnoRa.Presenter;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Data;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using Newtonsoft.Json;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.XtraPrinting;
using DevExpress.Xpf.Printing;
using System.Windows.Data;
using RalnoRa.Entities;
using LayoutView = RalnoRa.GC.Core.Model.LayoutView;

namespace RalnoRa.GC
{
    public partial class ReportView : UserControl, IView<ReportViewModel>
    {
        /// <summary>
        /// View model passed to the constructor and also used as `DataContext`; every handler and
        /// property in this control reads the report, its views and its settings through it.
        /// </summary>
        private ReportViewModel _viewModel;
        /// <summary>
        /// Base64 grid layout captured in `Loaded` before any saved view or dock layout is applied,
        /// and captured again for dynamic reports once their columns first appear; both the
        /// original-settings request and the layout-settings request return this string.
        /// </summary>
        private string _originalGridSettings;
        /// <summary>
        /// Persisted panel settings whose `Settings` string holds the Base64 dock layout of
        /// `uiLayoutManager`, keyed by the report or values type name plus `.ReportList.View`;
        /// created in `Loaded`, so `SaveSettings` relies on `Loaded` having run.
        /// </summary>
        private ReportViewPanelSettings _settings;
        /// <summary>
        /// Whether the bottom info row is expanded: seeded by `LoadSettings`, flipped by
        /// `Expander_Button_Click` and written back by `SaveSettings`.
        /// </summary>
        private bool _isLabel_InfoVisible;
        /// <summary>
        /// Height the info row returns to when expanded; `LoadSettings` replaces a stored 0 with
        /// 150, and collapsing stores the current actual height here first.
        /// </summary>
        private double _previousHeightLabel_Info;
        /// <summary>
        /// Stored height and visibility of the info row; for dynamic reports it is created without
        /// a key, and `SaveSettings` skips saving it when its `Id` is empty.
        /// </summary>
        private RalnoRa.GC.Views.LabelInfoSettings _labelInfoSettings;
        /// <summary>
        /// Search box of the grid's search panel, set only when the user preference shows the
        /// panel; `ReportList_KeyDown` moves keyboard focus between it and the grid.
        /// </summary>
        private IInputElement _reportListSearchBox;
        /// <summary>
        /// Image shown on `ImgButtonLabel` while the info row is collapsed.
        /// </summary>
        private BitmapImage _arrow_slide_up;
        /// <summary>
        /// Image shown on `ImgButtonLabel` after the info row has been expanded.
        /// </summary>
        private BitmapImage _arrow_slide_down;
        /// <summary>
        /// Page settings for quick print, loaded from the view model before each print and read
        /// back from the link after the preview window closes.
        /// </summary>
        private QuickPrintSettings _quickPrintPageSettings;

        /// <summary>
        /// The report's screen (ReportViewFactory): the view model's requests go to this view (the
        /// finalizer takes them off again); its ribbon only when showMenu.
        /// </summary>
        public ReportView(ReportViewModel viewModel, bool showMenu)
        {
            _viewModel = viewModel;
            // `DataContext` is set before `InitializeComponent`, so bindings created by the XAML
            // see the view model on their first evaluation.
            DataContext = viewModel;
            InitializeComponent();
            // Without a menu the ribbon is only collapsed; the `Ribbon` property still returns it.
            MainRibbon.Visibility = showMenu ? Visibility.Visible : Visibility.Collapsed;
            _quickPrintPageSettings = new QuickPrintSettings();

            // Every subscription here has a matching removal in the finalizer, so a new handler
            // needs both. Some handlers return values (layout strings, the XLS stream), which lets
            // the view model pull data from the view through events.
            _viewModel.NewPrintLayoutRequest += viewModel_NewPrintLayoutRequest;
            _viewModel.ManageFiltersRequest += viewModel_ManageFiltersRequest;
            _viewModel.SaveActualFilterRequest += viewModel_SaveActualFilterRequest;
            _viewModel.ExportRequest += viewModel_ExportRequest;
            _viewModel.ManageViewsRequest += viewModel_ManageViewsRequest;
            _viewModel.SaveActualViewRequest += viewModel_SaveActualViewRequest;
            _viewModel.UpdateViewRequest += viewModel_UpdateViewRequest;
            _viewModel.QuickFilterRequest += QuickFilterRequest;
            _viewModel.TotalSummaryConfigRequest += TotalSummaryConfigRequest;
            _viewModel.MenuChanged += viewModel_MenuChanged;
            _viewModel.SetGridSettings += _viewModel_SetGridSettings;
            _viewModel.SortColumnsRequest += SortColumnsRequest;
            _viewModel.GetLayoutSettings += _viewModel_GetLayoutSettings;
            _viewModel.GetVisibleDataRequest += viewModel_GetVisibleData;
            _viewModel.GetOriginalGridSettings += _viewModel_GetOriginalGridSettings;
            _viewModel.QuickPrintRequest += _viewModel_QuickPrintRequest;
            _viewModel.RequestPasswordSelection += viewModel_RequestPasswordSelection;
            _viewModel.ShowDynamicGridFieldsRequest += _viewModel_ShowDynamicGridFieldsRequest;
            _viewModel.RefreshData += _viewModel_RefreshData;
            _viewModel.GetXLS += GetXLSStream;
            _viewModel.SetGridColumnsName += _viewModel_SetGridColumnsName;

            // Grid columns can be generated after construction; this handler names the columns and
            // applies layout the first time any column exists, then unsubscribes itself.
            ReportList.Columns.CollectionChanged += ReportListColumns_CollectionChanged;
            // The `Loaded` handler removes itself when it finishes, so the setup runs once even if
            // the control is loaded again.
            Loaded += ReportView_Loaded;
        }

        /// <summary>
        /// Each caption update is queued on the grid's dispatcher with `BeginInvoke`, so the event
        /// can be raised from any thread and headers change afterwards rather than during the call.
        /// </summary>
        private void _viewModel_ColumnCaptionsRefresh(object sender, ColumnCaptionRefreshEventArgs e)
        {
            foreach (var c in e.Columns)
            {
                ReportList.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    // Matches the first grid column whose `FieldName` equals the event's field;
                    // fields without a grid column are skipped.
                    GridColumn gc = ReportList.Columns.FirstOrDefault(x => x.FieldName == c.FieldName);
                    if (gc != null)
                    {
                        gc.Header = c.FieldCaption;
                    }
                }));
            }
        }

        /// <summary>
        /// Detaches exactly the handlers the constructor attached, in the same order.
        /// </summary>
        ~ReportView()
        {
            _viewModel.NewPrintLayoutRequest -= viewModel_NewPrintLayoutRequest;
            _viewModel.ManageFiltersRequest -= viewModel_ManageFiltersRequest;
            _viewModel.SaveActualFilterRequest -= viewModel_SaveActualFilterRequest;
            _viewModel.ExportRequest -= viewModel_ExportRequest;
            _viewModel.ManageViewsRequest -= viewModel_ManageViewsRequest;
            _viewModel.SaveActualViewRequest -= viewModel_SaveActualViewRequest;
            _viewModel.UpdateViewRequest -= viewModel_UpdateViewRequest;
            _viewModel.QuickFilterRequest -= QuickFilterRequest;
            _viewModel.TotalSummaryConfigRequest -= TotalSummaryConfigRequest;
            _viewModel.MenuChanged -= viewModel_MenuChanged;
            _viewModel.SetGridSettings -= _viewModel_SetGridSettings;
            _viewModel.SortColumnsRequest -= SortColumnsRequest;
            _viewModel.GetLayoutSettings -= _viewModel_GetLayoutSettings;
            _viewModel.GetVisibleDataRequest -= viewModel_GetVisibleData;
            _viewModel.GetOriginalGridSettings -= _viewModel_GetOriginalGridSettings;
            _viewModel.QuickPrintRequest -= _viewModel_QuickPrintRequest;
            _viewModel.RequestPasswordSelection -= viewModel_RequestPasswordSelection;
            _viewModel.ShowDynamicGridFieldsRequest -= _viewModel_ShowDynamicGridFieldsRequest;
            _viewModel.RefreshData -= _viewModel_RefreshData;
            _viewModel.GetXLS -= GetXLSStream;
            _viewModel.SetGridColumnsName -= _viewModel_SetGridColumnsName;
        }

        /// <summary>
        /// Runs directly when already on the UI thread; otherwise it runs the same steps through
        /// the dispatcher. `BeginDataUpdate` and `EndDataUpdate` bracket the change so the grid
        /// recalculates once.
        /// </summary>
        private void _viewModel_RefreshData(object sender, EventArgs e)
        {
            if (Dispatcher.CheckAccess())
            {
                ReportList.BeginDataUpdate();
                // Equal hash codes are taken to mean the grid already shows the model's
                // collection, so only a refresh is done; otherwise the model's current `Values`
                // collection is bound as the new source.
                if (ReportList.ItemsSource.GetHashCode() == _viewModel.Model.Values.GetHashCode())
                {
                    ReportList.RefreshData();
                }

                else
                {
                    ReportList.ItemsSource = _viewModel.Model.Values;
                }


                ReportList.EndDataUpdate();

                // A tree list with `AutoExpandAllNodes` is expanded again after the data change.
                if (ReportList.View is TreeListView)
                {
                    var view = (TreeListView)ReportList.View;
                    if (view.AutoExpandAllNodes)
                    {
                        view.ExpandAllNodes();
                    }
                }
            }
            else
            {
                // `Invoke` is synchronous: the raising thread waits until the grid update has run
                // at `Background` priority.
                Dispatcher.Invoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    ReportList.BeginDataUpdate();
                    if (ReportList.ItemsSource.GetHashCode() == _viewModel.Model.Values.GetHashCode())
                    {
                        ReportList.RefreshData();
                    }

                    else
                    {
                        ReportList.ItemsSource = _viewModel.Model.Values;
                    }

                    ReportList.EndDataUpdate();

                    if (ReportList.View is TreeListView)
                    {
                        var view = (TreeListView)ReportList.View;
                        if (view.AutoExpandAllNodes)
                        {
                            view.ExpandAllNodes();
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Builds the default-view key from the report name for dynamic reports or from the values
        /// type name otherwise; for a values type named Invoice the key is
        /// `Invoice.ReportList.DefaultView`. The applied view is passed in, or null when none
        /// matches, and `SingleOrDefault` throws if two views share the applied id.
        /// </summary>
        private void SortColumnsRequest(object sender, EventArgs e)
        {
            string str;
            if (_viewModel.Model is DynamicReport)
            {
                str = _viewModel.Model.Name + ".ReportList.DefaultView";
            }
            else
            {
                str = _viewModel.Model.ValuesType.Name + ".ReportList.DefaultView";
            }
            
            var filterLayout = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));
            SortColumnsView window = new SortColumnsView(ReportList, str, filterLayout);
            window.ShowDialog();
        }

        /// <summary>
        /// Acts only for models implementing `ISwiftImport`; the grid is refreshed only when the
        /// dialog returns true.
        /// </summary>
        private void _viewModel_ShowSwiftImportRequest(object sender, EventArgs e)
        {
            ReportBase report = _viewModel.Model;
            if (report != null && report is ISwiftImport)
            {
                SwiftImportApplyView window = new SwiftImportApplyView((ISwiftImport)_viewModel.Model);
                if (window.ShowDialog().GetValueOrDefault(false))
                {
                    ReportList.RefreshData();
                }
            }
        }
        /// <summary>
        /// Shows a waiting dialog, then collects the columns visible in the live grid and the rows
        /// currently shown, and builds an off-screen grid with print styles and the live layout. It
        /// measures whether the summed column widths exceed the page width. If they fit, a preview
        /// opens without a question; otherwise the user chooses between printing anyway (No),
        /// opening the view manager (Yes) or stopping (Cancel).
        /// </summary>
        private void _viewModel_QuickPrintRequest(object sender, EventArgs e)
        {
            CancellationTokenSource cancellationTokenSource = MessageDispatcher.ShowWaitingDialog(Language.Translate(40073), true);
            var columnList = new List<Column>();
            ObservableCollection<Column> sourceItems;
            // `ToDictionary` throws if two grid columns share a `FieldName`.
            Dictionary<string, GridColumn> readOnlycolums = ReportList.Columns.ToDictionary(x => x.FieldName, y => y);
            // Column definitions come from the model's `Columns` for dynamic reports, or when that
            // collection is non-empty; otherwise they are derived from `ValuesType`.
            if (_viewModel.Model is DynamicReport)
            {
                sourceItems = _viewModel.Model.Columns;
            }
            else if (_viewModel.Model.Columns != null && _viewModel.Model.Columns.Count > 0)
            {
                sourceItems = _viewModel.Model.Columns;
            }
            else
            {
                sourceItems = _viewModel.Model.ValuesType.GetColumns();
            }
            
            if (sourceItems != null)
            {
                
                // Only columns visible in the live grid are printed. The `Column` objects are
                // changed in place, taking the width and visible index the user currently sees.
                foreach (Column c in sourceItems)
                {
                    if (readOnlycolums.ContainsKey(c.FieldName) && readOnlycolums[c.FieldName].Visible)
                    {
                        c.Visible = true;
                        c.Width = readOnlycolums[c.FieldName].ActualHeaderWidth;
                        c.VisibleIndex = readOnlycolums[c.FieldName].VisibleIndex;
                        columnList.Add(c);
                    }
                }
            }

            // The rows match the screen: filtered rows in display order, including rows inside
            // collapsed groups. Sensitive values are cleared from this copy before it is printed.
            var prData = GetVisibleData();
            SensitiveDataManager.ClearSensitiveDataToExport(_viewModel.ModelType, prData);
            var tableView = new TableView
            {
                AllowFixedColumnMenu = true,
                Style = (Style)FindResource("ReportViewStyle"),
                PrintColumnHeaderStyle = (Style)FindResource("HeaderStyle"),
                PrintGroupRowStyle = (Style)FindResource("GroupRowStyle"),
                PrintGroupFooterStyle = (Style)FindResource("GroupFooterStyle"),
                PrintCellStyle = (Style)FindResource("CellStyle"),
                PrintTotalSummaryStyle = (Style)FindResource("TotalSummaryStyle"),
                PrintFixedTotalSummaryStyle = (Style)FindResource("FixedTotalSummaryStyle")
            };

            // `ColumnsSource` makes the print grid generate its columns from `columnList` through
            // the view model's column generator style.
            var grid = new GridControl
            {
                ColumnGeneratorStyle = new ColumnGeneratorConverter().Convert(_viewModel.ColumnGenerator, null, null, null) as Style,
                ColumnsSource = columnList,
                ItemsSource = prData,
                View = tableView
            };

            // The cell-template dictionary is loaded only to find the printing style for
            // amount-with-currency columns.
            ResourceDictionary templateDict = new ResourceDictionary()
            {
                Source = new Uri("/RalnoRa.GC;component/DataTemplates/CellTemplates.xaml", UriKind.RelativeOrAbsolute)
            };

            foreach (GridColumn item in grid.Columns)
            {
                if (readOnlycolums.ContainsKey(item.FieldName))
                {
                    item.Width = readOnlycolums[item.FieldName].ActualHeaderWidth;
                }

                // Only columns tagged with `AmountWithCurrencyFieldCellTemplateAttribute` get the
                // print cell style, and only when the dictionary holds that key as a `Style`.
                if (item.Tag is AmountWithCurrencyFieldCellTemplateAttribute && templateDict.Contains("cell_amount_w_currencyField_printingStyle") && templateDict["cell_amount_w_currencyField_printingStyle"] is Style style)
                {
                    item.PrintCellStyle = style;
                }
            }

            // The live grid's layout (grouping, sorting and filter) is copied through a memory
            // stream; `Position` is reset to 0 so the restore reads from the start.
            using (Stream stream = new MemoryStream())
            {
                ReportList.SaveLayoutToStream(stream);
                stream.Position = 0;
                grid.RestoreLayoutFromStream(stream);
            }

            // The rows were already filtered by `GetVisibleData`, so the copied filter is dropped.
            grid.FilterCriteria = null;
            // A throwaway link around an empty grid exists only to build a document with the
            // current page settings and read the usable page width.
            var printableLink = new PrintableControlLink((TableView)new GridControl
            {
                View = new TableView()
            }.View);

            _quickPrintPageSettings.LoadSettings(_viewModel);
            _quickPrintPageSettings.FillSettings(printableLink);

            //Kontrola, či po stĺpce sa zmestia na stránke
            printableLink.CreateDocument(true);
            double pageWidth = printableLink.PrintingSystem.PageBounds.Width;

            MessageResult messageResult = MessageResult.No;
            bool useRecomendation = true;
            double widthForPrint = 0;
            // The running total is checked before each column is added, and columns with a NaN
            // width are skipped. With a page width of 800 and four columns of 300, the total is
            // 900 after the third column, so the fourth sets the flag false; with only three such
            // columns the loop ends and the flag stays true.
            foreach (GridColumn item in grid.Columns)
            {
                if (widthForPrint <= pageWidth)
                {
                    if (!item.ActualDataWidth.Equals(Double.NaN))
                    {
                        widthForPrint += item.ActualDataWidth;
                    }
                }
                else
                {
                    useRecomendation = false;
                    break;
                }
            }

            // Konec kontroly
            cancellationTokenSource.Cancel();
            // The waiting dialog is cancelled just before this point so the question is not
            // hidden. `messageResult` starts as No, which is what makes a fitting layout go
            // straight to the preview; Cancel matches neither branch and ends the method.
            if (!useRecomendation)
            {
                messageResult = MessageDispatcher.Show(Language.Translate(37234),
                    Language.Translate(33641), MessageButton.YesNoCancel, MessageImage.Question);
            }

            if (messageResult == MessageResult.No)
            {
                // A maximized modal preview; `ShowDialog` blocks until it closes, and only then
                // are the page settings saved.
                DocumentPreviewWindow printPreviewWindow = new DocumentPreviewWindow()
                {
                    WindowState = WindowState.Maximized,
                    Title = Language.Translate(37233)
                };
                var link = new PrintableControlLink(tableView);
                //Add header
                link.ReportHeaderTemplate = (DataTemplate)Resources["pageHeader"];
                // When the applied view's name equals the translated default-view name, the report
                // title becomes the header; for any other view the user chooses between the view
                // name and the title.
                if (_viewModel.AppliedViewName == Language.Translate(33098)) //Default view
                {
                    link.ReportHeaderData = _viewModel.Title;
                }
                else
                {
                    if (MessageDispatcher.Show(Language.Translate(38373), Language.Translate(38374), MessageButton.YesNo,
                        MessageImage.Question) == MessageResult.Yes)
                    {
                        link.ReportHeaderData = _viewModel.AppliedViewName;
                    }
                    else
                    {
                        link.ReportHeaderData = _viewModel.Title;
                    }
                }

                //Add Footer
                link.PageFooterTemplate = (DataTemplate)Resources["pageFooter"];
                // The footer template is bound to the whole view model.
                link.PageFooterData = _viewModel;

                // The same page settings as the measuring link are applied to the real link; after
                // the preview closes they are read back from the link and saved, so changes made
                // in the preview persist.
                _quickPrintPageSettings.FillSettings(link);
                // The export is logged as personal-data output under the name `QuickPrint` before
                // the document is built.
                _viewModel.PersonalDataExportLog("QuickPrint");
                printPreviewWindow.PreviewControl.DocumentSource = link;
                link.CreateDocument(true);
                printPreviewWindow.ShowInTaskbar = true;
                printPreviewWindow.ShowDialog();

                _quickPrintPageSettings.SaveSettings(link);
            }
            //Modify layout button
            else if (messageResult == MessageResult.Yes)
            {
                // Same key scheme as the views manager, ending in `.ReportList.InitialView`, so
                // the user can change the layout to fit the page.
                string btnModifyFieldsFullPath;
                if (_viewModel.Model is DynamicReport)
                {
                    btnModifyFieldsFullPath = _viewModel.Model.Name + ".ReportList.InitialView";
                }
                else
                {
                    btnModifyFieldsFullPath = _viewModel.Model.ValuesType.Name + ".ReportList.InitialView";
                }

                ViewManagerView window =
                    new ViewManagerView(_viewModel, _viewModel, _viewModel.Model.ValuesType,
                        btnModifyFieldsFullPath);
                window.ShowDialog();
            }
        }
        /// <summary>
        /// Picks the settings keys, loads the panel and info-row settings, names the columns and
        /// applies the search-panel preference. It then snapshots the original layout, applies the
        /// info-row settings and lets the view model load its views before restoring the saved dock
        /// layout. Any exception is logged and the handler still unsubscribes itself.
        /// </summary>
        private void ReportView_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_viewModel.Model is DynamicReport)
                {
                    _settings = new ReportViewPanelSettings(_viewModel.Model.Name + ".ReportList.View");
                    _labelInfoSettings = new RalnoRa.GC.Views.LabelInfoSettings();
                }
                else
                {
                    _settings = new ReportViewPanelSettings(_viewModel.Model.ValuesType.Name + ".ReportList.View");
                    _labelInfoSettings = new RalnoRa.GC.Views.LabelInfoSettings(this._viewModel.ModelType.Name + ".ReportList.LabelInfoSettings");
                }

                SetGridColumnsName();

                if (!(_viewModel.Model is DynamicReport))
                {
                    // The dynamic-fields configuration uses an empty GUID string unless the view
                    // model has a `DynamicReportGuid`.
                    var config = new DynamicGridFieldsConfiguration(this._viewModel.ModelType, "");
                    List<IConfig> _configs = new List<IConfig>();
                    if (!string.IsNullOrEmpty(_viewModel.DynamicReportGuid))
                    {
                        config = new DynamicGridFieldsConfiguration(this._viewModel.ModelType, _viewModel.DynamicReportGuid);
                    }
                    // Without summary data the summary row gets height 0 and the splitter is
                    // hidden; the info-row settings are then not loaded and keep their defaults.
                    if (_viewModel.Model.ReportSummaryData == null)
                    {
                        ReportSummary.Content = null;
                        MainGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
                        GridSplitter.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        _configs.Add(this._labelInfoSettings);
                    }

                    // Panel settings and, when present, info-row settings are loaded together by
                    // one `ConfigProvider.Load` call before the dynamic fields are applied to the
                    // view model.
                    _configs.Add(_settings);
                    ConfigProvider configProvider = new ConfigProvider();
                    configProvider.Load(_configs);
                    DynamicGridFieldsConfigProvider dynamicConfigProvider = new DynamicGridFieldsConfigProvider();
                    dynamicConfigProvider.Get(config);

                    _viewModel.UpdateDynamicFields(config);
                }
                else
                {
                    // Dynamic reports load only the panel settings, and their summary row is
                    // always hidden.
                    ConfigProvider configProvider = new ConfigProvider();
                    configProvider.Get(_settings);

                    ReportSummary.Content = null;
                    MainGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
                    GridSplitter.Visibility = Visibility.Collapsed;
                }

                // The search panel is shown only when a current user exists with preferences that
                // ask for it; only then is `_reportListSearchBox` set for keyboard handling.
                if (SystemSettings.CurrentUser != null && SystemSettings.CurrentUser.Preferences != null && SystemSettings.CurrentUser.Preferences.ShowSearchPanelInReports)
                {
                    ReportList.View.ShowSearchPanelMode = ShowSearchPanelMode.Always;
                    _reportListSearchBox = ReportList.View.SearchControl as IInputElement;
                }
                else
                {
                    ReportList.View.ShowSearchPanelMode = ShowSearchPanelMode.Never;
                }

                // The snapshot is taken before views are loaded and the saved dock layout is
                // restored, so it holds the grid as built from the XAML and its columns.
                _originalGridSettings = SaveGridLayoutToBase64();

                // Applies the info-row height and visibility just read from the stored settings.
                LoadSettings();

                // Views are loaded before `OnViewLoaded` so the view model can apply a view from
                // the list it just loaded.
                _viewModel.LoadViews();
                _viewModel.OnViewLoaded();

                try
                {
                    // Only non-dynamic reports restore the dock layout here; dynamic reports do it
                    // in the column handler once their columns exist. Invalid Base64 or layout
                    // data is swallowed so the rest of the setup still runs.
                    if (_settings != null && !string.IsNullOrEmpty(_settings.Settings) && !(_viewModel.Model is DynamicReport))
                    {
                        using (MemoryStream settingsStream = new MemoryStream(Convert.FromBase64String(_settings.Settings)))
                        {
                            settingsStream.Seek(0, SeekOrigin.Begin);
                            uiLayoutManager.RestoreLayoutFromStream(settingsStream);
                        }
                    }
                }
                catch (Exception)
                {

                }
                // For multiple selection the grid switches to row selection and binds its
                // `SelectedItems` to the view model's `SelectedItems` property.
                if (_viewModel.Model.AllowMultipleSelection)
                {
                    ReportList.SelectionMode = MultiSelectMode.Row;
                    var b = new Binding("SelectedItems") { Source = this.DataContext };
                    ReportList.SetBinding(DevExpress.Xpf.Grid.DataControlBase.SelectedItemsProperty, b);
                }
            }
            catch (Exception exception)
            {
                Log.Write(exception);
            }

            this.Loaded -= ReportView_Loaded;
        }

        /// <summary>
        /// Returns the snapshot from `Loaded`, or from the first column generation for dynamic
        /// reports.
        /// </summary>
        private string _viewModel_GetOriginalGridSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }

        /// <summary>
        /// Answers the layout request with the same snapshot string as the original-settings
        /// request.
        /// </summary>
        private string _viewModel_GetLayoutSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }

        /// <summary>
        /// Pushes the grid's current layout as Base64 into the view model's `GridSettings`.
        /// </summary>
        private void _viewModel_SetGridSettings(object sender, EventArgs e)
        {
            _viewModel.GridSettings = SaveGridLayoutToBase64();
        }

        /// <summary>
        /// The ribbon is rebuilt only when a changed menu is given, passing the view id and the
        /// view model's class display name.
        /// </summary>
        private void viewModel_MenuChanged(object sender, ReportMenuChangedEventArgs e)
        {
            if (e.ChangedMenu != null)
            {
                RibbonBuilder.Refresh(MainRibbon, e.ChangedMenu, new Tuple<string, string>(_viewModel.ViewId, _viewModel.GetType().GetClassDisplayName(false)));
            }
        }

        /// <summary>
        /// The quick filter dialog works directly on the live grid and the report's values type.
        /// </summary>
        private void QuickFilterRequest(object sender, EventArgs e)
        {
            FastFilterView fastFilterView = new GC.Views.FastFilterView(ReportList, _viewModel.Model.ValuesType, null);
            fastFilterView.ShowDialog();
        }

        /// <summary>
        /// The event arguments are filled and marked handled only when the name dialog is
        /// confirmed; the dialog's project and layout types are cast to the layout enums.
        /// </summary>
        private void viewModel_NewPrintLayoutRequest(object sender, NewPrintLayoutEventArgs e)
        {
            LayoutNameRequestView view = new LayoutNameRequestView(_viewModel.Layouts);
            if (view.ShowDialog().GetValueOrDefault())
            {
                e.Handled = true;
                e.Name = view.LayoutName;
                e.ProjectType = (LayoutProjectType)view.ProjectType;
                e.LayoutType = (LayoutTypes)view.LayoutType;
            }
        }
        private void viewModel_ManageFiltersRequest(object sender, EventArgs e)
        {
            // Opens the filter manager without a filter to save.
            FilterManagerView manager = new FilterManagerView(_viewModel, false, null);
            manager.ShowDialog();
        }

        private void viewModel_SaveActualFilterRequest(object sender, EventArgs e)
        {
            // Passes the view model's current `GridFilter` so the dialog can save it.
            FilterManagerView manager = new FilterManagerView(_viewModel, false, _viewModel.GridFilter);
            manager.ShowDialog();
        }

        private void viewModel_ManageViewsRequest(object sender, EventArgs e)
        {
            // Uses the report name for dynamic reports and the values type name otherwise, each
            // followed by `.ReportList.InitialView`.
            string btnModifyFieldsFullPath = string.Empty;
            if (_viewModel.Model is DynamicReport)
            {
                btnModifyFieldsFullPath = _viewModel.Model.Name + ".ReportList.InitialView";
            }
            else
            {
                btnModifyFieldsFullPath = _viewModel.Model.ValuesType.Name + ".ReportList.InitialView";
            }

            ViewManagerView window = new ViewManagerView(_viewModel, _viewModel, _viewModel.Model.ValuesType,
                btnModifyFieldsFullPath);
            window.ShowDialog();
        }

        private void viewModel_SaveActualViewRequest(object sender, EventArgs e)
        {
            string btnModifyFieldsFullPath = string.Empty;
            if (_viewModel.Model is DynamicReport)
            {
                btnModifyFieldsFullPath = _viewModel.Model.Name + ".ReportList.InitialView";
            }
            else
            {
                btnModifyFieldsFullPath = _viewModel.Model.ValuesType.Name + ".ReportList.InitialView";
            }

            // The dialog receives the live grid so it can read the current layout when saving the
            // view.
            SaveActualView window = new SaveActualView(_viewModel, _viewModel.Model.ValuesType, ReportList, btnModifyFieldsFullPath);
            window.ShowDialog();
        }

        /// <summary>
        /// Exports only from table or tree-list views. The file dialog filter is built from the
        /// export type, and for XLS it adds a second `.xlsx` entry.
        /// </summary>
        private void viewModel_ExportRequest(object sender, ExportEventArgs e)
        {
            if (this.ReportList.View is TableView || this.ReportList.View is TreeListView)
            {
                var saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.DefaultExt = e.ExportType.ToLower();
                saveFileDialog.Title = Language.Translate(34737) + e.ExportType;
                saveFileDialog.InitialDirectory = @"C:\GC_Exports";
                if (e.ExportType.ToLower() == "xls")
                {
                    saveFileDialog.Filter = "(." + e.ExportType.ToLower() + ")|*." + e.ExportType.ToLower() + "|(.xlsx)|*.xlsx";
                }
                else
                {
                    saveFileDialog.Filter = "(." + e.ExportType.ToLower() + ")|*." + e.ExportType.ToLower();
                }

                var result = saveFileDialog.ShowDialog();
                // `FilterIndex` is 1-based, so 2 is the `.xlsx` entry. The event argument is
                // rewritten to `XLSX`, which both the raiser and the `switch` in `Export` then
                // see.
                if (e.ExportType == "XLS" && saveFileDialog.FilterIndex == 2)
                {
                    e.ExportType = "XLSX";
                }
                // Export runs only when the dialog result's text is `OK`.
                if (result.ToString() == "OK")
                {
                    Export(e.ExportType, saveFileDialog.FileName);
                }
            }
        }
        /// <summary>
        /// Reapplies the stored layout of the view whose id equals `AppliedView`; nothing happens
        /// when none matches, and errors are logged.
        /// </summary>
        private void viewModel_UpdateViewRequest(object sender, EventArgs e)
        {
            try
            {
                LayoutView lv = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));
                if (lv != null)
                {
                    GetLayoutSettings(lv);
                }
            }
            catch(Exception exception)
            {
                Log.Write(exception);
            }
        }
        /// <summary>
        /// Acts on the first change that leaves at least one column, then unsubscribes, so later
        /// column changes do not rerun it.
        /// </summary>
        private void ReportListColumns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (ReportList.Columns.Count > 0)
                {
                    ReportList.Columns.CollectionChanged -= ReportListColumns_CollectionChanged;

                    foreach (GridColumn column in ReportList.Columns)
                    {
                        try
                        {
                            // Dots, spaces and parentheses become underscores, so "Amount (EUR)"
                            // becomes "Amount__EUR_". If setting the name throws, the column falls
                            // back to `Column_` plus its index.
                            column.Name = column.FieldName
                                .Replace(".", "_")
                                .Replace(" ", "_")
                                .Replace("(", "_")
                                .Replace(")", "_");
                        }
                        catch
                        {
                            column.Name = "Column_" + ReportList.Columns.IndexOf(column).ToString();
                        }
                    }
                    
                    
                    // Dynamic report columns exist only from this point, so the original layout
                    // snapshot is taken and the saved dock layout restored here rather than in
                    // `Loaded`.
                    if(_viewModel.Model is DynamicReport)
                    {
                        _originalGridSettings = SaveGridLayoutToBase64();
                        if (_settings != null && !string.IsNullOrEmpty(_settings.Settings))
                        {
                            using (MemoryStream settingsStream = new MemoryStream(Convert.FromBase64String(_settings.Settings)))
                            {
                                settingsStream.Seek(0, SeekOrigin.Begin);
                                uiLayoutManager.RestoreLayoutFromStream(settingsStream);
                            }
                        }
                    }
                    // The applied view's layout is reapplied to the newly generated columns before
                    // dynamic formatting is set.
                    LayoutView lv = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));
                    if (lv != null)
                    {
                        GetLayoutSettings(lv);
                    }
                    SetupFormatting();
                }
            }
            catch (Exception e2)
            {
                Log.Write(e2);
            }
        }

        /// <summary>
        /// Applies only to dynamic reports with fields. Each field with a non-empty `Formatting`
        /// and a matching grid column gets a masked display: a date mask for `DateTime`, a
        /// regular-expression mask for `string`, or a numeric mask for `decimal`. Fields of other
        /// types keep their default editor.
        /// </summary>
        private void SetupFormatting()
        {
            if (_viewModel.Model is DynamicReport && (DynamicReport)_viewModel.Model is DynamicReport _dr && _dr.Data.Fields != null && _dr.Data.Fields.Count > 0)
            {
                List<DynamicReportField> _formattingFields = new List<DynamicReportField>(_dr.Data.Fields.Where(x => !string.IsNullOrEmpty(x.Formatting)));
                foreach (DynamicReportField field in _formattingFields)
                {
                    var _gridColumn = ReportList.Columns.FirstOrDefault(x => x.FieldName.Equals(field.Name));
                    if (_gridColumn != null)
                    {
                        if (field.FieldType == typeof(DateTime))
                        {
                            _gridColumn.EditSettings = new DateEditSettings()
                            {
                                MaskType = DevExpress.Xpf.Editors.MaskType.DateTime,
                                Mask = field.Formatting,
                                MaskUseAsDisplayFormat = true
                            };
                        }
                        else if (field.FieldType == typeof(string))
                        {
                            // String fields whose formatting starts with "@" keep their default
                            // editor.
                            if (string.IsNullOrEmpty(field.Formatting) || !field.Formatting.StartsWith("@"))
                            {
                                _gridColumn.EditSettings = new TextEditSettings()
                                {
                                    MaskType = DevExpress.Xpf.Editors.MaskType.Regular,
                                    Mask = field.Formatting,
                                    MaskUseAsDisplayFormat = true
                                };
                            }
                        }
                        else if (field.FieldType == typeof(decimal))
                        {
                            _gridColumn.EditSettings = new TextEditSettings()
                            {
                                MaskType = DevExpress.Xpf.Editors.MaskType.Numeric,
                                Mask = field.Formatting,
                                MaskUseAsDisplayFormat = true
                            };
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Typed access to the view model given to the constructor.
        /// </summary>
        public ReportViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        /// <summary>
        /// Raised by `Close` after the view model has been told the view closed.
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Shows the control and gives it keyboard focus.
        /// </summary>
        public void Show()
        {
            Visibility = Visibility.Visible;
            Focus();
        }

        public void Show(object Entity)
        {
            // Showing an entity is not supported by this view; the call always throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// When hosted in a `ContentPresenter` inside a `DocumentPanel`, the panel is marked closed
        /// first. The view model is notified before `ViewClosed` is raised.
        /// </summary>
        public void Close()
        {
            if (Parent is ContentPresenter container && container.Parent is DocumentPanel panel)
                panel.Closed = true;
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                // The event carries the view model's `ViewId`.
                var args = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, args);
            }
        }

        /// <summary>
        /// Returns the ribbon even when it was collapsed because no menu was wanted.
        /// </summary>
        public object Ribbon
        {
            get
            {
                return MainRibbon;
            }
        }


        public string ViewId
        {
            get
            {
                // Delegates to the view model, so it matches the id used in `ViewClosedEventArgs`.
                return _viewModel.ViewId;
            }
        }

        /// <summary>
        /// The action given to `ProgressDialog.ExecuteSTA` hands the export to the control's
        /// dispatcher with `Invoke`, so the grid is used only on its own thread while the progress
        /// dialog shows. An export type outside the five cases writes nothing.
        /// </summary>
        private void Export(string exportType, string path)
        {
            ProgressDialog.ExecuteSTA(Window.GetWindow(this), Language.Translate(34738) + exportType, new System.Action(() =>
            {
                Dispatcher.Invoke(new System.Action(() =>
                {
                    switch (exportType)
                    {
                        case "PDF":
                            {
                                if (ReportList.View is TableView)
                                {
                                    (ReportList.View as TableView).ExportToPdf(path);
                                }
                                else if (ReportList.View is TreeListView)
                                {
                                    (ReportList.View as TreeListView).ExportToPdf(path);
                                }
                                // After a PDF is written, signing depends on the configuration:
                                // with none it is signed internally, with `SignListings` it is
                                // signed, and otherwise the file stays unsigned.
                                var presenter = new RalnoRa.Business.PDFSigningManager();
                                var pDFSignatureConfig = presenter.GetPDFSignatureConfig();
                                if (pDFSignatureConfig != null && pDFSignatureConfig.SignListings)
                                {
                                    presenter.Sign(path);
                                }
                                else if (pDFSignatureConfig == null)
                                {
                                    presenter.SignInternal(path);
                                }
                                break;
                            }
                        case "XLS":
                            {
                                // XLS output is WYSIWYG with all groups expanded, and text is
                                // written as values.
                                if (ReportList.View is TableView)
                                {
                                    (ReportList.View as TableView).ExportToXls(path, new XlsExportOptionsEx(TextExportMode.Value) { ExportType = DevExpress.Export.ExportType.WYSIWYG, GroupState = DevExpress.Export.GroupState.ExpandAll });
                                }
                                else if (ReportList.View is TreeListView)
                                {
                                    (ReportList.View as TreeListView).ExportToXls(path, new XlsExportOptionsEx(TextExportMode.Value) { ExportType = DevExpress.Export.ExportType.WYSIWYG, GroupState = DevExpress.Export.GroupState.ExpandAll });
                                }
                                break;
                            }
                        case "XLSX":
                            {
                                // XLSX output is WYSIWYG without the group-state option used for
                                // XLS.
                                if (ReportList.View is TableView)
                                {
                                    (ReportList.View as TableView).ExportToXlsx(path, new XlsxExportOptionsEx(TextExportMode.Value) { ExportType = DevExpress.Export.ExportType.WYSIWYG, });
                                }
                                else if (ReportList.View is TreeListView)
                                {
                                    (ReportList.View as TreeListView).ExportToXlsx(path, new XlsxExportOptionsEx(TextExportMode.Value) { ExportType = DevExpress.Export.ExportType.WYSIWYG, });
                                }
                                break;
                            }
                        case "CSV":
                            {
                                // CSV writes cell values rather than display text.
                                if (ReportList.View is TableView)
                                {
                                    (ReportList.View as TableView).ExportToCsv(path, new CsvExportOptions { TextExportMode = TextExportMode.Value });
                                }
                                else if (ReportList.View is TreeListView)
                                {
                                    (ReportList.View as TreeListView).ExportToCsv(path, new CsvExportOptions { TextExportMode = TextExportMode.Value });
                                }
                                break;
                            }
                        case "HTML":
                            {
                                if (ReportList.View is TableView)
                                {
                                    (ReportList.View as TableView).ExportToHtml(path);
                                }
                                else if (ReportList.View is TreeListView)
                                {
                                    (ReportList.View as TreeListView).ExportToHtml(path);
                                }
                                break;
                            }
                    }
                }));
            }));
        }

        /// <summary>
        /// Clears the search text but keeps the search filter settings, then removes sorting from
        /// non-grouped columns. It snapshots the grid and dock layouts on the UI thread and saves
        /// them on a `BackgroundWorker`; the method returns before the save runs.
        /// </summary>
        public void SaveSettings()
        {
            // The search text is cleared so the saved layout carries none.
            ReportList.View.SearchString = null;
            SearchControl searchPanel = ReportList.View.SearchControl;
            if (searchPanel != null)
            {
                ReportList.View.SearchPanelFindFilter = searchPanel.FilterCondition;
                ReportList.View.SearchPanelCriteriaOperatorType = searchPanel.CriteriaOperatorType;
            }

            try
            {
                // The flag opens `BeginDataUpdate` only once, when the first sorted column is
                // found, and closes it with one `EndDataUpdate`; errors while clearing sorting are
                // ignored.
                bool flag = false;
                foreach (GridColumn column in ReportList.Columns)
                {
                    // Grouped columns keep their sort order because their groups are ordered by
                    // it.
                    if (column.SortOrder != DevExpress.Data.ColumnSortOrder.None && !column.IsGrouped)
                    {
                        if (!flag)
                        {
                            ReportList.BeginDataUpdate();
                            flag = true;
                        }

                        column.SortOrder = DevExpress.Data.ColumnSortOrder.None;
                    }
                }

                if (flag)
                {
                    ReportList.EndDataUpdate();
                }
            }
            catch
            {
                //ignore..
            }

            // The snapshot is taken after sorting is cleared; `GetLayoutSettings` also clears
            // sorting after restoring and reapplies it from the view's `ColumnsSort`.
            string layoutSettings = SaveGridLayoutToBase64();
            using (MemoryStream stream = new MemoryStream())
            {
                // Writes into `_settings`, which exists only after `Loaded` has run.
                uiLayoutManager.SaveLayoutToStream(stream);
                _settings.Settings = Convert.ToBase64String(stream.ToArray());
            }

            // The row height is read on the UI thread before the worker starts; the worker uses
            // this captured value and the fields.
            var labelInfoHeight = MainGrid.RowDefinitions[2].ActualHeight;
            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += (a, b) =>
            {
                // Uloženie pri pohľade detailu module
                if (!string.IsNullOrEmpty(_viewModel.AppliedView))
                {
                    // View id "0" is the default view; its layout goes to a `DefaultViewConfig`
                    // keyed like `Invoice.ReportList.DefaultView`, while any other view is stored
                    // through `FilterAndViewSettings`.
                    if (_viewModel.AppliedView.Equals("0")) //default view
                    {
                        // The default view in the view model's list gets the new layout before
                        // being serialized to JSON; nothing is saved if the list has no view with
                        // id "0".
                        LayoutView defaultView = this._viewModel.Views.SingleOrDefault(v => v.ViewID.Equals("0"));
                        if (defaultView != null)
                        {
                            defaultView.LayoutSettings = layoutSettings;

                            string classFullName = string.Empty;
                            if (_viewModel.Model is RalnoRa.GC.Reports.Model.DynamicReport)
                            {
                                classFullName = _viewModel.Model.Name + ".ReportList.DefaultView";
                            }
                            else
                            {
                                classFullName = _viewModel.Model.ValuesType.Name + ".ReportList.DefaultView";
                            }

                            DefaultViewConfig defaultViewSettings = new DefaultViewConfig(classFullName);
                            defaultViewSettings.ViewData = JsonConvert.SerializeObject(defaultView);
                            DefaultViewConfigPresenter presenter = new DefaultViewConfigPresenter();
                            presenter.Save(defaultViewSettings);
                        }
                    }
                    else
                    {
                        // The stored view JSON is deserialized, given the new layout and
                        // serialized again; if it deserializes to null the settings are saved
                        // unchanged.
                        FilterAndViewSettingsPresenter presenter = new FilterAndViewSettingsPresenter();
                        FilterAndViewSettings settings = presenter.Get(_viewModel.AppliedView);
                        if (settings != null)
                        {
                            LayoutView lv =
                                JsonConvert.DeserializeObject<LayoutView>(settings.FilterAndViewData);
                            if (lv != null)
                            {
                                lv.LayoutSettings = layoutSettings;
                                settings.FilterAndViewData = JsonConvert.SerializeObject(lv);
                            }

                            presenter.Save(settings, false);
                        }
                    }
                }

                // Info-row settings are saved only when they have an `Id` and their visibility or
                // height differs.
                if (_labelInfoSettings != null && !string.IsNullOrEmpty(_labelInfoSettings.Id))
                {
                    if (_labelInfoSettings.Visibility != _isLabel_InfoVisible ||
                        _labelInfoSettings.Height != labelInfoHeight)
                    {
                        // While collapsed the saved height is the remembered expanded height, not
                        // the collapsed height. For example, expanding to 200 and then collapsing
                        // saves `Height` 200 and `Visibility` false.
                        _labelInfoSettings.Height =
                            _isLabel_InfoVisible ? labelInfoHeight : _previousHeightLabel_Info;
                        _labelInfoSettings.Visibility = _isLabel_InfoVisible;

                        ConfigProvider cP = new ConfigProvider();
                        cP.Save(_labelInfoSettings);
                    }
                }

                // Panel settings, including the dock layout captured above, are saved on every
                // call.
                ConfigProvider configProvider = new ConfigProvider();
                configProvider.Save(_settings);
            };
            bw.RunWorkerAsync();
        }

        /// <summary>
        /// Serializes the grid layout through a memory stream; the returned Base64 string is the
        /// format `GetLayoutSettings` and view storage expect.
        /// </summary>
        private string SaveGridLayoutToBase64()
        {
            string value = string.Empty;
            using (MemoryStream stream = new MemoryStream())
            {
                ReportList.SaveLayoutToStream(stream);
                value = Convert.ToBase64String(stream.ToArray());
            }

            return value;
        }

        private void viewModel_GetVisibleData(object sender, EventArgs e)
        {
            // Fills the view model's `VisibleData` with the rows currently shown, including rows
            // inside collapsed groups.
            _viewModel.VisibleData = GetVisibleData();
        }
        /// <summary>
        /// Runs only once the grid is loaded. It restores the view's Base64 layout, clears sorting
        /// and sets column visibility, then applies the view's filter and sort order. It then
        /// applies detail-descriptor settings and the search-panel preference, and finally calls
        /// `LoadSettings`. An empty layout string skips the restore but not the detail and
        /// search-panel steps.
        /// </summary>
        private void GetLayoutSettings(LayoutView lv)
        {
            if (ReportList != null && ReportList.IsLoaded)
            {
                if (!string.IsNullOrWhiteSpace(lv.LayoutSettings))
                {
                    using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(lv.LayoutSettings)))
                    {
                        ReportList.RestoreLayoutFromStream(stream);
                        // Sorting in the restored layout is dropped; sorting comes only from
                        // `ColumnsSort` below.
                        ReportList.ClearSorting();
                        if (lv.ViewID.Equals("0")) //Default view
                        {
                            // The default view ("0"), or a view without details for this values
                            // type, resets visibility from `OriginalColumns`, or from the values
                            // type's columns when that is null.
                            Column.UpdateDefaultVisility(_viewModel.ModelColumns, new List<Column>(_viewModel.OriginalColumns ?? _viewModel.Model.ValuesType.GetColumns()));
                        }
                        else if (lv.Details.ContainsKey(_viewModel.Model.ValuesType.FullName))
                        {
                            // A view with details for this type applies its own visible-column
                            // list, keyed by the values type's full name.
                            Column.UpdateVisility(_viewModel.ModelColumns, lv.Details[_viewModel.Model.ValuesType.FullName].VisibleColumns, false);
                        }
                        else //If you do not find the configuration (if you are changing the view) then use a layout for the default view.
                        {
                            Column.UpdateDefaultVisility(_viewModel.ModelColumns, new List<Column>(_viewModel.OriginalColumns ?? _viewModel.Model.ValuesType.GetColumns()));
                        }

                        ReportList.Columns.FixGridColumnsExtendableObjectType(_viewModel.ModelColumns);

                        // The view's stored filter becomes the view model's grid filter.
                        _viewModel.GridFilter = lv.AppliedFilter;
                        // Each `ColumnsSort` entry is keyed by field name; it sorts the first
                        // matching column, entries without a matching column are skipped, and
                        // entries are applied in their stored order.
                        foreach (var item in lv.ColumnsSort)
                        {
                            foreach (var column in ReportList.Columns)
                            {
                                if (item.Key.Equals(column.FieldName))
                                {
                                    ReportList.SortBy(column, item.Value);
                                    break;
                                }
                            }
                        }
                    }
                }

                //I set detail descriptor settings.
                if (_viewModel.BindingDetailDescriptor != null)
                {
                    // Only `GridDetailDescriptor` items with a `ModelType` and a matching entry in
                    // `lv.Details`, keyed by the type's full name, get visibility and filter
                    // updates.
                    foreach (var item in _viewModel.BindingDetailDescriptor)
                    {
                        if (item is GridDetailDescriptor)
                        {
                            var descriptor = item as GridDetailDescriptor;
                            if (descriptor.ModelType != null)
                            {
                                if (lv.Details.ContainsKey(descriptor.ModelType.FullName))
                                {
                                    var settings = lv.Details[descriptor.ModelType.FullName];
                                    Column.UpdateVisility(descriptor.Columns, settings.VisibleColumns, false);
                                    descriptor.AppliedFilter = settings.AppliedFilter;
                                }
                            }
                        }
                    }
                }
                // The user's search-panel preference is applied after the layout restore.
                if (SystemSettings.CurrentUser != null && SystemSettings.CurrentUser.Preferences != null && SystemSettings.CurrentUser.Preferences.ShowSearchPanelInReports)
                {
                    ReportList.View.ShowSearchPanelMode = ShowSearchPanelMode.Always;
                }
                else
                {
                    ReportList.View.ShowSearchPanelMode = ShowSearchPanelMode.Never;
                }
                LoadSettings();
            }

        }

        /// <summary>
        /// Copies the stored info-row settings into the fields and applies them to row 2. A stored
        /// height of 0 means nothing was saved, so it becomes 150 and visible without changing the
        /// row. A visible height above 29 sets the row, and a hidden row is set to 29 with the
        /// splitter hidden; errors are ignored. For example, a stored height of 200 hidden gives a
        /// 29-pixel row and keeps 200 for expanding.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                if (_labelInfoSettings != null)
                {
                    _previousHeightLabel_Info = _labelInfoSettings.Height;
                    _isLabel_InfoVisible = _labelInfoSettings.Visibility;
                }

                if (_previousHeightLabel_Info == 0)
                {
                    _previousHeightLabel_Info = 150;
                    _isLabel_InfoVisible = true;
                }
                else
                {
                    if (_isLabel_InfoVisible)
                    {
                        if (_previousHeightLabel_Info > 29)
                        {
                            MainGrid.RowDefinitions[2].Height = new GridLength(_previousHeightLabel_Info);
                        }
                    }
                    else
                    {
                        MainGrid.RowDefinitions[2].Height = new GridLength(29);
                        GridSplitter.Visibility = Visibility.Collapsed;
                        ImgButtonLabel.Source = _arrow_slide_up;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Runs directly on the grid's thread, or synchronously through its dispatcher at `Send`
        /// priority, so the names are set before the caller continues.
        /// </summary>
        private void _viewModel_SetGridColumnsName(object sender, EventArgs e)
        {
            if (ReportList.Dispatcher.CheckAccess())
            {
                SetGridColumnsName();
            }
            else
            {
                ReportList.Dispatcher.Invoke(new Action(() =>
                {
                    SetGridColumnsName();
                }), DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Dots become underscores, and a field name whose first character parses as a digit gets
        /// the prefix `f_`, so "1.Amount" becomes "f_1_Amount". An empty field name makes
        /// `Substring` throw, which is caught, leaving that column's name unchanged.
        /// </summary>
        private void SetGridColumnsName()
        {
            if (ReportList.Columns.Count > 0)
            {
                foreach (GridColumn column in ReportList.Columns)
                {
                    try
                    {
                        if (int.TryParse(column.FieldName.Substring(0, 1), out int num))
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

        /// <summary>
        /// Dynamic reports copy each visible `DataRow` into a clone of the source table's schema
        /// and return that table's list, or null when `Values` is not a `DataView`. Other reports
        /// add the grid's row objects to a fresh list from the view model. Rows keep the order
        /// returned by `GetDataRowHandles`.
        /// </summary>
        private IList GetVisibleData()
        {
            IList result;
            List<int> dataRowHandles = GetDataRowHandles();
            if (_viewModel.Model is DynamicReport)
            {
                result = null;
                if (_viewModel.Model.Values is DataView dataView)
                {
                    DataTable dataTable = dataView.Table.Clone();
                    foreach (int rowHandle in dataRowHandles)
                    {
                        dataTable.ImportRow((DataRow)((DataRowView)ReportList.GetRow(rowHandle)).Row);
                    }
                    result = ((IListSource)dataTable).GetList();
                }
            }
            else
            {
                result = _viewModel.GetNewListInstance();
                foreach (int rowHandle in dataRowHandles)
                {
                    result.Add(ReportList.GetRow(rowHandle));
                }
            }

            return result;
        }

        /// <summary>
        /// Walks rows by visible index. Expanded group rows add nothing because their children
        /// appear as visible rows; collapsed groups add every descendant data row. With group A
        /// collapsed over a1..a3 and group B expanded over b1, b2, the visible rows are A, B, b1,
        /// b2 and the result is a1, a2, a3, b1, b2.
        /// </summary>
        private List<int> GetDataRowHandles()
        {
            List<int> list = new List<int>();
            for (int i = 0; i < ReportList.VisibleRowCount; i++)
            {
                int rowHandleByVisibleIndex = ReportList.GetRowHandleByVisibleIndex(i);
                if (ReportList.IsGroupRowHandle(rowHandleByVisibleIndex))
                {
                    if (!ReportList.IsGroupRowExpanded(rowHandleByVisibleIndex))
                    {
                        list.AddRange(GetDataRowHandlesInGroup(rowHandleByVisibleIndex));
                    }
                }
                else
                {
                    list.Add(rowHandleByVisibleIndex);
                }
            }

            return list;
        }

        /// <summary>
        /// Recurses depth-first through nested groups in child order, collecting only data-row
        /// handles.
        /// </summary>
        private List<int> GetDataRowHandlesInGroup(int groupRowHandle)
        {
            List<int> list = new List<int>();
            for (int i = 0; i < ReportList.GetChildRowCount(groupRowHandle); i++)
            {
                int childRowHandle = ReportList.GetChildRowHandle(groupRowHandle, i);
                if (ReportList.IsGroupRowHandle(childRowHandle))
                {
                    list.AddRange(GetDataRowHandlesInGroup(childRowHandle));
                }
                else
                {
                    list.Add(childRowHandle);
                }
            }

            return list;
        }
        #region IView
        /// <summary>
        /// The `IView` interface gets the same view model through its base type.
        /// </summary>
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Always reports itself as a report window.
        /// </summary>
        public WindowTypes Type
        {
            get { return WindowTypes.Report; }
        }
        #endregion


        private void ReportList_EndGrouping(object sender, RoutedEventArgs e)
        {
            // All groups are expanded after every grouping change; errors from focusing row 0 are
            // ignored.
            ReportList.ExpandAllGroups();

            //Set focus to first row so Enter key works even without initial mouse interaction with grid.
            try
            {
                ReportList.View.FocusedRowHandle = 0;
            }
            catch
            {

            }

        }

        private void ReportList_EndSorting(object sender, RoutedEventArgs e)
        {
            //Set focus to first row so Enter key works even without initial mouse interaction with grid.
            try
            {
                // Errors from focusing row 0 are ignored.
                ReportList.View.FocusedRowHandle = 0;
            }
            catch
            {

            }
        }

        /// <summary>
        /// The summary editor works directly on the live grid.
        /// </summary>
        private void TotalSummaryConfigRequest(object sender, EventArgs e)
        {
            (new TotalSummaryEditor(ReportList)).ShowDialog();
        }

        private void ReportList_KeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard redirection applies only when the search panel was shown at load time;
            // Enter in the search box returns focus to the grid.
            if (_reportListSearchBox != null)
            {
                if (_reportListSearchBox.IsKeyboardFocusWithin)
                {
                    if (e.Key == Key.Enter)
                    {
                        this.ReportList.Focus();
                    }
                }
                else
                {
                    // When the search panel is shown and does not have focus, a letter or digit
                    // key moves focus to the search box; navigation keys such as arrows, Enter or
                    // Tab stay with the grid.
                    if ((e.Key >= Key.A && e.Key <= Key.Z) || (e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9))
                    {
                        Keyboard.Focus(_reportListSearchBox);
                    }
                }
            }
        }

        private void CollapseAllDetails_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            // Collapses every expanded detail of the grid.
            ReportList.CollapseAllDetails();
        }

        private void ExpandAllDetails_ItemClick(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
        {
            ReportList.ExpandAllDetails(0);
        }

        /// <summary>
        /// Marks the request handled only when the password dialog is confirmed; an exception marks
        /// it unhandled and is logged.
        /// </summary>
        private void viewModel_RequestPasswordSelection(object sender, PasswordSelectionEventArgs e)
        {
            try
            {
                PasswordSelectionView dialog = new PasswordSelectionView(new PasswordSelectionViewModel(e));
                if(dialog.ShowDialog().GetValueOrDefault())
                {
                    e.Handled = true;
                }
            }
            catch(Exception exception)
            {
                e.Handled = false;
                Log.Write(exception);
            }
        }

        /// <summary>
        /// Opens the dynamic-fields dialog for the report's columns and grid view, using the report
        /// GUID when present and an empty string otherwise; exceptions are swallowed.
        /// </summary>
        private void _viewModel_ShowDynamicGridFieldsRequest(object sender, EventArgs e)
        {
            try
            {
                DynamicGridFieldsView _dynamicGridFieldsView = null;
                if (!string.IsNullOrEmpty(_viewModel.DynamicReportGuid))
                {
                    _dynamicGridFieldsView = new DynamicGridFieldsView(_viewModel.ModelColumns, ReportList.View, this._viewModel.ModelType, _viewModel.DynamicReportGuid);
                }
                else
                {
                    _dynamicGridFieldsView = new DynamicGridFieldsView(_viewModel.ModelColumns, ReportList.View, this._viewModel.ModelType, "");
                }
                _dynamicGridFieldsView.Closed += DynamicGridFieldsView_Closed;
                _dynamicGridFieldsView.ShowDialog();
            }
            catch (Exception)
            {

            }
        }

        private void DynamicGridFieldsView_Closed(object sender, EventArgs e)
        {
            // After the dialog closes, the view model's dynamic fields are updated before the grid
            // is refreshed.
            _viewModel.UpdateDynamicFields();
            ReportList.RefreshData();
        }

        /// <summary>
        /// Returns one `MemoryStream` that is written inside the action given to
        /// `WaitingDialog.ShowWaitingDialog`. The workbook is WYSIWYG with expanded groups, no grid
        /// lines, values as text and the sheet named after the title. The position is reset to 0
        /// after writing so a reader starts at the beginning; for other view types the stream stays
        /// empty.
        /// </summary>
        private Stream GetXLSStream()
        {
            Stream result = new MemoryStream();
            WaitingDialog.ShowWaitingDialog(Language.Translate(39004), new System.Action(() =>
            {
                var _exportOptions = new XlsExportOptionsEx();
                _exportOptions.RawDataMode = false;
                _exportOptions.SheetName = _viewModel.Title;
                _exportOptions.ShowGridLines = false;
                _exportOptions.TextExportMode = TextExportMode.Value;
                _exportOptions.ExportType = DevExpress.Export.ExportType.WYSIWYG;
                _exportOptions.GroupState = DevExpress.Export.GroupState.ExpandAll;
                if (ReportList.View is TableView)
                {
                    (ReportList.View as TableView).ExportToXls(result, _exportOptions);
                    result.Seek(0, SeekOrigin.Begin);
                }
                else if (ReportList.View is TreeListView)
                {
                    (ReportList.View as TreeListView).ExportToXls(result, _exportOptions);
                    result.Seek(0, SeekOrigin.Begin);
                }
            }));
            return result;
        }

        /// <summary>
        /// Show dialog to set up static report params
        /// </summary>
        /// <param name="sender"> Sender </param>
        /// <param name="e"> Routed event args </param>
        private void ShowConfigParam(object sender, RoutedEventArgs e)
        {
            bool? Result;
            // The dialog edits the report model directly; `CheckParamConfig` runs only when
            // `DialogResult` is true, and false or null leaves the view unchanged.
            Window _configView = new ReportParameterConfigView(_viewModel.Model);
            _configView.ShowDialog();
            Result = _configView.DialogResult;

            // Refresh view
            if (Result == true)
            {
                _viewModel.CheckParamConfig();
            }
        }

        /// <summary>
        /// Toggles the info row with a 0.5-second decelerating animation from its current actual
        /// height to 24 when collapsing, or to the remembered height when expanding. For example,
        /// at 180 a click stores 180 and animates 180 to 24, and the next click animates back to
        /// 180.
        /// </summary>
        private void Expander_Button_Click(object sender, RoutedEventArgs e)
        {
            bool visible = _isLabel_InfoVisible;
            _isLabel_InfoVisible = !_isLabel_InfoVisible;

            var sb = new Storyboard();
            // The target is chosen from the state before the toggle.
            GridLength gl = new GridLength((visible ? 24 : _previousHeightLabel_Info), GridUnitType.Pixel);

            GridLengthAnimation gla = new GridLengthAnimation
            {
                Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                From = new GridLength(MainGrid.RowDefinitions[2].ActualHeight),
                To = gl,
                DecelerationRatio = 0.9
            };

            if (visible)
            {
                GridSplitter.Visibility = Visibility.Collapsed;
                // The current height is remembered before shrinking so the next expansion and
                // `SaveSettings` can use it.
                _previousHeightLabel_Info = MainGrid.RowDefinitions[2].ActualHeight;
            }
            else
            {
                GridSplitter.Visibility = Visibility.Visible;
            }
            Storyboard.SetTarget(gla, MainGrid.RowDefinitions[2]);
            Storyboard.SetTargetProperty(gla, new PropertyPath(RowDefinition.HeightProperty));
            sb.Children.Add(gla);
            sb.Completed += (object a, EventArgs b) =>
            {
                // Removing the animation releases the `Height` property, which a finished
                // animation would otherwise keep holding. The final value is then set directly so
                // the splitter can resize the row later.
                MainGrid.RowDefinitions[2].BeginAnimation(RowDefinition.HeightProperty, null);
                MainGrid.RowDefinitions[2].Height = gl;
                if (visible)
                {
                    ImgButtonLabel.Source = _arrow_slide_up;
                }
                else
                {
                    ImgButtonLabel.Source = _arrow_slide_down;
                }
            };
            sb.Begin();
        }
    }
}
