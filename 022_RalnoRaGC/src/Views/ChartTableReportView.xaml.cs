using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Printing;
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Utils;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using ColumnSortOrder = DevExpress.Data.ColumnSortOrder;
using Extensions = RalnoRa.GC.Utils.Extensions;
using MessageBox = System.Windows.MessageBox;
using Point = System.Windows.Point;
using PointF = System.Drawing.PointF;
using Size = System.Windows.Size;
using WindowTypes = RalnoRa.Utils.WindowTypes;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for ChartTableReportView.xaml
    /// </summary>
    public partial class ChartTableReportView : UserControl, IView<ChartTableReportViewModel>, IView, IViewConfig
    {
        #region Proprieties

        /// <summary>
        /// Taken from the DataContext the XAML creates, so the view model exists before any handler
        /// below is wired and is never replaced afterwards.
        /// </summary>
        private ChartTableReportViewModel _viewModel;

        /// <summary>
        /// The ribbon for this view
        /// </summary>
        public object Ribbon => MainRibbon;

        private TabbedGroup _reportsPanel;
        private EntityModelSettings _defaultSettings;
         /// <summary>
        /// Identifier of this view
        /// </summary>
        public string ViewId => _viewModel.ViewId;

        #endregion

        #region Methods

        /// <summary>
        /// Shows the control
        /// </summary>
        public void Show()
        {
            Visibility = Visibility.Visible;
            Focus();
        }

        /// <summary>
        /// Not used by this view
        /// </summary>
        /// <param name="Entity">Entity for new control</param>
        public void Show(object Entity)
        {

        }

        /// <summary>
        /// Closes the control
        /// </summary>
        public void Close()
        {

            // Detaching from the hosting DocumentPanel is best effort; any failure is swallowed so
            // that the view model and listeners are still notified of the close.
            try
            {
                var ucContainer1 = Parent as ContentPresenter;

                if (ucContainer1 != null)
                {
                    var dp = ucContainer1.Parent as DocumentPanel;

                    if (dp != null)
                        dp.Closed = true;
                }
            }
            catch (Exception) { }
            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        /// Settings are saved only when someone listens to ViewClosed; with no subscriber the
        /// layout is not persisted.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                SaveSettings();
                var e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed.Invoke(this, e);

            }
        }
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// The type of the ViewModel
        /// </summary>
        public WindowTypes Type => WindowTypes.Report;

        ChartTableReportViewModel IView<ChartTableReportViewModel>.ViewModel => _viewModel;
        ViewModelBase IView.ViewModel => _viewModel;

        public IView Iview => this;

        /// <summary>
        /// RootGroup for the view
        /// </summary>
        public object RootGroup => uiRootGroup;

        /// <summary>
        /// Default settings for this view
        /// </summary>
        public EntityModelSettings DefaultSettings => _defaultSettings;

        /// <summary>
        /// Panel holding the extra fields
        /// </summary>
        public object ExtraFieldsPanel => DockLayoutManagerExtension.GetItem(uiLayoutManager, RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName);

        /// <summary>
        /// In this control we don't include others reports
        /// </summary>
        public bool AllowIncludeReports => false;

        /// <summary>
        /// Document panel manager
        /// </summary>
        public object DockLayoutManager => uiLayoutManager;

        public ViewModelBase ViewModelBase => _viewModel;

        /// <summary>
        /// The layout is serialized to Base64 before storage; any failure is swallowed so that
        /// saving never blocks closing.
        /// </summary>
        public void SaveSettings()
        {

            try
            {
                MemoryStream resultSave = new MemoryStream();
                uiLayoutManager.SaveLayoutToStream(resultSave);
                RalnoRa.GC.Utils.Utils.SaveViewSettings(uiLayoutManager, _viewModel, Convert.ToBase64String(resultSave.ToArray()),
                    false);
            }
            catch (Exception)
            {
            }
        }
        private string _originalGridSettings;
        private string _originalLayoutSettings;

        /// <summary>
        /// Default mode is applied in the constructor and Global mode on load, so user-level
        /// settings override the defaults.
        /// </summary>
        public void LoadSettings(RalnoRa.Framework.LoadSettingsMode loadMode = RalnoRa.Framework.LoadSettingsMode.All)
        {
            try
            {
                RalnoRa.GC.Utils.Utils.RestoreLayout(uiLayoutManager, _viewModel, loadMode, DefaultSettings, false);
                if (_reportsPanel != null)
                    _reportsPanel.Items.Clear();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        public string GetSettingsId() => string.Empty;

        public bool UseViewId => false;
        #endregion

        #region Constructor
        /// <summary>
        /// Order matters: the view model must be read from the DataContext before any event is
        /// wired, and every handler must be attached before LoadSettings so the view model can
        /// already request settings from the view.
        /// </summary>
        public ChartTableReportView(ChartTableReportViewModel viewModel)
        {
            InitializeComponent();
            // The factory's view model (the report the ribbon opened) replaces the markup's.
            DataContext = viewModel;
            _viewModel = (ChartTableReportViewModel)DataContext;
            _viewModel.SetActiveDocumentRequest += (sender, e) => uiLayoutManager.ActiveLayoutItem = (BaseLayoutItem)e.Content;

            // Only a TabbedGroup named "uiReportResultsGroup" is matched; the shown XAML declares
            // none, so this stays null unless the restored layout supplies it, and LoadSettings
            // checks for that.
            _reportsPanel =
                (TabbedGroup)LayoutTreeHelper.GetVisualChildren(uiLayoutManager)
                    .FirstOrDefault(x => x is TabbedGroup && ((TabbedGroup)x).Name == "uiReportResultsGroup");
            _viewModel.SetParent(this);

            _viewModel.PreviewChart += ViewModel_PreviewChart;
            _viewModel.PreviewRequest += viewModel_PreviewRequest;
            _viewModel.RefreshChartRequest += viewModel_RefreshChartRequest;
            _viewModel.GetVisibleDataRequest += viewModel_GetVisibleData;
            _viewModel.GetDefaultSettings += viewModel_GetDefaultSettings;
            _viewModel.GetGridSettings += viewModel_GetGridSettings;
            _viewModel.SetGridSettings += _viewModel_SetGridSettings;
            _viewModel.GetOriginalGridSettings += _viewModel_GetOriginalGridSettings;
            _viewModel.GetLayoutSettings += _viewModel_GetLayoutSettings;
            _viewModel.MenuChanged += viewModel_MenuChanged;

            _viewModel.SaveActualViewRequest += viewModel_SaveActualViewRequest;
            _viewModel.ManageViewsRequest += viewModel_ManageViewsRequest;
            _viewModel.UpdateViewRequest += viewModel_UpdateViewRequest;
            _viewModel.QuickFilterRequest += QuickFilterRequest;
            _viewModel.SortColumnsRequest += SortColumnsRequest;
        
            _viewModel.ManageFiltersRequest += viewModel_ManageFiltersRequest;

            _viewModel.ExportRequest += viewModel_ExportRequest;

            _viewModel.NewPrintLayoutRequest += viewModel_NewPrintLayoutRequest;
            chartControl.ViewModel = _viewModel;
            _viewModel.RefreshRequest += viewModel_RefreshRequest;

            this.Loaded += View_Loaded;

            // Snapshot of the grid layout before any saved settings are applied; View_Loaded takes
            // it again once the grid has loaded.
            var resultSave = new MemoryStream();
            ReportList.SaveLayoutToStream(resultSave);
            _originalGridSettings = Convert.ToBase64String(resultSave.ToArray());

            LoadSettings(RalnoRa.Framework.LoadSettingsMode.All);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Export only works while the grid shows a TableView; other view types silently do
        /// nothing.
        /// </summary>
        private void viewModel_ExportRequest(object sender, ExportEventArgs e)
        {
            if (ReportList.View is TableView)
            {
                var saveDialog = new System.Windows.Forms.SaveFileDialog();
                saveDialog.DefaultExt = e.ExportType.ToLower();
                saveDialog.Title = RalnoRa.Utils.Localization.Language.Translate(34737) + e.ExportType;
                saveDialog.InitialDirectory = "C:\\GC_Exports";
                // The type is lower-cased for both the extension and the filter, so "PDF" gives
                // the filter "(.pdf)|*.pdf".
                saveDialog.Filter = "(." + e.ExportType.ToLower() + ")|*." + e.ExportType.ToLower();

                if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    Export(e.ExportType, saveDialog.FileName);
            }
        }

        private void Export(string exportType, string path)
        {
            RalnoRa.GC.Utils.ProgressDialog.ProgressDialog.ExecuteSTA(Window.GetWindow(this),
                RalnoRa.Utils.Localization.Language.Translate(34738) + exportType, () =>
                {
                    // The grid belongs to the UI thread, so the export is marshalled back through
                    // the Dispatcher even though the progress dialog runs it on an STA worker.
                    Dispatcher.Invoke(new Action(() =>
                    {
                        var view = ReportList.View as TableView;

                        // The case labels are upper-case, so any other spelling of the type
                        // matches nothing and no file is written.
                        switch (exportType)
                        {
                            case "PDF":
                                view.ExportToPdf(path);
                                var signingPresenter = new RalnoRa.Business.PDFSigningManager();
                                var signatureConfig = signingPresenter.GetPDFSignatureConfig();

                                // Signing uses the configuration when it has SignListings set;
                                // with no configuration at all, the internal signer is used
                                // instead; a configuration with SignListings off leaves the PDF
                                // unsigned.
                                if (signatureConfig != null && signatureConfig.SignListings)
                                    signingPresenter.Sign(path);
                                else if (signatureConfig == null)
                                    signingPresenter.SignInternal(path);
                                break;
                            case "XLS":
                                view.ExportToXls(path);
                                break;
                            case "CSV":
                                view.ExportToCsv(path);
                                break;
                            case "HTML":
                                view.ExportToHtml(path);
                                break;
                        }
                    }));
                });
        }

        private void viewModel_NewPrintLayoutRequest(object sender, NewPrintLayoutEventArgs e)
        {
            var layoutNameRequest = new LayoutNameRequestView(_viewModel.Layouts);

            if (layoutNameRequest.ShowDialog().GetValueOrDefault())
            {
                e.Handled = true;
                e.Name = layoutNameRequest.LayoutName;
                e.ProjectType = (LayoutProjectType)layoutNameRequest.ProjectType;
            }
        }

        /// <summary>
        /// Runs once: the handler detaches itself at the end, so reloading the control, for example
        /// after moving between panels, does not restore settings or reload views a second time.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // The pristine grid layout is captured again here, before the global settings
            // overwrite it, so that the reset to original settings still has an untouched
            // baseline.
            using (var gridStream = new MemoryStream())
            {
                ReportList.SaveLayoutToStream(gridStream);
                _originalGridSettings = Convert.ToBase64String(gridStream.ToArray());
            }

            LoadSettings(RalnoRa.Framework.LoadSettingsMode.All);
            _viewModel.LoadViews();
            _viewModel.OnViewLoaded();
            this.Loaded -= View_Loaded;
        }

        private void viewModel_RefreshRequest(object sender, EventArgs e)
        {
        }

        private void viewModel_RefreshChartRequest(object sender, EventArgs e)
        {
            chartControl.BuildChart(null);
        }

        private void viewModel_PreviewRequest(object sender, EventArgs e)
        {
            ShowPrintPreview(chartControl.ChartControl);
        }

        private void ReportList_EndGrouping(object sender, RoutedEventArgs e)
        {
        }

        private void ReportList_EndSorting(object sender, RoutedEventArgs e)
        {
        }

        private void ShowPrintPreview(ChartControl chartControl)
        {
            var previewWindow = new DocumentPreviewWindow
            {
                WindowState = WindowState.Maximized,
                Title = RalnoRa.Utils.Localization.Language.Translate(35452)
            };

            var link = new SimpleLink();
            link.DetailCount = 1;
            link.DetailTemplate = (DataTemplate)Resources["Data"];
            link.Landscape = true;
            link.Margins.Left = 1;
            link.Margins.Right = 1;
            link.Margins.Bottom = 1;
            link.Margins.Top = 1;
            link.CreateDetail += link_CreateDetail;

            previewWindow.PreviewControl.DocumentSource = link;
            link.CreateDocument(true);
            previewWindow.ShowDialog();
        }

        /// <summary>
        /// The chart is rendered to a bitmap through a VisualBrush at 96 DPI using its current
        /// on-screen size; the (int) casts truncate fractional sizes, for example 640.7 becomes
        /// 640.
        /// </summary>
        private void link_CreateDetail(object sender, CreateAreaEventArgs e)
        {
            var chart = chartControl.ChartControl;
            var chartBrush = new VisualBrush(chart);
            var drawingVisual = new DrawingVisual();

            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawRectangle(chartBrush, null, new Rect(0, 0, (int)chart.ActualWidth, (int)chart.ActualHeight));
            drawingContext.Close();

            var bitmap = new RenderTargetBitmap((int)chart.ActualWidth, (int)chart.ActualHeight, 96, 96, PixelFormats.Default);
            bitmap.Render(drawingVisual);
            e.Data = bitmap;
        }

        private void ReportList_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {
            _viewModel.RaisePropertyChanged("SelectedRow");
            _viewModel.RefreshChart(null);
        }

        private void SortColumnsRequest(object sender, EventArgs e)
        {
            // The key is built from the model's values type plus ".InitialView"; if ValuesType is
            // null, the key becomes just ".InitialView".
            string initialViewKey = _viewModel.Model.ValuesType?.ToString() + ".InitialView";
            // SingleOrDefault throws if more than one view shares the applied ID.
            RalnoRa.GC.Core.Model.LayoutView appliedView = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));

            new SortColumnsView(ReportList, initialViewKey, appliedView).ShowDialog();
        }

        private void viewModel_MenuChanged(object sender, ReportMenuChangedEventArgs e)
        {
            if (e.ChangedMenu != null)
            {
                RalnoRa.GC.Utils.RibbonBuilder.Refresh(MainRibbon, e.ChangedMenu,
                    new Tuple<string, string>(_viewModel.ViewId, RalnoRa.Framework.Extensions.GetClassDisplayName(_viewModel.GetType(), false)));
            }
        }

        private void QuickFilterRequest(object sender, EventArgs e)
        {
            var fastFilter = new FastFilterView(ReportList, _viewModel.Model.ValuesType, null);
            fastFilter.ShowDialog();
        }

        private void viewModel_ManageFiltersRequest(object sender, EventArgs e)
        {
            var filterManager = new FilterManagerView(_viewModel, false, null);
            filterManager.ShowDialog();
        }

        private string _viewModel_GetOriginalGridSettings(object sender, EventArgs e)
        {
            return _originalGridSettings;
        }

        private void viewModel_GetVisibleData(object sender, EventArgs e)
        {
            _viewModel.VisibleData = GetVisibleData();
        }

        /// <summary>
        /// Rows hidden inside collapsed groups are included, so the chart sees every row that
        /// passes the filter, in grid order.
        /// </summary>
        private IEnumerable GetVisibleData()
        {
            List<int> rowHandles = GetDataRowHandles();
            IList visibleData = _viewModel.GetNewListInstance();

            foreach (int rowHandle in rowHandles)
                visibleData.Add(ReportList.GetRow(rowHandle));

            return visibleData;
        }

        /// <summary>
        /// Expanded group rows are skipped, since their children appear as visible rows of their
        /// own; collapsed groups are expanded recursively so that no data row is lost.
        /// </summary>
        private List<int> GetDataRowHandles()
        {
            var rowHandles = new List<int>();

            for (int i = 0; i < ReportList.VisibleRowCount; i++)
            {
                int rowHandle = ReportList.GetRowHandleByVisibleIndex(i);

                if (ReportList.IsGroupRowHandle(rowHandle))
                {
                    if (!ReportList.IsGroupRowExpanded(rowHandle))
                        rowHandles.AddRange(GetDataRowHandlesInGroup(rowHandle));
                }
                else
                {
                    rowHandles.Add(rowHandle);
                }
            }

            return rowHandles;
        }

        /// <summary>
        /// Recurses through nested group rows and returns only data row handles.
        /// </summary>
        private List<int> GetDataRowHandlesInGroup(int groupRowHandle)
        {
            var rowHandles = new List<int>();

            for (int i = 0; i < ReportList.GetChildRowCount(groupRowHandle); i++)
            {
                int rowHandle = ReportList.GetChildRowHandle(groupRowHandle, i);

                if (ReportList.IsGroupRowHandle(rowHandle))
                    rowHandles.AddRange(GetDataRowHandlesInGroup(rowHandle));
                else
                    rowHandles.Add(rowHandle);
            }

            return rowHandles;
        }

        private string _viewModel_GetLayoutSettings(object sender, EventArgs e)
        {
            return _originalLayoutSettings;
        }

        private void _viewModel_SetGridSettings(object sender, EventArgs e)
        {
            var gridStream = new MemoryStream();
            ReportList.SaveLayoutToStream(gridStream);
            _viewModel.GridSettings = Convert.ToBase64String(gridStream.ToArray());
        }

        private void viewModel_UpdateViewRequest(object sender, EventArgs e)
        {
            RalnoRa.GC.Core.Model.LayoutView appliedView = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));

            if (appliedView != null)
                GetLayoutSettings(appliedView);
        }

        /// <summary>
        /// Falls back to the default layout string when the view has none; the grid sorting is
        /// cleared after the restore, so only the view's ColumnsSort applies.
        /// </summary>
        private void GetLayoutSettings(RalnoRa.GC.Core.Model.LayoutView lv)
        {
            MemoryStream layoutStream;

            if (lv.LayoutSettings != null)
                layoutStream = new MemoryStream(Convert.FromBase64String(lv.LayoutSettings));
            else
                layoutStream = new MemoryStream(Convert.FromBase64String(_defaultSettings.LayoutManagerString));

            ReportList.RestoreLayoutFromStream(layoutStream);
            ReportList.ClearSorting();
            _viewModel.GridFilter = lv.AppliedFilter;

            // View "0" resets column visibility to the model's defaults; any other view must have
            // an entry in Details for the model's type, otherwise the indexer throws.
            if (lv.ViewID.Equals("0"))
            {
                Column.UpdateDefaultVisility(_viewModel.ModelColumns,
                    new List<Column>(RalnoRa.Framework.Extensions.GetColumns(_viewModel.Model.ValuesType)));
            }
            else
            {
                Column.UpdateVisility(_viewModel.ModelColumns, lv.Details[_viewModel.Model.ValuesType.FullName].VisibleColumns, false);
            }

            if (_viewModel.BindingDetailDescriptor != null)
            {
                foreach (GridDetailDescriptor detailDescriptor in _viewModel.BindingDetailDescriptor)
                {
                    if (lv.Details.ContainsKey(detailDescriptor.ModelType.FullName))
                    {
                        GridDetailDescriptorSettings detailSettings = lv.Details[detailDescriptor.ModelType.FullName];
                        Column.UpdateVisility(detailDescriptor.Columns, detailSettings.VisibleColumns, false);
                        detailDescriptor.AppliedFilter = detailSettings.AppliedFilter;
                    }
                }
            }

            // Sort entries whose field name matches no grid column are ignored.
            foreach (KeyValuePair<string, ColumnSortOrder> columnSort in lv.ColumnsSort)
            {
                foreach (GridColumn column in ReportList.Columns)
                {
                    if (columnSort.Key == column.FieldName)
                    {
                        ReportList.SortBy(column, columnSort.Value);
                        break;
                    }
                }
            }
        }

        private void viewModel_SaveActualViewRequest(object sender, EventArgs e)
        {
            var saveView = new SaveActualView(_viewModel, _viewModel.Model.ValuesType, ReportList,
                _viewModel.Model.ValuesType?.ToString() + ".InitialView");
            saveView.ShowDialog();
        }

        private void viewModel_ManageViewsRequest(object sender, EventArgs e)
        {
            var viewManager = new ViewManagerView(_viewModel, _viewModel, _viewModel.Model.ValuesType,
                _viewModel.Model.ValuesType?.ToString() + ".InitialView");
            viewManager.ShowDialog();
        }

        #endregion
    }
}
