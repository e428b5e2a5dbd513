/*
 * Runs a report window that shows a ChartTableReport as a grid and a chart. It creates the report
 * from a type by reflection and passes the report's refresh, property and row-selection events on
 * as property-change notifications and request events for the view. It builds the menu of execute,
 * preview, print, export, filter, view and configuration commands. Most menu actions only raise
 * request events that the view layer answers, such as export, quick filter, managing filters or
 * views, and fetching the visible rows. Print, preview and design actions gather the visible rows
 * and the report parameters themselves and pass them to PrintEngine. Saved views come from
 * ConfigHelper, which holds a per-user default view, and from FilterAndViewSettingsPresenter;
 * applying one raises UpdateViewRequest and can start a refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Model;
using RalnoRa.Framework;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils;
using RalnoRa.GC.Core.Utils;
using RalnoRa.Utils.Printing;
using RalnoRa.GC.Printing;
using RalnoRa.Entities;
using RalnoRa.Data;
using RalnoRa.Resources;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Data.Common;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Acts as its own filter, layout-view and detail-descriptor data source, so the dialogs and
    /// grid behind those interfaces read and write this object directly. The menu is built lazily
    /// on the first read of Menu, and its commands are registered with CommandBroker under ViewId,
    /// so ViewId, _layouts, _filters and _views must all exist before that first read.
    /// </summary>
    public class ChartTableReportViewModel : ViewModelBase<ChartTableReport>, ICRMView, IFilterData, ILayoutViewData, IDetailDescriptorData
    {
        #region Private Vars
        /// <summary>
        /// Created once in the constructor from the given type and never reassigned; every property
        /// and command in this class reads or drives this instance.
        /// </summary>
        ChartTableReport _report;

        /// <summary>
        /// Null until the first read of Menu, which builds it through CreateMenu.
        /// </summary>
        MenuGroups _menu;
        /// <summary>
        /// Set in CreateMenu; the Filters setter reads its Key through FiltersGroup, so it must
        /// exist before Filters is assigned.
        /// </summary>
        MenuGroup _filtersMenu;
        /// <summary>
        /// Kept so CreatePrintMenus can clear and refill the print group after a new layout is
        /// saved.
        /// </summary>
        MenuGroup _printMenu;
        /// <summary>
        /// Set in CreateMenu and read through ViewsGroup when the Views collection is replaced.
        /// </summary>
        MenuGroup views;

        /// <summary>
        /// Print layouts stored under the report's layout path; loaded in the constructor and
        /// reloaded after a new layout is designed. The print menus and the default-layout commands
        /// read it.
        /// </summary>
        List<Layout> _layouts;
        /// <summary>
        /// Loads single layouts by GUID, fills in layout content and saves designed layouts.
        /// </summary>
        LayoutPresenter _layoutPresenter;

        /// <summary>
        /// The report's column list, shared with the filter dialog through GetColumnsToFilter and
        /// used to find visible columns when a default view is built.
        /// </summary>
        ObservableCollection<Column> _modelColumns;

        /// <summary>
        /// Filled by the view through VisibleData in answer to GetVisibleDataRequest; the print,
        /// preview and design commands read it right after raising that request.
        /// </summary>
        IEnumerable _visibleData;

        ObservableCollection<Filter> _filters;
        /// <summary>
        /// The apply-filter split button, kept so UpdateFilterMenu can rebuild its items; null
        /// until the menu is built.
        /// </summary>
        SplitMenuButton _applyFilterMenu;
        string _appliedFilter;
        /// <summary>
        /// The filter string the grid binds to; null means no filter.
        /// </summary>
        string _gridFilter;

        /// <summary>
        /// Exposed through ExecuteRefresh; it is not registered with CommandBroker like the menu
        /// commands.
        /// </summary>
        DelegateCommand<CommandParameter> refreshCommand;
        #endregion

        #region Public Events / Delegates

        /// <summary>
        /// Handler types that return a string to the raiser; used to ask the view for its
        /// serialized grid settings.
        /// </summary>
        public delegate string GetLayoutSettingsHandler(object sender, EventArgs e);
        public delegate string GetOriginalGridSettingsHandler(object sender, EventArgs e);
        /// <summary>
        /// These request hooks are public delegate fields rather than events, so outside code can
        /// invoke them, and a plain assignment replaces every handler already attached.
        /// </summary>
        public EventHandler<EventArgs> RefreshRequest;
        public EventHandler<EventArgs> PreviewRequest;
        public EventHandler<EventArgs> SelectedRowChanged;
        public EventHandler<EventArgs> RefreshChartRequest;
        public EventHandler<EventArgs> ManageFiltersRequest;
        public EventHandler<EventArgs> QuickFilterRequest;
        public EventHandler<ReportMenuChangedEventArgs> MenuChanged;

        public EventHandler SortColumnsRequest;

        public EventHandler<EventArgs> ManageViewsRequest;
        public EventHandler<EventArgs> SaveActualViewRequest;
        public EventHandler<EventArgs> UpdateViewRequest;
        public EventHandler<EventArgs> GetVisibleDataRequest;

        public EventHandler<NewPrintLayoutEventArgs> NewPrintLayoutRequest;
        public EventHandler<ExportEventArgs> ExportRequest;
        public EventHandler QuickPrintRequest;
        /// <summary>
        /// Raised just before _gridSettings is read to build a default view, so a handler can first
        /// store the grid's current settings through GridSettings.
        /// </summary>
        public event EventHandler SetGridSettings;

        /// <summary>
        /// Answered by the view with its current layout settings; read through DefaultGridSettings.
        /// </summary>
        public event GetLayoutSettingsHandler GetLayoutSettings;
        /// <summary>
        /// Answered by the view with the grid's original settings; ClearViews builds the new
        /// default view from them.
        /// </summary>
        public event GetOriginalGridSettingsHandler GetOriginalGridSettings;
        #endregion

        #region Constructor
        /// <summary>
        /// reportType must be a ChartTableReport subtype with a public parameterless constructor,
        /// because it is created with Activator.CreateInstance and then cast.
        /// </summary>
        public ChartTableReportViewModel(Type reportType)
        {
            // The filter and view collections start empty rather than null, so the menu builders,
            // CanApplyFilter, CanApplyView and AutoGenerate can iterate and count them before
            // Filters or LoadViews assign real data.
            _filters = new ObservableCollection<Filter>();
            _views = new ObservableCollection<LayoutView>();
            _filterAndViewsPresenter = new FilterAndViewSettingsPresenter();

            AllowMultipleInstances = true;
            _report = (ChartTableReport)Activator.CreateInstance(reportType);
            // The report pushes its changes through these four handlers, which turn them into
            // notifications and request events for the view.
            _report.ReportRefreshed += new EventHandler(_report_ReportRefreshed);
            _report.ReportChartRefreshed += new EventHandler(_report_ReportChartRefreshed);
            _report.ViewModelPropertyChanged += new EventHandler(_report_ViewModelPropertyChanged);
            _report.SelectedRowChanged += new EventHandler(_report_SelectedRowChanged);

            // Layouts are stored under a path taken from the report's ValuesType, so they can only
            // be loaded once the report exists.
            _layouts = GetDefinedLayouts();
            _layoutPresenter = new LayoutPresenter();
            // ViewId is the key for every command this window registers with CommandBroker. A new
            // GUID keeps each window apart, while the name-based ID is shared by every window of
            // the same report.
            if (SystemSettings.CurrentUser.Preferences.AllowMultipleViews)
                ViewId = Guid.NewGuid().ToString(); //allows multiple reports views, doesn't save filters
            else
                ViewId = "ChartTableReportViewModel." + _report.Name; //For now, two files can't share commands id's. It can cause crashes.

            // Goes through SetProperty, which raises ModelColumns. The report may not have columns
            // yet, and _report_ReportRefreshed reads them again if the list is still empty.
            ModelColumns = _report.Columns;
            refreshCommand = new DelegateCommand<CommandParameter>("refreshReport", ReportRefresh);
        }

        /// <summary>
        /// Drops the command and every handler delegate when the object is finalized.
        /// </summary>
        ~ChartTableReportViewModel()
        {
            refreshCommand = null;
            RefreshRequest = null ;
            PreviewRequest = null ;
            SelectedRowChanged = null ;
            RefreshChartRequest = null ;
            ManageFiltersRequest = null ;
            QuickFilterRequest = null ;
            MenuChanged = null ;
            SortColumnsRequest = null ;
            ManageViewsRequest = null ;
            SaveActualViewRequest = null ;
            UpdateViewRequest = null ;
            GetVisibleDataRequest = null ;
            NewPrintLayoutRequest = null ;
            ExportRequest = null ;
            QuickPrintRequest = null ;
            SetGridSettings = null ;
            GetLayoutSettings = null ;
            GetOriginalGridSettings = null ;
        }

        /// <summary>
        /// Runs after the report has reloaded its data. It notifies bindings of Model, takes the
        /// report's columns if none were known yet, and then asks the view to redraw.
        /// </summary>
        private void _report_ReportRefreshed(object sender, EventArgs e)
        {
            RaisePropertyChanged("Model");

            // Columns are taken from the report only while the list is empty, so the collection
            // already bound is kept on later refreshes. The field is set directly, which is why
            // ModelColumns is raised by hand.
            if (_modelColumns.Count == 0)
            {
                _modelColumns = _report.Columns;
                RaisePropertyChanged("ModelColumns");
            }

            if (RefreshRequest != null)
                RefreshRequest(this, new EventArgs());
        }

        /// <summary>
        /// The report signals a property change by passing the property name as the sender. A
        /// sender that is null, not a string, or an empty name is ignored.
        /// </summary>
        private void _report_ViewModelPropertyChanged(object sender, EventArgs e)
        {
            if (sender != null && sender is string)
            {
                string propName = sender.ToString();
                if (!string.IsNullOrEmpty(propName))
                    RaisePropertyChanged(propName);
            }
        }

        /// <summary>
        /// The chart was rebuilt by the report: Series is re-read by bindings and the view is asked
        /// to redraw the chart.
        /// </summary>
        private void _report_ReportChartRefreshed(object sender, EventArgs e)
        {
            RaisePropertyChanged("Series");

            if (RefreshChartRequest != null)
                RefreshChartRequest(this, new EventArgs());
        }

        #endregion

        #region Public Properties
        public bool HasParameters
        {
            get
            {
                return _report.HasParameters();
            }
        }

        public bool HasVisibleParameters
        {
            get
            {
                return _report.HasVisibleParameters();
            }
        }

        /// <summary>
        /// Uses the report's own generator key when it names one, and otherwise the fixed key
        /// columnGeneratorStyle.
        /// </summary>
        public override string ColumnGenerator
        {
            get
            {
                if (_report != null && !String.IsNullOrEmpty(_report.ColumnGenerator)) { return this._report.ColumnGenerator; }
                return "columnGeneratorStyle";
            }
        }
        public string AppliedViewDescription
        {
            // A translated prefix followed by the description cached by the AppliedView setter,
            // which raises this property's change.
            get { return Language.Translate(33097) + _appliedViewDescription; }
        }

        private string _gridSettings;
        /// <summary>
        /// Written by the view, usually from a SetGridSettings handler, and read by GetAllViews to
        /// build the default view.
        /// </summary>
        public string GridSettings
        {
            get { return _gridSettings; }
            set { _gridSettings = value; }
        }

        public List<Layout> Layouts
        {
            get { return _layouts; }
        }

        /// <summary>
        /// Builds at run time an empty List&lt;T&gt; whose T is the report's ValuesType and returns
        /// it as a non-generic IList; a ValuesType of T yields a new List&lt;T&gt;.
        /// </summary>
        public System.Collections.IList GetNewListInstance()
        {
            return (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(_report.ValuesType));
        }

        #endregion

        #region Base overrides
        /// <summary>
        /// The report object itself; ModelType and BaseModel return the same instance and its
        /// runtime type.
        /// </summary>
        public override ChartTableReport Model
        {
            get { return _report; }
        }

        public override PresenterBase<ChartTableReport> Presenter
        {
            get { throw new NotImplementedException(); }
        }

        public override Type ModelType
        {
            get { return _report.GetType(); }
        }
        public override string Title
        {
            get { return _report.Name; }
        }

        /// <summary>
        /// The menu tree is built on the first read only, and later reads return the same instance.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                    CreateMenu();

                return _menu;
            }
        }

        public MenuGroup FiltersGroup
        {
            get
            {
                return _filtersMenu;
            }
        }

        public MenuGroup ViewsGroup
        {
            get
            {
                return views;
            }
        }

        /// <summary>
        /// Every base command is enabled; per-command checks are given to each DelegateCommand
        /// built below.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }

        public override PresenterBase BasePresenter
        {
            get { throw new NotImplementedException(); }
        }

        public override object BaseModel
        {
            get { return _report; }
        }

        /// <summary>
        /// Handler of the refreshReport command; starts a background reload through Refresh and
        /// logs and shows any exception that reaches it.
        /// </summary>
        private void ReportRefresh(CommandParameter obj)
        {
            try
            {
                Refresh(null);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(Language.Translate(34780), ex.StackTrace);
            }
        }

        /// <summary>
        /// A row change in the report redraws only the chart, on a background worker, and leaves
        /// the grid data as it is.
        /// </summary>
        private void _report_SelectedRowChanged(object sender, EventArgs e)
        {
            try
            {
                RefreshChart(null);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(Language.Translate(41789), ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds the menu tree once. The Options group holds execute, preview, print, export,
        /// filters, views and configuration in that display order, with close pinned as its last
        /// item. The builders register their commands under ViewId and keep the split buttons they
        /// return, so later changes to the collections can refill those buttons.
        /// </summary>
        private void CreateMenu()
        {
            _menu = new MenuGroups();
            _menu.Caption = Title;

            MenuGroup options = new MenuGroup("Options", Language.Translate(30326));

            // grupo de execução / exibição do relatório
            MenuGroup executeGroup = new MenuGroup("ExecuteGroup", Language.Translate(30362));

            // The execute button calls Refresh directly, which starts the report reload in the
            // background and returns at once.
            executeGroup.Items.Add(CreateMenuButton("executeButton", Language.Translate(30368), "execute", "16x16/execute.png", "32x32/execute.png", Refresh));

            // grupo de seleção de filtros.
            _filtersMenu = new MenuGroup("FilterGroup", Language.Translate(30366));

            // The caption gets the configured keyboard shortcut text for the quickfilter command
            // appended.
            string quickFilterCap = Language.Translate(31542) + Utils.Utils.GetCommandShortcutCaption(WindowTypes.Report, "quickfilter");
            _filtersMenu.Items.Add(CreateMenuButton("quickfilter", quickFilterCap, "QuickFilter", "16x16/filter-execute.png",
                "32x32/filter-execute.png", OnQuickFilterRequest));
            _filtersMenu.Items.Add(CreateMenuButton("ManagerFilters", Language.Translate(30375), "ManageFilters", "16x16/filter.png",
                "32x32/filter.png", ManageFilters));
            // Lists the filters known at this point; UpdateFilterMenu rebuilds these items
            // whenever Filters is replaced.
            _filtersMenu.Items.Add(CreateFiltersMenu("ApplyFilter", Language.Translate(30376)));

            string cleanFilterCaption = Language.Translate(30351) + Utils.Utils.GetCommandShortcutCaption(WindowTypes.Report, "CleanFilter");
            _filtersMenu.Items.Add(CreateMenuButton("CleanFilter", cleanFilterCaption, "CleanFilter", "16x16/filter-delete2.png",
                "32x32/filter-delete2.png", CleanFilter));

            //Sort Dialog
            string sortDialogCaption = "Ordenação" + Utils.Utils.GetCommandShortcutCaption(WindowTypes.Listing, "SortColumns");
            // Only a large icon is given. SortColumnsRequestButton raises SortColumnsRequest only
            // when the action is SortColumns.
            _filtersMenu.Items.Add(CreateMenuButton("SortColumns", sortDialogCaption, "SortColumns", "",
                "32x32/sort_az.png  ", SortColumnsRequestButton));

            //Configuração dos painéis
            MenuGroup configurations = new MenuGroup("Configurations", Language.Translate(30102));

            // ViewId travels as ExtraData, so the panel configuration opened by
            // ShowPanelsConfiguration targets this window's own view ID.
            configurations.Items.Add(CreateMenuButton("PanelConfig", Language.Translate(30413),
                new CommandParameter("PanelConfig") { ExtraData = ViewId}, "16x16/window_gear.png", "32x32/panel_config.png",
                ShowPanelsConfiguration));

            views = new MenuGroup("ViewsGroup", Language.Translate(30367));
            // Order matters here: both view builders store their button in _applyViewMenu, and the
            // apply-view builder runs second. UpdateViewMenu therefore refills the apply-view
            // button, not the manager button.
            views.Items.Add(CreateViewsManagerMenu("ManageViews", Language.Translate(30378)));
            views.Items.Add(CreateViewsMenu("ApplyView", Language.Translate(30379)));

            // The action name ManageViews is reused, but the handler is ClearViews, which resets
            // the default view.
            views.Items.Add(CreateMenuButton("ClearViews", Language.Translate(30377), "ManageViews", "16x16/view-delete.png",
                "32x32/view-delete.png", ClearViews));

            // grupo de impressão
            _printMenu = new MenuGroup("PrintGroup", Language.Translate(30363));
            // CreatePrintMenus fills _printMenu, so the group has to be created first.
            CreatePrintMenus();

            MenuGroup exportGroup = new MenuGroup("ExportGroup", Language.Translate(30365));

            // PDF from the export group goes through ExportDefaultLayout and PrintEngine with the
            // default print layout, while the other formats only raise ExportRequest for the view
            // to handle.
            exportGroup.Items.Add(CreateMenuButton("PrintPDF", Language.Translate(30372), new CommandParameter("PDF", "ExportGroup"),
                "16x16/export_to_pdf.png", "32x32/export_to_pdf.png", ExportDefaultLayout));

            exportGroup.Items.Add(CreateMenuButton("ExportXLS", Language.Translate(30373), new CommandParameter("XLS", "ExportGroup"),
               "16x16/export_to_xls.png", "32x32/export_to_xls.png", ExportMenuSelected));

            // The dropdown offers PDF, CSV and HTML, all through ExportMenuSelected with the
            // format as the action.
            exportGroup.Items.Add(CreateOthersExportsMenu("Outros", Language.Translate(30374)));

            MenuGroup preview = new MenuGroup("PreviewGroup", Language.Translate(35452));
            preview.Items.Add(CreateMenuButton("preview", Language.Translate(32692) + " " + Language.Translate(31532), "preview",
                "16x16/print_preview.png", "32x32/print_preview.png", PreviewChart));

            MenuGroup closeGroup = new MenuGroup("CloseGroup", Language.Translate(30354));
            closeGroup.Items.Add(CreateMenuButton("close", string.Empty, "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));

            options.Items.Add(executeGroup);
            options.Items.Add(preview);
            options.Items.Add(_printMenu);
            options.Items.Add(exportGroup);
            options.Items.Add(_filtersMenu);
            options.Items.Add(views);
            options.Items.Add(configurations);
            // The close group is placed as LastItem, not added with the other groups.
            options.LastItem = closeGroup;

            _menu.Items.Add(options);
        }

        /// <summary>
        /// Clears and refills the print group, so it can be run again after _layouts changes. Each
        /// layout builder registers its commands again under ViewId.
        /// </summary>
        private void CreatePrintMenus()
        {
            _printMenu.Items.Clear();
            _printMenu.Items.Add(CreateMenuButton("QuickPrint", Language.Translate(37233), "QuickPrint", "16x16/quickPrint.png",
               "32x32/quickPrint.png", QuickPrint));
            _printMenu.Items.Add(CreatePrintLayoutMenu("layoutPreview", Language.Translate(30371), true));
            _printMenu.Items.Add(CreatePrintLayoutMenu("layoutPrint", Language.Translate(30370), false));
            _printMenu.Items.Add(CreatePrintLayoutDesignMenu("layoutDesign", Language.Translate(30369)));
        }

        private void SortColumnsRequestButton(CommandParameter param)
        {
            // Raised with null event args; any other action is ignored.
            if (SortColumnsRequest != null && param.Action == "SortColumns")
            {
                SortColumnsRequest(this, null);
            }
        }

        private void CloseView(CommandParameter obj)
        {
            RaiseViewClosureRequest();
        }

        private void PreviewChart(CommandParameter param)
        {
            // The parameter is required to be non-null even though it is not read, before the view
            // is asked to preview.
            if (param != null && PreviewRequest != null)
                PreviewRequest(this, new EventArgs());
        }

        private void ShowPanelsConfiguration(CommandParameter parameter)
        {
            // Does nothing unless the menu passed the view ID as ExtraData, as the PanelConfig
            // button does.
            if(parameter != null && parameter.ExtraData != null)
                MainWindowViewModel.ShowPanelConfiguration(this, parameter.ExtraData);
        }
        #endregion

        /// <summary>
        /// Starts _report.Refresh on a new BackgroundWorker and returns at once; param is not read.
        /// Completion is reported through the report's ReportRefreshed event, and errors inside the
        /// reload are handled in bw_Refresh, so this catch covers only starting the worker.
        /// </summary>
        public void Refresh(CommandParameter param)
        {
            try
            {
                System.ComponentModel.BackgroundWorker work = new System.ComponentModel.BackgroundWorker();
                work.DoWork += bw_Refresh;
                work.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33101),
                    Language.Translate(33130) + ex.Message);
            }
        }

        /// <summary>
        /// Same pattern as Refresh, for the chart only; completion arrives through
        /// ReportChartRefreshed.
        /// </summary>
        public void RefreshChart(CommandParameter param)
        {
            try
            {
                System.ComponentModel.BackgroundWorker work = new System.ComponentModel.BackgroundWorker();
                work.DoWork += bw_ChartRefresh;
                work.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33101),
                    Language.Translate(33130) + ex.Message);
            }
        }

        /// <summary>
        /// Resets the default view to the grid's original settings. It reads them from the view
        /// first, removes the view with ID 0, asks the view to push its settings, builds a fresh
        /// default from the original settings and saves it per user. It then puts the new view back
        /// at position 0 and applies it.
        /// </summary>
        private void ClearViews(CommandParameter param)
        {
            if (GetOriginalGridSettings != null)
            {
                // Read before SetGridSettings is raised, so the new default is built from the
                // original settings rather than the grid's current ones.
                string gridSettings = GetOriginalGridSettings(this, EventArgs.Empty);

                LayoutView defaultView = _views.FirstOrDefault(x => x.ViewID.Equals("0"));
                if (defaultView != null)
                {
                    _views.Remove(defaultView);
                }

                SetGridSettings(this, EventArgs.Empty);

                LayoutView newView = CreateDefaultView(gridSettings);
                // Uses the same per-user key GetAllViews loads from; with a ValuesType named Sale
                // the key is Sale.ChartTableReportList.DefaultView.
                ConfigHelper.Save<LayoutView>(Model.ValuesType.Name + ".ChartTableReportList.DefaultView", newView, SecondaryIdMode.User);
                _views.Insert(0, newView);
                // Assigning AppliedView raises UpdateViewRequest, so the grid takes on the new
                // default at once.
                AppliedView = newView.ViewID;
            }
        }

        private bool CanManageView(CommandParameter arg)
        {
            return true;
        }

        /// <summary>
        /// Enables the apply-view button only when at least one view exists.
        /// </summary>
        private bool CanApplyView(CommandParameter arg)
        {
            return this._views != null && this._views.Count > 0;
        }

        private void ManageViews(CommandParameter param)
        {
            if (ManageViewsRequest != null)
                ManageViewsRequest(this, EventArgs.Empty);
        }

        /// <summary>
        /// Saving is allowed only for users holding the action permission named after the report
        /// plus .ManageViews; the view does the saving through SaveActualViewRequest.
        /// </summary>
        private void SaveActualView(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(_report.Name + ".ManageViews"))
            {
                if (SaveActualViewRequest != null)
                {
                    EventArgs e = new EventArgs();
                    SaveActualViewRequest(this, e);
                }
            }
            else
            {
                // message user cannot save report view
                MessageDispatcher.ViewMessage(RalnoRa.Framework.ViewMessageImage.Warning, Language.Translate(33103), Language.Translate(33122));
            }

        }

        /// <summary>
        /// Runs on the worker's thread pool thread; an exception from the report is shown as a
        /// warning instead of ending the worker.
        /// </summary>
        private void bw_Refresh(object sender, DoWorkEventArgs e)
        {
            try
            {
                _report.Refresh();

            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35454),
                    Language.Translate(33132) + ex.Message);
            }
        }

        /// <summary>
        /// Chart counterpart of bw_Refresh, with its own message texts.
        /// </summary>
        private void bw_ChartRefresh(object sender, DoWorkEventArgs e)
        {
            try
            {
                _report.RefreshChart();
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37688),
                    Language.Translate(37687) + ex.Message);
            }
        }

        public DelegateCommand<CommandParameter> ExecuteRefresh
        {
            get
            {
                return refreshCommand;
            }
            set
            {
                refreshCommand = value;
            }
        }

        /// <summary>
        /// Asks the view synchronously to fill VisibleData. Callers read _visibleData right after
        /// this returns, so a handler must set it before returning.
        /// </summary>
        private void GetVisibleData()
        {
            EventArgs e = new EventArgs();
            GetVisibleDataRequest(this, e);
        }

        public IEnumerable VisibleData
        {
            get { return _visibleData; }
            set { _visibleData = value; }
        }

        #region IFilterData
        /// <summary>
        /// Set by AppliedFilter, FilterSelected and CleanFilter; each change raises GridFilter so
        /// the grid applies the new string.
        /// </summary>
        public string GridFilter
        {
            get { return _gridFilter; }
            set
            {
                _gridFilter = value;
                RaisePropertyChanged("GridFilter");
            }
        }

        #endregion

        #region Misc
        /// <summary>
        /// The inverse of the report's own AutoGenerate flag.
        /// </summary>
        public bool AllowAutoGenerate
        {
            get { return !_report.AutoGenerate; }
        }

        public string ReportFooter1
        {
            // Translated label texts interleaved with the client's fiscal name and VAT number.
            get { return Language.Translate(37235) + SolroMex.ClientFiscalName + Language.Translate(37236) + SolroMex.ClientVat; }
        }

        public string ReportFooter2
        {
            // Built from the current clock on every read; the format yyy pads the year to at least
            // three digits, so a four-digit year prints in full.
            get { return Language.Translate(37237) + DateTime.Now.ToString("dd/MM/yyy") + Language.Translate(37238) + DateTime.Now.ToString("HH:mm:ss"); }
        }

        public string ReportFooter3
        {
            get { return Language.Translate(37239); }
        }

        /// <summary>
        /// Passes straight through to the report, which owns the value.
        /// </summary>
        public Object BindingObject
        {
            get { return _report.BindingObject; }
            set
            {
                _report.BindingObject = value;
            }
        }

        public ObservableCollection<Column> ModelColumns
        {
            get { return _modelColumns; }
            // SetProperty stores the collection and raises ModelColumns.
            set { SetProperty<ObservableCollection<Column>>(ref _modelColumns, value, "ModelColumns"); }
        }

        public ObservableCollection<DetailDescriptor> BindingDetailDescriptor
        {
            // Stored on the report, so the explicit IDetailDescriptorData implementation below
            // sees the same collection.
            get { return _report.BindingDetailDescriptor; }
            set
            {
                _report.BindingDetailDescriptor = value;
                RaisePropertyChanged("BindingDetailDescriptor");
            }
        }
        #endregion

        #region Views Logic

        /// <summary>
        /// param.Action carries the view ID that was set as the action when the menu item was
        /// built; an unknown ID changes nothing.
        /// </summary>
        private void ViewSelected(CommandParameter param)
        {
            if (param != null)
            {
                // SingleOrDefault requires view IDs to be unique; two views with the same ID make
                // it throw.
                LayoutView view = _views.SingleOrDefault(x => x.ViewID.Equals(param.Action));
                if (view != null)
                {
                    AppliedView = view.ViewID;
                }
            }
        }
        #endregion

        #region Print Functions

        /// <summary>
        /// Flattens every parameter group into caption/value pairs for the print engine. Colons are
        /// removed from the caption, Date parameters are converted as DateTime, and an empty value
        /// becomes null. A parameter whose value cannot be converted is left out instead of failing
        /// the print; caption Quantity: with value 5 and type int gives the pair (Quantity, 5).
        /// </summary>
        List<ReportPrintParameter> GetReportParameters()
        {
            List<ReportPrintParameter> reportParameters = new List<ReportPrintParameter>();

            foreach (ReportParameterGroup group in _report.ParameterGroups)
            {
                foreach (ReportParameter parameter in group.Parameters)
                {
                    try
                    {
                        // The framework Date type is not something Convert.ChangeType can target,
                        // so those values are converted as DateTime.
                        Type parameterType = (parameter.ParameterType == typeof(RalnoRa.Framework.Date)) ? typeof(DateTime) : parameter.ParameterType;
                        if (String.IsNullOrEmpty(parameter.ParamValue))
                        {
                            reportParameters.Add(new ReportPrintParameter(parameter.Caption.Replace(":", ""), null));
                        }
                        else
                        {
                            reportParameters.Add(new ReportPrintParameter(parameter.Caption.Replace(":", ""), Convert.ChangeType(parameter.ParamValue, parameterType)));
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }

            return reportParameters;
        }

        /// <summary>
        /// Builds the apply-view split button. Each item has the key View_ plus the view ID and
        /// carries the ID as its action, which ViewSelected looks up.
        /// </summary>
        private SplitMenuButton CreateViewsMenu(string key, string caption)
        {
            SplitMenuButton menu = new SplitMenuButton(key, caption);
            menu.CommandID = key;
            menu.SmallIcon = ResourceManager.GetImage("16x16/view-ok.png");
            menu.Icon = ResourceManager.GetImage("32x32/view-ok.png");

            // The button's own command has no action; it only enables the button when at least one
            // view exists.
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, null, CanApplyView));

            foreach (LayoutView view in _views)
            {
                menu.Items.Add(CreateMenuButton("View_" + view.ViewID, view.Description, view.ViewID.ToString(), String.Empty, String.Empty, ViewSelected));
            }

            _applyViewMenu = menu;
            return menu;
        }

        /// <summary>
        /// The main button opens view management; the dropdown holds the save-current-view entry.
        /// </summary>
        private SplitMenuButton CreateViewsManagerMenu(string key, string caption)
        {
            SplitMenuButton menu = new SplitMenuButton(key, caption);

            menu.CommandID = key;
            menu.SmallIcon = ResourceManager.GetImage("16x16/views.png");
            menu.Icon = ResourceManager.GetImage("32x32/views.png");
            menu.HaveMainButton = true;

            CommandParameter manageViews = new CommandParameter("ManageViews");
            DelegateCommand<CommandParameter> writeCommand = new DelegateCommand<CommandParameter>(key, ManageViews, CanManageView);

            CommandBroker.RegisterViewCommand(ViewId, writeCommand);

            menu.CommandParameter = manageViews;
            menu.Items.Add(CreateMenuButton("SaveActualView", Language.Translate(37241), "SaveActualView",
             "16x16/views.png", "32x32/views.png", SaveActualView));

            // The apply-view builder runs after this one and overwrites this field, so this button
            // is not refilled by UpdateViewMenu.
            _applyViewMenu = menu;

            return menu;
        }

        /// <summary>
        /// Builds the apply-filter split button. Items are keyed Filter0, Filter1 and so on in
        /// collection order, and each carries the filter string itself as its action.
        /// </summary>
        private SplitMenuButton CreateFiltersMenu(string key, string caption)
        {
            SplitMenuButton menu = new SplitMenuButton(key, caption);
            menu.CommandID = key;
            menu.SmallIcon = ResourceManager.GetImage("16x16/filter-ok.png");
            menu.Icon = ResourceManager.GetImage("32x32/filter-ok.png");

            // The main button only warns when there are no filters; CanApplyFilter keeps it
            // disabled in that case anyway.
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, FilterDummy, CanApplyFilter));

            int i = 0;
            foreach (Filter filter in _filters)
            {
                menu.Items.Add(CreateMenuButton("Filter" + i.ToString(), filter.Description, filter.FilterString, String.Empty, String.Empty, FilterSelected));
                i++;
            }

            _applyFilterMenu = menu;
            return menu;
        }

        /// <summary>
        /// Refills the apply-filter items from the current _filters; does nothing before the menu
        /// is built.
        /// </summary>
        private void UpdateFilterMenu()
        {
            if (_applyFilterMenu != null)
            {
                _applyFilterMenu.Items.Clear();

                int i = 0;
                foreach (Filter filter in _filters)
                {
                    _applyFilterMenu.Items.Add(CreateMenuButton("Filter" + i.ToString(), filter.Description, filter.FilterString, String.Empty, String.Empty, FilterSelected));
                    i++;
                }
            }
        }

        private void FilterDummy(CommandParameter param)
        {
            if (_filters.Count == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33120), Language.Translate(33121));
            }
        }

        /// <summary>
        /// Replacing the collection notifies bindings, rebuilds the filter items and raises
        /// MenuChanged for the filter group so the host redraws it. FiltersGroup must already
        /// exist, so the menu has to be built first.
        /// </summary>
        public ObservableCollection<Filter> Filters
        {
            get { return _filters; }
            set
            {
                _filters = value;
                RaisePropertyChanged("Filters");
                UpdateFilterMenu();
                OnMenuChanged(this, FiltersGroup.Key, FiltersGroup);
            }
        }

        /// <summary>
        /// Looks the ID up in _filters and copies that filter's string into GridFilter. An unknown
        /// ID leaves GridFilter unchanged, null clears it, and two filters with the same ID make
        /// SingleOrDefault throw.
        /// </summary>
        public string AppliedFilter
        {
            get
            {
                return _appliedFilter;
            }
            set
            {
                _appliedFilter = value;
                if (_appliedFilter != null)
                {
                    Filter filter = _filters.SingleOrDefault(x => x.FilterID.Equals(_appliedFilter));
                    if (filter != null)
                    {
                        GridFilter = filter.FilterString;
                    }
                }
                else
                {
                    GridFilter = null;
                }
            }
        }

        public ObservableCollection<Column> GetColumnsToFilter()
        {
            return this._modelColumns;
        }

        public Type GetColumnsModelType()
        {
            return Model.ValuesType;
        }

        /// <summary>
        /// Always null here.
        /// </summary>
        public string SaveId
        {
            get
            {
                return null;
            }
        }

        private void ManageFilters(CommandParameter param)
        {
            if (ManageFiltersRequest != null)
            {
                ManageFiltersRequest(this, EventArgs.Empty);
            }
        }

        private void OnQuickFilterRequest(CommandParameter param)
        {
            if (QuickFilterRequest != null)
            {
                QuickFilterRequest(this, new EventArgs());
            }
        }

        private void CleanFilter(CommandParameter param)
        {
            // Null removes any filter from the grid.
            GridFilter = null;
        }

        private void FilterSelected(CommandParameter param)
        {
            if (param != null)
            {
                // The action is the filter string itself, so it is applied without a lookup by
                // filter ID.
                GridFilter = param.Action;
            }
        }

        private bool CanApplyFilter(CommandParameter arg)
        {
            return _filters.Count > 0;
        }
        #endregion

        #region UI Helpers
        /// <summary>
        /// Builds the preview or print split button. The main command and a shortcut command,
        /// PreviewLayout or PrintLayout, both run the default-layout handler. Each layout becomes
        /// an item keyed PreviewLayout0, PreviewLayout1 and so on, or PrintLayout0 and so on,
        /// carrying the layout GUID as its action.
        /// </summary>
        private SplitMenuButton CreatePrintLayoutMenu(string key, string caption, bool preview)
        {
            SplitMenuButton menu;

            if (preview)
            {
                // Only the preview button gets the shortcut caption appended.
                menu = new SplitMenuButton(key, caption + Utils.Utils.GetCommandShortcutCaption(WindowTypes.Report, "PreviewLayout"));
            }
            else
            {
                menu = new SplitMenuButton(key, caption);
            }

            menu.HaveMainButton = true;
            menu.CommandID = key;

            if (preview)
            {
                menu.SmallIcon = ResourceManager.GetImage("16x16/print_preview.png");
                menu.Icon = ResourceManager.GetImage("32x32/print_preview.png");
            }
            else
            {
                menu.SmallIcon = ResourceManager.GetImage("16x16/print.png");
                menu.Icon = ResourceManager.GetImage("32x32/print.png");
            }

            menu.CommandParameter = new CommandParameter(key, "PrintGroup");
            //preview/imprimir o layout padrão.
            if (preview)
            {
                CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, PreviewDefaultLayout, CanExecuteOption));
                CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>("PreviewLayout", PreviewDefaultLayout, CanExecuteOption));
            }
            else
            {
                CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, PrintDefaultLayout, CanExecuteOption));
                CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>("PrintLayout", PrintDefaultLayout, CanExecuteOption));
            }

            int i = 0;
            foreach (Layout layout in _layouts)
            {
                if (preview)
                {
                    menu.Items.Add(CreateMenuButton("PreviewLayout" + i.ToString(), layout.Name, layout.Guid.ToString(), String.Empty, String.Empty, PreviewLayout));
                }
                else
                {
                    menu.Items.Add(CreateMenuButton("PrintLayout" + i.ToString(), layout.Name, layout.Guid.ToString(), String.Empty, String.Empty, PrintLayout));
                }
                i++;
            }

            return menu;
        }

        /// <summary>
        /// Default-layout commands are enabled only when at least one layout exists.
        /// </summary>
        private bool CanExecuteOption(CommandParameter arg)
        {
            return _layouts.Count > 0;
        }

        private void QuickPrint(CommandParameter param)
        {
            if (QuickPrintRequest != null)
                QuickPrintRequest(this, null);
        }

        /// <summary>
        /// Previews the layout whose GUID is in param.Action. The layout is loaded fresh through
        /// the presenter rather than taken from _layouts, and the data is the rows the view reports
        /// as visible.
        /// </summary>
        private void PreviewLayout(CommandParameter param)
        {
            Layout selectedLayout = _layoutPresenter.GetLayout(new Guid(param.Action));
            GetVisibleData();
            object dataForLayout = null;

            dataForLayout = _visibleData;

            // A generic report object wraps the visible rows in its Details and becomes the data
            // source, with the layout typed to that object. Otherwise the visible rows are printed
            // directly, and a layout with no entity type is typed to the report class.
            if (_report.HasGenericReport)
            {
                GenericReport doubt = _report.GetGenericReport();
                selectedLayout.EntityType = doubt.GetType();
                doubt.Details = _visibleData;
                dataForLayout = doubt;
            }
            else if (selectedLayout.EntityType == null)
            {
                selectedLayout.EntityType = _report.GetType();
            }
            try
            {
                PrintingSetting setting = new PrintingSetting { PrintMode = PrintingMode.Preview };

                PrintEngine.Print(dataForLayout, selectedLayout, setting, GetReportParameters());
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
            }
        }

        /// <summary>
        /// Builds the design split button. The main command creates a new layout, and the
        /// DesignLayout command edits the default one. Internal layouts are left out, and the
        /// counter only advances for listed layouts, so the layouts [internal A, B, C] give items
        /// DesignLayout0 for B and DesignLayout1 for C.
        /// </summary>
        private SplitMenuButton CreatePrintLayoutDesignMenu(string key, string caption)
        {
            SplitMenuButton menu = new SplitMenuButton(key, caption);
            menu.HaveMainButton = true;
            menu.CommandID = key;

            menu.SmallIcon = ResourceManager.GetImage("16x16/report-design.png");
            menu.Icon = ResourceManager.GetImage("32x32/report-design.png");

            menu.CommandParameter = new CommandParameter(key, "PrintGroup");
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, NewPrintLayoutDesign, CanPrintLayoutDesign));
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>("DesignLayout", EditDefaultLayoutDesign, CanPrintLayoutDesign));

            int i = 0;
            foreach (Layout layout in _layouts)
            {
                if (!layout.Internal)
                {
                    menu.Items.Add(CreateMenuButton("DesignLayout" + i.ToString(), layout.Name, layout.Guid.ToString(), String.Empty, String.Empty, EditLayoutDesign));
                    i++;
                }
            }
            // The new-layout entry is always last, with its translated caption in angle brackets.
            menu.Items.Add(CreateMenuButton("newLayout", "<" + Language.Translate(30381) + ">",
                new CommandParameter("newLayout", "PrintGroup"), String.Empty, String.Empty, NewPrintLayoutDesign));
            return menu;
        }

        /// <summary>
        /// The default layout is the first one flagged IsDefault whose Path equals the report's
        /// layout path, and otherwise the first layout in the list.
        /// </summary>
        private void PrintDefaultLayout(CommandParameter param)
        {
            if (_layouts.Count > 0)
            {
                Layout selectedLayout = _layouts.FirstOrDefault(x => x.IsDefault && x.Path == _report.ValuesType.GetReportsLayoutPath(false));

                if (selectedLayout == null && _layouts.Count > 0)
                {
                    selectedLayout = _layouts[0];
                }

                // Layouts from the provider may come without content; FillContent loads it by ref,
                // so the variable can end up pointing at a different Layout instance.
                if (selectedLayout.Content == null)
                {
                    _layoutPresenter.FillContent(ref selectedLayout);
                }

                GetVisibleData();
                object dataForLayout = null;

                dataForLayout = _visibleData;

                if (_report.HasGenericReport)
                {
                    GenericReport doubt = _report.GetGenericReport();
                    selectedLayout.EntityType = doubt.GetType();
                    doubt.Details = _visibleData;
                    dataForLayout = doubt;
                }
                else if (selectedLayout.EntityType == null)
                {
                    selectedLayout.EntityType = _report.GetType();
                }
                try
                {

                    PrintingSetting setting = new PrintingSetting { PrintMode = PrintingMode.Print };

                    PrintEngine.Print(dataForLayout, selectedLayout, setting, GetReportParameters());
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
            }
        }

        /// <summary>
        /// Exports with the same default-layout choice and data rules as PrintDefaultLayout, using
        /// export mode and passing the layout name to the print engine.
        /// </summary>
        private void ExportDefaultLayout(CommandParameter param)
        {
            if (_layouts.Count > 0)
            {
                Layout selectedLayout = _layouts.FirstOrDefault(x => x.IsDefault && x.Path == _report.ValuesType.GetReportsLayoutPath(false));

                if (selectedLayout == null && _layouts.Count > 0)
                {
                    selectedLayout = _layouts[0];
                }

                if (selectedLayout == null)
                {
                    return;
                }

                if (selectedLayout.Content == null)
                {
                    _layoutPresenter.FillContent(ref selectedLayout);
                }

                GetVisibleData();
                object dataForLayout = null;

                dataForLayout = _visibleData;

                if (_report.HasGenericReport)
                {
                    GenericReport doubt = _report.GetGenericReport();
                    selectedLayout.EntityType = doubt.GetType();
                    doubt.Details = _visibleData;
                    dataForLayout = doubt;
                }
                else if (selectedLayout.EntityType == null)
                {
                    selectedLayout.EntityType = _report.GetType();
                }

                PrintingSetting setting = new PrintingSetting { PrintMode = PrintingMode.Export, LayoutName = selectedLayout.Name};

                PrintEngine.Export(dataForLayout, selectedLayout, setting, GetReportParameters());
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
            }
        }

        /// <summary>
        /// Previews the default layout, chosen as in PrintDefaultLayout.
        /// </summary>
        private void PreviewDefaultLayout(CommandParameter param)
        {
            if (_layouts.Count > 0)
            {
                Layout selectedLayout = _layouts.FirstOrDefault(x => x.IsDefault && x.Path == _report.ValuesType.GetReportsLayoutPath(false));

                if (selectedLayout == null && _layouts.Count == 0)
                {
                    return;
                }

                if (selectedLayout == null && _layouts.Count > 0)
                {
                    selectedLayout = _layouts[0];
                }

                if (selectedLayout.Content == null)
                {
                    _layoutPresenter.FillContent(ref selectedLayout);
                }

                GetVisibleData();
                object dataForLayout = null;

                dataForLayout = _visibleData;

                if (_report.HasGenericReport)
                {
                    GenericReport doubt = _report.GetGenericReport();
                    selectedLayout.EntityType = doubt.GetType();
                    doubt.Details = _visibleData;
                    dataForLayout = doubt;
                }
                else if (selectedLayout.EntityType == null)
                {
                    selectedLayout.EntityType = _report.GetType();
                }
                try
                {
                    PrintingSetting setting = new PrintingSetting { PrintMode = PrintingMode.Preview };

                    PrintEngine.Print(dataForLayout, selectedLayout, setting, GetReportParameters());
                }
                catch (Exception ex)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
            }
        }

        /// <summary>
        /// Prints the layout whose GUID is in param.Action, with the same data rules as
        /// PreviewLayout.
        /// </summary>
        private void PrintLayout(CommandParameter param)
        {
            Layout selectedLayout = _layoutPresenter.GetLayout(new Guid(param.Action));
            GetVisibleData();
            object dataForLayout = null;
            
            dataForLayout = _visibleData;

            if (_report.HasGenericReport)
            {
                GenericReport doubt = _report.GetGenericReport();
                selectedLayout.EntityType = doubt.GetType();
                doubt.Details = _visibleData;
                dataForLayout = doubt;
            }
            else if (selectedLayout.EntityType == null)
            {
                selectedLayout.EntityType = _report.GetType();
            }
            try
            {
                PrintingSetting setting = new PrintingSetting { PrintMode = PrintingMode.Print };

                PrintEngine.Print(dataForLayout, selectedLayout, setting, GetReportParameters());
            }
            catch (Exception ex)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(30393), ex.Message);
            }
        }

        /// <summary>
        /// Creates a layout only when the view handles NewPrintLayoutRequest and fills in a name
        /// and project type. The layout gets a new GUID and the report's layout path, and it is
        /// opened in the designer. If the designer reports success, the layout is saved as new, the
        /// layouts are reloaded, and the print menus are rebuilt and announced to the main window.
        /// </summary>
        private void NewPrintLayoutDesign(CommandParameter param)
        {
            if (NewPrintLayoutRequest != null)
            {
                // A DynamicReport with no loaded values gives the designer nothing to bind to, so
                // nothing is created.
                if (_report.GetType() == typeof(DynamicReport) && _report.Values == null)
                    return;

                Layout layout = new Layout();

                NewPrintLayoutEventArgs e = new NewPrintLayoutEventArgs();
                NewPrintLayoutRequest(this, e);

                if (e.Handled)
                {
                    layout.Name = e.Name;
                    layout.ContentType = e.ProjectType;
                    layout.Guid = Guid.NewGuid();
                    layout.Path = _report.ValuesType.GetReportsLayoutPath(false);

                    object parameter = null;

                    // The designer binds to the generic report object when there is one, to the
                    // element type of the values list when detail descriptors exist, and otherwise
                    // to the values collection's own type.
                    if (_report.HasGenericReport)
                    {
                        GenericReport rep = _report.GetGenericReport();
                        layout.EntityType = rep.GetType();
                        parameter = rep;
                    }
                    else if (_report.BindingDetailDescriptor != null && _report.BindingDetailDescriptor.Count > 0)
                    {
                        layout.EntityType = EntityFiller.ListOfWhat(_report.Values);
                        parameter = _report.Values;

                    }
                    else
                    {
                        layout.EntityType = _report.Values.GetType();
                        parameter = _report.Values;
                    }
                    if (PrintEngine.Design(layout, GetReportParameters(), parameter))
                    {
                        layout.CreationUser = SystemSettings.CurrentUser;
                        layout.CreationDate = System.DateTime.Now;
                        layout.LastChange = System.DateTime.Now;
                        _layoutPresenter.Save(layout, true);
                        // Reloading _layouts before CreatePrintMenus lets the rebuilt print and
                        // design menus include the new layout.
                        _layouts = GetDefinedLayouts();
                        CreatePrintMenus();

                        MainWindowViewModel.OnMenuChanged(this, _printMenu.Key, _printMenu, this.ViewId);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the layouts stored under the report's layout path; the fixed flags select which
        /// layouts the provider returns.
        /// </summary>
        private List<Layout> GetDefinedLayouts()
        {
            LayoutProvider provider = new LayoutProvider();
            return provider.GetLayoutsForPath(_report.ValuesType.GetReportsLayoutPath(false), false, true, true, true, true);
        }

        private bool CanPrintLayoutDesign(CommandParameter arg)
        {
            // Layout design requires the action permission named after the report plus
            // .layoutDesign.
            return SystemSettings.CurrentUser.CheckActionPermission(_report.Name + ".layoutDesign");
        }

        /// <summary>
        /// Opens the layout whose GUID is in param.Action in the designer. Unlike printing, the
        /// generic report's Details are not filled, and the fallback entity type is ValuesType, not
        /// the report class. Success is saved through the presenter with false, where a new layout
        /// is saved with true.
        /// </summary>
        private void EditLayoutDesign(CommandParameter param)
        {
            Layout selectedLayout = _layoutPresenter.GetLayout(new Guid(param.Action));
            GetVisibleData();

            object dataForLayout = null;

            dataForLayout = _visibleData;

            if (_report.HasGenericReport)
            {
                GenericReport doubt = _report.GetGenericReport();
                selectedLayout.EntityType = doubt.GetType();
                dataForLayout = doubt;
            }
            else if (selectedLayout.EntityType == null)
            {
                selectedLayout.EntityType = _report.ValuesType;
            }

            if (PrintEngine.Design(selectedLayout, GetReportParameters(), dataForLayout))
            {
                selectedLayout.LastChange = System.DateTime.Now;
                _layoutPresenter.Save(selectedLayout, false);
            }
        }

        /// <summary>
        /// Opens the default layout in the designer, chosen as in PrintDefaultLayout. It binds to
        /// the report's full Values rather than the visible rows, and saves success through
        /// LayoutProvider.Update instead of the presenter.
        /// </summary>
        private void EditDefaultLayoutDesign(CommandParameter param)
        {
            if (_layouts.Count > 0)
            {
                LayoutProvider provider = new LayoutProvider();
                Layout selectedLayout = _layouts.FirstOrDefault(x => x.IsDefault && x.Path == _report.ValuesType.GetReportsLayoutPath(false));

                if (selectedLayout == null)
                {
                    selectedLayout = _layouts[0];
                }

                if (selectedLayout.Content == null)
                {
                    _layoutPresenter.FillContent(ref selectedLayout);
                }

                object dataForLayout = _report.Values;

                if (selectedLayout.EntityType == null)
                    selectedLayout.EntityType = _report.ValuesType;

                if (PrintEngine.Design(selectedLayout, GetReportParameters(), dataForLayout))
                {
                    selectedLayout.LastChange = System.DateTime.Now;
                    provider.Update(selectedLayout);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33114), Language.Translate(33115));
            }
        }

        #endregion

        #region Others Logic

        /// <summary>
        /// Builds the other-exports dropdown; its own command has no action and is always enabled
        /// through CanExport.
        /// </summary>
        private SplitMenuButton CreateOthersExportsMenu(string key, string caption)
        {
            SplitMenuButton menu = new SplitMenuButton(key, caption);
            menu.CommandID = key;
            menu.SmallIcon = ResourceManager.GetImage("16x16/export_file.png");
            menu.Icon = ResourceManager.GetImage("32x32/export_file.png");

            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key, null, CanExport));

            menu.Items.Add(CreateMenuButton("PDF", Language.Translate(33118), "PDF", "16x16/export_to_pdf.png", "32x32/export_to_pdf.png", ExportMenuSelected));
            menu.Items.Add(CreateMenuButton("CSV", Language.Translate(30382), "CSV", "16x16/export_to_csv.png", "32x32/export_to_csv.png", ExportMenuSelected));
            menu.Items.Add(CreateMenuButton("HTML", Language.Translate(30383), "HTML", "16x16/export_to_html.png", "32x32/export_to_html.png", ExportMenuSelected));

            return menu;
        }

        /// <summary>
        /// The action carries the format, one of XLS, PDF, CSV or HTML, and the view performs the
        /// export through ExportRequest.
        /// </summary>
        private void ExportMenuSelected(CommandParameter param)
        {
            if (param != null)
            {
                ExportEventArgs exportType = new ExportEventArgs();
                exportType.ExportType = param.Action;
                if (ExportRequest != null)
                    ExportRequest(this, exportType);
            }
        }

        private bool CanExport(CommandParameter arg)
        {
            return true;
        }

        #endregion

        #region Events Treatments

        /// <summary>
        /// Tells the host which menu group changed so it can redraw only that group.
        /// </summary>
        public void OnMenuChanged(object sender, string groupName, MenuGroup changedMenu)
        {
            if (MenuChanged != null)
            {
                MenuChanged(sender, new ReportMenuChangedEventArgs(groupName, changedMenu));
            }
        }
        #endregion

        #region Views
        /// <summary>
        /// Index 0 holds the per-user default view; ClearViews treats the view with ID 0 as that
        /// default.
        /// </summary>
        ObservableCollection<LayoutView> _views;
        string _appliedView;
        FilterAndViewSettingsPresenter _filterAndViewsPresenter;
        /// <summary>
        /// The effective flag is true when either the applied view or the report asks for automatic
        /// generation. The setter writes only to the applied view, does nothing when none is
        /// applied, and stores null as false.
        /// </summary>
        public bool? AutoGenerate
        {
            get
            {
                LayoutView view = _views.SingleOrDefault(v => v.ViewID.Equals(_appliedView));
                if (view != null)
                {
                    return view.AutoGenerateReport || _report.AutoGenerate;
                }
                else
                {
                    return _report.AutoGenerate;
                }
            }
            set
            {
                LayoutView view = _views.SingleOrDefault(v => v.ViewID.Equals(_appliedView));
                if (view != null)
                {
                    view.AutoGenerateReport = value.GetValueOrDefault();
                }
            }
        }

        /// <summary>
        /// Loads all views and applies the saved initial view, falling back to ID 0 and saving that
        /// choice. The Views setter reads ViewsGroup.Key, so the menu must already be built.
        /// GetAllViews may raise SetGridSettings, so the view's handlers should already be
        /// attached.
        /// </summary>
        public void LoadViews()
        {
            Views = GetAllViews();

            string initialViewId = IntialViewId;

            if (String.IsNullOrEmpty(initialViewId))
            {
                IntialViewId = "0";
                initialViewId = "0";
            }

            // An initial ID with no matching view leaves AppliedView unset.
            LayoutView selectedView = _views.SingleOrDefault(v => v.ViewID.Equals(initialViewId));
            if (selectedView != null)
            {
                AppliedView = selectedView.ViewID;
            }
        }
        /// <summary>
        /// Builds the view list with the per-user default view first. A load error is treated like
        /// a missing default, and the default is then built from the grid's settings and saved. The
        /// stored views for this ValuesType follow, each read from JSON and stamped with its
        /// permission type and creator.
        /// </summary>
        private ObservableCollection<LayoutView> GetAllViews()
        {
            LayoutView defaultView = null;
            try
            {
                defaultView = ConfigHelper.Load<LayoutView>(Model.ValuesType.Name + ".ChartTableReportList.DefaultView", SecondaryIdMode.User);
            }
            catch
            {
            }

            if (defaultView == null)
            {
                if (SetGridSettings != null)
                    SetGridSettings(this, EventArgs.Empty);
                defaultView = CreateDefaultView(_gridSettings);

                ConfigHelper.Save<LayoutView>(Model.ValuesType.Name + ".ChartTableReportList.DefaultView", defaultView, SecondaryIdMode.User);

            }

            string viewControl = Model.ValuesType.Name;
            List<FilterAndViewSettings> views = _filterAndViewsPresenter.GetAll(viewControl, AssetsType.View);
            ObservableCollection<LayoutView> result = new ObservableCollection<LayoutView> { defaultView };

            foreach (FilterAndViewSettings view in views)
            {
                // Each stored record holds a serialized LayoutView; the permission and creator
                // come from the record, not from the JSON.
                LayoutView temp = JsonConvert.DeserializeObject<LayoutView>(view.FilterAndViewData);
                temp.PermissionType = view.PermissionType;
                temp.UserCreation = view.UserId;
                result.Add(temp);
            }

            return result;
        }

        /// <summary>
        /// Builds a default view holding the given grid settings and the field names of the visible
        /// columns, keyed by the ValuesType full name. Columns A visible, B hidden and C visible
        /// give VisibleColumns [A, C].
        /// </summary>
        private LayoutView CreateDefaultView(string layoutSettings)
        {
            LayoutView view = LayoutView.CreateDefault();
            view.LayoutSettings = layoutSettings;

            IEnumerable<string> visibleColumnsFieldName = from col in ModelColumns where col.Visible select col.FieldName;
            view.Details = new Dictionary<string, GridDetailDescriptorSettings>
            {
               {
                    Model.ValuesType.FullName,
                    new GridDetailDescriptorSettings { VisibleColumns = visibleColumnsFieldName.ToList() }
               }
            };
            return view;
        }


        /// <summary>
        /// Stored per current user under ValuesType name plus .ChartTableReportList.InitialView;
        /// null or empty means none was chosen yet.
        /// </summary>
        public string IntialViewId
        {
            get
            {
                return ConfigHelper.Load<string>(Model.ValuesType.Name + ".ChartTableReportList.InitialView", SystemSettings.CurrentUser.Id.ToString(), true);
            }
            set
            {
                ConfigHelper.Save<string>(Model.ValuesType.Name + ".ChartTableReportList.InitialView", SystemSettings.CurrentUser.Id.ToString(), value, true);
            }
        }

        /// <summary>
        /// Setting a non-null ID asks the view to apply it and caches its description, keeping the
        /// previous text if the ID is not found. Null shows a fixed translated text. After the
        /// notifications, a report that does not generate itself is refreshed when the applied view
        /// asks for it and no values are loaded.
        /// </summary>
        public string AppliedView
        {
            get
            {
                return _appliedView;
            }
            set
            {
                _appliedView = value;
                if (_appliedView != null)
                {
                    //Aqui aplica-se a vista ao grid
                    if (UpdateViewRequest != null)
                    {
                        UpdateViewRequest(this, new EventArgs());
                    }

                    // message for the actually selected view
                    LayoutView view = Views.SingleOrDefault(x => x.ViewID.Equals(AppliedView));
                    if (view != null)
                    {
                        _appliedViewDescription = view.Description;
                    }
                }
                else
                {
                    _appliedViewDescription = Language.Translate(33098);
                }
                RaisePropertyChanged("AppliedViewDescription");
                RaisePropertyChanged("AutoGenerate");
                // Report AutoGenerate false, view AutoGenerateReport true and Values.Count 0
                // starts Refresh; once values are loaded, switching views does not reload them.
                if (!_report.AutoGenerate && AutoGenerate.GetValueOrDefault() && _report.Values.Count == 0)
                {
                    Refresh(null);
                }
            }
        }
        /// <summary>
        /// Empty string when no handler is attached.
        /// </summary>
        public string DefaultGridSettings
        {
            get
            {
                if (GetLayoutSettings != null)
                    return GetLayoutSettings(this, EventArgs.Empty);
                return "";
            }
        }
        #endregion

        #region Views Menu

        string _appliedViewDescription;
        SplitMenuButton _applyViewMenu;
        /// <summary>
        /// Replacing the collection notifies bindings, rebuilds the apply-view items and raises
        /// MenuChanged for the views group, which must already exist.
        /// </summary>
        public ObservableCollection<LayoutView> Views
        {
            get { return _views; }
            set
            {
                _views = value;
                RaisePropertyChanged("Views");
                UpdateViewMenu();
                OnMenuChanged(this, ViewsGroup.Key, ViewsGroup);
            }
        }
        /// <summary>
        /// Rebuilds the apply-view items from _views; does nothing before the menu is built.
        /// </summary>
        private void UpdateViewMenu()
        {
            if (_applyViewMenu != null)
            {
                _applyViewMenu.Items.Clear();

                foreach (LayoutView view in _views)
                {
                    MenuButton menu = CreateMenuButton("View_" + view.ViewID, view.Description, view.ViewID.ToString(), String.Empty, String.Empty, ViewSelected);
                    _applyViewMenu.Items.Add(menu);
                }
            }
        }
        #endregion

        #region IDetailDescriptorData

        ObservableCollection<DetailDescriptor> IDetailDescriptorData.BindingDetailDescriptor
        {
            get { return _report.BindingDetailDescriptor; }
            set
            {
                _report.BindingDetailDescriptor = value;
                RaisePropertyChanged("BindingDetailDescriptor");
            }
        }

        /// <summary>
        /// Pushes an entity into the report parameters and reloads. Entity-typed parameters get the
        /// entity itself. Lookup parameters and dynamic string parameters get its KeyId read
        /// through Account, or an empty string when the value is null. The reload then runs in the
        /// background through Refresh.
        /// </summary>
        public Entity CurrentEntity
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                foreach (ReportParameterGroup group in _report.ParameterGroups)
                {
                    foreach (ReportParameter parameter in group.Parameters)
                    {
                        if (parameter is ReportParameter<Entity>)
                        {
                            (parameter as ReportParameter<Entity>).Value = value;
                        }
                        else if (parameter is ReportParameterLookup<string, Entity>)
                        {
                            (parameter as ReportParameter<string>).Value = value == null ? "" : (value as Account).KeyId;
                        }
                        else if (parameter.Dynamic && parameter is ReportParameter<string>)
                        {
                            (parameter as ReportParameter<string>).Value = value == null ? "" : (value as Account).KeyId;
                        }
                    }
                }

                Refresh(null);
            }
        }

        /// <summary>
        /// Always false for this window.
        /// </summary>
        public bool CreateReportsMenu
        {
            get
            {
                return false;
            }
        }

        public bool IsDefaultView
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Hides the base member with new and always returns false, so only code typed as this
        /// class sees this value.
        /// </summary>
        public new bool Hide
        {
            get
            {
                return false;
            }
        }

        #endregion
    }
}
