/*
 * Builds and maintains a docked dashboard whose panels each host one widget: a chart, report grid,
 * image, web page, menu or news feed. The constructor either rebuilds the widgets listed in saved
 * preferences, keeping permitted ones whose stored data still resolves, or fills the starting
 * panels with a default set. Configurations are tracked by guid in _configCollection beside their
 * panels in _panelCollection. Closing a panel moves its config to _removedConfigCollection, which
 * SaveWidgetSettings deletes after saving the rest. Leaving edit mode persists layout and configs,
 * and the whole dashboard can be converted into a dynamic dashboard.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports;
using RalnoRa.GC.Reports.Data;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Reports.ChartReports;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.Widgets;
using RalnoRa.GC.Widgets;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Docking.Base;
using DevExpress.Xpf.Layout.Core;
using ICSharpCode.AvalonEdit.Highlighting;
using Microsoft.Win32;
using MyChart;
using PaletteName = RalnoRa.Framework.Charts.PaletteName;
using RalnoRa.Data;
using System.ComponentModel;
using Newtonsoft.Json;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for DashboardView.xaml
    /// </summary>
    public partial class DashboardView : UserControl, IView<DashboardViewModel>
    {
        /// <summary>
        /// Becomes true after the first time the view turns visible and its chart widgets are
        /// refreshed. Later visibility changes only replay chart animations, and only when the user
        /// preference asks for it.
        /// </summary>
        private bool _hasBeenVisible;
        /// <summary>
        /// Set only when no saved preferences exist. The constructor then generates the default
        /// dashboard instead of rebuilding widgets from saved guids, and it skips restoring the
        /// saved palette.
        /// </summary>
        private bool newDash;

        //Model
        protected DashboardViewModel _viewModel;

        /// <summary>
        /// Preferences list loaded from and saved to ConfigHelper under "DashboardPreferences".
        /// This view reads and writes only element 0, and SaveSettings persists the whole list.
        /// </summary>
        private List<DashboardPreferences> dpList = new List<DashboardPreferences>();
        /// <summary>
        /// Maps a widget guid to the LayoutPanel that shows it. SaveWidgetSettings and
        /// LoadReportLayoutSettings use it to reach report grids, ToggleEditionVisual uses it to
        /// switch panel capabilities, and MergeConfigs uses it to find menu and news feed panels.
        /// Every value added in this view is a LayoutPanel.
        /// </summary>
        private List<KeyValuePair<Guid, object>> _panelCollection = new List<KeyValuePair<Guid, object>>();
        /// <summary>
        /// Widget configurations keyed by widget guid. SaveWidgetSettings writes each one to
        /// configProvider. Closing a panel moves its entry to _removedConfigCollection, and a reset
        /// deletes and clears all of them.
        /// </summary>
        private List<KeyValuePair<Guid, IConfigExtended>> _configCollection = new List<KeyValuePair<Guid, IConfigExtended>>();
        /// <summary>
        /// Configurations queued for deletion. RemovedConfigCollectionDelete deletes each one from
        /// configProvider and then empties the list. That happens at the end of SaveWidgetSettings
        /// and at the start of ConvertToDynamicDashboard.
        /// </summary>
        private List<KeyValuePair<Guid, IConfigExtended>> _removedConfigCollection = new List<KeyValuePair<Guid, IConfigExtended>>();
        /// <summary>
        /// Edit-mode flag, flipped only by ToggleEditionVisual. While it is false, new panels
        /// cannot be closed, dragged, docked, floated, sized or captioned, and the add button stays
        /// disabled.
        /// </summary>
        private bool AllowEdit = false;
        /// <summary>
        /// Snapshot of a layout: a base64 dock layout plus panel names and count. It is taken in
        /// the constructor and retaken by UpdateDefaultSettings, and LoadSettings hands it to
        /// RestoreLayout as the defaults to fall back to.
        /// </summary>
        private EntityModelSettings _defaultSettings;
        /// <summary>
        /// Widget type that Button_Add builds. Check_Checked sets it from the selected radio
        /// button.
        /// </summary>
        private WidgetID ReportTypeVar = WidgetID.TotalSalesByMonthChartReport;
        /// <summary>
        /// Panels captured by StoreDefaultPanels. Button_Defaults re-adds them through
        /// AddDefaultPanels after clearing the layout.
        /// </summary>
        private List<LayoutPanel> defaultPanels = new List<LayoutPanel>();
        /// <summary>
        /// In-memory dashboard whose Widgets list drives the first-visibility refresh, chart
        /// animation, F5 refresh, grid layout restore and conversion to a dynamic dashboard.
        /// </summary>
        private Dashboard currentDash;
        /// <summary>
        /// configProvider.Get fills a config by its Id and returns whether a stored copy was found.
        /// Save and Delete persist or remove a single config.
        /// </summary>
        private ConfigProvider configProvider = new ConfigProvider();
        /// <summary>
        /// Working preferences. When loaded, it is a separate copy of dpList[0] with only permitted
        /// panel guids. For a new dashboard it is the same object as dpList[0]. Several paths
        /// assign it back to dpList[0] before saving.
        /// </summary>
        private DashboardPreferences currentDashboardPrefs;

        /// <summary>
        /// Constructor that does the whole build synchronously. It sets up controls, snapshots the
        /// starting layout, loads preferences, rebuilds or generates widgets, and prunes and saves
        /// anything that could not be restored. The saved dock layout itself is applied later, in
        /// View_Loaded.
        /// </summary>
        public DashboardView(DashboardViewModel viewModel)
        {
            // Must run first, because every named control used below (AbsoluteRoot, cbChartStyle,
            // configGrid, the starting panels) exists only after it.
            InitializeComponent();
            
            _viewModel = viewModel;

            DataContext = _viewModel;

            // Drives the first-time refresh of chart widgets and the later chart animations.
            IsVisibleChanged += DashboardView_IsVisibleChanged;


            // Subscribes to a static event. Close removes the handler; until then the static event
            // keeps this instance reachable.
            MainWindow.ShowConfigDashboardRequest += MainWindowShowConfigDashboardRequest;


            // AllowEdit starts false, so widgets cannot be added until edit mode is entered.
            btAddControl.IsEnabled = AllowEdit;

            // Fills the palette combo with every PaletteName value and selects the first one.
            // Later code casts cbChartStyle.EditValue to int, so the combo must hold a palette
            // before that happens.
            cbChartStyle.ItemsSource = Enum.GetValues(typeof(PaletteName)).Cast<PaletteName>();
            cbChartStyle.SelectedIndex = 0;

            // The configuration pane starts hidden, and its column is collapsed to zero width.
            // ToggleEditionVisual widens it to 200 when edit mode opens.
            configGrid.Visibility = Visibility.Collapsed;
            SpecialColumn.Width = new GridLength(0);

            // Guids of saved widgets that could not be restored. They are removed from dpList[0]
            // near the end of the constructor.
            List<Guid> guidstoRemove = new List<Guid>();

            // Snapshots the starting layout before any panel is removed or any saved layout is
            // applied. This gives RestoreLayout a baseline when no saved layout is usable.
            MemoryStream stream = new MemoryStream();
            AbsoluteRoot.SaveLayoutToStream(stream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), AbsoluteRoot.GetPanelsName(), AbsoluteRoot.GetPanelsCount());

            // Keeps references to the starting panels so a later reset can put them back.
            StoreDefaultPanels();

            // Loads the saved preferences list. Only its first entry is used.
            dpList = ConfigHelper.Load<List<DashboardPreferences>>("DashboardPreferences", SecondaryIdMode.Type);
            // Builds the working copy from the first saved entry, field by field. PanelGuids is
            // filled only with entries the current user may see.
            if (dpList != null && dpList.Count() > 0)
            {
                currentDashboardPrefs = new DashboardPreferences();
                currentDashboardPrefs.ChartPalette = dpList.First().ChartPalette;
                currentDashboardPrefs.DashboardId = dpList.First().DashboardId;
                currentDashboardPrefs.Name = dpList.First().Name;
                currentDashboardPrefs.Thumbnail = dpList.First().Thumbnail;
                foreach (KeyValuePair<Guid, int> entry in dpList.First().PanelGuids)
                {
                    // The stored int value is cast to WidgetID to build the permission name. For
                    // example, an entry holding WidgetID.TopCustomersReport is kept only if the
                    // user has "Widget_TopCustomersReport". Rejected entries stay in dpList[0] and
                    // are reconciled below.
                    if (SystemSettings.CurrentUser.CheckActionPermission("Widget_" + ((WidgetID)entry.Value).ToString()))
                    {
                        currentDashboardPrefs.PanelGuids.Add(entry.Key, entry.Value);
                    }
                }
            }
            else
            {
                // No saved preferences: a fresh list with one new preferences object under a new
                // guid. Because dpList[0] and currentDashboardPrefs are then the same object,
                // later changes go straight into the saved list.
                dpList = new List<DashboardPreferences>();

                currentDashboardPrefs = new DashboardPreferences();
                currentDashboardPrefs.Name = "MainDash";
                currentDashboardPrefs.DashboardId = Guid.NewGuid();
                currentDashboardPrefs.Thumbnail = null;
                dpList.Add(currentDashboardPrefs);
                newDash = true;
            }

            // Mirrors the preferences into a Dashboard object, which holds the live widget
            // instances used for refresh and conversion.
            currentDash = new Dashboard();
            currentDash.Id = currentDashboardPrefs.DashboardId;
            currentDash.Name = currentDashboardPrefs.Name;
            currentDash.Thumbnail = currentDashboardPrefs.Thumbnail;
            currentDash.Widgets = new ObservableCollection<RalnoRa.Framework.IWidget>();
            if (!newDash)
            {
                currentDash.ChartPalette = currentDashboardPrefs.ChartPalette;
                // Restores the saved palette in the combo. Later saves read it back from
                // EditValue.
                cbChartStyle.EditValue = (PaletteName)currentDashboardPrefs.ChartPalette;

                // Reset for every saved entry. False means the widget cannot be shown: it gets no
                // panel, its config is queued for deletion and its guid is pruned from the saved
                // preferences.
                bool add = true;

                // Saved widgets get new panels from AddPanel, so the starting panels are emptied
                // and removed from the dock first. defaultPanels still holds them for a later
                // reset.
                RemovePlaceholderPanels();
                foreach (var item in currentDashboardPrefs.PanelGuids)
                {
                    // BuildWidget returns a widget with a fresh guid and a default configuration.
                    // The branches below rebind it to the saved guid item.Key or to the
                    // configuration stored under that guid.
                    IWidget widget = BuildWidget((WidgetID)item.Value);
                    add = true;

                    if (widget != null)
                    {

                        //Charts
                        if (widget is ChartWidget)
                        {
                            // The empty config carries only the saved guid. configProvider.Get
                            // fills it when a stored copy exists, and then it replaces the
                            // widget's default configuration. Otherwise the default configuration
                            // is kept, and its Id and the widget Id are moved to the saved guid.
                            ChartWidgetConfig config = new ChartWidgetConfig();
                            config.Id = item.Key;
                            if (configProvider.Get(config))
                            {
                                if (widget.Type == WidgetID.DynamicChart)
                                {
                                    // A dynamic chart points at stored chart data through
                                    // DynamicChartDataGuid. If no chart data with that guid is
                                    // returned, the widget cannot be shown and add becomes false.
                                    DynamicChartData dyanamicChart = new DynamicChartPresenter().GetEntityList(false).FirstOrDefault(x => x.Guid == config.DynamicChartDataGuid);
                                    if (dyanamicChart != null)
                                    {
                                        widget.Content = new DashboardChartView(new ChartReportViewModel(dyanamicChart));

                                        // For a dynamic chart that is not new, BuildWidget neither
                                        // builds content nor subscribes to Refresh, so both are
                                        // done here once the chart data is found.
                                        widget.Refresh += WidgetRefresh;
                                    }
                                    else
                                    {
                                        add = false;
                                    }
                                }

                                widget.Configuration = config;
                            }
                            else
                            {
                                ChartWidgetConfig configuration = widget.Configuration as ChartWidgetConfig;
                                widget.Id = item.Key;
                                configuration.Id = item.Key;
                            }

                            // A chart widget is kept only when its content is a
                            // DashboardChartView, which then receives the config built above. Any
                            // other content drops the widget.
                            if (widget.Content is DashboardChartView chartView)
                                chartView.ChartConfig = config;
                            else
                                add = false;

                            if (add)
                            {
                                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(widget.Id, widget.Configuration));
                            }
                        }

                        //Charts With Param
                        if (widget is ChartWithParamWidget)
                        {
                            // Same lookup pattern as charts: a stored config wins, otherwise the
                            // default config is moved to the saved guid.
                            ChartWithParamWidgetConfig config = new ChartWithParamWidgetConfig();
                            config.Id = item.Key;
                            if (configProvider.Get(config))
                            {
                                widget.Configuration = config;
                            }
                            else
                            {
                                ChartWithParamWidgetConfig configuration = widget.Configuration as ChartWithParamWidgetConfig;
                                widget.Id = item.Key;
                                configuration.Id = item.Key;
                            }
                            // Parameter definitions are recreated for the widget type by
                            // CreateParameters. If values were saved, PopulateParameters applies
                            // them by parameter name.
                            config.Parameters = CreateParameters((WidgetID)widget.Type);

                            if (config.ParametersValues != null)
                            {
                                PopulateParameters(config);
                            }

                            if (add)
                            {
                                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(widget.Id, widget.Configuration));
                            }
                        }

                        //Reports
                        if (widget is ReportWidget)
                        {
                            // Same lookup pattern for report widgets, with a dynamic-report
                            // special case below.
                            ReportWidgetConfig config = new ReportWidgetConfig();
                            config.Id = item.Key;
                            if (configProvider.Get(config))
                            {
                                if (widget.Type == WidgetID.DynamicReport)
                                {
                                    // Dynamic report data is searched among the reports returned
                                    // for the current user id and group id. A missing match drops
                                    // the widget, as with a missing dynamic chart.
                                    DynamicReportData report = new DynamicReportPresenter().GetAll(SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId).FirstOrDefault(x => x.Guid == config.DynamicReportDataGuid);
                                    if (report != null)
                                    {
                                        widget.Content = new DashboardReportView(new ReportViewModel(report), true);

                                        widget.Refresh += WidgetRefresh;
                                    }
                                    else
                                    {
                                        add = false;
                                    }
                                }

                                widget.Configuration = config;
                            }
                            else
                            {
                                ReportWidgetConfig configuration = widget.Configuration as ReportWidgetConfig;
                                widget.Id = item.Key;
                                configuration.Id = item.Key;
                            }
                            
                            if (add)
                            {
                                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(widget.Id, widget.Configuration));
                            }
                        }

                        //Reports With Param
                        if (widget is ReportWithParamWidget)
                        {
                            // Report widgets with parameters follow the same stored-or-default
                            // config pattern. Nothing here can set add to false.
                            ReportWithParamWidgetConfig config = new ReportWithParamWidgetConfig();
                            config.Id = item.Key;
                            if (configProvider.Get(config))
                            {
                                widget.Configuration = config;
                            }
                            else
                            {
                                widget.Id = item.Key;
                                (widget.Configuration as ReportWithParamWidgetConfig).Id = item.Key;
                            }

                            if (add)
                            {
                                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(widget.Id, widget.Configuration));
                            }
                        }

                        // Image widgets are recognised by their content. A new config with the
                        // saved guid and a new ImageView bound to that guid replace what
                        // BuildWidget made. Any exception is swallowed and leaves add unchanged.
                        if (widget.Content is ImageView)
                        {
                            try
                            {
                                ImageWidgetConfig config = new ImageWidgetConfig();
                                config.Id = item.Key;
                                widget.Configuration = config;
                                widget.Content = new ImageView(config.Id);

                                widget.Id = config.Id;
                                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(widget.Id, widget.Configuration));
                            }
                            catch
                            {
                            }
                        }

                        // Web page widgets are recognised by their content. With a stored config,
                        // the page is rebuilt from it. The config is registered whether or not add
                        // is still true.
                        if (widget.Content is WebPage)
                        {
                            WebPageWidgetConfig config = new WebPageWidgetConfig();
                            config.Id = item.Key;
                            if (configProvider.Get(config))
                            {
                                widget.Configuration = config;
                                widget.Content = new WebPage(config);
                            }
                            else
                            {
                                WebPageWidgetConfig configuration = widget.Configuration as WebPageWidgetConfig;
                                widget.Id = item.Key;
                                configuration.Id = item.Key;
                            }

                            _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(widget.Id, widget.Configuration));
                        }

                        // A kept widget gets its own panel, named from the saved guid, and joins
                        // currentDash. A dropped widget has its config queued for deletion and its
                        // guid collected for pruning.
                        if (add)
                        {
                            AddPanel(item.Key, widget);
                            currentDash.Widgets.Add(widget);
                        }
                        else
                        {
                            _removedConfigCollection.Add(new KeyValuePair<Guid, IConfigExtended>(widget.Id, widget.Configuration));
                            guidstoRemove.Add(item.Key);
                        }
                    }
                }
            }
            else
            {
                // No saved preferences: the starting panels are filled with the default widgets,
                // and everything is saved immediately.
                GenerateDefaultDashboard();
            }

            // The saved dock layout and the report grid layouts are applied only once the control
            // has loaded.
            Loaded += View_Loaded;

            // Runs only when some saved widget was dropped. Its guid is removed from dpList[0] and
            // preferences are saved. SaveWidgetSettings re-saves tracked configs and then deletes
            // the queued ones.
            if (_removedConfigCollection.Count > 0)
            {
                foreach (Guid id in guidstoRemove)
                {
                    dpList[0].PanelGuids.Remove(id);
                }

                SaveSettings();
                SaveWidgetSettings();
            }

            // For example, five saved guids of which one fails its permission check leave four in
            // the working copy. dpList[0] then takes the working map and is saved again. For a new
            // dashboard both maps are one object, so this never fires.
            if (currentDashboardPrefs.PanelGuids.Count != dpList[0].PanelGuids.Count)
            {
                dpList[0].PanelGuids = currentDashboardPrefs.PanelGuids;
                SaveSettings();
            }
        }

        /// <summary>
        /// Can only turn edit mode on. When the configuration pane is already visible nothing
        /// happens, and a user without "confDashboard" gets a message instead.
        /// </summary>
        private void MainWindowShowConfigDashboardRequest(object sender, EventArgs e)
        {
            if (configGrid.Visibility != Visibility.Visible)
            {
                if (!SystemSettings.CurrentUser.CheckActionPermission("confDashboard"))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(32302), Language.Translate(32417));

                    return;
                }

                ToggleEditionVisual();
            }
        }

        /// <summary>
        /// Empties and removes every LayoutPanel currently in the dock. Layout groups are left in
        /// place.
        /// </summary>
        private void RemovePlaceholderPanels()
        {
            foreach (BaseLayoutItem bli in AbsoluteRoot.GetItems())
            {
                if (bli is LayoutPanel)
                {
                    RemovePanelcontent(bli as LayoutPanel);
                    AbsoluteRoot.DockController.RemovePanel(bli as LayoutPanel);
                }
            }
        }

        /// <summary>
        /// Releases a panel's content before the panel is discarded. Report views have their view
        /// model disposed, their bindings cleared and are closed. Chart views have their bindings
        /// cleared and are closed. Any other content is only detached. Empty panels are skipped.
        /// </summary>
        private void RemovePanelcontent(LayoutPanel bli)
        {
            if (bli.Content == null)
                return;

            UserControl content = bli.Content as UserControl;
            if (content is DashboardReportView)
            {
                DashboardReportView reportWidget = content as DashboardReportView;
                reportWidget.ViewModel.Dispose();
                reportWidget.ClearBindings();
                reportWidget.Close();
            }
            else if (content is DashboardChartView)
            {
                DashboardChartView chartWidget = content as DashboardChartView;
                chartWidget.ClearBindings();
                chartWidget.Close();
            }
            // Detaching the content lets the control be placed in another panel or released.
            bli.Content = null;
        }

        /// <summary>
        /// Used by the reset. Each stored panel is wrapped in its own new LayoutGroup and appended
        /// to LayoutRoot, so the panels come back one group per panel rather than in their original
        /// arrangement.
        /// </summary>
        private void AddDefaultPanels()
        {
            foreach (var item in defaultPanels)
            {
                LayoutGroup lg = new LayoutGroup();
                lg.Add(item);
                LayoutRoot.Add(lg);
            }
        }

        /// <summary>
        /// Records only LayoutPanels; groups and other layout items are skipped.
        /// UpdateDefaultSettings clears the list before calling this again, so it never accumulates
        /// duplicates there.
        /// </summary>
        private void StoreDefaultPanels()
        {
            foreach (BaseLayoutItem bli in AbsoluteRoot.GetItems())
            {
                if (bli is LayoutPanel)
                    defaultPanels.Add(bli as LayoutPanel);
            }
        }

        /// <summary>
        /// Fills the named starting panels with up to seven fixed widgets, each only if the user
        /// holds its "Widget_" permission. Each one has its config saved, is registered in both
        /// collections under its guid and is added to the preferences. Then the layout snapshot is
        /// retaken and everything is saved.
        /// </summary>
        private void GenerateDefaultDashboard()
        {
            // The palette comes from the combo and relies on it already holding a PaletteName
            // value.
            this.currentDash.ChartPalette = (int)cbChartStyle.EditValue;

            //Family
            if (SystemSettings.CurrentUser.CheckActionPermission("Widget_" + WidgetID.TotalSalesByFamilyChartReport.ToString()))
            {
                // These panels do not go through AddPanel. The content is moved into an existing
                // panel, the panel is named from the widget guid so closing it can find the
                // config, and both collections are filled by hand.
                var view = BuildWidget(WidgetID.TotalSalesByFamilyChartReport);
                plFamily.Content = view.Content;
                plFamily.SetNameFromGuid(view.Id);
                configProvider.Save(view.Configuration);
                StandardizeDefaultPanel(plFamily, view);
                currentDashboardPrefs.PanelGuids.Add(view.Id, (int)WidgetID.TotalSalesByFamilyChartReport);
                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(view.Id, view.Configuration));
                _panelCollection.Add(new KeyValuePair<Guid, object>(view.Id, plFamily));
                currentDash.Widgets.Add(view);
            }
            //Salesman
            if (SystemSettings.CurrentUser.CheckActionPermission("Widget_" + WidgetID.TotalSalesBySalesmanChartReport.ToString()))
            {
                var view = BuildWidget(WidgetID.TotalSalesBySalesmanChartReport);
                plSalesman.Content = view.Content;
                plSalesman.SetNameFromGuid(view.Id);
                (view.Configuration as ChartWidgetConfig).ShowValues = false;
                // This default turns ShowValues off before the config is first saved. The monthly
                // and three-year blocks below do the same, while the year chart's builder turns it
                // on.
                configProvider.Save(view.Configuration);
                StandardizeDefaultPanel(plSalesman, view);
                currentDashboardPrefs.PanelGuids.Add(view.Id, (int)WidgetID.TotalSalesBySalesmanChartReport);
                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(view.Id, view.Configuration));
                _panelCollection.Add(new KeyValuePair<Guid, object>(view.Id, plSalesman));
                currentDash.Widgets.Add(view);
            }
            //Monthly
            if (SystemSettings.CurrentUser.CheckActionPermission("Widget_" + WidgetID.TotalMonthlySalesChartReport.ToString()))
            {
                var view = BuildWidget(WidgetID.TotalMonthlySalesChartReport);
                plMonth.Content = view.Content;
                plMonth.SetNameFromGuid(view.Id);
                (view.Configuration as ChartWidgetConfig).ShowValues = false;
                configProvider.Save(view.Configuration);
                StandardizeDefaultPanel(plMonth, view);
                currentDashboardPrefs.PanelGuids.Add(view.Id, (int)WidgetID.TotalMonthlySalesChartReport);
                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(view.Id, view.Configuration));
                _panelCollection.Add(new KeyValuePair<Guid, object>(view.Id, plMonth));
                currentDash.Widgets.Add(view);
            }
            //Sales Year
            if (SystemSettings.CurrentUser.CheckActionPermission("Widget_" + WidgetID.TotalSalesByYearChartReport.ToString()))
            {
                var view = BuildWidget(WidgetID.TotalSalesByYearChartReport);
                plYear.Content = view.Content;
                plYear.SetNameFromGuid(view.Id);
                configProvider.Save(view.Configuration);
                StandardizeDefaultPanel(plYear, view);
                currentDashboardPrefs.PanelGuids.Add(view.Id, (int)WidgetID.TotalSalesByYearChartReport);
                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(view.Id, view.Configuration));
                _panelCollection.Add(new KeyValuePair<Guid, object>(view.Id, plYear));
                currentDash.Widgets.Add(view);
            }
            //Top Customer
            if (SystemSettings.CurrentUser.CheckActionPermission("Widget_" + WidgetID.TopCustomersReport.ToString()))
            {
                var view = BuildWidget(WidgetID.TopCustomersReport);
                plTopCustomers.Content = view.Content;
                plTopCustomers.SetNameFromGuid(view.Id);
                configProvider.Save(view.Configuration);
                StandardizeDefaultPanel(plTopCustomers, view);
                currentDashboardPrefs.PanelGuids.Add(view.Id, (int)WidgetID.TopCustomersReport);
                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(view.Id, view.Configuration));
                _panelCollection.Add(new KeyValuePair<Guid, object>(view.Id, plTopCustomers));
                currentDash.Widgets.Add(view);
            }
            //Sales 3 years by month
            if (SystemSettings.CurrentUser.CheckActionPermission("Widget_" + WidgetID.TotalSalesByMonthForCustomerChartReport.ToString()))
            {
                var view = BuildWidget(WidgetID.TotalSalesByMonthForCustomerChartReport);
                pl3Year.Content = view.Content;
                pl3Year.SetNameFromGuid(view.Id);
                (view.Configuration as ChartWidgetConfig).ShowValues = false;
                configProvider.Save(view.Configuration);
                StandardizeDefaultPanel(pl3Year, view);
                currentDashboardPrefs.PanelGuids.Add(view.Id, (int)WidgetID.TotalSalesByMonthForCustomerChartReport);
                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(view.Id, view.Configuration));
                _panelCollection.Add(new KeyValuePair<Guid, object>(view.Id, pl3Year));
                currentDash.Widgets.Add(view);
            }
            //Customer debts
            if (SystemSettings.CurrentUser.CheckActionPermission("Widget_" + WidgetID.TopCustomersDebitReport.ToString()))
            {
                var view = BuildWidget(WidgetID.TopCustomersDebitReport);
                plReceipts.Content = view.Content;
                plReceipts.SetNameFromGuid(view.Id);
                configProvider.Save(view.Configuration);
                StandardizeDefaultPanel(plReceipts, view);
                currentDashboardPrefs.PanelGuids.Add(view.Id, (int)WidgetID.TopCustomersDebitReport);
                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(view.Id, view.Configuration));
                _panelCollection.Add(new KeyValuePair<Guid, object>(view.Id, plReceipts));
                currentDash.Widgets.Add(view);
            }

            // Makes the saved list hold the working object, so SaveSettings writes the generated
            // panel guids.
            dpList[0] = currentDashboardPrefs;

            // Retakes the layout snapshot now that the default widgets are in place, so a later
            // restore or reset falls back to this layout rather than the empty starting one.
            UpdateDefaultSettings();

            SaveSettings();
            SaveWidgetSettings();
        }

        /// <summary>
        /// Same snapshot as in the constructor, taken from the current layout. defaultPanels is
        /// rebuilt from the panels present now, so a reset re-adds these same panel objects.
        /// </summary>
        private void UpdateDefaultSettings()
        {
            MemoryStream stream = new MemoryStream();
            AbsoluteRoot.SaveLayoutToStream(stream);
            _defaultSettings = EntityModelSettings.SaveDefaultSettings(Convert.ToBase64String(stream.ToArray()), AbsoluteRoot.GetPanelsName(), AbsoluteRoot.GetPanelsCount());

            this.defaultPanels.Clear();
            StoreDefaultPanels();
        }

        /// <summary>
        /// Gives a starting panel the same capability flags as AddPanel, but without a border, and
        /// adds a gear image to its control box that opens the configuration dialog for the
        /// widget's kind. Image panels also get a close command that deletes the stored image.
        /// </summary>
        private void StandardizeDefaultPanel(LayoutPanel panel, IWidget widget)
        {
            panel.ShowCloseButton = AllowEdit;
            panel.ShowPinButton = AllowEdit;
            panel.AllowFloat = AllowEdit;
            panel.AllowDock = AllowEdit;
            panel.AllowDrag = AllowEdit;
            panel.AllowDrop = AllowEdit;
            panel.ShowCaption = AllowEdit;
            panel.AllowSizing = AllowEdit;
            panel.ShowBorder = false;

            Image settingsImg = new Image();
            settingsImg.Source = new BitmapImage(RalnoRa.Resources.ResourceManager.GetImage("16x16/gear.png"));
            // The checks run in order and the first match returns. A widget matching none of them
            // ignores the click. A new configuration is assigned only when the dialog returns
            // true.
            settingsImg.MouseDown += (s, args) =>
            {
                if (widget is ChartWidget)
                {
                    ChartWidget cw = widget as ChartWidget;
                    ChartWidgetConfigView dlg = new ChartWidgetConfigView(cw.Configuration as ChartWidgetConfig);
                    if (dlg.ShowDialog() == true)
                        cw.Configuration = dlg.ChartConfig;

                    return;
                }
                // The chosen file path is handed to the ImageView, which saves the image under the
                // widget's guid. Cancelling the file dialog changes nothing.
                if (widget.Type == WidgetID.Image)
                {
                    System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                    ofd.Filter = Language.Translate(36831) + " (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
                    ofd.InitialDirectory = "C:\\";
                    ofd.Title = Language.Translate(36826);
                    if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ImageView tmpview = widget.Content as ImageView;
                        tmpview.WidgetImage = ofd.FileName;
                        tmpview.SaveImage(widget.Id);
                    }

                    return;
                }
                // The live WebPage gets the new URL directly, so the page changes without
                // rebuilding the widget.
                if (widget.Type == WidgetID.WebPage)
                {
                    var genericWidget = widget as GenericWidget;
                    WebPageConfigView dlg = new WebPageConfigView(genericWidget.Configuration as WebPageWidgetConfig);
                    if (dlg.ShowDialog() == true)
                    {
                        // Both the widget configuration and the shown page are updated from the
                        // dialog result.
                        genericWidget.Configuration = dlg.WebPageConfig;
                        (widget.Content as WebPage).URL = dlg.WebPageConfig.URL;
                    }

                    return;
                }
                if (widget is ReportWidget)
                {
                    ReportWidget rw = widget as ReportWidget;
                    ReportWidgetConfigView dlg = new ReportWidgetConfigView(rw.Configuration as ReportWidgetConfig);
                    if (dlg.ShowDialog() == true)
                        rw.Configuration = dlg.ReportConfig;

                    return;
                }
                // The menu dialog's result is ignored, and the menu view is rebuilt after it
                // closes either way.
                if (widget.Type == WidgetID.Menu)
                {
                    MenuWidgetConfigView dlg = new MenuWidgetConfigView();
                    dlg.ShowDialog();
                    (widget.Content as MenuWidgetView).Rebuild(false);

                    return;
                }
                if (widget is ChartWithParamWidget)
                {
                    ChartWithParamWidget cw = widget as ChartWithParamWidget;
                    ChartWithParamWidgetConfig config = cw.Configuration as ChartWithParamWidgetConfig;
                    ChartWithParamWidgetConfigView dlg = new ChartWithParamWidgetConfigView(config);

                    if (dlg.ShowDialog() == true)
                        cw.Configuration = dlg.ChartConfig;

                    return;
                }
                if (widget is ReportWithParamWidget)
                {
                    ReportWithParamWidget rw = widget as ReportWithParamWidget;
                    ReportWithParamWidgetConfig config = rw.Configuration as ReportWithParamWidgetConfig;
                    ReportWithParamWidgetConfigView dlg = new ReportWithParamWidgetConfigView(config);

                    if (dlg.ShowDialog() == true)
                        rw.Configuration = dlg.ReportConfig;

                    return;
                }
            };

            // Image panels replace the default close command, so closing also removes the stored
            // image.
            if (widget.Type == WidgetID.Image)
            {
                panel.CloseCommand = new ClosePanelCommand(widget.Content);
            }

            // The gear image sits in the panel's control box.
            panel.ControlBoxContent = settingsImg;
        }

        /// <summary>
        /// Close command for image panels. Execute expects the LayoutPanel being closed as its
        /// parameter, marks it closed and then deletes the image the ImageView stored. CanExecute
        /// returns true unconditionally.
        /// </summary>
        class ClosePanelCommand : ICommand
        {
            private ImageView _imageView;

            public ClosePanelCommand(object widget)
            {
                // Throws InvalidCastException for content that is not an ImageView. The callers
                // create this command only for Image widgets.
                _imageView = (ImageView)widget;
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            /// <summary>
            /// Required by ICommand. This class never raises it, because CanExecute never changes.
            /// </summary>
            public event EventHandler CanExecuteChanged;

            /// <summary>
            /// Marking Closed lets the dock manager close the panel. The image is deleted only
            /// after that assignment succeeds.
            /// </summary>
            public void Execute(object parameter)
            {
                ((LayoutPanel)parameter).Closed = true;
                _imageView.DeleteImage();
            }
        }

        /// <summary>
        /// Acts only when the view becomes visible. The first time, it refreshes every chart widget
        /// of either kind. Later, it replays chart animations if the user preference AnimateCharts
        /// is set. Report widgets are not touched here.
        /// </summary>
        private void DashboardView_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                //Refresh Chart widgets on first load
                if (!_hasBeenVisible)
                {
                    // Charts load their data on first visibility rather than during construction,
                    // through the same WidgetRefresh path used by F5 and the refresh timer.
                    foreach (var widget in currentDash.Widgets)
                    {
                        if (widget is ChartWidget chartWidget)
                        {
                            WidgetRefresh(chartWidget, new EventArgs());
                        }
                        else if(widget is ChartWithParamWidget chartWidget2)
                        {
                            WidgetRefresh(chartWidget2, new EventArgs());
                        }
                    }

                    // Set after the loop, so any later visibility change takes the animation
                    // branch instead.
                    _hasBeenVisible = true;
                }
                else if (SystemSettings.CurrentUser.Preferences.AnimateCharts)
                {
                    //Animate Charts on visibility change
                    foreach (var widget in currentDash.Widgets)
                    {
                        // Each animation is queued on the dispatcher instead of running inside the
                        // visibility event.
                        if (widget is ChartWidget)
                        {
                            ChartWidget chartWidget = widget as ChartWidget;
                            var view = chartWidget.Content as DashboardChartView;

                            // The lambda captures this widget's view. If the content is not a
                            // DashboardChartView, view is null and the queued call fails.
                            this.Dispatcher.BeginInvoke((System.Action)(() => view.chartControl.Animate()));
                        }
                        else if(widget is ChartWithParamWidget)
                        {
                            ChartWithParamWidget chartWidget2 = widget as ChartWithParamWidget;
                            var view = chartWidget2.Content as DashboardChartView;

                            this.Dispatcher.BeginInvoke((System.Action)(() => view.chartControl.Animate()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes first so this work runs once, even if Loaded fires again. The view model is
        /// notified, then the dock layout is restored, then each report grid's saved column layout
        /// is applied to the panels that now exist.
        /// </summary>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= View_Loaded;

            _viewModel.OnViewLoaded();

            LoadSettings();

            LoadReportLayoutSettings();
        }

        #region IView<DashboardViewModel> Members

        /// <summary>
        /// Typed view model required by IView&lt;DashboardViewModel&gt;.
        /// </summary>
        public DashboardViewModel ViewModel
        {
            get { return _viewModel; }
        }

        #endregion

        #region IView Members

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// This view supplies no ribbon.
        /// </summary>
        public object Ribbon
        {
            get { return null; }
        }

        /// <summary>
        /// Fixed identifier by which this view is known to the view framework.
        /// </summary>
        public string ViewId
        {
            get { return "dashboard"; }
        }

        /// <summary>
        /// Explicit IView implementation returning the same view model as the typed property.
        /// </summary>
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Making the control visible also runs DashboardView_IsVisibleChanged, which refreshes or
        /// animates the charts.
        /// </summary>
        public void Show()
        {
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The entity argument is ignored.
        /// </summary>
        public void Show(Object Entity)
        {
        }

        /// <summary>
        /// Only detaches the static event handler subscribed in the constructor. Panels, widgets
        /// and configurations are left as they are.
        /// </summary>
        public void Close()
        {
            MainWindow.ShowConfigDashboardRequest -= MainWindowShowConfigDashboardRequest;
        }

        #endregion

        #region Dashboard persistence

        /// <summary>
        /// Two independent steps, so a failure in one does not stop the other. First the dock
        /// layout is saved through Utils.SaveViewSettings, with exceptions ignored. Then the
        /// palette is copied into the working preferences and the whole list is saved, with
        /// exceptions logged.
        /// </summary>
        public void SaveSettings()
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                AbsoluteRoot.SaveLayoutToStream(stream);
                Utils.Utils.SaveViewSettings(AbsoluteRoot, _viewModel, Convert.ToBase64String(stream.ToArray()));
            }
            catch (Exception)
            {
            }

            try
            {
                // The palette reaches storage only when dpList contains currentDashboardPrefs
                // itself. That holds after a new dashboard, GenerateDefaultDashboard, leaving edit
                // mode or a reset.
                currentDashboardPrefs.ChartPalette = (int)cbChartStyle.EditValue;
                ConfigHelper.Save("DashboardPreferences", dpList, SecondaryIdMode.Type);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Removes configurations that should be removed by widget config view or changing widget types
        /// </summary>
        private void RemovedConfigCollectionDelete()
        {
            // Each deletion has its own try block, so one failure is logged and the rest still
            // run.
            foreach (var item in _removedConfigCollection)
            {
                try
                {
                    configProvider.Delete(item.Value);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
            // The queue is emptied even when some deletions failed, so failed ones are not
            // retried.
            _removedConfigCollection.Clear();
        }

        /// <summary>
        /// Returns the operation that RestoreLayout queues, or null if it throws. Button_Defaults
        /// waits on that operation to rebuild the default widgets; View_Loaded ignores it.
        /// </summary>
        public DispatcherOperation LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                return Utils.Utils.RestoreLayout(AbsoluteRoot, _viewModel, loadMode, _defaultSettings);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Event-handler form of SaveWidgetSettings.
        /// </summary>
        private void SaveWidgetSettingsRequest(object sender, EventArgs e)
        {
            SaveWidgetSettings();
        }

        /// <summary>
        /// Updates each tracked configuration from the live UI and then saves it. Chart configs
        /// take the current palette, and report configs take their grid's current layout. After the
        /// loop, configs queued for deletion are removed.
        /// </summary>
        public void SaveWidgetSettings()
        {
            foreach (var item in _configCollection)
            {
                // Both chart config kinds store the palette chosen in the combo, so a palette
                // change applies to every chart on the next save.
                if (item.Value is ChartWidgetConfig)
                {
                    (item.Value as ChartWidgetConfig).ChartPalette = (int)cbChartStyle.EditValue;
                }
                else if (item.Value is ChartWithParamWidgetConfig)
                {
                    (item.Value as ChartWithParamWidgetConfig).ChartPalette = (int)cbChartStyle.EditValue;
                }
                else if (item.Value is ReportWidgetConfig)
                {
                    // On a list of pairs, FirstOrDefault returns a default pair with a null Value
                    // when no panel has the key. The null check skips configs without a panel,
                    // such as one registered under a different guid from its panel.
                    ReportWidgetConfig config = item.Value as ReportWidgetConfig;
                    object oValue = _panelCollection.FirstOrDefault(x => x.Key == item.Key).Value;
                    if (oValue != null && oValue is LayoutPanel)
                    {
                        DashboardReportView view = (oValue as LayoutPanel).Content as DashboardReportView;
                        // Names unnamed columns and clears non-group sorting before the layout is
                        // written, so the saved layout uses the same column names that
                        // RestoreGridLayout assigns before restoring.
                        FillEmptyColumnsName(view);
                        using (var stream = new MemoryStream())
                        {
                            // The grid's full layout is stored in the config as a base64 string.
                            view.ReportList.SaveLayoutToStream(stream);
                            config.GridLayout = Convert.ToBase64String(stream.ToArray());
                        }
                    }
                }
                else if (item.Value is ReportWithParamWidgetConfig)
                {
                    // Same grid-layout capture for report widgets with parameters.
                    ReportWithParamWidgetConfig config = item.Value as ReportWithParamWidgetConfig;
                    object oValue = _panelCollection.FirstOrDefault(x => x.Key == item.Key).Value;
                    if (oValue != null && oValue is LayoutPanel)
                    {
                        DashboardReportView view = (oValue as LayoutPanel).Content as DashboardReportView;
                        FillEmptyColumnsName(view);
                        using (var stream = new MemoryStream())
                        {
                            view.ReportList.SaveLayoutToStream(stream);
                            config.GridLayout = Convert.ToBase64String(stream.ToArray());
                        }
                    }
                }

                // Each save has its own try block, so one failing config is logged and the others
                // are still saved.
                try
                {
                    configProvider.Save(item.Value);
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
            // Deletions run after all saves. A config that is both tracked and queued is therefore
            // saved first and then deleted.
            RemovedConfigCollectionDelete();
        }

        /// <summary>
        /// Prepares a report grid for saving its layout. It changes the live grid, not just the
        /// saved copy.
        /// </summary>
        private static void FillEmptyColumnsName(DashboardReportView view)
        {
            try
            {
                // Column changes are batched between BeginDataUpdate and EndDataUpdate.
                view.ReportList.BeginDataUpdate();
                foreach (var column in view.ReportList.Columns)
                {
                    // Sorting is cleared on every column that is not grouped. Sort order on
                    // grouped columns is kept.
                    if (column.SortOrder != DevExpress.Data.ColumnSortOrder.None && !column.IsGrouped)
                    {
                        column.SortOrder = DevExpress.Data.ColumnSortOrder.None;
                    }

                    // An unnamed column takes its FieldName as its Name.
                    if (column.Name == null || column.Name == String.Empty)
                    {
                        column.Name = column.FieldName;
                    }
                }
                view.ReportList.EndDataUpdate();
            }
            catch
            {
            }
        }

        /// <summary>
        /// For each report widget of either kind, finds its config by widget guid, finds the panel
        /// by the config's Id, and restores the saved grid layout into that panel's report view. A
        /// config without a matching panel is skipped. Exceptions are logged per widget.
        /// </summary>
        private void LoadReportLayoutSettings()
        {
            foreach (var item in currentDash.Widgets)
            {
                // Widgets not derived from Widget become null here, and both type checks below are
                // then false.
                var iwidget = item as Widget;
                if (iwidget is ReportWidget || iwidget is ReportWithParamWidget)
                {
                    IConfigExtended config;
                    try
                    {
                        DashboardReportView view = null;
                        // Lookup by widget guid. A missing entry yields a null Value, which
                        // matches neither config type below, so nothing happens.
                        config = _configCollection.FirstOrDefault(x => x.Key == iwidget.Id).Value;
                        if (config is ReportWidgetConfig)
                        {
                            // The panel is looked up by the config's own Id, which has to match
                            // the guid its panel was registered under.
                            var oValue = _panelCollection.FirstOrDefault(x => x.Key == (config as ReportWidgetConfig).Id).Value;
                            if (oValue != null && oValue is LayoutPanel)
                            {
                                view = (oValue as LayoutPanel).Content as DashboardReportView;
                            }
                            else
                            {
                                // No panel for this config: move on to the next widget.
                                continue;
                            }
                            // The grid field is passed by reference, but RestoreGridLayout never
                            // reassigns it.
                            RestoreGridLayout(ref view.ReportList, (config as ReportWidgetConfig).GridLayout);
                        }
                        else if (config is ReportWithParamWidgetConfig)
                        {
                            var oValue = _panelCollection.FirstOrDefault(x => x.Key == (config as ReportWithParamWidgetConfig).Id).Value;
                            if (oValue != null && oValue is LayoutPanel)
                            {
                                view = (oValue as LayoutPanel).Content as DashboardReportView;
                            }
                            else
                            {
                                continue;
                            }
                            RestoreGridLayout(ref view.ReportList, (config as ReportWithParamWidgetConfig).GridLayout);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing when the stored layout is null or empty or the grid is null. Otherwise it
        /// names every unnamed column after its FieldName, then decodes the base64 layout and
        /// applies it inside a data-update batch.
        /// </summary>
        private void RestoreGridLayout(ref GridControl reportList, string gridLayout)
        {
            if (gridLayout != null && gridLayout != string.Empty && reportList != null)
            {
                // Numbers the fallback names. It grows only when a naming attempt throws: the
                // first failure gives Prop_1, the second Prop_2.
                int i = 1;
                foreach (GridColumn column in reportList.Columns)
                {
                    try
                    {
                        // Gives unnamed columns the same FieldName-based names that
                        // FillEmptyColumnsName gave before the layout was saved.
                        if (column.Name == null || column.Name == String.Empty)
                        {
                            if(column.FieldName  != null)
                            {
                                column.Name = column.FieldName;
                            }
                        } 
                    }
                    catch
                    {
                        // Fallback name used when assigning the FieldName throws.
                        column.Name = "Prop_" + i.ToString();
                        i++;
                    }
                }

                try
                {
                    // Any failure while decoding or restoring is ignored, and the grid keeps its
                    // current layout.
                    reportList.BeginDataUpdate();
                    MemoryStream stream = new MemoryStream(Convert.FromBase64String(gridLayout));
                    stream.Seek(0, SeekOrigin.Begin);
                    reportList.RestoreLayoutFromStream(stream);
                    reportList.EndDataUpdate();
                }
                catch { }
            }
        }
        #endregion

        /// <summary>
        /// The view reports itself as a report-type window.
        /// </summary>
        public RalnoRa.Utils.WindowTypes Type => WindowTypes.Report;

        /// <summary>
        /// Creates a bordered panel for a widget. Its capability flags follow AllowEdit and it is
        /// named from the given guid. A gear image opens the widget's configuration dialog. Unless
        /// newPanel is false, the panel and config are registered under the guid. The panel goes
        /// into a new LayoutGroup of its own under LayoutRoot.
        /// </summary>
        private void AddPanel(Guid guid, IWidget widget, bool newPanel = true)
        {
            LayoutPanel layoutPanel = new LayoutPanel();

            layoutPanel.ShowCloseButton = AllowEdit;
            layoutPanel.ShowPinButton = AllowEdit;
            layoutPanel.AllowFloat = AllowEdit;
            layoutPanel.AllowDock = AllowEdit;
            layoutPanel.AllowDrag = AllowEdit;
            layoutPanel.AllowDrop = AllowEdit;
            layoutPanel.ShowCaption = AllowEdit;
            layoutPanel.Content = widget.Content;
            layoutPanel.AllowSizing = AllowEdit;
            layoutPanel.ShowBorder = true;
            // The panel name is the widget guid passed in, so
            // AbsoluteRoot_DockItemClosed can find the widget config through this name.
            layoutPanel.SetNameFromGuid(guid);

            // Same per-kind dialog dispatch as in StandardizeDefaultPanel. Here images are saved
            // under the guid passed in, and a report-with-parameters widget is the last check
            // instead of returning early.
            Image settingsImg = new Image();
            settingsImg.Source = new BitmapImage(RalnoRa.Resources.ResourceManager.GetImage("16x16/gear.png"));
            settingsImg.MouseDown += (s, args) =>
            {
                if (widget is ChartWidget)
                {
                    ChartWidget cw = widget as ChartWidget;
                    ChartWidgetConfigView dlg = new ChartWidgetConfigView(cw.Configuration as ChartWidgetConfig);
                    if (dlg.ShowDialog() == true)
                        cw.Configuration = dlg.ChartConfig;

                    return;
                }
                if (widget.Type == WidgetID.Image)
                {
                    System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
                    ofd.Filter = Language.Translate(36831) + " (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
                    ofd.InitialDirectory = "C:\\";
                    ofd.Title = Language.Translate(36826);
                    if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ImageView tmpview = widget.Content as ImageView;
                        tmpview.WidgetImage = ofd.FileName;
                        // Images are stored under the panel's guid, which matches the guid used
                        // when the ImageView was rebuilt in the constructor.
                        tmpview.SaveImage(guid);
                    }

                    return;
                }
                if (widget.Type == WidgetID.WebPage)
                {
                    var genericWidget = widget as GenericWidget;
                    WebPageConfigView dlg = new WebPageConfigView(genericWidget.Configuration as WebPageWidgetConfig);
                    if (dlg.ShowDialog() == true)
                    {
                        genericWidget.Configuration = dlg.WebPageConfig;
                        (widget.Content as WebPage).URL = dlg.WebPageConfig.URL;
                    }

                    return;
                }
                if (widget is ReportWidget)
                {
                    ReportWidget rw = widget as ReportWidget;
                    ReportWidgetConfigView dlg = new ReportWidgetConfigView(rw.Configuration as ReportWidgetConfig);
                    if (dlg.ShowDialog() == true)
                        rw.Configuration = dlg.ReportConfig;

                    return;
                }
                if (widget.Type == WidgetID.Menu)
                {
                    MenuWidgetConfigView dlg = new MenuWidgetConfigView();
                    dlg.ShowDialog();
                    (widget.Content as MenuWidgetView).Rebuild(false);

                    return;
                }
                if (widget is ChartWithParamWidget)
                {
                    ChartWithParamWidget cw = widget as ChartWithParamWidget;
                    ChartWithParamWidgetConfig config = cw.Configuration as ChartWithParamWidgetConfig;
                    var parameters = config.ParametersValues;
                    ChartWithParamWidgetConfigView dlg = new ChartWithParamWidgetConfigView(config);

                    if (dlg.ShowDialog() == true)
                        cw.Configuration = dlg.ChartConfig;

                    return;
                }
                if (widget is ReportWithParamWidget)
                {
                    ReportWithParamWidget rw = widget as ReportWithParamWidget;
                    ReportWithParamWidgetConfig config = rw.Configuration as ReportWithParamWidgetConfig;
                    var parameters = config.ParametersValues;
                    ReportWithParamWidgetConfigView dlg = new ReportWithParamWidgetConfigView(config);

                    if (dlg.ShowDialog() == true)
                        rw.Configuration = dlg.ReportConfig;
                }
            };

            // Image panels delete their stored image when closed.
            if (widget.Type == WidgetID.Image)
            {
                layoutPanel.CloseCommand = new ClosePanelCommand(widget.Content);
            }

            layoutPanel.ControlBoxContent = settingsImg;

            // Registers the panel and the widget's current configuration under the same guid,
            // which SaveWidgetSettings and AbsoluteRoot_DockItemClosed rely on.
            if (newPanel)
            {
                _panelCollection.Add(new KeyValuePair<Guid, object>(guid, layoutPanel));
                _configCollection.Add(new KeyValuePair<Guid, IConfigExtended>(guid, widget.Configuration));
            }

            // Every panel added here gets its own group under LayoutRoot.
            LayoutGroup group = new LayoutGroup();
            group.Add(layoutPanel);
            LayoutRoot.Add(group);
        }

        /// <summary>
        /// Adds a widget of the selected type. The permission check runs first, and the widget is
        /// built only in edit mode. The new guid goes into the working preferences and gets a
        /// panel, but nothing is persisted until edit mode is left.
        /// </summary>
        private void Button_Add(object sender, RoutedEventArgs e)
        {
            if (!SystemSettings.CurrentUser.CheckActionPermission("Widget_" + ReportTypeVar.ToString()))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(32302), Language.Translate(32417));

                return;
            }
            if (AllowEdit)
            {
                IWidget widget = null;
                // isNew makes dynamic chart and report types open a chooser. BuildWidget returns
                // null when the user cancels or no dynamic data exists, and then nothing is added.
                widget = BuildWidget(ReportTypeVar, true);
                if (widget != null)
                {
                    // The stored value is the selected type, ReportTypeVar, rather than
                    // widget.Type. The constructor later rebuilds the widget from this value.
                    currentDashboardPrefs.PanelGuids.Add(widget.Id, (int)ReportTypeVar);
                    AddPanel(widget.Id, widget);

                    // Chart widgets are asked to refresh right away through OnRefresh, so they
                    // show data without waiting for a timer or F5. Report widgets are added as
                    // built.
                    if (widget is ChartWidget)
                        (widget as ChartWidget).OnRefresh(widget as ChartWidget, new EventArgs());
                    else if (widget is ChartWithParamWidget)
                        (widget as ChartWithParamWidget).OnRefresh(widget as ChartWithParamWidget, new EventArgs());

                    currentDash.Widgets.Add(widget);
                }
            }
        }

        /// <summary>
        /// Toggles edit mode in both directions, but only for users with "confDashboard".
        /// </summary>
        private void Button_Config(object sender, RoutedEventArgs e)
        {
            if (!SystemSettings.CurrentUser.CheckActionPermission("confDashboard"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(32302), Language.Translate(32417));

                return;
            }

            ToggleEditionVisual();
        }

        /// <summary>
        /// Flips edit mode and applies it to every layout group and to every registered panel. When
        /// it leaves edit mode it hides the configuration pane and saves preferences and widget
        /// configs; when it enters edit mode it shows the pane.
        /// </summary>
        private void ToggleEditionVisual()
        {
            // AllowEdit and the pane's visibility are both changed only here, so they stay in
            // step: the pane is visible exactly when AllowEdit is true.
            AllowEdit = !AllowEdit;

            btAddControl.IsEnabled = AllowEdit;

            /*LayoutRoot*/
            foreach (BaseLayoutItem item in AbsoluteRoot.GetItems())
            {
                // Only LayoutGroups are adjusted here. Panels are handled through _panelCollection
                // below.
                LayoutGroup lg = item as LayoutGroup;
                if (lg != null)
                {
                    lg.AllowSizing = AllowEdit;
                    lg.AllowSplitters = AllowEdit;

                    // Groups can never be hidden, in either mode.
                    lg.AllowHide = false;
                }
            }

            /*Panels*/
            foreach (KeyValuePair<Guid, object> item in _panelCollection)
            {
                // Panels not registered in _panelCollection, such as starting panels without a
                // permitted widget, keep their current flags.
                LayoutPanel panel = item.Value as LayoutPanel;
                panel.ShowCloseButton = AllowEdit;
                // Pinning stays off in both modes, unlike AddPanel, which shows the pin button
                // while editing.
                panel.ShowPinButton = false;
                panel.AllowFloat = AllowEdit;
                panel.AllowDock = AllowEdit;
                panel.AllowDrag = AllowEdit;
                panel.AllowDrop = AllowEdit;
                panel.ShowCaption = AllowEdit;
                panel.AllowSizing = AllowEdit;
                panel.ShowBorder = AllowEdit;
            }

            // The pane is visible only while editing, so this branch is the exit from edit mode.
            if (configGrid.Visibility == Visibility.Visible)
            {
                configGrid.Visibility = Visibility.Collapsed;
                SpecialColumn.Width = new GridLength(0);

                // Points the saved list at the working object before saving, so added or closed
                // panels are persisted.
                dpList[0] = currentDashboardPrefs;
                SaveSettings();
                SaveWidgetSettings();
            }
            else
            {
                // The config pane column opens to 200 units wide.
                configGrid.Visibility = Visibility.Visible;
                SpecialColumn.Width = new GridLength(200);
            }
        }

        /// <summary>
        /// Default chart config with a fresh guid, scoped to the current user. The refresh rate of
        /// TimeSpan.FromMinutes(30).TotalMilliseconds gives 1,800,000. Description is the enum
        /// name, ChartType is the enum's int value and the palette comes from the combo.
        /// </summary>
        private ChartWidgetConfig BuildDefaultChartConfig(WidgetID type)
        {
            return new ChartWidgetConfig
            {
                Id = Guid.NewGuid(),
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                RefreshRate = ((int)TimeSpan.FromMinutes(30).TotalMilliseconds), /*Default to refresh every 30 minutes*/
                Description = type.ToString(),
                ChartType = (int)type,
                ChartPalette = (int)cbChartStyle.EditValue,
            };
        }

        /// <summary>
        /// Same defaults as the chart config, without a palette. ReportType holds the enum's int
        /// value.
        /// </summary>
        private ReportWidgetConfig BuildDefaultReportConfig(WidgetID type)
        {
            return new ReportWidgetConfig
            {
                Id = Guid.NewGuid(),
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                RefreshRate = ((int)TimeSpan.FromMinutes(30).TotalMilliseconds), /*Default to refresh every 30 minutes*/
                Description = type.ToString(),
                ReportType = (int)type,
            };
        }

        /// <summary>
        /// Image configs get a fresh Id but no refresh rate.
        /// </summary>
        private ImageWidgetConfig BuildDefaultImageConfig(WidgetID type)
        {
            return new ImageWidgetConfig
            {
                Id = Guid.NewGuid(),
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                Description = type.ToString(),
            };
        }

        /// <summary>
        /// Web page configs get a fresh Id but no refresh rate or URL.
        /// </summary>
        private WebPageWidgetConfig BuildDefaultWebPageConfig(WidgetID type)
        {
            return new WebPageWidgetConfig
            {
                Id = Guid.NewGuid(),
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                Description = type.ToString(),
            };
        }

        /// <summary>
        /// Menu configs set no Id. The menu widget gets its own new guid in BuildWidget.
        /// </summary>
        private MenuWidgetConfig BuildDefaultMenuWidgetConfig(WidgetID type)
        {
            return new MenuWidgetConfig
            {
                PermissionType = PermissionTypes.CurrenUser,
                UserId = SystemSettings.CurrentUser.Id,
                Description = type.ToString(),
            };
        }

        /// <summary>
        /// Creates an unpersisted widget for a type: a config from the matching BuildDefault
        /// method, a generic ChartWidget or ReportWidget over the report class, a Type taken back
        /// from the config, a WidgetRefresh subscription and the view content. isNew matters only
        /// for dynamic types.
        /// </summary>
        private IWidget BuildWidget(WidgetID type, bool isNew = false)
        {
            // Types without a case here go to the widget factory service in the default branch.
            switch (type)
            {
                #region NewsFeed
                // News feed widgets have no configuration and support neither configuration nor
                // refresh.
                case WidgetID.NewsFeed:
                    {
                        var newsfeedWidget = new GenericWidget();
                        newsfeedWidget.Id = Guid.NewGuid();
                        newsfeedWidget.Content = new NewsFeedView();
                        newsfeedWidget.Type = WidgetID.NewsFeed;
                        newsfeedWidget.SupportsConfig = false;
                        newsfeedWidget.SupportsRefresh = false;

                        return newsfeedWidget;
                    }
                #endregion

                #region Image
                // The image config only supplies the guid shared by the widget and its ImageView.
                // It is not assigned as the widget's configuration here.
                case WidgetID.Image:
                    {
                        var imgConfig = BuildDefaultImageConfig(type);
                        var imgWidget = new GenericWidget();
                        imgWidget.Id = imgConfig.Id;
                        imgWidget.Content = new ImageView(imgConfig.Id);
                        imgWidget.Type = WidgetID.Image;
                        imgWidget.SupportsConfig = true;
                        imgWidget.SupportsRefresh = false;

                        return imgWidget;

                    }
                #endregion

                #region WebPage
                // The web page config is assigned to the widget and also handed to the WebPage
                // content.
                case WidgetID.WebPage:
                    {
                        var WWConfig = BuildDefaultWebPageConfig(type);
                        var WWWidget = new GenericWidget();
                        WWWidget.Id = WWConfig.Id;
                        WWWidget.Configuration = WWConfig;
                        WWWidget.Content = new WebPage(WWConfig);
                        WWWidget.Type = WidgetID.WebPage;
                        WWWidget.SupportsConfig = true;
                        WWWidget.SupportsRefresh = false;

                        return WWWidget;

                    }
                #endregion
                #region Monthly Sales
                // Chart pattern used by the cases below: the generic widget and a chart view for
                // the same report class share one config object. Type is read back from ChartType,
                // so for this case it equals the requested type.
                case WidgetID.TotalSalesByMonthChartReport:
                    {
                        var totalSalesByMonthConfig = BuildDefaultChartConfig(type);
                        var totalSalesByMonthWidget = new ChartWidget<TotalSalesByMonthChartReport>(totalSalesByMonthConfig);

                        totalSalesByMonthWidget.Configuration = totalSalesByMonthConfig;
                        totalSalesByMonthWidget.Id = totalSalesByMonthConfig.Id;
                        totalSalesByMonthWidget.Palette = totalSalesByMonthConfig.ChartPalette;
                        totalSalesByMonthWidget.Type = (WidgetID)totalSalesByMonthConfig.ChartType;
                        totalSalesByMonthWidget.SupportsConfig = true;
                        totalSalesByMonthWidget.SupportsRefresh = true;
                        // Every refresh of this widget runs WidgetRefresh, which reloads the view
                        // model and rebuilds the chart from the config.
                        totalSalesByMonthWidget.Refresh += WidgetRefresh;

                        // Diagrams builds the chart view for the report class, and the view
                        // receives the same config object the widget holds.
                        DashboardChartView totalSalesByMonthReportView = Diagrams.CreateGenericChartDiagram(typeof(TotalSalesByMonthChartReport));

                        totalSalesByMonthReportView.ChartConfig = totalSalesByMonthConfig;

                        totalSalesByMonthWidget.Content = totalSalesByMonthReportView;

                        return totalSalesByMonthWidget;
                    }
                #endregion
                #region Monthly Sales
                case WidgetID.TotalMonthlySalesChartReport:
                    {
                        var totalSalesByMonthConfig = BuildDefaultChartConfig(type);
                        var totalSalesByMonthWidget = new ChartWidget<TotalMonthlySalesChartReport>(totalSalesByMonthConfig);

                        totalSalesByMonthWidget.Configuration = totalSalesByMonthConfig;
                        totalSalesByMonthWidget.Id = totalSalesByMonthConfig.Id;
                        totalSalesByMonthWidget.Palette = totalSalesByMonthConfig.ChartPalette;
                        totalSalesByMonthWidget.Type = (WidgetID)totalSalesByMonthConfig.ChartType;
                        totalSalesByMonthWidget.SupportsConfig = true;
                        totalSalesByMonthWidget.SupportsRefresh = true;
                        totalSalesByMonthWidget.Refresh += WidgetRefresh;

                        DashboardChartView totalSalesByMonthReportView = Diagrams.CreateGenericChartDiagram(typeof(TotalMonthlySalesChartReport));

                        totalSalesByMonthReportView.ChartConfig = totalSalesByMonthConfig;

                        totalSalesByMonthWidget.Content = totalSalesByMonthReportView;

                        return totalSalesByMonthWidget;
                    }
                #endregion
                #region Sales By Family
                case WidgetID.TotalSalesByFamilyChartReport:
                    {
                        var totalSalesByFamilyConfig = BuildDefaultChartConfig(type);
                        var totalSalesByFamilyWidget = new ChartWidget<TotalSalesByFamilyChartReport>(totalSalesByFamilyConfig);

                        totalSalesByFamilyWidget.Configuration = totalSalesByFamilyConfig;
                        totalSalesByFamilyWidget.Id = totalSalesByFamilyConfig.Id;
                        totalSalesByFamilyWidget.Palette = totalSalesByFamilyConfig.ChartPalette;
                        totalSalesByFamilyWidget.Type = (WidgetID)totalSalesByFamilyConfig.ChartType;
                        totalSalesByFamilyWidget.SupportsConfig = true;
                        totalSalesByFamilyWidget.SupportsRefresh = true;
                        totalSalesByFamilyWidget.Refresh += WidgetRefresh;

                        DashboardChartView totalSalesByFamilyReportView = Diagrams.CreateGenericChartDiagram(typeof(TotalSalesByFamilyChartReport));

                        totalSalesByFamilyReportView.ChartConfig = totalSalesByFamilyConfig;

                        totalSalesByFamilyWidget.Content = totalSalesByFamilyReportView;


                        return totalSalesByFamilyWidget;
                    }
                #endregion
                #region Sales by Salesman
                case WidgetID.TotalSalesBySalesmanChartReport:
                    {
                        var totalSalesBySalesmanConfig = BuildDefaultChartConfig(type);
                        var totalSalesBySalesmanWidget = new ChartWidget<TotalSalesBySalesmanChartReport>(totalSalesBySalesmanConfig);

                        totalSalesBySalesmanWidget.Configuration = totalSalesBySalesmanConfig;
                        totalSalesBySalesmanWidget.Id = totalSalesBySalesmanConfig.Id;
                        totalSalesBySalesmanWidget.Palette = totalSalesBySalesmanConfig.ChartPalette;
                        totalSalesBySalesmanWidget.Type = (WidgetID)totalSalesBySalesmanConfig.ChartType;
                        totalSalesBySalesmanWidget.SupportsConfig = true;
                        totalSalesBySalesmanWidget.SupportsRefresh = true;
                        totalSalesBySalesmanWidget.Refresh += WidgetRefresh;

                        DashboardChartView totalSalesBySalesmanReportView = Diagrams.CreateGenericChartDiagram(typeof(TotalSalesBySalesmanChartReport));

                        totalSalesBySalesmanReportView.ChartConfig = totalSalesBySalesmanConfig;

                        totalSalesBySalesmanWidget.Content = totalSalesBySalesmanReportView;


                        return totalSalesBySalesmanWidget;
                    }
                #endregion
                #region Sales by month customer
                case WidgetID.TotalSalesByMonthForCustomerChartReport:
                    {
                        var totalSalesByMonthForCustomerConfig = BuildDefaultChartConfig(type);
                        var totalSalesByMonthForCustomerWidget = new ChartWidget<TotalSalesByMonthForCustomerChartReport>(totalSalesByMonthForCustomerConfig);

                        totalSalesByMonthForCustomerWidget.Configuration = totalSalesByMonthForCustomerConfig;
                        totalSalesByMonthForCustomerWidget.Id = totalSalesByMonthForCustomerConfig.Id;
                        totalSalesByMonthForCustomerWidget.Palette = totalSalesByMonthForCustomerConfig.ChartPalette;
                        totalSalesByMonthForCustomerWidget.Type = (WidgetID)totalSalesByMonthForCustomerConfig.ChartType;
                        totalSalesByMonthForCustomerWidget.SupportsConfig = true;
                        totalSalesByMonthForCustomerWidget.SupportsRefresh = true;
                        totalSalesByMonthForCustomerWidget.Refresh += WidgetRefresh;

                        DashboardChartView totalSalesByMonthForCustomerReportView = Diagrams.CreateGenericChartDiagram(typeof(TotalSalesByMonthForCustomerChartReport));

                        totalSalesByMonthForCustomerReportView.ChartConfig = totalSalesByMonthForCustomerConfig;

                        totalSalesByMonthForCustomerWidget.Content = totalSalesByMonthForCustomerReportView;

                        return totalSalesByMonthForCustomerWidget;
                    }
                #endregion
                #region Total Sales By Year
                // The year chart turns ShowValues on before the widget is built from the config.
                case WidgetID.TotalSalesByYearChartReport:
                    {
                        var totalSalesByYearChartConfig = BuildDefaultChartConfig(type);

                        // Adjust Settings
                        totalSalesByYearChartConfig.ShowValues = true;

                        var totalSalesByYearChartWidget = new ChartWidget<TotalSalesByYearChartReport>(totalSalesByYearChartConfig);

                        totalSalesByYearChartWidget.Configuration = totalSalesByYearChartConfig;
                        totalSalesByYearChartWidget.Id = totalSalesByYearChartConfig.Id;
                        totalSalesByYearChartWidget.Palette = totalSalesByYearChartConfig.ChartPalette;
                        totalSalesByYearChartWidget.Type = (WidgetID)totalSalesByYearChartConfig.ChartType;
                        totalSalesByYearChartWidget.SupportsConfig = true;
                        totalSalesByYearChartWidget.SupportsRefresh = true;
                        totalSalesByYearChartWidget.Refresh += WidgetRefresh;

                        DashboardChartView totalSalesByYearReportView = Diagrams.CreateGenericChartDiagram(typeof(TotalSalesByYearChartReport));

                        totalSalesByYearReportView.ChartConfig = totalSalesByYearChartConfig;

                        totalSalesByYearChartWidget.Content = totalSalesByYearReportView;

                        return totalSalesByYearChartWidget;
                    }
                #endregion
                #region Total Receipts By Month
                case WidgetID.TotalReceiptsByMonthForCustomerChartReport:
                    {
                        var totalReceiptsByMonthChartConfig = BuildDefaultChartConfig(type);
                        var totalReceiptsByMonthChartWidget = new ChartWidget<TotalReceiptsByMonthForCustomerChartReport>(totalReceiptsByMonthChartConfig);

                        totalReceiptsByMonthChartWidget.Configuration = totalReceiptsByMonthChartConfig;
                        totalReceiptsByMonthChartWidget.Id = totalReceiptsByMonthChartConfig.Id;
                        totalReceiptsByMonthChartWidget.Palette = totalReceiptsByMonthChartConfig.ChartPalette;
                        totalReceiptsByMonthChartWidget.Type = (WidgetID)totalReceiptsByMonthChartConfig.ChartType;
                        totalReceiptsByMonthChartWidget.SupportsConfig = true;
                        totalReceiptsByMonthChartWidget.SupportsRefresh = true;
                        totalReceiptsByMonthChartWidget.Refresh += WidgetRefresh;

                        DashboardChartView totalReceiptsByMonthReportView = Diagrams.CreateGenericChartDiagram(typeof(TotalReceiptsByMonthForCustomerChartReport));

                        totalReceiptsByMonthReportView.ChartConfig = totalReceiptsByMonthChartConfig;

                        totalReceiptsByMonthChartWidget.Content = totalReceiptsByMonthReportView;

                        return totalReceiptsByMonthChartWidget;
                    }
                #endregion
                #region Top Customers
                // Report pattern: SupportsRefresh is false but the Refresh event is still wired to
                // WidgetRefresh, so F5 and explicit refreshes still reload the report.
                case WidgetID.TopCustomersReport:
                    {
                        var TopCustomersReportConfig = BuildDefaultReportConfig(type);
                        var TopCustomersReportWidget = new ReportWidget<TopCustomersReport>(TopCustomersReportConfig);

                        TopCustomersReportWidget.Configuration = TopCustomersReportConfig;
                        TopCustomersReportWidget.Id = TopCustomersReportConfig.Id;
                        TopCustomersReportWidget.Content = Diagrams.CreateGenericReportDiagram(typeof(TopCustomersReport), true);
                        TopCustomersReportWidget.Type = (WidgetID)TopCustomersReportConfig.ReportType;
                        TopCustomersReportWidget.SupportsConfig = true;
                        TopCustomersReportWidget.SupportsRefresh = false;
                        TopCustomersReportWidget.Refresh += WidgetRefresh;

                        return TopCustomersReportWidget;
                    }
                #endregion
                #region Top Customers Debit
                case WidgetID.TopCustomersDebitReport:
                    {
                        var report = BuildDefaultReportConfig(type);
                        var reportWidget = new ReportWidget<TopCustomersDebitChartReport>(report);

                        reportWidget.Configuration = report;
                        reportWidget.Id = report.Id;
                        reportWidget.Content = Diagrams.CreateGenericReportDiagram(typeof(TopCustomersDebitChartReport), true);
                        reportWidget.Type = (WidgetID)report.ReportType;
                        reportWidget.SupportsConfig = true;
                        reportWidget.SupportsRefresh = false;
                        reportWidget.Refresh += WidgetRefresh;

                        return reportWidget;
                    }
                #endregion

                #region Customer Overdue Balance
                case WidgetID.GlobalCustomerAgeBalanceReport:
                    {
                        var CustomerAgeBalanceReportConfig = BuildDefaultReportConfig(type);
                        var CustomerAgeBalanceReportWidget = new ReportWidget<GlobalCustomerAgeBalanceChartReport>(CustomerAgeBalanceReportConfig);

                        CustomerAgeBalanceReportWidget.Configuration = CustomerAgeBalanceReportConfig;
                        CustomerAgeBalanceReportWidget.Id = CustomerAgeBalanceReportConfig.Id;
                        CustomerAgeBalanceReportWidget.Content = Diagrams.CreateGenericReportDiagram(typeof(GlobalCustomerAgeBalanceChartReport), true);
                        CustomerAgeBalanceReportWidget.Type = (WidgetID)CustomerAgeBalanceReportConfig.ReportType;
                        CustomerAgeBalanceReportWidget.SupportsConfig = true;
                        CustomerAgeBalanceReportWidget.SupportsRefresh = false;
                        CustomerAgeBalanceReportWidget.Refresh += WidgetRefresh;
                        return CustomerAgeBalanceReportWidget;
                    }
                // Chart
                case WidgetID.CustomerAgeBalanceChart:
                    {
                        var CustomerAgeBalanceChartConfig = BuildDefaultChartConfig(type);
                        var CustomerAgeBalanceChartWidget = new ChartWidget<GlobalCustomerAgeBalanceChartReport>(CustomerAgeBalanceChartConfig);

                        CustomerAgeBalanceChartWidget.Configuration = CustomerAgeBalanceChartConfig;
                        CustomerAgeBalanceChartWidget.Id = CustomerAgeBalanceChartConfig.Id;
                        CustomerAgeBalanceChartWidget.Palette = CustomerAgeBalanceChartConfig.ChartPalette;
                        CustomerAgeBalanceChartWidget.Type = (WidgetID)CustomerAgeBalanceChartConfig.ChartType;
                        CustomerAgeBalanceChartWidget.SupportsConfig = true;
                        CustomerAgeBalanceChartWidget.SupportsRefresh = true;
                        CustomerAgeBalanceChartWidget.Refresh += WidgetRefresh;

                        DashboardChartView CustomerAgeBalanceReportView = Diagrams.CreateGenericChartDiagram(typeof(GlobalCustomerAgeBalanceChartReport));

                        CustomerAgeBalanceReportView.ChartConfig = CustomerAgeBalanceChartConfig;

                        CustomerAgeBalanceChartWidget.Content = CustomerAgeBalanceReportView;

                        return CustomerAgeBalanceChartWidget;
                    }
                #endregion


                #region Top Customer By Year Report
                /*REPORT*/
                case WidgetID.TopCustomersReportByYearReport:
                    {
                        var TopCustomersByYearReportConfig = BuildDefaultReportConfig(type);

                        var TopCustomersByYearReportWidget = new ReportWidget<TopSalesByCustomerYearChartReport>(TopCustomersByYearReportConfig);
                        TopCustomersByYearReportWidget.Configuration = TopCustomersByYearReportConfig;
                        TopCustomersByYearReportWidget.Id = TopCustomersByYearReportConfig.Id;
                        TopCustomersByYearReportWidget.Content = Diagrams.CreateGenericReportDiagram(typeof(TopSalesByCustomerYearChartReport), true);
                        TopCustomersByYearReportWidget.Type = (WidgetID)TopCustomersByYearReportConfig.ReportType;
                        TopCustomersByYearReportWidget.SupportsConfig = true;
                        TopCustomersByYearReportWidget.SupportsRefresh = false;
                        TopCustomersByYearReportWidget.Refresh += WidgetRefresh;

                        return TopCustomersByYearReportWidget;
                    }
                /*CHART*/
                case WidgetID.TopCustomersReportByYearChart:
                    {
                        var TopCustomersByYearChartConfig = BuildDefaultChartConfig(type);
                        var TopCustomersByYearChartWidget = new ChartWidget<TopSalesByCustomerYearChartReport>(TopCustomersByYearChartConfig);

                        TopCustomersByYearChartWidget.Configuration = TopCustomersByYearChartConfig;
                        TopCustomersByYearChartWidget.Id = TopCustomersByYearChartConfig.Id;
                        TopCustomersByYearChartWidget.Palette = TopCustomersByYearChartConfig.ChartPalette;
                        TopCustomersByYearChartWidget.Type = (WidgetID)TopCustomersByYearChartConfig.ChartType;
                        TopCustomersByYearChartWidget.SupportsConfig = true;
                        TopCustomersByYearChartWidget.SupportsRefresh = true;
                        TopCustomersByYearChartWidget.Refresh += WidgetRefresh;

                        DashboardChartView TopCustomersByYearReportView = Diagrams.CreateGenericChartDiagram(typeof(TopSalesByCustomerYearChartReport));

                        TopCustomersByYearReportView.ChartConfig = TopCustomersByYearChartConfig;

                        TopCustomersByYearChartWidget.Content = TopCustomersByYearReportView;

                        return TopCustomersByYearChartWidget;
                    }
                #endregion

                #region Top Debitors
                case WidgetID.TopCustomersDebitChartReport:
                    {
                        var chartConfig = BuildDefaultChartConfig(type);
                        var chartWidget = new ChartWidget<TopCustomersDebitChartReport>(chartConfig);

                        chartWidget.Configuration = chartConfig;
                        chartWidget.Id = chartConfig.Id;
                        chartWidget.Palette = chartConfig.ChartPalette;
                        chartWidget.Type = (WidgetID)chartConfig.ChartType;
                        chartWidget.SupportsConfig = true;
                        chartWidget.SupportsRefresh = true;
                        chartWidget.Refresh += WidgetRefresh;

                        var chartReportView = Diagrams.CreateGenericChartDiagram(typeof(TopCustomersDebitChartReport));

                        chartReportView.ChartConfig = chartConfig;

                        chartWidget.Content = chartReportView;

                        return chartWidget;
                    }
                #endregion


                #region Top Suppliers Debit Report
                /*REPORT*/
                case WidgetID.TopSuppliersDebitReport:
                    {
                        var report = BuildDefaultReportConfig(type);
                        var reportWidget = new ReportWidget<TopSuppliersDebitChartReport>(report);

                        reportWidget.Configuration = report;
                        reportWidget.Id = report.Id;
                        reportWidget.Content = Diagrams.CreateGenericReportDiagram(typeof(TopSuppliersDebitChartReport), true);
                        reportWidget.Type = (WidgetID)report.ReportType;
                        reportWidget.SupportsConfig = true;
                        reportWidget.SupportsRefresh = false;
                        reportWidget.Refresh += WidgetRefresh;

                        return reportWidget;
                    }
                case WidgetID.TopSuppliersReport:
                    {
                        var TopCustomersReportConfig = BuildDefaultReportConfig(type);
                        var TopCustomersReportWidget = new ReportWidget<TopSuppliersReport>(TopCustomersReportConfig);

                        TopCustomersReportWidget.Configuration = TopCustomersReportConfig;
                        TopCustomersReportWidget.Id = TopCustomersReportConfig.Id;
                        TopCustomersReportWidget.Content = Diagrams.CreateGenericReportDiagram(typeof(TopSuppliersReport), true);
                        TopCustomersReportWidget.Type = (WidgetID)TopCustomersReportConfig.ReportType;
                        TopCustomersReportWidget.SupportsConfig = true;
                        TopCustomersReportWidget.SupportsRefresh = false;
                        TopCustomersReportWidget.Refresh += WidgetRefresh;

                        return TopCustomersReportWidget;
                    }
                // Chart
                case WidgetID.TopSuppliersDebitChartReport:
                    {
                        var chartConfig = BuildDefaultChartConfig(WidgetID.TopCustomersDebitChartReport);
                        var chartWidget = new ChartWidget<TopSuppliersDebitChartReport>(chartConfig);

                        chartWidget.Configuration = chartConfig;
                        chartWidget.Id = chartConfig.Id;
                        chartWidget.Palette = chartConfig.ChartPalette;
                        chartWidget.Type = (WidgetID)chartConfig.ChartType;
                        chartWidget.SupportsConfig = true;
                        chartWidget.SupportsRefresh = true;
                        chartWidget.Refresh += WidgetRefresh;

                        var chartReportView = Diagrams.CreateGenericChartDiagram(typeof(TopSuppliersDebitChartReport));

                        chartReportView.ChartConfig = chartConfig;

                        chartWidget.Content = chartReportView;

                        return chartWidget;
                    }
                case WidgetID.TopSuppliersYearChartReport:
                    {
                        var chartConfig = BuildDefaultChartConfig(type);
                        var chartWidget = new ChartWidget<TopSuppliersYearChartReport>(chartConfig);

                        chartWidget.Configuration = chartConfig;
                        chartWidget.Id = chartConfig.Id;
                        chartWidget.Palette = chartConfig.ChartPalette;
                        chartWidget.Type = (WidgetID)chartConfig.ChartType;
                        chartWidget.SupportsConfig = true;
                        chartWidget.SupportsRefresh = true;
                        chartWidget.Refresh += WidgetRefresh;

                        var chartReportView = Diagrams.CreateGenericChartDiagram(typeof(TopSuppliersYearChartReport));

                        chartReportView.ChartConfig = chartConfig;

                        chartWidget.Content = chartReportView;

                        return chartWidget;
                    }
                #endregion

                #region Dynamic Chart
                // New dynamic chart: the user picks stored chart data in ChooseDynamicDash, and
                // the config records its guid. A widget built for restoring comes back without
                // content or a Refresh handler; the constructor adds both once it finds the stored
                // chart data.
                case WidgetID.DynamicChart:
                    {
                        if (isNew)
                        {
                            // The chooser is offered only when chart data exists. An empty or null
                            // list shows a message and returns null.
                            List<DynamicChartData> dynamicCharts = new DynamicChartPresenter().GetEntityList(false);
                            if (dynamicCharts != null && dynamicCharts.Count > 0)
                            {
                                var chartConfig = BuildDefaultChartConfig(type);
                                var chartWidget = new ChartWidget<DynamicChart>(chartConfig);

                                ChooseDynamicDash chart = new ChooseDynamicDash(dynamicCharts);
                                // Any result other than true falls through to return null, so
                                // Button_Add adds nothing.
                                if (chart.ShowDialog() == true)
                                {
                                    chartConfig.DynamicChartDataGuid = chart.SelectedDynamicChart.Guid;
                                    chartConfig.Description = "DynamicChart";

                                    chartWidget.Content = new DashboardChartView(chart.ViewModelChart);

                                    chartWidget.Configuration = chartConfig;
                                    chartWidget.Id = chartConfig.Id;
                                    chartWidget.Palette = chartConfig.ChartPalette;
                                    chartWidget.Type = (WidgetID)chartConfig.ChartType;
                                    chartWidget.SupportsConfig = true;
                                    chartWidget.SupportsRefresh = true;
                                    chartWidget.Refresh += WidgetRefresh;

                                    return chartWidget;
                                }
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(36827), Language.Translate(36828));
                            }

                            // Reached when there is no data or the user cancels.
                            return null;
                        }
                        else
                        {
                            var chartConfig = BuildDefaultChartConfig(type);
                            var chartWidget = new ChartWidget<DynamicChart>(chartConfig);

                            chartWidget.Configuration = chartConfig;
                            chartWidget.Id = chartConfig.Id;
                            chartWidget.Palette = chartConfig.ChartPalette;
                            chartWidget.Type = (WidgetID)chartConfig.ChartType;
                            chartWidget.SupportsConfig = true;
                            chartWidget.SupportsRefresh = true;

                            return chartWidget;
                        }
                    }
                #endregion
                #region Dynamic Report
                // Same flow as dynamic charts, using reports returned for the current user id and
                // group id.
                case WidgetID.DynamicReport:
                    {
                        if (isNew)
                        {
                            // The result of GetAll is cast to List<DynamicReportData>. Any other
                            // runtime type throws InvalidCastException.
                            List<DynamicReportData> dynamicReports = (List<DynamicReportData>)new DynamicReportPresenter().GetAll(SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId);

                            if (dynamicReports != null && dynamicReports.Count > 0)
                            {
                                var report = BuildDefaultReportConfig(WidgetID.DynamicReport);
                                var reportWidget = new ReportWidget<DynamicReport>(report);

                                ChooseDynamicDash dlg = new ChooseDynamicDash(dynamicReports);
                                if (dlg.ShowDialog() == true)
                                {
                                    report.DynamicReportDataGuid = dlg.SelectedDynamicReport.Guid;
                                    report.Description = "DynamicReport";

                                    reportWidget.Content = new DashboardReportView(dlg.ViewModelReport, true);

                                    reportWidget.Configuration = report;
                                    reportWidget.Id = report.Id;
                                    reportWidget.Type = (WidgetID)report.ReportType;
                                    reportWidget.SupportsConfig = true;
                                    reportWidget.SupportsRefresh = false;
                                    reportWidget.Refresh += WidgetRefresh;

                                    return reportWidget;
                                }
                            }
                            else
                            {
                                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(36827), Language.Translate(36829));
                            }

                            return null;
                        }
                        else
                        {
                            var report = BuildDefaultReportConfig(type);
                            report.Description = "DynamicReport";
                            var reportWidget = new ReportWidget<DynamicReport>(report);

                            reportWidget.Configuration = report;
                            reportWidget.Id = report.Id;
                            reportWidget.Type = (WidgetID)report.ReportType;
                            reportWidget.SupportsConfig = true;
                            reportWidget.SupportsRefresh = false;

                            return reportWidget;
                        }
                    }
                #endregion

                #region Menu
                // The widget guid is fresh and independent of the menu config, which has no Id.
                case WidgetID.Menu:
                    {
                        var menuConfig = BuildDefaultMenuWidgetConfig(type);
                        var menuWidget = new GenericWidget();
                        menuWidget.Id = Guid.NewGuid();
                        menuWidget.Configuration = menuConfig;
                        menuWidget.Content = new MenuWidgetView();
                        menuWidget.Type = WidgetID.Menu;
                        menuWidget.SupportsConfig = true;
                        menuWidget.SupportsRefresh = false;

                        return menuWidget;
                    }
                #endregion

                // Any other type is looked up by its enum member name; for example,
                // WidgetID.ServiceOrders looks up "ServiceOrders". The factory builds the widget
                // with the combo's palette, and the result is wired to WidgetRefresh.
                default:
                    var widgetFactory = Services.WidgetService.GetService(Enum.GetName(typeof(WidgetID), type));

                    if (widgetFactory != null)
                    {
                        var widget = widgetFactory.BuildWidget((int)cbChartStyle.EditValue);
                        widget.Refresh += WidgetRefresh;
                        return widget;
                    }
                    else
                    {
                        // Without a registered factory, a news feed widget is returned in place of
                        // the requested type.
                        var newsfeedWidget = new GenericWidget();
                        newsfeedWidget.Id = Guid.NewGuid();
                        newsfeedWidget.Content = new NewsFeedView();
                        newsfeedWidget.Type = WidgetID.NewsFeed;
                        newsfeedWidget.SupportsConfig = false;
                        newsfeedWidget.SupportsRefresh = false;

                        return newsfeedWidget;
                    }
            }
        }


        /// <summary>
        /// Refresh handler for all widgets. The sender's kind picks the work, the first match wins,
        /// and the work is queued on the dispatcher. Charts reload their view model and rebuild
        /// from their config. Parameterised charts and reports first copy saved parameter values
        /// into their model. Plain reports only reload.
        /// </summary>
        private void WidgetRefresh(object sender, EventArgs e)
        {
            if (sender != null)
            {
                var widget = sender as ChartWidget;
                if (widget != null)
                {
                    var view = widget.Content as DashboardChartView;
                    // Refresh runs before BuildChart, so the chart is drawn from freshly loaded
                    // data with the current config.
                    this.Dispatcher.BeginInvoke((System.Action)(() =>
                    {
                        (view.ViewModel as ChartReportViewModel).Refresh();
                        view.chartControl.BuildChart(widget.Configuration as ChartWidgetConfig);
                    }
                        ));

                    return;
                }

                var widgetWithParam = sender as ChartWithParamWidget;
                if (widgetWithParam != null)
                {
                    var view = widgetWithParam.Content as DashboardChartView;
                    this.Dispatcher.BeginInvoke((System.Action)(() =>
                    {

                        // Each parameter whose name is a key in ParametersValues takes the stored
                        // value converted with Convert.ChangeType to its parameter type; for
                        // example, a stored "5" for an int parameter becomes 5. Values that fail
                        // to convert are skipped and keep their current value.
                        ChartReportViewModel model = (view.ViewModel as ChartReportViewModel);
                        var configuration = widgetWithParam.Configuration as ChartWithParamWidgetConfig;
                        // Collects every group, changed or not, and then replaces the list
                        // contents with them. The groups end up the same and in the same order.
                        var grps = new List<ReportParameterGroup>();
                        var parameters = configuration.ParametersValues;
                        if (parameters != null)
                        {
                            foreach (var grp in model.Model.ParameterGroups)
                            {
                                foreach (var prop in grp.Parameters)
                                {
                                    if (parameters.ContainsKey(prop.Name))
                                    {
                                        try
                                        {
                                            prop.SetParameterValue(Convert.ChangeType(parameters[prop.Name], prop.ParameterType), true);
                                        }
                                        catch { }
                                    }
                                }
                                grps.Add(grp);
                            }
                            // Skipped when no values were saved, in which case the model refreshes
                            // with its current parameters.
                            model.Model.ParameterGroups.Clear();
                            model.Model.ParameterGroups.AddRange(grps);
                        }
                        
                        model.Refresh();
                        view.chartControl.BuildChart(widgetWithParam.Configuration as ChartWithParamWidgetConfig);
                    }
                        ));

                    return;
                }

                // Plain report widgets reload their view model only.
                var report = sender as ReportWidget;
                if (report != null)
                {
                    var view = report.Content as DashboardReportView;
                    this.Dispatcher.BeginInvoke((System.Action)(() => view.ViewModel.Refresh()));
                    return;
                }

                // Report widgets with parameters use the same parameter copy as parameterised
                // charts, then reload, with no chart to rebuild.
                var reportWithParam = sender as ReportWithParamWidget;
                if (reportWithParam != null)
                {
                    var view = reportWithParam.Content as DashboardReportView;
                    this.Dispatcher.BeginInvoke((System.Action)(() => {
                        ReportViewModel model = view.ViewModel;
                        var configuration = reportWithParam.Configuration as ReportWithParamWidgetConfig;
                        var grps = new List<ReportParameterGroup>();
                        var parameters = configuration.ParametersValues;
                        if (parameters != null)
                        {
                            foreach (var grp in model.Model.ParameterGroups)
                            {
                                foreach (var prop in grp.Parameters)
                                {
                                    if (parameters.ContainsKey(prop.Name))
                                    {
                                        try
                                        {
                                            prop.SetParameterValue(Convert.ChangeType(parameters[prop.Name], prop.ParameterType), true);
                                        }
                                        catch { }
                                    }
                                }
                                grps.Add(grp);
                            }
                            model.Model.ParameterGroups.Clear();
                            model.Model.ParameterGroups.AddRange(grps);
                        }
                        
                        model.Refresh();
                    }));
                }
            }
        }

        /// <summary>
        /// Rebuilds a generic widget's MenuWidgetView on the dispatcher. A sender that is null or
        /// not a GenericWidget is ignored.
        /// </summary>
        private void menuWidget_Refresh(object sender, EventArgs e)
        {
            if (sender != null)
            {
                var widget = sender as GenericWidget;
                if (widget != null)
                {
                    var view = widget.Content as MenuWidgetView;
                    this.Dispatcher.BeginInvoke((System.Action)(() =>
                    {
                        view.Rebuild(false);

                    }
                        ));

                    return;
                }
            }
        }

        /// <summary>
        /// Maps the checked radio button's Name to the widget type Button_Add will build. Names not
        /// listed leave the previous choice in place, and senders that are not RadioButtons are
        /// ignored.
        /// </summary>
        private void Check_Checked(object sender, RoutedEventArgs e)
        {
            var button = sender as RadioButton;

            if (button != null)
            {
                switch (button.Name)
                {
                    case "TotalSalesByMonthChartReport":
                        ReportTypeVar = WidgetID.TotalSalesByMonthChartReport;
                        break;
                    case "TotalMonthlySalesChartReport":
                        ReportTypeVar = WidgetID.TotalMonthlySalesChartReport;
                        break;
                    case "TotalSalesByFamilyChartReport":
                        ReportTypeVar = WidgetID.TotalSalesByFamilyChartReport;
                        break;
                    case "TotalSalesBySalesmanChartReport":
                        ReportTypeVar = WidgetID.TotalSalesBySalesmanChartReport;
                        break;
                    case "TotalSalesByMonthForCustomerChartReport":
                        ReportTypeVar = WidgetID.TotalSalesByMonthForCustomerChartReport;
                        break;
                    case "TotalSalesByYearChartReport":
                        ReportTypeVar = WidgetID.TotalSalesByYearChartReport;
                        break;
                    case "TotalReceiptsByMonthForCustomerChartReport":
                        ReportTypeVar = WidgetID.TotalReceiptsByMonthForCustomerChartReport;
                        break;
                    case "TopCustomersReport":
                        ReportTypeVar = WidgetID.TopCustomersReport;
                        break;
                    case "TopCustomersDebitReport":
                        ReportTypeVar = WidgetID.TopCustomersDebitReport;
                        break;
                    case "NewsFeed":
                        ReportTypeVar = WidgetID.NewsFeed;
                        break;
                    case "Image":
                        ReportTypeVar = WidgetID.Image;
                        break;
                    case "TopCustomersReportByYearChart":
                        ReportTypeVar = WidgetID.TopCustomersReportByYearChart;
                        break;
                    case "TopCustomersReportByYearReport":
                        ReportTypeVar = WidgetID.TopCustomersReportByYearReport;
                        break;
                    case "TopCustomersDebitChartReport":
                        ReportTypeVar = WidgetID.TopCustomersDebitChartReport;
                        break;
                    case "CustomerAgeBalanceChart":
                        ReportTypeVar = WidgetID.CustomerAgeBalanceChart;
                        break;
                    // The only name that differs from its enum member: "CustomerAgeBalanceReport"
                    // selects WidgetID.GlobalCustomerAgeBalanceReport.
                    case "CustomerAgeBalanceReport":
                        ReportTypeVar = WidgetID.GlobalCustomerAgeBalanceReport;
                        break;
                    case "WebPage":
                        ReportTypeVar = WidgetID.WebPage;
                        break;
                    case "TopSuppliersDebitReport":
                        ReportTypeVar = WidgetID.TopSuppliersDebitReport;
                        break;
                    case "TopSuppliersReport":
                        ReportTypeVar = WidgetID.TopSuppliersReport;
                        break;
                    case "TopSuppliersDebitChartReport":
                        ReportTypeVar = WidgetID.TopSuppliersDebitChartReport;
                        break;
                    case "TopSuppliersYearChartReport":
                        ReportTypeVar = WidgetID.TopSuppliersYearChartReport;
                        break;
                    case "DynamicChart":
                        ReportTypeVar = WidgetID.DynamicChart;
                        break;
                    case "DynamicReport":
                        ReportTypeVar = WidgetID.DynamicReport;
                        break;
                    case "Menu":
                        ReportTypeVar = WidgetID.Menu;
                        break;
                    case "TotalBalanceBusinessAccount":
                        ReportTypeVar = WidgetID.TotalBalanceBusinessAccount;
                        break;
                    case "LedgersToDeposit":
                        ReportTypeVar = WidgetID.LedgersToDeposit;
                        break;
                    case "BusinessAccountTopLedgersByHeading":
                        ReportTypeVar = WidgetID.BusinessAccountTopLedgersByHeading;
                        break;
                    case "BusinessAccountTopLedgersByCategory":
                        ReportTypeVar = WidgetID.BusinessAccountTopLedgersByCategory;
                        break;
                    case "ServiceOrders":
                        ReportTypeVar = WidgetID.ServiceOrders;
                        break;
                    case "Interventions":
                        ReportTypeVar = WidgetID.Interventions;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs after a panel closes. The panel is removed from the dock controller, with any
        /// exception ignored, and then its guid is taken out of the working preferences. The
        /// panel's entry in _panelCollection is left in place.
        /// </summary>
        private void AbsoluteRoot_DockItemClosed(object sender, DevExpress.Xpf.Docking.Base.DockItemClosedEventArgs e)
        {
            LayoutPanel lPanel = e.Item as LayoutPanel;
            try
            {
                AbsoluteRoot.DockController.RemovePanel(lPanel);
            }
            catch
            {
            }

            Guid guid = Guid.Empty;
            // Only panels named from a guid (SetNameFromGuid) have their preferences entry and
            // config removed. The config is queued for deletion at the next save, not deleted now.
            if (lPanel.TryGetGuidFromName(out guid))
            {
                currentDashboardPrefs.PanelGuids.Remove(guid);

                var tmp = _configCollection.FirstOrDefault(x => x.Key == guid);
                // A lookup that finds nothing yields the default pair, with an empty guid and a
                // null config. Comparing with it tells whether the guid had a tracked config.
                if (!tmp.Equals(default(KeyValuePair<Guid, IConfigExtended>)))
                {
                    _configCollection.Remove(tmp);
                    _removedConfigCollection.Add(tmp);
                }
            }
        }

        /// <summary>
        /// Cancels Fill docking and hiding while a panel is being docked.
        /// AbsoluteRoot_DockItemEndDocking applies the same rule when docking ends.
        /// </summary>
        private void AbsoluteRoot_DockItemDocking(object sender, DevExpress.Xpf.Docking.Base.DockItemDockingEventArgs e)
        {
            if (e.DockType == DockType.Fill || e.IsHiding)
            {
                e.Cancel = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Same rule as AbsoluteRoot_DockItemDocking, applied when docking ends.
        /// </summary>
        private void AbsoluteRoot_DockItemEndDocking(object sender, DevExpress.Xpf.Docking.Base.DockItemDockingEventArgs e)
        {
            if (e.DockType == DockType.Fill || e.IsHiding)
            {
                e.Cancel = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Hides the auto-hide hints on all four sides and the bottom tab hint, so those drop
        /// targets are not offered while dragging.
        /// </summary>
        private void AbsoluteRoot_ShowingDockHints(object sender, DevExpress.Xpf.Docking.Base.ShowingDockHintsEventArgs e)
        {
            e.Disable(DockHint.AutoHideBottom);
            e.Disable(DockHint.AutoHideLeft);
            e.Disable(DockHint.AutoHideRight);
            e.Disable(DockHint.AutoHideTop);
            e.Disable(DockHint.TabBottom);
        }

        /// <summary>
        /// Resets the dashboard to defaults after a permission check and a Yes/No prompt that
        /// defaults to No. The layout is cleared, starting panels are re-added and every tracked
        /// config is deleted. Then the default layout is restored and, once that finishes, the
        /// default widgets are generated and refreshed.
        /// </summary>
        private void Button_Defaults(object sender, RoutedEventArgs e)
        {
            if (!SystemSettings.CurrentUser.CheckActionPermission("confWidgets"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(32302), Language.Translate(32417));
                return;
            }

            if (MessageDispatcher.Show(Language.Translate(36830), Language.Translate(36827),
                    MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes)
            {
                // Shows a waiting dialog. Cancelling the returned token source closes it once the
                // rebuild completes.
                CancellationTokenSource cancellationToken = Utils.WaitingDialog.WaitingDialog.ShowWaitingDialog(null, true);

                // The stored default panels are re-added after clearing, and the registry of
                // widget panels is emptied.
                LayoutRoot.Clear();
                AddDefaultPanels();
                _panelCollection.Clear();

                // Deletes every tracked config. These deletes are not wrapped in try blocks, so an
                // exception here ends the reset at that point.
                foreach (var item in _configCollection)
                {
                    configProvider.Delete(item.Value);
                }
                _configCollection.Clear();

                // A fresh Dashboard and an empty guid map, with the working object written back
                // into dpList so GenerateDefaultDashboard saves into it.
                currentDash = new Dashboard();
                currentDash.Widgets = new ObservableCollection<IWidget>();
                currentDashboardPrefs.PanelGuids.Clear();
                dpList[0] = currentDashboardPrefs;
                // RestoreDefault restores the stored default layout. The widgets are built only
                // when that dispatcher operation completes.
                var dispatcherOperation = LoadSettings(loadMode: LoadSettingsMode.RestoreDefault);
                if (dispatcherOperation != null)
                {
                    // Runs after the layout restore. It fills the panels with default widgets,
                    // saves them, refreshes every widget and closes the waiting dialog.
                    dispatcherOperation.Completed += (s, op) =>
                    {
                        GenerateDefaultDashboard();
                        RefreshAll();
                        if (cancellationToken != null) cancellationToken.Cancel();
                    };
                }
            }
        }

        /// <summary>
        /// F5 refreshes every widget on the dashboard.
        /// </summary>
        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F5)
            {
                RefreshAll();
            }
        }

        /// <summary>
        /// Calls OnRefresh for each report widget, chart widget and chart widget with parameters in
        /// currentDash. Widgets that match none of these three checks are not refreshed.
        /// </summary>
        private void RefreshAll()
        {
            // The foreach casts every element to Widget.
            foreach (Widget widget in currentDash.Widgets)
            {
                if (widget is ReportWidget)
                {
                    (widget as ReportWidget).OnRefresh(widget, new EventArgs());
                }
                else if (widget is ChartWidget)
                {
                    (widget as ChartWidget).OnRefresh(widget, new EventArgs());
                }
                else if (widget is ChartWithParamWidget)
                {
                    (widget as ChartWithParamWidget).OnRefresh(widget, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Returns fresh parameter groups for the two business-account ledger types, taken from a
        /// new report instance, and an empty list for every other type.
        /// </summary>
        private List<ReportParameterGroup> CreateParameters(WidgetID widgetID)
        {
            switch (widgetID)
            {
                case WidgetID.BusinessAccountTopLedgersByHeading:
                    return new BusinessAccountTopLedgersByHeadingChartReport().ParameterGroups;
                case WidgetID.BusinessAccountTopLedgersByCategory:
                    return new BusinessAccountTopLedgersByCategoryChartReport().ParameterGroups;
                default:
                    return new List<ReportParameterGroup>();
            }
        }

        /// <summary>
        /// Copies stored values into the config's parameter definitions by name. The definitions
        /// must be a List&lt;ReportParameterGroup&gt; and values must have been saved. Conversion
        /// failures are ignored per parameter.
        /// </summary>
        private void PopulateParameters(ChartWithParamWidgetConfig config)
        {
            var parameters = config.ParametersValues;
            if (parameters != null)
            {
                if (config.Parameters is List<ReportParameterGroup> paramsrg)
                {
                    foreach (var grp in paramsrg)
                    {
                        foreach (var prop in grp.Parameters)
                        {
                            if (parameters.ContainsKey(prop.Name))
                            {
                                try
                                {
                                    // Passes false as the second argument, where WidgetRefresh
                                    // passes true.
                                    prop.SetParameterValue(Convert.ChangeType(parameters[prop.Name], prop.ParameterType), false);
                                }
                                catch { }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Button handler that converts without making the result the user's default.
        /// </summary>
        private void uiConvertToDynamic_Click(object sender, RoutedEventArgs e)
        {
            ConvertToDynamicDashboard();
        }

        /// <summary>
        /// Copies this dashboard into a new dynamic dashboard entity. Pending config deletions are
        /// flushed, each widget's config is converted through its factory, and the saved layout is
        /// attached as JSON before saving. With setAsDefault, the new dashboard becomes the user's
        /// default.
        /// </summary>
        public void ConvertToDynamicDashboard(bool setAsDefault = false)
        {
            var dashVM = new DynamicDashboardConfigViewModel();
            dashVM.NewEntity();

            dashVM.CurrentDash = this.currentDash;

            // Flushing the deletion queue first means configs of closed panels are gone before the
            // remaining ones are copied.
            RemovedConfigCollectionDelete();
            foreach (var v in currentDash.Widgets)
            {
                string factoryKey = null;
                // The pattern match already excludes null; widgets not derived from Widget are
                // skipped.
                if (v is Widget item && item != null)
                {
                    factoryKey = GetFactoryKey(item);
                    if (factoryKey != null && factoryKey != String.Empty)
                    {
                        Guid configId = Guid.Empty;
                        // The converted config is stored under its configId, paired with the
                        // factory key, so the dynamic dashboard can rebuild the widget through
                        // that factory.
                        var config = ConfigConverter(item.Configuration, factoryKey, out configId);
                        // An empty configId means MergeConfigs matched no conversion, so that
                        // widget is left out.
                        if (configId != Guid.Empty)
                        {
                            dashVM.DynamicDashboard.Config.Configs.Add(configId, new Tuple<string, IConfigExtended>(factoryKey, config));
                        }
                    }
                }
            }

            // Loads the layout settings saved for this view model and serializes them to JSON for
            // the dynamic dashboard. Nothing is attached when none were found.
            var ldSettings = EntityModelSettings.Load((ViewModelBase)this._viewModel, false, null);
            if (ldSettings != null)
            {
                dashVM.DynamicDashboard.Config.LayoutSettings = JsonConvert.SerializeObject(ldSettings);
            }
            dashVM.DynamicDashboard.AddToRibbon = true;
            dashVM.DynamicDashboard.Description = "Conversão de Dashboard Principal";
            dashVM.DynamicDashboard.Name = "Dashboard Principal";
            dashVM.DynamicDashboard.PermissionType = (int)PermissionTypes.CurrenUser;
            dashVM.DynamicDashboard.UserId = SystemSettings.CurrentUser.Id;
            //Saving
            if (dashVM.CanSaveDashboard(true))
            {
                // Saves only when CanSaveDashboard allows it. The "Skip_DetailsDialog" parameter
                // is passed to the save command.
                dashVM.SaveEntity(new CommandParameter("Skip_DetailsDialog"));
            }

            if (setAsDefault)
            {
                // Guid.Parse throws if the saved model's Guid string is not a valid guid. The
                // preferences then switch the dashboard option to dynamic and are saved.
                SystemSettings.CurrentUser.Preferences.DefaultDynamicDashboard = Guid.Parse(dashVM.Model.Guid);
                SystemSettings.CurrentUser.Preferences.DashboardOption = DashboardOption.Dynamic;
                ConfigHelper.Save(SystemSettings.CurrentUser.Preferences);
            }
        }

        /// <summary>
        /// Serializes the current dock layout, panel names and panel count into an
        /// EntityModelSettings JSON string. On failure it logs the exception and returns an empty
        /// string.
        /// </summary>
        private string AbsoluteRootLayoutSettings()
        {
            try
            {
                MemoryStream stream = new MemoryStream();
                AbsoluteRoot.SaveLayoutToStream(stream);

                return JsonConvert.SerializeObject(new EntityModelSettings
                {
                    PanelsCount = AbsoluteRoot.GetPanelsCount(),
                    SavedPanels = AbsoluteRoot.GetPanelsName(),
                    LayoutManagerString = Convert.ToBase64String(stream.ToArray())
                });
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return String.Empty;
            }
        }

        /// <summary>
        /// Finds the widget factory for factoryKey, builds a template widget from it and merges the
        /// old configuration into the template. It returns the merged config, or null when no
        /// factory is registered or an exception is logged. configId is filled by MergeConfigs and
        /// stays empty on failure.
        /// </summary>
        private IConfigExtended ConfigConverter(IConfigExtended configuration, string factoryKey, out Guid configId)
        {
            configId = Guid.Empty;
            try
            {
                var service = Services.WidgetService.GetService(factoryKey);

                if (service != null)
                {
                    // The template is built with palette 0 and false as the second argument. Only
                    // its configuration and kind are used.
                    var temp = service.BuildWidget(0, false);
                    if (temp != null)
                    {
                        temp.Configuration = MergeConfigs(temp, configuration, out configId);
                    }
                    return temp.Configuration;
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            return null;
        }

        /// <summary>
        /// Decides which config the dynamic dashboard keeps. A matching kind reuses the old config
        /// and its Id. A plain chart or report copies its shared fields into the template's
        /// parameterised config. Dynamic charts and reports get a new parameterised config. Menu
        /// and news feed ids come from their panels. Any exception yields a null config.
        /// </summary>
        private IConfigExtended MergeConfigs(IWidget temp, IConfigExtended old_config, out Guid configId)
        {
            var new_configuration = temp.Configuration;
            configId = Guid.Empty;
            try
            {
                //Chart converts
                if (temp is ChartWithParamWidget)
                {
                    // Old and new configs are already of the same parameterised kind, so the old
                    // config is kept as it is.
                    if (temp.Configuration is ChartWithParamWidgetConfig && old_config is ChartWithParamWidgetConfig)
                    {
                        configId = (old_config as ChartWithParamWidgetConfig).Id;
                        new_configuration = old_config;
                    }
                    else if (temp.Configuration is ChartWithParamWidgetConfig && old_config is ChartWidgetConfig)
                    {
                        // The chained assignment gives the template config the old Id and reports
                        // that same guid through configId. The chart settings are then copied
                        // across.
                        configId = (new_configuration as ChartWithParamWidgetConfig).Id = (old_config as ChartWidgetConfig).Id;
                        (new_configuration as ChartWithParamWidgetConfig).ChartPalette = (old_config as ChartWidgetConfig).ChartPalette;
                        (new_configuration as ChartWithParamWidgetConfig).ChartType = (old_config as ChartWidgetConfig).ChartType;
                        (new_configuration as ChartWithParamWidgetConfig).RefreshRate = (old_config as ChartWidgetConfig).RefreshRate;
                        (new_configuration as ChartWithParamWidgetConfig).ShowLegend = (old_config as ChartWidgetConfig).ShowLegend;
                        (new_configuration as ChartWithParamWidgetConfig).ShowValues = (old_config as ChartWidgetConfig).ShowValues;
                    }
                    //Dynamic Chart
                    else if (temp.WidgetType == WidgetTypeId.DynamicChart)
                    {
                        // A dynamic chart becomes a new parameterised config that carries the
                        // stored chart-data guid and display settings. It also replaces the
                        // template's configuration.
                        configId = (old_config as ChartWidgetConfig).Id;
                        new_configuration = new ChartWithParamWidgetConfig
                        {
                            DynamicChartDataGuid = (old_config as ChartWidgetConfig).DynamicChartDataGuid,
                            ChartPalette = (old_config as ChartWidgetConfig).ChartPalette,
                            ChartType = (old_config as ChartWidgetConfig).ChartType,
                            RefreshRate = (old_config as ChartWidgetConfig).RefreshRate,
                            ShowLegend = (old_config as ChartWidgetConfig).ShowLegend,
                            ShowValues = (old_config as ChartWidgetConfig).ShowValues,
                            Description = Enum.GetName(typeof(WidgetTypeId), WidgetTypeId.DynamicChart)
                        };
                        temp.Configuration = new_configuration as ChartWithParamWidgetConfig;
                    }
                }
                //Report converts
                else if (temp is ReportWithParamWidget)
                {
                    // Reports follow the same three cases as charts: same kind is kept, a plain
                    // report config is copied into the template, and a dynamic report gets a new
                    // parameterised config.
                    if (temp.Configuration is ReportWithParamWidgetConfig && old_config is ReportWithParamWidgetConfig)
                    {
                        configId = (old_config as ReportWithParamWidgetConfig).Id;
                        new_configuration = old_config;
                    }
                    else if (temp.Configuration is ReportWithParamWidgetConfig && old_config is ReportWidgetConfig)
                    {
                        // Copies the Id, refresh rate, grid layout and report type into the
                        // template's config.
                        configId = (new_configuration as ReportWithParamWidgetConfig).Id = (old_config as ReportWidgetConfig).Id;
                        (new_configuration as ReportWithParamWidgetConfig).RefreshRate = (old_config as ReportWidgetConfig).RefreshRate;
                        (new_configuration as ReportWithParamWidgetConfig).GridLayout = (old_config as ReportWidgetConfig).GridLayout;
                        (new_configuration as ReportWithParamWidgetConfig).ReportType = (old_config as ReportWidgetConfig).ReportType;
                    }
                    //Dynamic Report
                    else if (temp.WidgetType == WidgetTypeId.DynamicReport)
                    {
                        // The new config keeps the dynamic report data guid and the saved grid
                        // layout.
                        configId = (old_config as ReportWidgetConfig).Id;
                        new_configuration = new ReportWithParamWidgetConfig
                        {
                            DynamicReportDataGuid = (old_config as ReportWidgetConfig).DynamicReportDataGuid,
                            RefreshRate = (old_config as ReportWidgetConfig).RefreshRate,
                            GridLayout = (old_config as ReportWidgetConfig).GridLayout,
                            ReportType = (old_config as ReportWidgetConfig).ReportType,
                            Description = Enum.GetName(typeof(WidgetTypeId), WidgetTypeId.DynamicReport)
                        };
                        temp.Configuration = new_configuration as ReportWithParamWidgetConfig;
                    }
                }
                else if (temp.Content is ImageView && temp.Configuration is ImageWidgetConfig && old_config is ImageWidgetConfig)
                {
                    // Image and web page configs are reused as they are when both sides have the
                    // same config type.
                    configId = (old_config as ImageWidgetConfig).Id;
                    new_configuration = old_config;
                }
                else if (temp.Content is WebPage && temp.Configuration is WebPageWidgetConfig && old_config is WebPageWidgetConfig)
                {
                    configId = (old_config as WebPageWidgetConfig).Id;
                    new_configuration = old_config;
                }
                else if (temp.Content is MenuWidgetView && temp.Configuration is MenuWidgetConfig && old_config is MenuWidgetConfig)
                {
                    // Menu configs carry no Id, so the guid of the first panel showing a
                    // MenuWidgetView is used.
                    Guid id = _panelCollection.FirstOrDefault(x => (x.Value as LayoutPanel).Content is MenuWidgetView).Key;
                    configId = id;
                    new_configuration = old_config;
                }
                else if (temp.Content is NewsFeedView)
                {
                    // News feeds have no configuration. The first news-feed panel's guid is used
                    // and the config is null.
                    Guid id = _panelCollection.FirstOrDefault(x => (x.Value as LayoutPanel).Content is NewsFeedView).Key;
                    configId = id;
                    new_configuration = null;
                }
                else
                {
                    // Plain charts and reports are kept when the template is the same plain kind.
                    if (temp is ChartWidget && temp.Configuration is ChartWidgetConfig && old_config is ChartWidgetConfig)
                    {
                        configId = (old_config as ChartWidgetConfig).Id;
                        new_configuration = old_config;
                    }
                    else if (temp is ReportWidget && temp.Configuration is ReportWidgetConfig && old_config is ReportWidgetConfig)
                    {
                        configId = (old_config as ReportWidgetConfig).Id;
                        new_configuration = old_config;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Any exception yields a null config, while configId keeps whatever value was set
                // before the exception.
                new_configuration = null;
            }

            // Without a matching case, the template's own default configuration is returned with
            // an empty configId, which the caller skips.
            return new_configuration;
        }

        /// <summary>
        /// Maps a widget type to the key its factory is registered under. Many keys are the enum
        /// name plus "Widget"; for example, WidgetID.TopSuppliersReport gives
        /// "TopSuppliersReportWidget". Other types have their own names, and types without a case
        /// use the widget's own WidgetFactoryKey.
        /// </summary>
        private string GetFactoryKey(Widget item)
        {
            string factoryKey = string.Empty;
            switch (item.Type)
            {
                case WidgetID.TotalSalesByMonthChartReport:
                    factoryKey = $"TotalSalesByMonthChartReportWidget";
                    break;
                case WidgetID.TotalSalesByFamilyChartReport:
                    factoryKey = $"TotalSalesByFamilyChartReportWidget";
                    break;
                case WidgetID.TotalSalesBySalesmanChartReport:
                    factoryKey = $"TotalSalesBySalesmanChartReportWidget";
                    break;
                case WidgetID.TotalSalesByMonthForCustomerChartReport:
                    factoryKey = $"TotalSalesByMonthForCustomerChartReportWidget";
                    break;
                case WidgetID.TotalSalesByYearChartReport:
                    factoryKey = $"TotalSalesByYearChartReportWidget";
                    break;
                case WidgetID.TotalReceiptsByMonthForCustomerChartReport:
                    factoryKey = $"TotalReceiptsByMonthForCustomerChartReportWidget";
                    break;
                case WidgetID.TopCustomersReport:
                    factoryKey = $"TopCustomersReportWidget";
                    break;
                case WidgetID.TopCustomersDebitReport:
                    factoryKey = $"TopCustomersDebitReportWidget";
                    break;
                case WidgetID.TopCustomersReportByYearChart:
                    factoryKey = $"TopCustomersReportByYearChartWidget";
                    break;
                case WidgetID.TopCustomersReportByYearReport:
                    factoryKey = $"TopCustomersReportByYearReportWidget";
                    break;
                case WidgetID.TopCustomersDebitChartReport:
                    factoryKey = $"TopSuppliersDebitChartReportWidget";
                    break;
                case WidgetID.CustomerAgeBalanceChart:
                    factoryKey = $"CustomerAgeBalanceChartWidget";
                    break;
                case WidgetID.GlobalCustomerAgeBalanceReport:
                    factoryKey = $"GlobalCustomerAgeBalanceReportWidget";
                    break;

                case WidgetID.TotalMonthlySalesChartReport:
                    factoryKey = $"TotalMonthlySalesChartReportWidget";
                    break;
                case WidgetID.TopSuppliersDebitReport:
                    factoryKey = $"TopSuppliersDebitReportWidget";
                    break;
                case WidgetID.TopSuppliersReport:
                    factoryKey = $"TopSuppliersReportWidget";
                    break;
                case WidgetID.TopSuppliersDebitChartReport:
                    factoryKey = $"TopSuppliersDebitChartReportWidget";
                    break;
                case WidgetID.TopSuppliersYearChartReport:
                    factoryKey = $"TopSuppliersYearChartReportWidget";
                    break;
                case WidgetID.TotalBalanceBusinessAccount:
                    factoryKey = $"TotalBalanceBusinessAccountWidget";
                    break;
                case WidgetID.LedgersToDeposit:
                    // Key names that differ from the enum names: LedgersToDeposit, ServiceOrders
                    // and Interventions map to keys of their own.
                    factoryKey = $"BusinessAccountLedgerToDepositWidget";
                    break;
                case WidgetID.BusinessAccountTopLedgersByHeading:
                    factoryKey = $"BusinessAccountTopLedgersByHeadingWidget";
                    break;
                case WidgetID.BusinessAccountTopLedgersByCategory:
                    factoryKey = $"BusinessAccountTopLedgersByCategoryWidget";
                    break;
                case WidgetID.ServiceOrders:
                    factoryKey = $"ServiceOrderReportWidget";
                    break;
                case WidgetID.Interventions:
                    factoryKey = $"InterventionReportWidget";
                    break;

                //Different Approach
                case WidgetID.Image:
                    {
                        // Non-report widgets use keys ending in "WidgetFactory".
                        factoryKey = $"ImageWidgetFactory";
                        break;
                    }

                case WidgetID.WebPage:
                    {
                        factoryKey = $"WebPageWidgetFactory";
                        break;
                    }
                case WidgetID.Menu:
                    {
                        factoryKey = $"MenuWidgetFactory";
                        break;
                    }
                case WidgetID.NewsFeed:
                    {
                        factoryKey = $"NewsFeedWidgetFactory";
                        break;
                    }
                case WidgetID.DynamicChart:
                    {
                        factoryKey = $"DynamicChartWidgetFactory";
                        break;
                    }
                case WidgetID.DynamicReport:
                    {
                        factoryKey = $"DynamicReportWidgetFactory";
                        break;
                    }

                default:
                    // Types without a case, such as those built by the factory service in
                    // BuildWidget, use the key the widget itself carries.
                    factoryKey = item.WidgetFactoryKey;
                    break;
            }

            return factoryKey;
        }
    }
}
