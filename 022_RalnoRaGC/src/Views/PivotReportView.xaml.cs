/*
 * Displays a pivot report in a DevExpress pivot grid with a linked chart. It builds the grid
 * fields from the view model's field list and connects the view model's export, preview,
 * view-management and layout events to handlers in this class. Layouts are passed around as Base64
 * strings of saved layout streams. The constructor captures the dock layout as the default
 * settings, View_Loaded captures the grid layout as the original settings, and SaveSettings writes
 * the current grid layout into the stored record of the applied view. Users can add unbound
 * expression fields, whose names are tracked by a NamesController, change summary types through
 * two combo boxes, and open drill-down or top-values dialogs. When chart-selection-only is off,
 * the row and column of the focused cell are highlighted through custom appearance handlers.
 */
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.PivotGrid;
using DevExpress.Xpf.PivotGrid.Internal;
using DevExpress.Xpf.Printing;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using System.Windows.Media;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Utils.ProgressDialog;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Entities;
using RalnoRa.Utils;
using System.Data;
using PivotGridField = DevExpress.Xpf.PivotGrid.PivotGridField;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for PivotReportView.xaml
    /// </summary>
    public partial class PivotReportView : UserControl, IView, IViewConfig
    {
        #region Private CellMode

        

        /// <summary>
        /// Dock layout captured in the constructor right after InitializeComponent, so it holds the
        /// layout as defined in XAML; exposed through DefaultSettings.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        private PivotReportViewModel _viewModel;

        /// <summary>
        /// Stays null until pivotGrid_Loaded creates it; btnAddField_Click and
        /// removeBonus_ItemClick register and unregister names in it.
        /// </summary>
        private NamesController NamesController { get; set; }

        /// <summary>
        /// Values combine bitwise: Selected (2) | Tolal (1) gives TotalSelected (3), which is how
        /// OnCustomCellAppearance marks a highlighted total cell.
        /// </summary>
        public enum CellMode
        {
            None = 0,
            Tolal = 1,
            Selected = 2,
            TotalSelected = 3
        }

        #endregion
        #region Private Fields

        /// <summary>
        /// Passes four identifiers from every current grid field (field name, control name,
        /// expression field name and unbound field name) to the controller. Fields added later are
        /// registered one at a time by btnAddField_Click.
        /// </summary>
        NamesController CreateNamesController()
        {
            NamesController result = new NamesController(RalnoRa.Utils.Localization.Language.Translate(36989));
            foreach(PivotGridField field in uiPivotGrid.Fields)
            {
                result.RegisterAvailableName(field.FieldName);
                result.RegisterAvailableName(field.Name);
                result.RegisterAvailableName(field.ExpressionFieldName);
                result.RegisterAvailableName(field.UnboundFieldName);
            }
            return result;
        }

        /// <summary>
        /// Holds the most recent drill-down dialog opened by btShowTotalDetail_Click, which also
        /// adds it as a logical child of this view.
        /// </summary>
        private FloatingContainer popupContainer;
        /// <summary>
        /// Kept in a field so that Close detaches the same delegate instance that the constructor
        /// attached to FocusedCellChanged.
        /// </summary>
        RoutedEventHandler _focusedCellChanged;
        /// <summary>
        /// Base64 grid layout captured in View_Loaded before the saved views are loaded; both
        /// GetOriginalGridSettings and GetLayoutSettings return this value to the view model.
        /// </summary>
        private string _originalGridSettings;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PivotReportView"/> class.
        /// </summary>
        public PivotReportView(PivotReportViewModel viewModel)
        {
            InitializeComponent();
           
            _viewModel = viewModel;

            // The dock layout is saved to memory and stored as Base64, together with the panel
            // names and panel count, as the default settings.
            using (MemoryStream stream = new MemoryStream())
            {
                this.uiLayoutManager.SaveLayoutToStream(stream);
                //guardamos el layout actual
                _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()),
                                                                            this.uiLayoutManager.GetPanelsName(),
                                                                            this.uiLayoutManager.GetPanelsCount());
            }

            this.DataContext = _viewModel;

            PivotGridFieldAreaToDXType pivotGridAreaConverter = new PivotGridFieldAreaToDXType();

            // BeginUpdate and EndUpdate bracket the loop so the grid handles all the new fields as
            // one batch instead of updating after each Add.
            this.uiPivotGrid.BeginUpdate();

            foreach(RalnoRa.Framework.PivotGridField pvField in _viewModel.Model.Fields)
            {
                PivotGridField pvDXField = new PivotGridField()
                                            {
                                                Name = pvField.Name,
                                                Caption = pvField.Caption,
                                                FieldName = pvField.FieldName,
                                                Area = pivotGridAreaConverter.Convert(pvField.Area),
                                                ShowSummaryTypeName = false
                                            };

                // A cell format is assigned only when the model supplies one; otherwise the grid
                // keeps its own default formatting.
                if(!string.IsNullOrEmpty(pvField.CellFormat))
                {
                    pvDXField.CellFormat = pvField.CellFormat;
                }

                this.uiPivotGrid.Fields.Add(pvDXField);
            }

            this.uiPivotGrid.EndUpdate();


            // The finalizer detaches these view model subscriptions again; Close detaches only the
            // export and preview handlers.
            _viewModel.ExportRequest += new EventHandler<ExportEventArgs>(viewModel_ExportRequest);
            _viewModel.PreviewRequest += new EventHandler<EventArgs>(viewModel_PreviewRequest);

            _focusedCellChanged = new RoutedEventHandler(OnFocusedCellChanged);

            _viewModel.MenuChanged += new EventHandler<ReportMenuChangedEventArgs>(viewModel_MenuChanged);

            _viewModel.ManageViewsRequest += new EventHandler<EventArgs>(viewModel_ManageViewsRequest);
            _viewModel.SaveActualViewRequest += new EventHandler<EventArgs>(viewModel_SaveActualViewRequest);
            _viewModel.UpdateViewRequest += new EventHandler<EventArgs>(viewModel_UpdateViewRequest);

            _viewModel.GetOriginalGridSettings += new PivotReportViewModel.GetOriginalGridSettingsHandler(_viewModel_GetOriginalGridSettings);
            _viewModel.GetLayoutSettings += new PivotReportViewModel.GetLayoutSettingsHandler(_viewModel_GetLayoutSettings);
            _viewModel.SetGridSettings += new EventHandler(_viewModel_SetGridSettings);

            // ModelColumns must be filled before any view is applied, because GetLayoutSettings
            // updates column visibility on this list.
            _viewModel.ModelColumns = _viewModel.ModelType.GetColumns(RalnoRa.Utils.BrowsableFlagTypes.InReports);

            this.uiPivotGrid.FocusedCellChanged += _focusedCellChanged;

            // Both combo box initialisers read uiPivotGrid.Fields, so they must run after the
            // field loop above.
            InitComboBoxes();
            // The initial selection mode follows the view model flag; after that, the
            // uiChartSelectionOnlyValue check handlers switch it.
            if(_viewModel.ChartSelectionOnly)
                this.uiPivotGrid.SelectMode = SelectMode.MultiSelection;
            else
                this.uiPivotGrid.SelectMode = SelectMode.None;

            InitComboBoxesTopValues();
            this.cbFieldTopValues.SelectedIndex = 0;
            this.cbFieldCompare.SelectedIndex = 0;

            // View_Loaded removes itself on its first run, so the load-time work happens once per
            // view.
            this.Loaded += new RoutedEventHandler(View_Loaded);
        }

        /// <summary>
        /// Removes the view model handlers that the constructor attached, if a view model was ever
        /// set. Each new delegate equals the one that was added because it targets the same method
        /// on the same instance, so -= finds and removes it.
        /// </summary>
        ~PivotReportView()
        {
            if (_viewModel == null) return;
            _viewModel.ExportRequest -= new EventHandler<ExportEventArgs>(viewModel_ExportRequest);
            _viewModel.PreviewRequest -= new EventHandler<EventArgs>(viewModel_PreviewRequest);
            _viewModel.MenuChanged -= new EventHandler<ReportMenuChangedEventArgs>(viewModel_MenuChanged);

            _viewModel.ManageViewsRequest -= new EventHandler<EventArgs>(viewModel_ManageViewsRequest);
            _viewModel.SaveActualViewRequest -= new EventHandler<EventArgs>(viewModel_SaveActualViewRequest);
            _viewModel.UpdateViewRequest -= new EventHandler<EventArgs>(viewModel_UpdateViewRequest);

            _viewModel.GetOriginalGridSettings -= new PivotReportViewModel.GetOriginalGridSettingsHandler(_viewModel_GetOriginalGridSettings);
            _viewModel.GetLayoutSettings -= new PivotReportViewModel.GetLayoutSettingsHandler(_viewModel_GetLayoutSettings);
            _viewModel.SetGridSettings -= new EventHandler(_viewModel_SetGridSettings);
        }

        /// <summary>
        /// Rebuilds the ribbon only when a changed menu is supplied. The tuple passes the view id
        /// and the view model's class display name to RibbonBuilder.
        /// </summary>
        void viewModel_MenuChanged(object sender, ReportMenuChangedEventArgs e)
        {
            if(e.ChangedMenu != null)
            {
                RibbonBuilder.Refresh(this.MainRibbon,
                                      e.ChangedMenu,
                                      new Tuple<string, string>(_viewModel.ViewId, _viewModel.GetType().GetClassDisplayName()));
            }
        }

        /// <summary>
        /// Opens the modal view manager for the model type. Its key is the model name plus
        /// ".InitialView", the same key SaveActualView uses.
        /// </summary>
        void viewModel_ManageViewsRequest(object sender, EventArgs e)
        {
            ViewManagerView vmv = new ViewManagerView(_viewModel, _viewModel.ModelType, _viewModel.Model.Name + ".InitialView", false);
            vmv.ShowDialog();
        }

        void viewModel_SaveActualViewRequest(object sender, EventArgs e)
        {
            // SaveActualView receives the live pivot grid, so the dialog works with the current
            // field arrangement.
            SaveActualView sav = new SaveActualView(_viewModel, _viewModel.ModelType, this.uiPivotGrid, _viewModel.Model.Name + ".InitialView");
            sav.ShowDialog();
        }

        void viewModel_UpdateViewRequest(object sender, EventArgs e)
        {
            // SingleOrDefault returns null when no view matches the applied id and throws if more
            // than one does. The layout is restored only when a matching view has stored settings.
            RalnoRa.GC.Core.Model.LayoutView lv = _viewModel.Views.SingleOrDefault(x => x.ViewID.Equals(_viewModel.AppliedView));

            if(lv != null && lv.LayoutSettings != null)
            {
                GetLayoutSettings(lv);
            }
        }

        /// <summary>
        /// Answers the view model's request by writing the grid's current layout, as Base64, into
        /// GridSettings.
        /// </summary>
        void _viewModel_SetGridSettings(object sender, EventArgs e)
        {
            using(MemoryStream stream = new MemoryStream())
            {
                this.uiPivotGrid.SaveLayoutToStream(stream);
                _viewModel.GridSettings = Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// Decodes the Base64 layout and restores it onto the grid, then sets column visibility.
        /// View "0" is the default view, the same id SaveSettings stores under ".DefaultView". For
        /// that view, visibility is reset from the model type's report columns. For other views,
        /// the visible columns stored under the model type's full name are applied. Finally, the
        /// view's stored filter becomes the view model's grid filter.
        /// </summary>
        private void GetLayoutSettings(RalnoRa.GC.Core.Model.LayoutView lv)
        {
            using(MemoryStream stream = new MemoryStream(Convert.FromBase64String(lv.LayoutSettings)))
            {
                this.uiPivotGrid.RestoreLayoutFromStream(stream);

                //Si es un layout por defecto debo restaurarle la visibilidad por default sino se restaurar una incorrecta en ocasiones
                if(lv.ViewID.Equals("0"))
                {
                    RalnoRa.Framework.Column.UpdateDefaultVisility(_viewModel.ModelColumns, this._viewModel.ModelType.GetColumns(RalnoRa.Utils.BrowsableFlagTypes.InReports).ToList());
                }
                else
                {
                    RalnoRa.Framework.Column.UpdateVisility(_viewModel.ModelColumns, lv.Details[_viewModel.ModelType.FullName].VisibleColumns,false);
                }

                _viewModel.GridFilter = lv.AppliedFilter;
            }
        }

        /// <summary>
        /// Returns the layout snapshot taken in View_Loaded.
        /// </summary>
        string _viewModel_GetOriginalGridSettings(object sender, EventArgs e)
        {
            return this._originalGridSettings;
        }

        /// <summary>
        /// Returns the same load-time snapshot as the handler above.
        /// </summary>
        string _viewModel_GetLayoutSettings(object sender, EventArgs e)
        {
            return this._originalGridSettings;
        }

        /// <summary>
        /// The order matters. The view model is notified first, then the grid layout is captured
        /// while it still reflects the fields built in the constructor, and only then are settings
        /// and saved views loaded, which may change the layout.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= new RoutedEventHandler(View_Loaded);

            _viewModel.OnViewLoaded();

            using(MemoryStream stream = new MemoryStream())
            {
                this.uiPivotGrid.SaveLayoutToStream(stream);
                _originalGridSettings = Convert.ToBase64String(stream.ToArray());
            }

            LoadSettings(LoadSettingsMode.All);

            _viewModel.LoadViews();

            ChartFactory.InitComboBox(uiChartTypeValue);
        }

        /// <summary>
        /// Uses a Windows Forms save dialog. For ExportType "PDF", the default extension is "pdf"
        /// and the filter is "(.pdf)|*.pdf". The dialog result is compared as a string, and the
        /// export runs only when it is "OK".
        /// </summary>
        void viewModel_ExportRequest(object sender, ExportEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog savedialog = new System.Windows.Forms.SaveFileDialog();
            savedialog.DefaultExt = e.ExportType.ToLower();
            savedialog.Title = RalnoRa.Utils.Localization.Language.Translate(35458) + e.ExportType;
            savedialog.InitialDirectory = @"C:\GC_Exports";
            savedialog.Filter = "(." + e.ExportType.ToLower() + ")|*." + e.ExportType.ToLower();
            if(savedialog.ShowDialog().ToString() == "OK")
            {
                Export(e.ExportType, savedialog.FileName);
            }
        }

        /// <summary>
        /// Exports from a separate grid built inside ProgressDialog.ExecuteSTA rather than from the
        /// visible one. The current layout is saved first, and the new grid gets the model's fields
        /// and then that layout.
        /// </summary>
        void Export(string exportType, string path)
        {
            using(MemoryStream layout = new System.IO.MemoryStream())
            {
                this.uiPivotGrid.SaveLayoutToStream(layout);
                // SaveLayoutToStream leaves the position at the end of the stream. Without
                // rewinding, RestoreLayoutFromStream below would read nothing.
                layout.Seek(0, SeekOrigin.Begin);

                ProgressDialog.ExecuteSTA(Window.GetWindow(this), RalnoRa.Utils.Localization.Language.Translate(35459) + exportType,
                () =>
                {
                    // The export grid is bound to the same model values, and its Name matches the
                    // visible grid's name.
                    PivotGridControl dxGrid = new PivotGridControl()
                    {
                        DataSource = _viewModel.Model.Values,
                        Name = "uiPivotGrid"
                    };

                    PivotGridFieldAreaToDXType pivotGridAreaConverter = new PivotGridFieldAreaToDXType();

                    //Creación de los campos
                    dxGrid.BeginUpdate();
                    foreach(RalnoRa.Framework.PivotGridField pvField in _viewModel.Model.Fields)
                    {
                        PivotGridField pvDXField = new PivotGridField()
                        {
                            Name = pvField.Name,
                            Caption = pvField.Caption,
                            FieldName = pvField.FieldName,
                            Area = pivotGridAreaConverter.Convert(pvField.Area),
                            ShowSummaryTypeName = false
                        };
                        dxGrid.Fields.Add(pvDXField);
                    }

                    // The layout is restored after the fields exist and before EndUpdate, so the
                    // saved arrangement is applied to those fields in the same batch.
                    dxGrid.RestoreLayoutFromStream(layout);
                    dxGrid.EndUpdate();

                    // Only the exact strings "PDF" and "XLS" produce a file; any other export
                    // type, including lowercase ones, writes nothing.
                    switch(exportType)
                    {
                        case "PDF":
                            dxGrid.ExportToPdf(path);
                            break;
                        case "XLS":
                            dxGrid.ExportToXls(path);
                            break;
                    }
                });
            }
        }
        /// <summary>
        /// Adjusts column widths on the live grid before building the preview, so the printed
        /// document uses the adjusted widths.
        /// </summary>
        void viewModel_PreviewRequest(object sender, EventArgs e)
        {
            uiPivotGrid.BestFit(true, false);
            ShowPrintPreview(uiPivotGrid);
        }

        /// <summary>
        /// Opens a maximized modal preview window. The link is attached as the preview's document
        /// source before the document is created, so the preview shows the document it generates.
        /// </summary>
        void ShowPrintPreview(PivotGridControl pivotgrid)
        {
            var window = new DocumentPreviewWindow {WindowState = WindowState.Maximized, Title = RalnoRa.Utils.Localization.Language.Translate(35460) };

            PrintableControlLink reportLink = new PrintableControlLink(pivotgrid);
            window.PreviewControl.DocumentSource = reportLink;
            reportLink.CreateDocument(true);
            window.ShowDialog();
        }

        #region IView Members

        #region Events

        /// <summary>
        /// Raised by OnViewClosed during Close, carrying the view model's view id.
        /// </summary>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        #endregion

        #region Properties

        public object Ribbon
        {
            get { return this.MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }
        #endregion

        #region Methods

        public void Show()
        {

        }

        public void Show(object Entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Marks the hosting DocumentPanel as closed when this control sits in a ContentPresenter
        /// inside one. Any exception there is swallowed so the cleanup below still runs.
        /// </summary>
        public void Close()
        {
            
            try
            {
                ContentPresenter presenter = this.Parent as ContentPresenter;

                if(presenter != null)
                {
                    DocumentPanel docPanel = presenter.Parent as DocumentPanel;

                    if(docPanel != null)
                    {
                        docPanel.Closed = true;
                        
                    }
                }
            }
            catch(Exception)
            {

            }

            //Limpiamos
            _viewModel.ExportRequest -= new EventHandler<ExportEventArgs>(viewModel_ExportRequest);
            _viewModel.PreviewRequest -= new EventHandler<EventArgs>(viewModel_PreviewRequest);
            this.uiPivotGrid.FocusedCellChanged -= _focusedCellChanged;
            this.uiPivotGrid.Loaded -= new RoutedEventHandler(pivotGrid_Loaded);

            // The view model is told first, then ViewClosed subscribers are told. After that,
            // bindings on the grid and chart are cleared and the DataContext is released.
            _viewModel.OnViewClosed();
            OnViewClosed();

            BindingOperations.ClearAllBindings(uiPivotGrid);
            BindingOperations.ClearAllBindings(uiPivotChart);

            _focusedCellChanged = null;

            this.DataContext = null;
        }

        /// <summary>
        /// Raises ViewClosed only when a subscriber exists.
        /// </summary>
        private void OnViewClosed()
        {
            if(this.ViewClosed != null)
            {
                RalnoRa.Framework.ViewClosedEventArgs vce = new RalnoRa.Framework.ViewClosedEventArgs(_viewModel.ViewId);
                this.ViewClosed(this, vce);
            }
        }

        public RalnoRa.Utils.WindowTypes Type
        {
            get { return RalnoRa.Utils.WindowTypes.Report; }
        }

        public ViewModelBase ViewModel
        {
            get { return _viewModel; }
        }

        public IView Iview
        {
            get
            {
                return this;
            }
        }

        #endregion

        #endregion

        #region IViewConfig Members

        public EntityModelSettings DefaultSettings
        {
            get { return _defaultSettings; }
        }

        public bool AllowIncludeReports
        {
            get { return false; }
        }

        /// <summary>
        /// Saves the grid's current Base64 layout into the applied view. Nothing is saved when no
        /// view is applied. Any exception is ignored, which leaves the previously stored layout in
        /// place.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                string xpmGridLayout = string.Empty;

                using(MemoryStream stream = new MemoryStream())
                {
                    this.uiPivotGrid.SaveLayoutToStream(stream);
                    xpmGridLayout = Convert.ToBase64String(stream.ToArray());
                }

                //Vamos a grabar esta variable en servidor pero con un usuario y entidad específica. Para poder accederla posteriormente
                if(!string.IsNullOrEmpty(_viewModel.AppliedView))
                {
                    // The default view "0" is stored per user through ConfigHelper under the model
                    // type name plus ".DefaultView". This happens only if the view list contains
                    // that view.
                    if(_viewModel.AppliedView.Equals("0"))
                    {
                        RalnoRa.GC.Core.Model.LayoutView lv = _viewModel.Views.SingleOrDefault(v => v.ViewID.Equals("0"));

                        if(lv != null)
                        {
                            lv.LayoutSettings = xpmGridLayout;
                            ConfigHelper.Save(_viewModel.ModelType.Name + ".DefaultView", lv, SecondaryIdMode.User);
                        }
                    }
                    else
                    {
                        // Other views live in FilterAndViewSettings records that hold a
                        // JSON-serialized LayoutView. The JSON is deserialized, its LayoutSettings
                        // is replaced and it is serialized back. If deserialization yields null,
                        // the record is saved unchanged.
                        FilterAndViewSettingsPresenter faPresenter = new FilterAndViewSettingsPresenter();
                        FilterAndViewSettings faSettings = faPresenter.Get(_viewModel.AppliedView);

                        if(faSettings != null)
                        {
                            RalnoRa.GC.Core.Model.LayoutView lv = Newtonsoft.Json.JsonConvert.DeserializeObject<RalnoRa.GC.Core.Model.LayoutView>(faSettings.FilterAndViewData);

                            if(lv != null)
                            {
                                lv.LayoutSettings = xpmGridLayout;
                                faSettings.FilterAndViewData = Newtonsoft.Json.JsonConvert.SerializeObject(lv);
                            }

                            faPresenter.Save(faSettings, false);
                        }
                    }
                }
            }
            catch(Exception)
            {
                //Se ignoran los errores y se deja el layout anterior
            }
        }

        public void LoadSettings(RalnoRa.Framework.LoadSettingsMode loadMode = LoadSettingsMode.All)
        {

        }

        public string GetSettingsId()
        {
            return string.Empty;
        }

        #endregion

        #region IViewConfig Members


        public bool UseViewId
        {
            get { return false; }
        }

        #endregion

        #region ILayoutView Members

        public object DockLayoutManager
        {
            get { return this.uiLayoutManager; }
        }

        public object RootGroup
        {
            get { return this.uiRootGroup; }
        }

        /// <summary>
        /// The extra fields panel is looked up by its configured name in the dock layout manager on
        /// every access.
        /// </summary>
        public object ExtraFieldsPanel
        {
            get { return this.uiLayoutManager.GetItem(RalnoRa.GC.Utils.Utils.ExtraFieldsPanelName); }
        }

        public ViewModelBase ViewModelBase
        {
            get { return _viewModel; }
        }

        #endregion

        /// <summary>
        /// The selected item's Tag holds the diagram Type. The diagram is regenerated with the
        /// current point-label choice. Empty cells are fed to the chart only for simple (pie)
        /// diagrams, according to IsProvideEmptyCells.
        /// </summary>
        private void cbChartType_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            if(this.uiChartTypeValue.SelectedIndex >= 0)
            {
                Diagram diagram = ChartFactory.GenerateDiagram((Type)((ComboBoxEditItem)this.uiChartTypeValue.SelectedItem).Tag, this.uiChartShowPointValue.IsChecked);
                this.uiPivotChart.Diagram = diagram;
                this.uiPivotGrid.ChartProvideEmptyCells = IsProvideEmptyCells();
            }
        }

        /// <summary>
        /// Point labels and the crosshair are opposites: checked shows labels and disables the
        /// crosshair, unchecked does the reverse. If IsChecked is null, both comparisons are false,
        /// so labels are hidden and the crosshair is disabled.
        /// </summary>
        private void ceShowPointsLabels_Checked(object sender, RoutedEventArgs e)
        {
            this.uiPivotChart.Diagram.SeriesTemplate.LabelsVisibility = this.uiChartShowPointValue.IsChecked == true;
            this.uiPivotChart.CrosshairEnabled = this.uiChartShowPointValue.IsChecked == false;
        }

        /// <summary>
        /// Index 1 of the series list means series are taken from columns; any other index,
        /// including -1, takes them from rows.
        /// </summary>
        private void oncrChartDataVerticalSelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            uiPivotGrid.ChartProvideDataByColumns = (uiChartSeriesList.SelectedIndex == 1);
        }

        /// <summary>
        /// Pie layout is adjusted after each data rebind, for both the 2D and 3D simple diagrams.
        /// </summary>
        private void uiPivotChart_BoundDataChanged(object sender, RoutedEventArgs e)
        {
            if(this.uiPivotChart.Diagram is SimpleDiagram2D)
            {
                ConfigurePie();
            }
            //Add PieSeries3D support for 3D diagrams
            if(this.uiPivotChart.Diagram is SimpleDiagram3D)
            {
                ConfigurePie();
            }
        }

        /// <summary>
        /// Adds a bottom title with its display name to every pie series and removes each series
        /// from the legend. It then shows in the legend only the series with the most non-NaN
        /// points. Ties keep the first series found because the comparison is strict: point counts
        /// 3, 5, 5 select the second series.
        /// </summary>
        private void ConfigurePie()
        {
            var seriesCount = new Dictionary<PieSeries, int>();
            foreach(PieSeries ps in this.uiPivotChart.Diagram.Series)
            {
                seriesCount.Add(ps, GetPointsCount(ps));

                var title = ps.Titles;
                title.Add(new Title
                {
                    Content = ps.DisplayName,
                    Dock = Dock.Bottom,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    FontSize = 12,
                    VerticalAlignment = VerticalAlignment.Center
                });

                ps.ShowInLegend = false;
            }

            var maxCount = 0;
            PieSeries currentPieSeries = null;
            foreach(var sc in seriesCount)
            {
                if(maxCount < sc.Value)
                {
                    maxCount = sc.Value;
                    currentPieSeries = sc.Key;
                }
            }

            // If every series has zero counted points, or there are no series, no series is chosen
            // and the legend stays empty.
            if(currentPieSeries == null)
                return;

            var values = new List<string>();
            foreach(SeriesPoint pt in currentPieSeries.Points)
            {
                values.Add(pt.Argument);
            }
            currentPieSeries.ShowInLegend = true;

            if(this.uiPivotChart.Diagram is SimpleDiagram2D)
            {
                foreach(PieSeries ps in this.uiPivotChart.Diagram.Series)
                {
                    foreach(SeriesPoint pt in currentPieSeries.Points)
                    {
                        if(!values.Contains(pt.Argument))
                        {
                            ps.ShowInLegend = true;
                            values.Add(pt.Argument);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counts points whose value is a number. For example, values 1, NaN and 4 give 2.
        /// </summary>
        private int GetPointsCount(PieSeries series)
        {
            var count = 0;
            for(var i = 0; i < series.Points.Count; i++)
            {
                if(!Double.IsNaN(series.Points[i].Value))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Pie charts rely on empty cells being provided, so the result depends only on the current
        /// diagram type.
        /// </summary>
        private bool IsProvideEmptyCells()
        {
            if(this.uiPivotChart.Diagram is SimpleDiagram2D || this.uiPivotChart.Diagram is SimpleDiagram3D)   //We support PieSeries3D for 3D Diagram
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// For pie charts, a DBNull cell value becomes 0 so the chart receives a numeric value for
        /// that point. DBNull.Value is a singleton, so the equality check is an identity
        /// comparison.
        /// </summary>
        private void pivotGrid_CustomChartDataSourceData(object sender, PivotCustomChartDataSourceDataEventArgs e)
        {
            if(IsProvideEmptyCells() && e.ItemDataMember == PivotChartItemDataMember.Value && e.Value == DBNull.Value)
            {
                e.Value = 0;
            }
        }

        /// <summary>
        /// A double-click opens the same drill-down as the detail button.
        /// </summary>
        private void uiPivotGrid_CellDoubleClick(object sender, PivotCellEventArgs e)
        {
            btShowTotalDetail_Click(sender, e);
        }

        private void btShowTotalDetail_Click(object sender, RoutedEventArgs e)
        {
            PivotCellBaseEventArgs cecellInfo = this.uiPivotGrid.GetCellInfo(pivotX, pivotY);

            var grid = new DevExpress.Xpf.Grid.GridControl();
            ThemeManager.SetThemeName(grid, ThemeManager.ApplicationThemeName);

            grid.HorizontalAlignment = HorizontalAlignment.Stretch;
            grid.VerticalAlignment = VerticalAlignment.Stretch;
            PivotDrillDownDataSource ds = cecellInfo.CreateDrillDownDataSource();
            grid.View = new DevExpress.Xpf.Grid.TableView() { AllowPerPixelScrolling = true };
            grid.ItemsSource = ds;
            grid.PopulateColumns();
            grid.ShowBorder = false;
            
            popupContainer = DevExpress.Xpf.Core.FloatingContainer.ShowDialog(grid, this, new Size(500 + 20, 300),
                new FloatingContainerParameters
                {
                    AllowSizing = true,
                    CloseOnEscape = true,
                    Title = RalnoRa.Utils.Localization.Language.Translate(35461)
                });

            this.AddLogicalChild(popupContainer);
        }

        /// <summary>
        /// Coordinates of the focused cell, updated by uiPivotGrid_FocusedCellChanged; both are 0
        /// until focus first changes.
        /// </summary>
        int pivotX;
        int pivotY;
        private void uiPivotGrid_FocusedCellChanged(object sender, RoutedEventArgs e)
        {
            PivotGridControl pvControl = (PivotGridControl)sender;
            pivotX = pvControl.FocusedCell.X;
            pivotY = pvControl.FocusedCell.Y;
        }

        /// <summary>
        /// The controller is built once the grid has loaded, so every existing field's names are
        /// registered before the first default name is proposed.
        /// </summary>
        private void pivotGrid_Loaded(object sender, RoutedEventArgs e)
        {
            NamesController = CreateNamesController();
            this.teBonusName.Text = NamesController.GetNextDefaultName();
        }

        /// <summary>
        /// Builds a hidden data-area unbound field of Object type. It takes its field name from the
        /// name box and its expression from the expression box, and its control name is "field_"
        /// plus the trimmed name.
        /// </summary>
        private PivotGridField GetNewInvisibleBonusField()
        {
            return new PivotGridField(this.teBonusName.Text, FieldArea.DataArea)
            {
                ValueTemplate = (DataTemplate)this.Resources["UnboundFieldTemplate"],
                Name = "field_" + this.teBonusName.Text.Trim(),
                Visible = false,
                UnboundType = FieldUnboundColumnType.Object,
                UnboundExpression = this.beExpression.Text
            };
        }

        /// <summary>
        /// The editor needs a field in the grid, so a temporary hidden field is added and the
        /// editor opens on it. The edited expression is then copied back to the box, and the field
        /// is removed.
        /// </summary>
        private void beExpression_Click(object sender, RoutedEventArgs e)
        {
            PivotGridField tempField = GetNewInvisibleBonusField();
            this.uiPivotGrid.Fields.Add(tempField);
            this.uiPivotGrid.ShowUnboundExpressionEditor(tempField);
            this.beExpression.Text = tempField.UnboundExpression;
            this.uiPivotGrid.Fields.Remove(tempField);
        }

        /// <summary>
        /// Requires a non-empty expression and a name without spaces; otherwise it shows an info
        /// message. The new field becomes visible with the name as its caption, and its field name
        /// is registered. A fresh default name is then proposed, the expression is cleared and the
        /// combo boxes are rebuilt so the field appears in cbField.
        /// </summary>
        private void btnAddField_Click(object sender, RoutedEventArgs e)
        {
            if(!string.IsNullOrEmpty(this.beExpression.Text))
            {
                if(!this.teBonusName.Text.Contains(" "))
                {
                    PivotGridField field = GetNewInvisibleBonusField();
                    field.Name = "Name_" + this.teBonusName.Text;
                    field.Visible = true;
                    field.Caption = this.teBonusName.Text;
                    field.ShowSummaryTypeName = true;
                    this.uiPivotGrid.Fields.Add(field);

                    NamesController.RegisterAvailableName(field.FieldName);

                    this.teBonusName.Text = NamesController.GetNextDefaultName();

                    this.beExpression.Text = string.Empty;

                    InitComboBoxes();
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Info, RalnoRa.Utils.Localization.Language.Translate(35462), RalnoRa.Utils.Localization.Language.Translate(35463));
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Info, RalnoRa.Utils.Localization.Language.Translate(35462), RalnoRa.Utils.Localization.Language.Translate(35464));
            }
        }

        /// <summary>
        /// The pattern matches any character that is not a letter, digit, underscore or whitespace.
        /// For example, "a-b" fails the pattern, and "a b" passes the pattern but fails the space
        /// check. The add button is enabled only when both checks pass and the new value is
        /// non-empty.
        /// </summary>
        private void teBonusName_EditValueChanging(object sender, DevExpress.Xpf.Editors.EditValueChangingEventArgs e)
        {
            string newValue = this.teBonusName.Text;
            Regex regex = new Regex(@"[^a-zA-Z0-9_\s]");

            if(regex.IsMatch(newValue))
            {
                this.teBonusName.ShowError = true;
                this.btnAddField.IsEnabled = false;
                DevExpress.Xpf.Editors.Helpers.BaseEditHelper.SetValidationError(this.teBonusName, new DevExpress.Xpf.Editors.Validation.BaseValidationError(RalnoRa.Utils.Localization.Language.Translate(35668), null, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical));
            }
            else if(newValue.Contains(" "))
            {
                this.teBonusName.ShowError = true;
                this.btnAddField.IsEnabled = false;
                DevExpress.Xpf.Editors.Helpers.BaseEditHelper.SetValidationError(this.teBonusName, new DevExpress.Xpf.Editors.Validation.BaseValidationError(RalnoRa.Utils.Localization.Language.Translate(35670), null, DevExpress.XtraEditors.DXErrorProvider.ErrorType.Critical));
            }
            else
            {
                this.teBonusName.ShowError = false;
                this.btnAddField.IsEnabled = !String.IsNullOrEmpty(e.NewValue as string);
            }
        }

        /// <summary>
        /// Mirrors expression edits made on a hidden field back into the expression box. This
        /// happens only while adding a field is allowed.
        /// </summary>
        private void pivotGrid_FieldUnboundExpressionChanged(object sender, PivotFieldEventArgs e)
        {
            if(e.Field != null && e.Field.Visible == false && this.btnAddField.IsEnabled == true)
            {
                this.beExpression.Text = e.Field.UnboundExpression;
            }
        }

        /// <summary>
        /// The button sits in a field value template whose DataContext is a FieldValueItem, and it
        /// opens the expression editor for that item's field.
        /// </summary>
        void Button_Click(object sender, RoutedEventArgs e)
        {
            Control clickedButton = sender as Control;
            if(clickedButton != null)
            {
                FieldValueItem valueItem = ((Control)sender).DataContext as FieldValueItem;
                if(valueItem != null && valueItem.Field != null)
                {
                    this.uiPivotGrid.ShowUnboundExpressionEditor(valueItem.Field);
                }
            }
        }

        /// <summary>
        /// The context menu's DataContext supplies the field value item. Its name is released in
        /// the controller before the field is removed, and the combo boxes are then rebuilt.
        /// </summary>
        private void removeBonus_ItemClick(object sender, ItemClickEventArgs e)
        {
            BarButtonItem barBtn = sender as BarButtonItem;
            if(barBtn != null)
            {
                FieldValueItem valueItem = ((PivotGridFieldValueMenuInfo)removeBonus.DataContext).ValueItem;
                if(valueItem != null && valueItem.Field != null)
                {
                    NamesController.UnRegisterAvailableName(valueItem.Field.FieldName);
                    this.uiPivotGrid.Fields.Remove(valueItem.Field);
                    InitComboBoxes();
                }
            }
        }

        private void editExpression_ItemClick(object sender, ItemClickEventArgs e)
        {
            BarButtonItem barBtn = sender as BarButtonItem;
            if(barBtn != null)
            {
                FieldValueItem valueItem = ((PivotGridFieldValueMenuInfo)editExpression.DataContext).ValueItem;
                if(valueItem != null && valueItem.Field != null)
                {
                    this.uiPivotGrid.ShowUnboundExpressionEditor(valueItem.Field);
                }
            }
        }

        /// <summary>
        /// Clears both combo boxes and refills them: every FieldSummaryType value for summary
        /// types, and the captions of visible data-area fields for fields. The first field is then
        /// selected.
        /// </summary>
        void InitComboBoxes()
        {
            this.cbField.Items.Clear();
            this.cbSummaryType.Items.Clear();

            foreach(FieldSummaryType pvsType in Enum.GetValues(typeof(FieldSummaryType)))
            {
                cbSummaryType.Items.Add(pvsType);
            }

            foreach(var field in this.uiPivotGrid.Fields)
            {
                if(field.Area == FieldArea.DataArea && field.Visible == true)
                {
                    cbField.Items.Add(field.Caption);
                }
            }

            this.cbField.SelectedIndex = 0;
        }

        /// <summary>
        /// Fields are matched by caption. If several fields share a caption, the summary type of
        /// the last match is the one selected.
        /// </summary>
        private void cbField_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            if(this.cbField.SelectedItem == null)
                return;

            foreach(PivotGridField field in this.uiPivotGrid.Fields)
            {
                if(field.Caption == cbField.SelectedItem.ToString())
                {
                    this.cbSummaryType.SelectedIndex = this.cbSummaryType.Items.IndexOf(field.SummaryType);
                }
            }
        }

        /// <summary>
        /// Applies the chosen summary type to every field whose caption matches the selected entry.
        /// </summary>
        private void cbSummaryType_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            if(this.cbField.SelectedItem != null)
            {
                foreach(PivotGridField field in this.uiPivotGrid.Fields)
                {
                    if(field.Caption == cbField.SelectedItem.ToString())
                    {
                        field.SummaryType = (FieldSummaryType)this.cbSummaryType.SelectedItem;
                    }
                }
            }
        }

        /// <summary>
        /// Passes the computed summary value through as the custom value.
        /// </summary>
        private void OnPivotGridCustomSummary(object sender, PivotCustomSummaryEventArgs e)
        {
            e.CustomValue = e.SummaryValue.Summary;
        }

        /// <summary>
        /// Row and filter fields can be ranked; data fields supply the comparison values. The lists
        /// are filled once, in the constructor.
        /// </summary>
        private void InitComboBoxesTopValues()
        {
            foreach(PivotGridField field in this.uiPivotGrid.Fields)
            {
                if(field.Area == FieldArea.RowArea || field.Area == FieldArea.FilterArea)
                {
                    this.cbFieldTopValues.Items.Add(field.Caption);
                }

                if(field.Area == FieldArea.DataArea)
                {
                    this.cbFieldCompare.Items.Add(field.Caption);
                }
            }
        }

        /// <summary>
        /// Passes the two selected captions, the requested count and the show-others flag to the
        /// modal top-values dialog.
        /// </summary>
        private void btShowTopValues_Click(object sender, RoutedEventArgs e)
        {
            PivotTableTopValues tableTopValues = new PivotTableTopValues(this._viewModel, this.cbFieldTopValues.SelectedItem.ToString(), this.cbFieldCompare.SelectedItem.ToString(), this.seTopValuesCount.Value, this.checkTopValueShowOthers.IsChecked.Value);
            tableTopValues.ShowDialog();
        }

        /// <summary>
        /// Raising BrushChanged for cell and value brushes makes the grid refresh those brushes, so
        /// the appearance handlers below redraw the highlight around the new focus.
        /// </summary>
        void OnFocusedCellChanged(object sender, RoutedEventArgs e)
        {
            if(!_viewModel.ChartSelectionOnly)
            {
                this.uiPivotGrid.RaiseEvent(new PivotBrushChangedEventArgs(PivotGridControl.BrushChangedEvent, this.uiPivotGrid, PivotBrushType.CellBrush));
                this.uiPivotGrid.RaiseEvent(new PivotBrushChangedEventArgs(PivotGridControl.BrushChangedEvent, this.uiPivotGrid, PivotBrushType.ValueBrush));
            }
        }

        /// <summary>
        /// Highlights cells that share exactly one coordinate with the focused cell; the focused
        /// cell itself shares both and is left alone. With focus at column 2, row 5, the cell at
        /// column 7, row 5 is highlighted. If that cell is in a total row or column (value type
        /// above 0), the mode becomes TotalSelected.
        /// </summary>
        void OnCustomCellAppearance(object sender, PivotCustomCellAppearanceEventArgs e)
        {
            if(!_viewModel.ChartSelectionOnly)
            {
                bool isFocusedRow = e.RowIndex == uiPivotGrid.FocusedCell.Y;
                bool isFocusedColumn = e.ColumnIndex == uiPivotGrid.FocusedCell.X;

                if((isFocusedRow && !isFocusedColumn) || (!isFocusedRow && isFocusedColumn))
                {
                    CellMode actualMode = CellMode.Selected;
                    if(e.RowValueType > 0 || e.ColumnValueType > 0)
                    {
                        actualMode |= CellMode.Tolal;
                    }

                    e.Background = GetActualCellBackgroundBrush(actualMode);
                    e.Foreground = GetActualCellForegroundBrush(actualMode);
                }
            }

        }

        /// <summary>
        /// Only headers spanning a single index are considered. A column header at the focused X,
        /// or a row header at the focused Y, gets the selected value background.
        /// </summary>
        void OnCustomValueAppearance(object sender, PivotCustomValueAppearanceEventArgs e)
        {
            if(!_viewModel.ChartSelectionOnly)
            {
                if(e.MaxIndex != e.MinIndex)
                {
                    return;
                }

                if((e.IsColumn && e.MinIndex == uiPivotGrid.FocusedCell.X) || (!e.IsColumn && e.MinIndex == uiPivotGrid.FocusedCell.Y))
                {
                    e.Background = uiPivotGrid.ValueSelectedBackground;
                }
            }
        }




        /// <summary>
        /// Maps each of the four modes to the grid's matching foreground brush; any other numeric
        /// value throws.
        /// </summary>
        Brush GetActualCellForegroundBrush(CellMode actualMode)
        {
            switch(actualMode)
            {
                case CellMode.None:
                    return this.uiPivotGrid.CellForeground;
                case CellMode.Selected:
                    return this.uiPivotGrid.CellSelectedForeground;
                case CellMode.Tolal:
                    return this.uiPivotGrid.CellTotalForeground;
                case CellMode.TotalSelected:
                    return this.uiPivotGrid.CellTotalSelectedForeground;
                default: throw new Exception("CellMode");
            }
        }

        /// <summary>
        /// Maps each of the four modes to the grid's matching background brush, following the same
        /// rule as the foreground mapping.
        /// </summary>
        Brush GetActualCellBackgroundBrush(CellMode actualMode)
        {
            switch(actualMode)
            {
                case CellMode.None:
                    return this.uiPivotGrid.CellBackground;
                case CellMode.Selected:
                    return this.uiPivotGrid.CellSelectedBackground;
                case CellMode.Tolal:
                    return this.uiPivotGrid.CellTotalBackground;
                case CellMode.TotalSelected:
                    return this.uiPivotGrid.CellTotalSelectedBackground;
                default: throw new Exception("CellMode");
            }
        }

        /// <summary>
        /// Checking the option allows multi-selection and refreshes the grid's data.
        /// </summary>
        private void uiChartSelectionOnlyValue_Checked(object sender, RoutedEventArgs e)
        {
            this.uiPivotGrid.SelectMode = SelectMode.MultiSelection;
            this.uiPivotGrid.RefreshData();
        }

        private void uiChartSelectionOnlyValue_Unchecked(object sender, RoutedEventArgs e)
        {
            this.uiPivotGrid.SelectMode = SelectMode.None;
        }
    }
}
