/*
 * Hosts a dashboard editor in which each widget announced by the view model becomes a DevExpress
 * layout panel inside LayoutRoot, under the AbsoluteRoot dock manager. The constructor subscribes
 * a handler to every view-model event, and the view model then drives the work by raising those
 * events: clearing, backup and restore, saving and loading the dock layout, selecting, refreshing
 * and printing widgets, and auto-arranging panels. Results go back through view-model properties
 * or through fields on the event args. Panels are named from widget Guids, so grid layouts, saved
 * configs and the active panel can be matched back to their widget. A placeholder panel fills the
 * layout while it has no widget panel and is removed when the first widget is added.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing.Printing;
using RalnoRa.Framework;
using RalnoRa.UI;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using RalnoRa.Entities;
using RalnoRa.Presenter;
using RalnoRa.ViewModel;
using DevExpress.Xpf.Charts;
using DevExpress.Xpf.Core.Native;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Map;
using DevExpress.Xpf.PivotGrid;
using DevExpress.Xpf.Printing;
using DevExpress.Xpf.Ribbon;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Views.Widgets;
using RalnoRa.GC.Widgets;
using Newtonsoft.Json;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for DynamicDashboardConfigView.xaml
    /// </summary>
    public partial class DynamicDashboardConfigView : UserControl, IView, IViewConfig
    {
        /// <summary>
        /// True while the placeholder panel counts as present in LayoutRoot. AddPanel removes the
        /// placeholder once and clears this flag; AddDefaultEmptyPanel sets it again, so the next
        /// widget added removes the placeholder again.
        /// </summary>
        private bool HasDefaultEmptyPanel = true;
        /// <summary>
        /// Every panel built by AddPanel is appended here, and SaveWidgetSettings walks this list.
        /// No code in this class removes entries, so closed panels stay in the list; they are
        /// skipped later because their Guid no longer has a config.
        /// </summary>
        private List<LayoutPanel> _panelCollection = new List<LayoutPanel>();
        /// <summary>
        /// The view model is injected once, in the constructor. Every handler and property in this
        /// class depends on it.
        /// </summary>
        private DynamicDashboardConfigViewModel _viewModel;
        /// <summary>
        /// Holds the XAML placeholder panel, so it can be added back after LayoutRoot.Clear or
        /// after the last widget closes.
        /// </summary>
        private LayoutPanel EmptyPanel;
        /// <summary>
        /// Edit permission applied by StandardizePanels to restored items. No code in this class
        /// reassigns it. The AllowEdit parameter of AddPanel hides this field inside that method.
        /// </summary>
        private bool AllowEdit = true;
        /// <summary>
        /// Returned by DefaultSettings. Nothing in this class assigns it, so it stays null.
        /// </summary>
        private EntityModelSettings _defaultSettings = null;

        /// <summary>
        /// Subscribes to the view-model events before setting DataContext, so a handler exists for
        /// any event raised during binding. It also sets up the root group and remembers the
        /// placeholder panel.
        /// </summary>
        public DynamicDashboardConfigView(DynamicDashboardConfigViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            // The finalizer removes this same list of handlers. An event added here must also be
            // removed there.
            _viewModel.ClearDashboardRequest += _viewModel_ClearDashboardRequest;
            _viewModel.BackupRequest += _viewModel_BackupRequest;
            _viewModel.RestoreRequest += _viewModel_RestoreRequest;
            _viewModel.RaiseNewWidget += _viewModel_RaiseNewWidget;
            _viewModel.RaiseGenericDashboardSaveDetails += _viewModel_RaiseGenericDashboardSaveDetails;
            // ViewClosureRequest goes to the private Close overload, which only calls the public
            // Close.
            _viewModel.ViewClosureRequest += Close;
            _viewModel.RaiseClosedWidget += _viewModel_RaiseClosedWidget;
            _viewModel.RaiseSelecteWidgetConfig += _viewModel_RaiseSelecteWidgetConfig;
            _viewModel.RaiseLayoutSettingsUpdate += _viewModel_RaiseLayoutSettingsUpdate;
            _viewModel.RaiseUpdateAllWidgets += _viewModel_UpdateAllWidgets;
            _viewModel.RaiseSelectedReportUpdate += _viewModel_RaiseSelectetReportUpdate;
            _viewModel.RaisePrintPreviewAllPanels += _viewModel_RaisePrintPreviewAllPanels;
            _viewModel.RaisePrintPreviewSelectedPanel += _viewModel_RaisePrintPreviewSelectedPanel;
            _viewModel.RaiseLoadViewSettings += _viewModel_RaiseLoadViewSettings;
            _viewModel.RaiseAutoSortPanels += _viewModel_RaiseAutoSortPanels;
            _viewModel.NewPrintLayoutRequest += _viewModel_NewPrintLayoutRequest;
            // View_Loaded detaches itself on its first call, so OnViewLoaded runs only once even
            // if the control is loaded again.
            this.Loaded += View_Loaded;
            this.DataContext = _viewModel;
            // These flags turn on closing, floating, docking, drag and drop, captions and sizing
            // for the root group. Show() sets the same values again before it creates a new
            // entity.
            LayoutRoot.ShowCloseButton = true;
            LayoutRoot.AllowFloat = true;
            LayoutRoot.AllowDock = true;
            LayoutRoot.AllowDrag = true;
            LayoutRoot.AllowDrop = true;
            LayoutRoot.ShowCaption = true;
            LayoutRoot.AllowSizing = true;
            // DefaultEmptyPanel is the XAML-named placeholder. Keeping it in a field lets it be
            // re-added after LayoutRoot.Clear has removed it.
            EmptyPanel = DefaultEmptyPanel;
        }

        /// <summary>
        /// A finalizer also runs when the constructor threw before _viewModel was assigned, for
        /// example if InitializeComponent failed. The null check covers that case before the
        /// handlers listed in the constructor are removed.
        /// </summary>
        ~DynamicDashboardConfigView()
        {
            if (_viewModel == null)
            {
                return;
            }
            _viewModel.ClearDashboardRequest -= _viewModel_ClearDashboardRequest;
            _viewModel.BackupRequest -= _viewModel_BackupRequest;
            _viewModel.RestoreRequest -= _viewModel_RestoreRequest;
            _viewModel.RaiseNewWidget -= _viewModel_RaiseNewWidget;
            _viewModel.RaiseGenericDashboardSaveDetails -= _viewModel_RaiseGenericDashboardSaveDetails;
            _viewModel.ViewClosureRequest -= Close;
            _viewModel.RaiseClosedWidget -= _viewModel_RaiseClosedWidget;
            _viewModel.RaiseSelecteWidgetConfig -= _viewModel_RaiseSelecteWidgetConfig;
            _viewModel.RaiseLayoutSettingsUpdate -= _viewModel_RaiseLayoutSettingsUpdate;
            _viewModel.RaiseUpdateAllWidgets -= _viewModel_UpdateAllWidgets;
            _viewModel.RaiseSelectedReportUpdate -= _viewModel_RaiseSelectetReportUpdate;
            _viewModel.RaisePrintPreviewAllPanels -= _viewModel_RaisePrintPreviewAllPanels;
            _viewModel.RaisePrintPreviewSelectedPanel -= _viewModel_RaisePrintPreviewSelectedPanel;
            _viewModel.RaiseLoadViewSettings -= _viewModel_RaiseLoadViewSettings;
            _viewModel.RaiseAutoSortPanels -= _viewModel_RaiseAutoSortPanels;
            _viewModel.NewPrintLayoutRequest -= _viewModel_NewPrintLayoutRequest;
        }

        /// <summary>
        /// Asks the user for a new print layout, offering the existing layouts to the dialog. Only
        /// on OK are the name, project type and layout type copied into the args and Handled set.
        /// On cancel the args stay untouched, so the raiser sees Handled unset.
        /// </summary>
        private void _viewModel_NewPrintLayoutRequest(object sender, NewPrintLayoutEventArgs e)
        {
            LayoutNameRequestView view = new LayoutNameRequestView(_viewModel.Layouts);
            if (view.ShowDialog().GetValueOrDefault())
            {
                e.Handled = true;
                e.Name = view.LayoutName;
                // The dialog returns plain values, which are cast here to the enums the event args
                // expect.
                e.ProjectType = (LayoutProjectType)view.ProjectType;
                e.LayoutType = (LayoutTypes)view.LayoutType;
            }
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
            {
            // Unsubscribing first makes this a one-time hook, even if WPF raises Loaded again
            // after the control is re-parented.
            this.Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
        }

        /// <summary>
        /// LayoutRoot.Clear also removes the placeholder, so it is added back at once. Otherwise an
        /// empty dashboard would show no panel at all.
        /// </summary>
        private void _viewModel_ClearDashboardRequest(object sender, EventArgs e)
        {
            LayoutRoot.Clear();
            AddDefaultEmptyPanel();
        }

        /// <summary>
        /// Returns the control itself, which implements IView.
        /// </summary>
        public IView Iview { get { return this; } }

        /// <summary>
        /// RootGroup is the layout group that holds the panels. DockLayoutManager below is the
        /// manager that contains that group; callers needing serialization use the manager.
        /// </summary>
        public Object RootGroup
        {
            get { return LayoutRoot; }
        }

        public Object ExtraFieldsPanel
        {
            get { return null; }
        }

        public bool AllowIncludeReports
        {
            get { return false; }
        }

        public Object DockLayoutManager
        {
            get
            {
                return this.AbsoluteRoot;
            }
        }

        public ViewModelBase ViewModelBase
        {
            get
            {
                return _viewModel;
            }
        }

        public EntityModelSettings DefaultSettings
        {
            get
            {
                return _defaultSettings;
            }
        }

        /// <summary>
        /// Writes only the grid layouts of report widgets into their configs. The dock layout
        /// itself is serialized by the RaiseLayoutSettingsUpdate handler.
        /// </summary>
        public void SaveSettings()
        {
            SaveWidgetSettings();
        }

        /// <summary>
        /// For each tracked panel that hosts a DashboardReportView, this clears ordinary column
        /// sorts and gives every column a name. It then stores the grid layout, Base64-encoded, in
        /// the GridLayout of the widget config found under the panel's Guid. RestoreGridLayout
        /// later decodes that string.
        /// </summary>
        private void SaveWidgetSettings()
        {
            foreach (var panel in _panelCollection)
            {
                if (panel != null && panel.Content is DashboardReportView)
                {
                    DashboardReportView view = panel.Content as DashboardReportView;
                    if (view != null)
                    {
                        IConfigExtended config = null;
                        try
                        {
                            // GetGuidFromName reads the Guid that AddPanel wrote into the panel
                            // name through SetNameFromGuid. That Guid is the key into
                            // Config.Configs.
                            Guid key = panel.GetGuidFromName();
                            // BeginDataUpdate and EndDataUpdate bracket the column changes so the
                            // grid updates once, not once per column.
                            view.ReportList.BeginDataUpdate();
                            foreach (GridColumn column in view.ReportList.Columns)
                            {
                                // Sorting is removed from every column that is not grouped, so the
                                // saved layout keeps only the group order. This also clears the
                                // sort in the live grid the user sees.
                                if (column.SortOrder != DevExpress.Data.ColumnSortOrder.None && !column.IsGrouped)
                                {
                                    column.SortOrder = DevExpress.Data.ColumnSortOrder.None;
                                }
                                // An unnamed column is named from its field path with dots turned
                                // into underscores, for example "Customer.City" becomes
                                // "Customer_City". RestoreGridLayout names columns the same way,
                                // so saved and restored layouts use matching column names.
                                if (column.Name == null || column.Name == string.Empty)
                                {
                                    column.Name = column.FieldName.Replace(".", "_");
                                }
                            }
                            view.ReportList.EndDataUpdate();
                            // A panel whose widget config is gone, such as a closed widget, is
                            // skipped. This continue leaves the try block and moves on to the next
                            // panel.
                            if (!_viewModel.DynamicDashboard.Config.Configs.ContainsKey(key))
                            {
                                continue;
                            }
                            // Configs stores a tuple for each widget; Item2 is the widget's config
                            // object.
                            config = _viewModel.DynamicDashboard.Config.Configs[key].Item2;
                        }
                        catch
                        {
                        }
                        // config stays null when the lookup threw, because the empty catch
                        // swallows the exception. Nothing is written for that panel.
                        if (config != null)
                        {
                            // Both config types carry a GridLayout string but are separate
                            // classes, so each type gets its own branch. The continue after the
                            // first branch skips the second check.
                            if (config is ReportWidgetConfig)
                            {
                                using (MemoryStream stream = new MemoryStream())
                                {
                                    // ToArray copies the whole buffer whatever the stream
                                    // position, so no rewind is needed before encoding.
                                    view.ReportList.SaveLayoutToStream(stream);
                                    (config as ReportWidgetConfig).GridLayout = Convert.ToBase64String(stream.ToArray());
                                    continue;
                                }
                            }
                            if (config is ReportWithParamWidgetConfig)
                            {
                                using (MemoryStream stream = new MemoryStream())
                                {
                                    view.ReportList.SaveLayoutToStream(stream);
                                    (config as ReportWithParamWidgetConfig).GridLayout = Convert.ToBase64String(stream.ToArray());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Restores the saved dock layout, but only for an existing dashboard that has stored
        /// layout settings. A new dashboard or a null LayoutSettings string leaves the current
        /// layout alone. Any exception, including bad JSON, is logged and swallowed.
        /// </summary>
        public void LoadSettings(LoadSettingsMode loadMode = LoadSettingsMode.All)
        {
            try
            {
                if (!_viewModel.IsNew)
                {
                    if (_viewModel.LayoutSettings != null)
                    {
                        // LayoutSettings holds the JSON written by
                        // _viewModel_RaiseLayoutSettingsUpdate: panel count, panel names and the
                        // Base64 dock layout.
                        EntityModelSettings settings = JsonConvert.DeserializeObject<EntityModelSettings>(_viewModel.LayoutSettings);
                        settings.ApplyToSettings();
                        // loadMode is passed through unchanged. RestoreLayout may return an
                        // operation that completes later.
                        var operation = RalnoRa.GC.Utils.Utils.RestoreLayout(AbsoluteRoot, _viewModel, loadMode, settings);
                        if (operation != null)
                        {
                            // Edit flags are applied to the restored items only once the operation
                            // completes. If RestoreLayout returns null, StandardizePanels is not
                            // called from here.
                            operation.Completed += (s, op) => StandardizePanels();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// An empty id together with UseViewId false leaves settings storage unkeyed by this view.
        /// </summary>
        public String GetSettingsId()
        {
            return string.Empty;
        }

        public Boolean UseViewId
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the edit flags on every item AbsoluteRoot holds: panels follow AllowEdit with the
        /// pin button always hidden, and groups follow AllowEdit for sizing and splitters and can
        /// never be hidden. Items that are neither panels nor groups are not changed. Unlike
        /// AddPanel, which always forbids floating, this allows floating whenever AllowEdit is
        /// true.
        /// </summary>
        private void StandardizePanels()
        {
            foreach (var panel in AbsoluteRoot.GetItems())
            {
                if (panel is LayoutPanel)
                {
                    (panel as LayoutPanel).ShowCloseButton = AllowEdit;
                    (panel as LayoutPanel).ShowPinButton = false;
                    (panel as LayoutPanel).AllowFloat = AllowEdit;
                    (panel as LayoutPanel).AllowDock = AllowEdit;
                    (panel as LayoutPanel).AllowDrag = AllowEdit;
                    (panel as LayoutPanel).AllowDrop = AllowEdit;
                    (panel as LayoutPanel).ShowCaption = AllowEdit;
                    (panel as LayoutPanel).AllowSizing = AllowEdit;
                    (panel as LayoutPanel).ShowBorder = AllowEdit;
                }
                else if (panel is LayoutGroup)
                {
                    (panel as LayoutGroup).AllowSizing = AllowEdit;
                    (panel as LayoutGroup).AllowSplitters = AllowEdit;
                    (panel as LayoutGroup).AllowHide = false;
                }
            }
        }

        /// <summary>
        /// Serializes the current dock layout for saving. The DevExpress layout becomes Base64
        /// inside an EntityModelSettings object together with the panel count and names, and the
        /// whole object becomes JSON in LayoutSettings. e.Handle tells the raiser whether this
        /// worked.
        /// </summary>
        private void _viewModel_RaiseLayoutSettingsUpdate(object sender, EventArgsWithHandle e)
        {
            string serializedSettings = string.Empty;

            try
            {
                MemoryStream stream = new MemoryStream();
                // SaveLayoutToStream writes the whole dock manager, including groups and panel
                // positions, not only the widget contents.
                AbsoluteRoot.SaveLayoutToStream(stream);

                EntityModelSettings modelSettings = new EntityModelSettings()
                {
                    PanelsCount = AbsoluteRoot.GetPanelsCount(),
                    SavedPanels = AbsoluteRoot.GetPanelsName(),
                    LayoutManagerString = Convert.ToBase64String(stream.ToArray())
                };
                serializedSettings = JsonConvert.SerializeObject(modelSettings);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // On failure LayoutSettings keeps its previous value and the raiser sees Handle
                // false.
                e.Handle = false;
                return;
            }


            // Assigned only after serialization succeeded, so a partial result never replaces the
            // stored settings.
            _viewModel.LayoutSettings = serializedSettings;
            e.Handle = true;
        }

        /// <summary>
        /// Resets the root group to fully editable, using the same flags as the constructor, and
        /// then asks the view model for a fresh dashboard entity.
        /// </summary>
        public void Show()
        {
            LayoutRoot.ShowCloseButton = true;
            LayoutRoot.AllowFloat = true;
            LayoutRoot.AllowDock = true;
            LayoutRoot.AllowDrag = true;
            LayoutRoot.AllowDrop = true;
            LayoutRoot.ShowCaption = true;
            LayoutRoot.AllowSizing = true;
            _viewModel.NewEntity();
        }

        public void Show(object Entity)
        {
            // The entity must be a DynamicDashboardData; any other type throws
            // InvalidCastException here.
            _viewModel.SetDynamicDashboard((DynamicDashboardData)Entity);
        }

        /// <summary>
        /// Closes the view. An existing dashboard with unsaved changes first prompts the user, and
        /// Yes saves it, passing "Skip_DetailsDialog" as the command parameter. A new dashboard is
        /// never prompted. Then the hosting DocumentPanel is marked closed, when there is one.
        /// Exceptions in these steps are swallowed, so OnViewClosed and the ViewClosed event still
        /// run.
        /// </summary>
        public void Close()
        {
            try
            {
                if (_viewModel.HasChanges && !_viewModel.IsNew)
                    if (MessageDispatcher.Show(Language.Translate(2116), Language.Translate(30107), MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes)
                    _viewModel.SaveEntity(new CommandParameter("Skip_DetailsDialog"));

                // The view is reached only through a ContentPresenter inside a DocumentPanel.
                // Hosted any other way, the parent is not closed from here.
                ContentPresenter contentPresenter = this.Parent as ContentPresenter;
                if (contentPresenter != null)
                {
                    DocumentPanel parent = contentPresenter.Parent as DocumentPanel;
                    if (parent != null)
                        parent.Closed = true;
                }
            }
            catch (Exception)
            {
            }

            // Runs whether or not the prompt or the parent close succeeded.
            _viewModel.OnViewClosed();

            // Subscribers receive the ViewId, so they can tell which view closed.
            if (ViewClosed != null)
                ViewClosed.Invoke(this, new ViewClosedEventArgs(_viewModel.ViewId));
        }

        /// <summary>
        /// Adapter from the view model's ViewClosureRequest event signature to the parameterless
        /// Close.
        /// </summary>
        private void Close(object sender, ViewClosureRequestEventArgs e)
        {
            Close();
        }

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public String ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// The dashboard editor reports itself as a Report window.
        /// </summary>
        public WindowTypes Type
        {
            get
            {
                return WindowTypes.Report;
            }
        }

        public ViewModelBase ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Lets the user choose the permission groups for the dashboard. The dialog opens with the
        /// current selection, owned by the main window. On OK the list is replaced by the
        /// selection, and each item must be a UserGroupBE or the Cast throws.
        /// </summary>
        private void uiButtonAddGroups_Click(object sender, RoutedEventArgs e)
        {
            UserGroupChooserDialogView view = new UserGroupChooserDialogView(_viewModel.SavedPermissionGroups);
            view.Owner = Application.Current.MainWindow;
            if (view.ShowDialog().GetValueOrDefault())
            {
                _viewModel.SavedPermissionGroups = view.SelectedGroups.Cast<UserGroupBE>().ToList();
            }
        }

        /// <summary>
        /// The view model passes the new widget as the sender, not in the args; a sender that is
        /// not a Widget is ignored. Failures are logged, so one bad widget does not stop the
        /// editor.
        /// </summary>
        private void _viewModel_RaiseNewWidget(object sender, WidgetAddEventArgs e)
        {
            try
            {
                if (sender is Widget)
                {
                    // Widgets added through this event are always editable.
                    this.AddPanel(sender as Widget, true);
                }
            }
            catch(Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Turns a widget into a docked panel. Steps, in order: remove the placeholder, build
        /// report or chart content when the widget type needs it, make the panel, add a gear button
        /// for configurable widgets, wrap the panel in its own group inside LayoutRoot, track it,
        /// hook its refresh, apply its grid layout, and refresh its report model. The content must
        /// be built first because the panel takes widget.Content.
        /// </summary>
        private void AddPanel(Widget widget, bool AllowEdit)
        {
            // Removing the placeholder only on the first call keeps it from being removed from
            // LayoutRoot more than once.
            if (HasDefaultEmptyPanel)
            {
                LayoutRoot.Remove(DefaultEmptyPanel);
                HasDefaultEmptyPanel = false;
            }
            // Only these two widget types get content built here from stored report or chart data.
            // Every other widget must arrive with Content already set.
            if (widget.WidgetType == WidgetTypeId.ReportWithParamWidget)
            {
                LoadDynamicReportWidget(widget);
            }
            else if (widget.WidgetType == WidgetTypeId.ChartWidget)
            {
                LoadDynamicChartWidget(widget);
            }

            // Floating is always off for new panels, whatever AllowEdit says; the other edit flags
            // follow the parameter.
            LayoutPanel panel = new LayoutPanel();
            panel.ShowCloseButton = AllowEdit;
            panel.ShowPinButton = AllowEdit;
            panel.AllowFloat = false;
            panel.AllowDock = AllowEdit;
            panel.AllowDrag = AllowEdit;
            panel.AllowDrop = AllowEdit;
            panel.ShowCaption = AllowEdit;
            panel.Content = widget.Content;
            panel.AllowSizing = AllowEdit;
            panel.ShowBorder = AllowEdit;
            // The caption is the enum member name of the widget type.
            panel.Caption = Enum.GetName(typeof(WidgetTypeId), widget.WidgetType);
            // The panel name carries the widget Id. SaveWidgetSettings and the selection handlers
            // find the widget from the panel by this name.
            panel.SetNameFromGuid(widget.Id);
            // A gear button is added only when the widget has a configuration.
            // _viewModel_RaiseSelecteWidgetConfig also triggers it by raising MouseDown.
            if (widget.Configuration != null)
            {
                Image button = new Image();
                button.Source = new BitmapImage(RalnoRa.Resources.ResourceManager.GetImage("16x16/gear.png"));
                // Clicking the gear opens the config dialog that matches the widget kind; the
                // first matching branch wins. On OK the new config is stored and HasChanges is
                // set. Afterwards the widget refreshes, even when the dialog was cancelled.
                button.MouseDown += new System.Windows.Input.MouseButtonEventHandler((a, b) =>
                {
                    if (widget is ChartWidget)
                    {
                        ChartWidget widgetN = widget as ChartWidget;
                        ChartWidgetConfigView view = new ChartWidgetConfigView((ChartWidgetConfig)widget.Configuration);
                        if (view.ShowDialog().GetValueOrDefault())
                        {
                            widgetN.Configuration = view.ChartConfig;
                            _viewModel.HasChanges = true;
                        }
                    }
                    else if (widget.Type == WidgetID.ImageWidget)
                    {
                        // Image widgets pick a file instead of opening a config dialog. The chosen
                        // file is given to the ImageView and saved under the widget Id.
                        System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
                        fd.Filter = Language.Translate(36831) + " (*.jpg, *.jpeg, *.jpe, *.jfif, *.png) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png";
                        // The dialog always starts at the root of drive C.
                        fd.InitialDirectory = "C:\\";
                        fd.Title = Language.Translate(36826);
                        if (fd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            ImageView imageView = widget.Content as ImageView;
                            imageView.WidgetImage = fd.FileName;
                            imageView.SaveImage(widget.Id);
                            _viewModel.HasChanges = true;
                        }
                    }
                    else if (widget.Type == WidgetID.WebPageWidget)
                    {
                        GenericWidget widgetN = widget as GenericWidget;
                        WebPageConfigView view = new WebPageConfigView((WebPageWidgetConfig)widget.Configuration);
                        if (view.ShowDialog().GetValueOrDefault())
                        {
                            widgetN.Configuration = view.WebPageConfig;
                            (widget.Content as WebPage).URL = view.WebPageConfig.URL;
                            _viewModel.HasChanges = true;
                        }
                    }
                    else if (widget is ReportWidget)
                    {
                        ReportWidget widgetN = widget as ReportWidget;
                        ReportWidgetConfigView view = new ReportWidgetConfigView((ReportWidgetConfig)widget.Configuration);
                        if (view.ShowDialog().GetValueOrDefault())
                        {
                            widgetN.Configuration = view.ReportConfig;
                            _viewModel.HasChanges = true;
                        }
                    }
                    else if (widget.Type == WidgetID.MenuWidget)
                    {
                        // The menu dialog takes no config. Rebuild runs even when the dialog was
                        // cancelled, so the menu always reflects the current state.
                        MenuWidgetConfigView view = new MenuWidgetConfigView();
                        if (view.ShowDialog().GetValueOrDefault())
                        {
                            _viewModel.HasChanges = true;
                        }
                        (widget.Content as MenuWidgetView).Rebuild();
                    }
                    else if (widget is ChartWithParamWidget)
                    {
                        ChartWithParamWidget widgetN = widget as ChartWithParamWidget;
                        // The helper returns null on cancel, so the config and HasChanges stay
                        // unchanged.
                        var config = ChartReportParameterConfigView(widgetN);
                        if (config != null)
                        {
                            widgetN.Configuration = (ChartWithParamWidgetConfig)config;
                            _viewModel.HasChanges = true;
                        }
                    }
                    else if (widget is ReportWithParamWidget)
                    {
                        ReportWithParamWidget widgetN = widget as ReportWithParamWidget;
                        var config = ReportParameterConfigView(widgetN);
                        if (config != null)
                        {
                            widgetN.Configuration = (ReportWithParamWidgetConfig)config;
                            _viewModel.HasChanges = true;
                        }
                    }

                    // Only these four widget kinds are refreshed after the dialog; the checks run
                    // in this order.
                    if (widget is ReportWidget)
                    {
                        (widget as ReportWidget).OnRefresh(widget, new EventArgs());
                    }
                    else if (widget is ChartWidget)
                    {
                        (widget as ChartWidget).OnRefresh(widget, new EventArgs());
                    }
                    else if (widget is ReportWithParamWidget)
                    {
                        (widget as ReportWithParamWidget).OnRefresh(widget, new EventArgs());
                    }
                    else if (widget is ChartWithParamWidget)
                    {
                        (widget as ChartWithParamWidget).OnRefresh(widget, new EventArgs());
                    }
                });

                panel.ControlBoxContent = button;
            }
            // The close command receives the view model and the widget, so closing the panel also
            // removes the widget from the dashboard.
            panel.CloseCommand = new ClosePanelCommand(_viewModel, widget);
            // Each panel gets its own group before it joins the root.
            // _viewModel_RaiseAutoSortPanels later regroups these root items into rows.
            var group = new LayoutGroup();
            group.Add(panel);
            LayoutRoot.Add(group);
            // Tracking the panel is what lets SaveWidgetSettings find its grid later.
            _panelCollection.Add(panel);

            if (widget != null)
            {
                // WidgetRefresh handles every Refresh the widget raises, including timed refreshes
                // and those triggered from the gear dialog.
                widget.Refresh += WidgetRefresh;
            }
            
            // A grid layout can be restored only once the grid is loaded. An unloaded view gets a
            // Loaded handler; a loaded one is restored at once.
            if (widget.Content is DashboardReportView)
            {
                if (!(widget.Content as DashboardReportView).IsLoaded)
                {
                    (widget.Content as DashboardReportView).Loaded += DashboardReportLoaded;
                }
                else
                {
                    LoadGridLayout(widget);
                }
            }

            ((widget.Content as RalnoRa.Framework.IView).ViewModel.BaseModel as RalnoRa.GC.Reports.Model.ReportBase).Refresh();
        }

        /// <summary>
        /// Finds the widget whose Content is the loaded view in the current dashboard and restores
        /// its grid layout. The handler stays subscribed, so the layout is applied again each time
        /// the view raises Loaded.
        /// </summary>
        private void DashboardReportLoaded(object sender, RoutedEventArgs e)
        {
            DashboardReportView view;
            IWidget widget = null;
            if (sender is DashboardReportView)
            {
                view = sender as DashboardReportView;
                widget = _viewModel.CurrentDash.Widgets.Where(x => x.Content == view).FirstOrDefault();
                if (widget != null)
                {
                    LoadGridLayout(widget);
                }
            }
        }

        /// <summary>
        /// Restores a report widget's saved grid layout, then sets fixed table options: grouping is
        /// disabled and the group panel hidden, while column moving and the formatting and column
        /// menus are allowed. The content must be a DashboardReportView whose grid view is a
        /// TableView; otherwise these casts throw.
        /// </summary>
        private void LoadGridLayout(IWidget widget)
        {
            if (widget.Content == null)
            {
                return;
            }

            GridControl grid = (widget.Content as DashboardReportView).ReportList;
            TableView table = (TableView)grid.View;

            // Only the two report config types carry GridLayout. For other widgets only the table
            // options below are applied.
            if (widget is ReportWidget)
            {
                var config = (widget as ReportWidget).Configuration as ReportWidgetConfig;
                RestoreGridLayout(ref grid, config.GridLayout);
            }
            else if (widget is ReportWithParamWidget)
            {
                var config = (widget as ReportWithParamWidget).Configuration as ReportWithParamWidgetConfig;
                RestoreGridLayout(ref grid, config.GridLayout);
            }

            table.AllowConditionalFormattingMenu = true;
            table.ShowGroupPanel = false;
            table.IsGroupPanelMenuEnabled = false;
            table.AllowGrouping = false;
            table.AllowColumnMoving = true;
            table.AllowMoveColumnToDropArea = true;
            table.AllowFixedColumnMenu = true;
            table.IsColumnMenuEnabled = true;
        }

        /// <summary>
        /// Decodes a Base64 grid layout from SaveWidgetSettings into the grid. A null or empty
        /// layout, or a null grid, does nothing. Columns are named first, so the layout can match
        /// them by name.
        /// </summary>
        private void RestoreGridLayout(ref GridControl reportList, string gridLayout)
        {
            if (gridLayout != null && gridLayout != string.Empty && reportList != null)
            {
                // index numbers only the columns whose naming threw. For example, two such columns
                // become "Prop_1" and "Prop_2", while the other columns keep names derived from
                // their fields.
                int index = 1;
                foreach (GridColumn column in reportList.Columns)
                {
                    try
                    {
                        if (column.Name == null || column.Name == string.Empty)
                        {
                            // A column with no FieldName keeps an empty name and is not given a
                            // "Prop_" name either.
                            if (column.FieldName != null)
                                column.Name = column.FieldName.Replace('.', '_');
                        }
                    }
                    catch
                    {
                        column.Name = "Prop_" + index.ToString();
                        index++;
                    }
                }

                // Bad Base64 or a layout the grid rejects is swallowed, so the grid keeps its
                // current layout.
                try
                {
                    reportList.BeginDataUpdate();
                    MemoryStream MS = new MemoryStream(Convert.FromBase64String(gridLayout));
                    MS.Seek(0, SeekOrigin.Begin);
                    reportList.RestoreLayoutFromStream(MS);
                }
                catch
                {
                }
                finally
                {
                    // The finally block balances BeginDataUpdate even when decoding or restoring
                    // throws.
                    reportList.EndDataUpdate();
                }
            }
        }

        /// <summary>
        /// Puts the placeholder back in LayoutRoot and marks it present, so the next AddPanel
        /// removes it. The flag is set even when EmptyPanel is null.
        /// </summary>
        public void AddDefaultEmptyPanel()
        {
            if (EmptyPanel != null)
                LayoutRoot.Add(EmptyPanel);
            HasDefaultEmptyPanel = true;
        }

        /// <summary>
        /// Builds the save-details view from the args. When e.Handled is true afterwards, the grid
        /// layouts of the report widgets are written into their configs, so the save that follows
        /// includes them.
        /// </summary>
        private void _viewModel_RaiseGenericDashboardSaveDetails(object sender, DynamicDashboardSaveDetailsArgs e)
        {
            DynamicDashboardSaveDetailsView view = new DynamicDashboardSaveDetailsView(e);
            if (e.Handled)
            {
                SaveSettings();
            }
        }

        /// <summary>
        /// Asks every widget of the four refreshable kinds to refresh; other widget kinds are
        /// skipped. Each OnRefresh leads back to WidgetRefresh through the subscription made in
        /// AddPanel.
        /// </summary>
        private void RefreshAll()
        {
            foreach (IWidget widget in _viewModel.CurrentDash.Widgets)
            {
                if (widget is ReportWidget)
                {
                    (widget as ReportWidget).OnRefresh(widget, new EventArgs());
                }
                else if (widget is ChartWidget)
                {
                    (widget as ChartWidget).OnRefresh(widget, new EventArgs());
                }
                else if (widget is ReportWithParamWidget)
                {
                    (widget as ReportWithParamWidget).OnRefresh(widget, new EventArgs());
                }
                else if (widget is ChartWithParamWidget)
                {
                    (widget as ChartWithParamWidget).OnRefresh(widget, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Reloads a widget's data according to its type. Plain charts and reports refresh through
        /// queued calls to the dispatcher. Chart and report widgets with parameters first copy
        /// their saved parameter values into the report model and resolve the title, then refresh.
        /// The ReportWithParamWidget check is its own if, separate from the chain above.
        /// </summary>
        private void WidgetRefresh(object sender, EventArgs e)
        {
            if (sender != null)
            {
                //updating chart
                if (sender is ChartWidget)
                {
                    var widget = sender as ChartWidget;
                    DashboardChartView chartView = widget.Content as DashboardChartView;

                    if (chartView.ViewModel != null)
                    {
                        // The refresh is queued to the view's dispatcher, so it runs on the UI
                        // thread after the current handler returns, whichever thread raised
                        // Refresh. The chart is then rebuilt from the widget's current config.
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            (chartView.ViewModel as ChartReportViewModel).Refresh();
                            chartView.chartControl.BuildChart(widget.Configuration as ChartWidgetConfig);
                        }), null);
                    }
                }
                else if (sender is ChartWithParamWidget)
                {
                    var widget = sender as ChartWithParamWidget;
                    DashboardChartView chartView = widget.Content as DashboardChartView;
                    ChartReportViewModel VM = chartView.ViewModel as ChartReportViewModel;
                    ChartWithParamWidgetConfig config = widget.Configuration as ChartWithParamWidgetConfig;
                    // The view keeps the first config it receives; later refreshes leave its
                    // stored reference alone.
                    if (chartView.ChartWithParamWidgetConfig == null)
                    {
                        chartView.ChartWithParamWidgetConfig = config;
                    }

                    var originalValues = config.ParametersValues;

                    // The saved values are converted to each parameter's type before the model
                    // refreshes, so the query uses the user's settings.
                    SetParameterValues(originalValues, VM.Model.ParameterGroups);
                    CheckTitleParam(VM.Model);

                    VM.Model.Refresh();
                }
                //updating report
                else if (sender is ReportWidget)
                {
                    var widget = sender as ReportWidget;
                    DashboardReportView reportView = widget.Content as DashboardReportView;

                    if (reportView != null)
                    {
                        this.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            reportView.ViewModel.Refresh();
                        }), null);
                    }
                }

                if (sender is ReportWithParamWidget)
                {
                    var widget = sender as ReportWithParamWidget;
                    if (widget.Content is DashboardReportView)
                    {
                        DashboardReportView view = widget.Content as DashboardReportView;
                        // This cast assumes the config is a ReportWithParamWidgetConfig, and the
                        // parameter values are read from it.
                        var paramsValues = (widget.Configuration as ReportWithParamWidgetConfig).ParametersValues;
                        if (view.ViewModel != null)
                        {
                            ReportViewModel viewModel = view.ViewModel;
                            SetParameterValues(paramsValues, viewModel.Model.ParameterGroups);
                            CheckTitleParam(viewModel.Model);

                            // When the view model is not refreshing, the full view-model refresh
                            // runs. While it is already refreshing, only the model refreshes, so
                            // the view model's refresh does not start again.
                            if (!viewModel.Refreshing)
                            {
                                viewModel.Refresh();
                            }
                            else
                            {
                                viewModel.Model.Refresh();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the report title from the "Title" parameter, which sits in the group captioned
        /// with the same translated text LoadTitleParameter uses. If the value differs from the
        /// report name it becomes the title; otherwise the title is cleared. For example, with name
        /// "Sales", "Sales" gives a null title and "Q1 Sales" gives "Q1 Sales". Without that group
        /// nothing changes.
        /// </summary>
        private void CheckTitleParam(ReportBase model)
        {
            if (model.ParameterGroups.Any(x => x.Caption == Language.Translate(34644)))
            {
                var titleParam = model.ParameterGroups.FirstOrDefault(x => x.Caption == Language.Translate(34644))
                    .Parameters.FirstOrDefault(x => x.Name == "Title") as ReportParameter<string>;

                // A missing "Title" parameter, or one that is not a string parameter, also clears
                // the title.
                if (titleParam != null && titleParam.Value != model.Name)
                {
                    model.Title = titleParam.Value;
                }
                else
                {
                    model.Title = null;
                }
            }
        }

        /// <summary>
        /// Applies saved values by parameter name to a flat parameter list, converting each value
        /// to the parameter's type with Convert.ChangeType. Failed conversions are logged and that
        /// parameter keeps its value. The list is rebuilt with the same parameters in the same
        /// order. Null values or a null list do nothing.
        /// </summary>
        private void SetParameterValues(Dictionary<string, object> parametersValues, List<DynamicReportParameter> parameters)
        {
            List<DynamicReportParameter> outParameters = new List<DynamicReportParameter>();
            if (parametersValues != null && parameters != null)
            {
                foreach (var parameter in parameters)
                {
                    if (parametersValues.ContainsKey(parameter.Name))
                    {
                        try
                        {
                            parameter.ReportParameter.SetParameterValue(Convert.ChangeType(parametersValues[parameter.Name], parameter.ParameterType), true);
                        }
                        catch (Exception ex)
                        {
                            RalnoRa.Utils.Log.Write(ex);
                        }
                    }

                    outParameters.Add(parameter);
                }

                parameters.Clear();
                parameters.AddRange(outParameters);
            }
        }

        /// <summary>
        /// Applies saved values by name to every parameter in every group; parameters without a
        /// saved entry keep their values. If the value already has the parameter's exact type it is
        /// set as is, Date parameters go through DateTime, and everything else goes through
        /// Convert.ChangeType. For example, a saved long 5 for an int parameter is set as int 5.
        /// Any failure is ignored for that parameter.
        /// </summary>
        private void SetParameterValues(Dictionary<string, object> parametersValues, List<ReportParameterGroup> parameterGroups)
        {
            List<ReportParameterGroup> outParams = new List<ReportParameterGroup>();
            // Null values do nothing. When values are given, parameterGroups must not be null, or
            // the loop throws.
            if (parametersValues != null)
            {
                foreach (var grParam in parameterGroups)
                {
                    foreach (var parameter in grParam.Parameters)
                    {

                        if (parameter.Name != null && parametersValues.ContainsKey(parameter.Name))
                        {
                            try
                            {
                                // Values read back from JSON often lose their exact type, so a
                                // direct set happens only on an exact type match.
                                if (parameter.ParameterType != null && parametersValues[parameter.Name] != null && parametersValues[parameter.Name].GetType().Equals(parameter.ParameterType))
                                {
                                    parameter.SetParameterValue(parametersValues[parameter.Name], true);
                                }
                                else if (parameter.ParameterType == typeof(Date))
                                {
                                    // Date parameters need a Date object: the value is converted
                                    // to DateTime and then wrapped.
                                    var date = (DateTime)Convert.ChangeType(parametersValues[parameter.Name], typeof(DateTime));
                                    parameter.SetParameterValue(new Date(date), true);
                                }
                                else
                                {
                                    // A null saved value, or a null ParameterType, makes
                                    // ChangeType throw; the empty catch then leaves the parameter
                                    // unchanged.
                                    parameter.SetParameterValue(Convert.ChangeType(parametersValues[parameter.Name], parameter.ParameterType), true);
                                }
                            }
                            catch
                            {
                                
                            }
                        }      
                    }

                    outParams.Add(grParam);
                }

                // The groups are put back in their original order. Only the values inside them
                // changed.
                parameterGroups.Clear();
                parameterGroups.AddRange(outParams);
            }
        }

        /// <summary>
        /// Exports the whole dashboard entity as JSON to a file the user picks. The JSON is built
        /// before the dialog opens. Cancel writes nothing; write errors are not caught here.
        /// </summary>
        private void _viewModel_BackupRequest(object sender, EventArgs e)
        {
            string file = JsonConvert.SerializeObject(_viewModel.DynamicDashboard);

            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            dlg.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            // FilterIndex is 1-based, so 2 selects the "All files" entry.
            dlg.FilterIndex = 2;
            dlg.DefaultExt = "txt"; // Default file extension
            dlg.AddExtension = true; // Add extension if not included by user ("Filename" => "Filename.txt")
            dlg.RestoreDirectory = true; // Restore the current directory after ShowDialog is called

            // WaitCursor is disposed when the using block ends, after the dialog and the write.
            using (new WaitCursor())
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    File.WriteAllText(dlg.FileName, file);
                }
            }
        }

        /// <summary>
        /// Imports a dashboard saved by the backup handler. A file that fails to parse is logged
        /// and leaves the current dashboard untouched. A good file replaces the entity and is then
        /// marked new.
        /// </summary>
        private void _viewModel_RestoreRequest(object sender, EventArgs e)
        {
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            dlg.FilterIndex = 2;
            dlg.DefaultExt = "txt"; // Default file extension
            dlg.AddExtension = true; // Add extension if not included by user ("Filename" => "Filename.txt")
            dlg.RestoreDirectory = true; // Restore the current directory after ShowDialog is called

            using (new WaitCursor())
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    DynamicDashboardData dynamicDashData;
                    try
                    {
                        // DynamicDashboardConfigsConverter is passed to the deserializer for the
                        // dashboard's widget configs.
                        dynamicDashData = JsonConvert.DeserializeObject<DynamicDashboardData>(File.ReadAllText(dlg.FileName), new DynamicDashboardConfigsConverter());
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                        return;
                    }

                    // The sequence is fixed: reset the entity, load the imported data, then mark
                    // it new. Marking new last means the imported data does not keep the state of
                    // an existing dashboard.
                    _viewModel.NewEntity();
                    _viewModel.SetDynamicDashboard(dynamicDashData);
                    _viewModel.SetIsNew();
                }
            }
        }

        /// <summary>
        /// Only a LayoutPanel counts as a selected widget. Activating a group or nothing sets
        /// IsPanelSelected to false.
        /// </summary>
        private void AbsoluteRoot_DockItemActivated(object sender, DevExpress.Xpf.Docking.Base.DockItemActivatedEventArgs ea)
        {
            if (ea.Item is LayoutPanel)
            {
                _viewModel.IsPanelSelected = true;
            }
            else
            {
                _viewModel.IsPanelSelected = false;
            }
        }

        private void _viewModel_RaiseClosedWidget(object sender, EventArgs e)
        {
            // When the last widget config is gone, the placeholder returns, so the layout is not
            // left empty.
            if (_viewModel.DynamicDashboard.Config.Configs.Count == 0)
            {
                AddDefaultEmptyPanel();
            }
        }

        /// <summary>
        /// Opens the active panel's config dialog by raising MouseDown on its gear image, which
        /// reaches the same handler as a real click. Panels without a gear image do nothing. Errors
        /// are logged.
        /// </summary>
        private void _viewModel_RaiseSelecteWidgetConfig(object sender, EventArgs e)
        {
            try
            {
                var sa = AbsoluteRoot.ActiveDockItem;
                if (sa != null && sa is LayoutPanel)
                {
                    LayoutPanel LP = sa as LayoutPanel;
                    if (LP.ControlBoxContent != null && LP.ControlBoxContent is Image)
                    {
                        (LP.ControlBoxContent as Image).RaiseEvent(new System.Windows.Input.MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = Mouse.MouseDownEvent, Source = this });
                    }
                }
            }
            catch (Exception Ex)
            {
                Log.Write(Ex);
            }
        }

        /// <summary>
        /// Sets SelectedReport from the widget shown in the active panel, matching its Id string to
        /// the panel name. Report and chart types are read through a DashboardChartView; grid and
        /// report types with parameters through a DashboardReportView; other types clear it. Any
        /// exception clears it too.
        /// </summary>
        private void _viewModel_RaiseSelectetReportUpdate(object sender, EventArgs e)
        {
            try
            {
                var sa = AbsoluteRoot.ActiveDockItem;
                if (sa != null && sa is LayoutPanel)
                {
                    LayoutPanel lp = sa as LayoutPanel;
                    var item = _viewModel.CurrentDash.Widgets.FirstOrDefault(x => x.Id.ToString() == lp.Name);
                    if (item != null && item != null)
                    {
                        if (item.WidgetType == WidgetTypeId.ReportWidget || item.WidgetType == WidgetTypeId.ChartWidget)
                        {
                            DashboardChartView chartView = null;
                            ChartReportViewModel chartVM = null;
                            if (item.Content != null)
                            {
                                chartView = item.Content as DashboardChartView;
                            }
                            // For the report and chart branch, SelectedReport is set only when a
                            // chart view model with a model is found. Otherwise the previous
                            // selection stays.
                            if (chartView != null && chartView.ViewModel != null)
                            {
                                chartVM = chartView.ViewModel as ChartReportViewModel;
                            }

                            if (chartVM != null && chartVM.Model != null)
                            {
                                _viewModel.SelectedReport = chartVM.Model;
                            }
                        }
                        else if (item.WidgetType == WidgetTypeId.GridWidget || item.WidgetType == WidgetTypeId.ReportWithParamWidget)
                        {
                            // This cast assumes these widget types always host a
                            // DashboardReportView; if one does not, the catch clears
                            // SelectedReport.
                            ReportViewModel rVM = (item.Content as DashboardReportView).ViewModel;
                            if (rVM.Model != null)
                            {
                                _viewModel.SelectedReport = rVM.Model;
                            }
                        }
                        else
                        {
                            _viewModel.SelectedReport = null;
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                _viewModel.SelectedReport = null;
                Log.Write(Ex);
            }
        }

        /// <summary>
        /// Raised by the view model to refresh every widget at once.
        /// </summary>
        private void _viewModel_UpdateAllWidgets(object sender, EventArgs e)
        {
            RefreshAll();
        }

        /// <summary>
        /// Builds a report widget's content from stored report data, looked up by the Guid in its
        /// config. A matching report becomes a new DashboardReportView set as widget.Content, and
        /// the report model is placed on the widget. If no report is found, Content stays
        /// unchanged.
        /// </summary>
        private void LoadDynamicReportWidget(Widget item)
        {
            DynamicReportPresenter presenter = new DynamicReportPresenter();
            DynamicReportData dynamicReportData = null;

            if (item.Configuration is ReportWidgetConfig)
            {
                dynamicReportData = presenter.Get((item.Configuration as ReportWidgetConfig).DynamicReportDataGuid.ToString());
            }
            else if (item.Configuration is ReportWithParamWidgetConfig)
            {
                dynamicReportData = presenter.Get((item.Configuration as ReportWithParamWidgetConfig).DynamicReportDataGuid.ToString());
            }
 
            if (dynamicReportData != null)
            {
                DashboardReportView reportView = new DashboardReportView(new ReportViewModel(dynamicReportData), true);
                item.Content = reportView;
                DynamicReport vsr = reportView.ViewModel.Model as DynamicReport;
                (item as ReportWithParamWidget<DynamicReport>).Model = vsr;

                // Parameters are set up only when at least one group holds a non-null parameter.
                // Groups that are empty or hold only nulls count as none, and then all groups are
                // cleared.
                if (vsr.ParameterGroups.Any(group => group.Parameters.Any(param => param != null)))
                {
                    vsr.ParameterGroups.ForEach(group => group.Parameters.ForEach(param => param.ShowOnWidget = true));

                    (item.Configuration as ReportWithParamWidgetConfig).Parameters = vsr.ParameterGroups.Select(x=>x.Parameters).ToList();

                    // Looks up the values saved for this widget Id and this report. Each entry
                    // whose key matches a parameter name sets that parameter.
                    var info = ReportParameterConfigViewModel.UpdateWidgetParametersValues(vsr.ReportGuid, vsr.ParameterGroups, item.Id.ToString());

                    vsr.ParameterGroups.ForEach(group => group.Parameters.ForEach(param =>
                    {
                        if (info.Item1.Configs.ContainsKey(param.Name))
                        {
                            param.SetParameterValue(info.Item1.Configs[param.Name].Value, true);
                        }
                    }));
                }
                else
                {
                    vsr.ParameterGroups.Clear();
                }

                // Adds the title group last, so CheckTitleParam can find it on later refreshes.
                LoadTitleParameter(vsr);
            }
        }

        /// <summary>
        /// Builds a chart widget's content the same way as LoadDynamicReportWidget. Unlike reports,
        /// it restores no saved parameter values here; WidgetRefresh applies them later from the
        /// widget config.
        /// </summary>
        private void LoadDynamicChartWidget(Widget item)
        {
            DynamicChartPresenter presenter = new DynamicChartPresenter();
            DynamicChartData dynamicChartData = null;

            if (item.Configuration is ChartWidgetConfig)
            {
                dynamicChartData = presenter.Get((item.Configuration as ChartWidgetConfig).DynamicChartDataGuid);
            }
            else if (item.Configuration is ChartWithParamWidgetConfig)
            {
                dynamicChartData = presenter.Get((item.Configuration as ChartWithParamWidgetConfig).DynamicChartDataGuid);
            }

            if (dynamicChartData != null)
            {
                DashboardChartView chartView = new DashboardChartView(new ChartReportViewModel(dynamicChartData));
                item.Content = chartView;

                DynamicChart vsr = chartView.ViewModel.BaseModel as DynamicChart;
                (item as ChartWithParamWidget<DynamicChart>).Model = vsr;

                if (vsr.ParameterGroups.Any(group => group.Parameters.Any(param => param != null)))
                {
                    vsr.ParameterGroups.ForEach(group => group.Parameters.ForEach(param => param.ShowOnWidget = true));
                    (item.Configuration as ChartWithParamWidgetConfig).Parameters = vsr.ParameterGroups.Select(x => x.Parameters).ToList();
                }
                else
                {
                    vsr.ParameterGroups.Clear();
                }

                LoadTitleParameter(vsr);
            }
        }

        /// <summary>
        /// Adds a group holding one string parameter named "Title", defaulting to the report name,
        /// unless a group with that translated caption already exists. Repeated calls therefore add
        /// it only once. A null report or null group list does nothing.
        /// </summary>
        private void LoadTitleParameter(ReportBase report)
        {
            if (report == null)
            {
                return;
            }
            if (report.ParameterGroups != null)
            {
                if (!report.ParameterGroups.Any(x => x.Caption == Language.Translate(34644)))
                {
                    List<ReportParameter> Parameters = new List<ReportParameter>()
                    {
                        new ReportParameter<string>()
                        {
                            Caption = Language.Translate(34644),
                            Description = Language.Translate(34644),
                            ShowOnWidget = true,
                            IsVisible = true,
                            Value = report.Name,
                            Name = "Title",
                            IsEnabled = true
                        }
                    };

                    report.ParameterGroups.Add(new ReportParameterGroup()
                    {
                        Caption = Language.Translate(34644),
                        IsVisible = true,
                        Parameters = Parameters
                    });
                }
            }
        }

        /// <summary>
        /// Preview for the active panel only.
        /// </summary>
        private void _viewModel_RaisePrintPreviewSelectedPanel(object sender, EventArgs e)
        {
            PrintPreviewSelectedWidget();
        }

        /// <summary>
        /// Sends a preview request to the active panel's report or chart view. A panel with other
        /// content, or an active item that is not a panel, does nothing. Errors are logged.
        /// </summary>
        private void PrintPreviewSelectedWidget()
        {
            if (AbsoluteRoot.ActiveDockItem is LayoutPanel)
            {
                try
                {
                    LayoutPanel sa = AbsoluteRoot.ActiveDockItem as LayoutPanel;
                    if (sa.Content is DashboardReportView)
                    {
                        DashboardReportView drV = sa.Content as DashboardReportView;
                        if (drV != null)
                        {
                            drV.PrintPreviewRequest();
                        }
                    }
                    else if (sa.Content is DashboardChartView)
                    {
                        DashboardChartView dcV = sa.Content as DashboardChartView;
                        if (dcV != null)
                        {
                            dcV.PrintPreviewRequest();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }

        /// <summary>
        /// Builds one combined preview of all report and chart widgets. One link is made per
        /// widget, and each link's pages are appended to the main link's document when that link
        /// finishes. The window opens when the count of finished links reaches the number of links
        /// made. With no report or chart widgets the window is never shown.
        /// </summary>
        private void _viewModel_RaisePrintPreviewAllPanels(object sender, EventArgs e)
        {
            try
            {
                DocumentPreviewWindow window = new DocumentPreviewWindow() { WindowState = System.Windows.WindowState.Maximized, Title = Language.Translate(37233) };
                List<TemplatedLink> rlinks = new List<TemplatedLink>();
                // The main link holds no content of its own; it only collects the pages of the
                // other links.
                SimpleLink main = new SimpleLink("Dashboard Print Widgets");
                int index = 0;
                // inited_docs counts finished links and index counts links made. Documents are
                // created only after the loop, when index is final. For example, with three
                // widgets index is 3, and the third completion opens the window.
                int inited_docs = 0;

                foreach (var widget in _viewModel.CurrentDash.Widgets)
                {
                    if (widget.Content is DashboardReportView)
                    {
                        //Add Grid
                        PrintableControlLink l1 = new PrintableControlLink((widget.Content as DashboardReportView).ReportList.View);
                        // Copies the finished grid document's pages into the main document. Only
                        // the completion that reaches the final count opens the dialog.
                        l1.CreateDocumentFinished += (o, ea) =>
                        {
                            if (o is PrintableControlLink)
                            {
                                main.PrintingSystem.Document.Pages.AddRange(((o as PrintableControlLink).PrintingSystem).Document.Pages);
                                inited_docs++;
                                if (inited_docs == index)
                                {
                                    if (window != null)
                                    {
                                        window.ShowDialog();
                                    }
                                }
                            }
                        };
                        rlinks.Add(l1);
                        index+=1;
                    }
                    else if (widget.Content is DashboardChartView)
                    {
                        //Add Chart
                        DashboardChartView widgetV = widget.Content as DashboardChartView;

                        // A chart prints as a single landscape detail band rendered with the chart
                        // view's "Data" template. The top margin of 100 leaves space above the
                        // chart, while the other margins are 1.
                        SimpleLink l2 = new SimpleLink();
                        l2.DetailCount = 1;
                        l2.DetailTemplate = (DataTemplate)widgetV.Resources["Data"];
                        l2.Landscape = true;
                        l2.Margins.Left = 1;
                        l2.Margins.Right = 1;
                        l2.Margins.Bottom = 1;
                        l2.Margins.Top = 100;
                        // The chart control is painted through a VisualBrush into a 1000 by 480
                        // rectangle and rendered to a bitmap; the bitmap becomes the detail data
                        // for the template. The chart is stretched to that rectangle whatever its
                        // size on screen.
                        l2.CreateDetail += (se, ar) =>
                        {
                            VisualBrush chartBrush = new VisualBrush(widgetV.chartControl.ChartControl);

                            DrawingVisual drawingVisual = new DrawingVisual();
                            DrawingContext drawingContext = drawingVisual.RenderOpen();

                            drawingContext.DrawRectangle(chartBrush, null, new Rect(0, 0, 1000, 480));
                            drawingContext.Close();

                            // At 96 dpi one pixel equals one WPF unit, so the bitmap matches the
                            // 1000 by 480 rectangle drawn above.
                            RenderTargetBitmap pptx = new RenderTargetBitmap(1000, 480, 96, 96, PixelFormats.Default);
                            pptx.Render(drawingVisual);
                            ar.Data = pptx;
                        };
                        // Chart links report completion the same way as grid links, so both kinds
                        // count toward one shared total.
                        l2.CreateDocumentFinished += (o, ea) =>
                        {
                            if (o is SimpleLink)
                            {
                                main.PrintingSystem.Document.Pages.AddRange(((o as SimpleLink).PrintingSystem).Document.Pages);
                                inited_docs++;
                                if (inited_docs == index)
                                {
                                    if (window != null)
                                    {
                                        window.ShowDialog();
                                    }
                                }
                            }
                        };
                        rlinks.Add(l2);
                        index += 1;
                    }
                }

                foreach (var lnk in rlinks)
                {
                    lnk.CreateDocument(true);
                }

                if (rlinks.Count > 0)
                {
                    // The main link becomes the window's document only after every link has
                    // started creating its document.
                    window.PreviewControl.DocumentSource = main;
                    window.BeginInit();
                }
            }
            catch (Exception Ex)
            {
                Log.Write(Ex);
            }
        }

        /// <summary>
        /// Renders whatever Visual raised the event into a 1000 by 480 bitmap for the detail area,
        /// as the chart CreateDetail handler does. A sender that is not a Visual leaves e.Data
        /// unset.
        /// </summary>
        private void Link_CreateDetail(object sender, CreateAreaEventArgs e)
        {
            Visual vis;
            if (sender is Visual)
            {
                vis = sender as Visual;
            }
            else
                return;

            VisualBrush chartBrush = new VisualBrush(vis);

            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();

            drawingContext.DrawRectangle(chartBrush, null, new Rect(0, 0, 1000, 480));
            drawingContext.Close();

            RenderTargetBitmap pptx = new RenderTargetBitmap(1000, 480, 96, 96, PixelFormats.Default);
            pptx.Render(drawingVisual);

            e.Data = pptx;
        }

        /// <summary>
        /// Reads the values of every chart and report widget. Chart reports are refreshed first;
        /// grid reports are read as they stand.
        /// </summary>
        private void PrintAllWidgets()
        {
            foreach (var widget in _viewModel.CurrentDash.Widgets)
            {
                if (widget.Content is DashboardChartView)
                {
                    ChartReportViewModel chartVM = (widget.Content as DashboardChartView).ViewModel as ChartReportViewModel;
                    ChartReport report = chartVM.Model;
                    report.Refresh();
                    var type = report.ValuesType;
                    var data = Activator.CreateInstance(typeof(List<>).MakeGenericType(type)) as System.Collections.IList;
                    data = report.Values;
                }
                else if (widget.Content is DashboardReportView)
                {
                    ReportViewModel reportModel = (widget.Content as DashboardReportView).ViewModel;
                    ReportBase report = reportModel.Model;

                    var type = report.ValuesType;
                    var data = Activator.CreateInstance(typeof(List<>).MakeGenericType(type)) as System.Collections.IList;
                    data = report.Values;
                }
            }
        }

        /// <summary>
        /// Previews each widget separately through the single-grid QuickPrintRequest, one modal
        /// window after another. Chart data is bound to a new GridControl; report widgets pass
        /// their own grid. No report view model is passed, so the too-wide prompt never appears and
        /// each widget prints as a list.
        /// </summary>
        private void PrintPreviewAllWidgetsOldMethod()
        {
            foreach (var widget in _viewModel.CurrentDash.Widgets)
            {
                if (widget != null && widget != null)
                {
                    // Report and chart widget types take the chart path. Content that is not a
                    // DashboardChartView, or has no values, is skipped.
                    if (widget.WidgetType == WidgetTypeId.ReportWidget || widget.WidgetType == WidgetTypeId.ChartWidget)
                    {
                        DashboardChartView chartView = null;
                        ChartReportViewModel chartVM = null;
                        if (widget.Content != null)
                        {
                            chartView = widget.Content as DashboardChartView;
                        }
                        if (chartView != null && chartView.ViewModel != null && chartView.ViewModel is ChartReportViewModel)
                        {
                            chartVM = chartView.ViewModel as ChartReportViewModel;
                        }
                        if (chartVM != null && chartVM.Model != null && chartVM.Model.Values != null)
                        {
                            var data = new GridControl();
                            data.ItemsSource = chartVM.Model.Values;

                            QuickPrintRequest(this, new EventArgs(), data);
                        }
                    }
                    else if (widget.WidgetType == WidgetTypeId.GridWidget || widget.WidgetType == WidgetTypeId.ReportWithParamWidget)
                    {
                        DashboardReportView reportView = widget.Content as DashboardReportView;
                        // This path assumes the content is a DashboardReportView whose view model
                        // is set.
                        if (reportView.ViewModel.Model != null)
                        {
                            QuickPrintRequest(this, new EventArgs(), reportView.ReportList);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Previews several grids in one modal window. Each grid that has a View gets a link, which
        /// is made the window's document and built at once. Grids without a View are skipped.
        /// </summary>
        private void QuickPrintRequest(object sender, EventArgs eventArgs, List<GridControl> GridList)
        {
            List<TemplatedLink> rlinks = new List<TemplatedLink>();
            DocumentPreviewWindow window = new DocumentPreviewWindow() { WindowState = System.Windows.WindowState.Maximized, Title = Language.Translate(37233) };

            foreach (GridControl grid in GridList)
            {
                if (grid.View != null)
                {
                    PrintableControlLink link = new PrintableControlLink(grid.View);
                    window.PreviewControl.DocumentSource = link;
                    link.CreateDocument(true);
                }
            }

            window.ShowInTaskbar = true;
            window.ShowDialog();
        }

        /// <summary>
        /// Previews one grid as a printed list on A4. If the visible columns are wider than 1200
        /// units and a report view model is given, the user is asked first: No prints the list, Yes
        /// opens the report designer on that model, Cancel does nothing. Without a view model the
        /// list prints at once.
        /// </summary>
        private void QuickPrintRequest(object sender, EventArgs e, GridControl ReportList, ReportViewModel viewModel = null)
        {
            MessageResult result = MessageResult.No;

            bool printAsReport = true;
            double reportPageWidth = 1200;
            double actualTableWidth = 0;

            //set view
            foreach (GridColumn col in ReportList.Columns)
            {
                // Widths are added only while the running total is at most 1200. For example,
                // widths 500, 500 and 300 reach 1300 and printing stays allowed, because the check
                // comes before adding. A fourth visible column would then set printAsReport false.
                if (actualTableWidth <= reportPageWidth)
                {
                    // double.NaN.Equals(x) is true when x is NaN, unlike ==, so columns without a
                    // measured width are skipped, as are hidden columns.
                    if (!double.NaN.Equals(col.ActualDataWidth) && col.Visible)
                    {
                        actualTableWidth += col.ActualDataWidth;
                    }
                }
                else
                {
                    printAsReport = false;
                    break;
                }
            }

            if (!printAsReport && viewModel != null)
            {
                result = MessageDispatcher.Show(Language.Translate(37234), Language.Translate(33641), MessageButton.YesNoCancel, MessageImage.Question);
            }

            //if print list
            if (result == MessageResult.No && ReportList.View != null)
            {
                DocumentPreviewWindow window = new DocumentPreviewWindow() { WindowState = System.Windows.WindowState.Maximized, Title = Language.Translate(37233) };

                PrintableControlLink link = new PrintableControlLink(ReportList.View);
                // The header and footer templates come from this control's resources. Their data
                // depends on where the call came from.
                link.ReportHeaderTemplate = (DataTemplate)Resources["pageHeader"];
                link.PageFooterTemplate = (DataTemplate)Resources["pageFooter"];
                if (viewModel != null)
                {
                    // With a view model, the header shows the dashboard title and the footer gets
                    // the whole dashboard view model. Otherwise the selected report's name fills
                    // the header and the footer shows a translated label with the model name.
                    link.ReportHeaderData = _viewModel.Title;
                    link.PageFooterData = _viewModel;
                }
                else if (_viewModel.SelectedReport != null)
                {
                    link.ReportHeaderData = _viewModel.SelectedReport.Name;
                    link.PageFooterData = Language.Translate(30021) + ": " + _viewModel.Model.Name;
                }
                link.PaperKind = System.Drawing.Printing.PaperKind.A4;
                link.Margins.Left = 50;
                link.Margins.Right = 50;
                link.Margins.Top = 45;
                link.Margins.Bottom = 20;

                window.PreviewControl.DocumentSource = link;
                link.CreateDocument(true);
                window.ShowInTaskbar = true;
                window.ShowDialog();
            }
            //if print document
            else if (result == MessageResult.Yes && viewModel != null)
            {
                //pritning as report
                ViewManagerView viewManager = new ViewManagerView(viewModel, viewModel, viewModel.Model.ValuesType, string.Concat(viewModel.Model.ValuesType.Name + ".InitialView"));
                // Opens the report designer for the report's value type, using the
                // "<TypeName>.InitialView" id.
                viewManager.ShowDialog();
            }
        }

        /// <summary>
        /// Reapplies the stored grid layout of a report widget passed as the sender. Other senders
        /// are ignored.
        /// </summary>
        private void _viewModel_RaiseLayoutGridLayoutUpdate(object sender, EventArgs e)
        {
            if (sender is Widget)
            {
                var widget = sender as Widget;
                if (widget is ReportWidget || widget is ReportWithParamWidget)
                {
                    LoadGridLayout(widget);
                }
            }
        }

        /// <summary>
        /// Edits a chart widget's settings through the shared parameter dialog. A
        /// "ChartWidgetConfig" group with refresh time, legend and values settings is added to the
        /// report, seeded from the config. On OK the results are written back into the same config
        /// object, which is returned. On cancel the config is left alone and null is returned.
        /// </summary>
        private IConfigExtended ChartReportParameterConfigView(ChartWithParamWidget widget)
        {
            ChartWithParamWidgetConfig config = (ChartWithParamWidgetConfig)widget.Configuration;
            ReportBase report = (widget.Content as DashboardChartView).ViewModel.BaseModel as ReportBase;

            var parameterGroupId = "ChartWidgetConfig";
            var timerRefreshParamName = "refreshTimeParam";
            var legentParamName = "showLegendParam";
            var valuesParamName = "showValuesParam";

            // The group stays on the report, so later dialogs reuse the parameters already there
            // instead of seeding them again from the config.
            if (!report.ParameterGroups.Any(x => x.Caption == parameterGroupId))
            {
                ReportParameterGroup paramGroup = new ReportParameterGroup(parameterGroupId);

                paramGroup.Parameters = new List<ReportParameter>();
                paramGroup.Parameters.Add(new ReportParameter<TimeSpan>()
                {
                    Name = timerRefreshParamName,
                    Caption = Language.Translate(33999),
                    Value = TimeSpan.FromMilliseconds(config.RefreshRate),
                    ShowOnWidget = true,
                    ValueWidth = 100
                });

                paramGroup.Parameters.Add(new ReportParameter<bool>()
                {
                    Name = legentParamName,
                    Caption = Language.Translate(34000),
                    Value = config.ShowLegend,
                    ShowOnWidget = true
                });

                paramGroup.Parameters.Add(new ReportParameter<bool>()
                {
                    Name = valuesParamName,
                    Caption = Language.Translate(34001),
                    Value = config.ShowValues,
                    ShowOnWidget = true
                });

                report.ParameterGroups.Add(paramGroup);
            }

            ReportParameterConfigViewModel rpcv = new ReportParameterConfigViewModel(report, widget.Id.ToString());

            Window view = new ReportParameterConfigView(rpcv);
            view.ShowDialog();

            if (view.DialogResult.GetValueOrDefault())
            {
                // A fresh dictionary is built, so parameters no longer shown in the dialog leave
                // no stale values behind.
                config.ParametersValues = new Dictionary<string, object>();
                foreach (var param in rpcv.Parameters)
                {
                    try
                    {
                        // A "Title" left as program-defined clears the report title. The parameter
                        // then continues to the branches below, so a user-set title still reaches
                        // ParametersValues.
                        if (param.Parameter.Name.Equals("Title"))
                        {
                            if (param.DefaultValueType == ParamDefaultValue.ProgramDefined)
                            {
                                report.Title = null;
                                param.Parameter.SetParameterValue(report.Title, true);
                            }
                        }
                        if (param.Parameter.Name.Equals(timerRefreshParamName))
                        {
                            // The edited text is parsed as a TimeSpan and stored back in
                            // milliseconds. For example, "00:01:00" becomes 60000.
                            double seconds = TimeSpan.Parse(param.Parameter.ParamValue).TotalMilliseconds;
                            config.RefreshRate = Convert.ToInt32(seconds);
                        }
                        else if (param.Parameter.Name.Equals(legentParamName))
                        {
                            config.ShowLegend = Convert.ToBoolean(param.Parameter.ParamValue);
                        }
                        else if (param.Parameter.Name.Equals(valuesParamName))
                        {
                            config.ShowValues = Convert.ToBoolean(param.Parameter.ParamValue);
                        }
                        else if (param.Parameter.ShowOnWidget && param.DefaultValueType != ParamDefaultValue.ProgramDefined)
                        {
                            // Only parameters shown on the widget and set by the user are saved,
                            // stored as their ParamValue without conversion. A duplicate name
                            // makes Add throw, and the catch logs it.
                            config.ParametersValues.Add(param.Parameter.Name, param.Parameter.ParamValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }

                return config;
            }

            return null;
        }

        /// <summary>
        /// Edits a report widget's parameters through the same dialog, adding a
        /// "ReportWidgetConfig" group that holds only the refresh time. On OK, values are written
        /// into the config and the config is returned; cancel returns null. Unlike the chart
        /// version, every parameter not left as program-defined is saved, whether or not it is
        /// shown on the widget.
        /// </summary>
        private IConfigExtended ReportParameterConfigView(ReportWithParamWidget widget)
        {
            ReportWithParamWidgetConfig config = (ReportWithParamWidgetConfig)widget.Configuration;
            ReportBase report = (widget.Content as DashboardReportView).ViewModel.BaseModel as ReportBase;

            var parameterGroupId = "ReportWidgetConfig";
            var timerRefreshParamName = "refreshTimeParam";

            // As with charts, the group is created once and then stays on the report.
            if (!report.ParameterGroups.Any(x => x.Caption == parameterGroupId))
            {
                ReportParameterGroup paramGroup = new ReportParameterGroup(parameterGroupId);

                paramGroup.Parameters = new List<ReportParameter>();
                paramGroup.Parameters.Add(new ReportParameter<TimeSpan>()
                {
                    Name = timerRefreshParamName,
                    Caption = Language.Translate(33999),
                    Value = TimeSpan.FromMilliseconds(config.RefreshRate),
                    ShowOnWidget = true,
                    ValueWidth = 100
                });

                report.ParameterGroups.Add(paramGroup);
            }

            ReportParameterConfigViewModel rpcv = new ReportParameterConfigViewModel(report, widget.Id.ToString());

            Window view = new ReportParameterConfigView(rpcv);
            view.ShowDialog();

            if (view.DialogResult.GetValueOrDefault())
            {
                config.ParametersValues = new Dictionary<string, object>();
                foreach (var param in rpcv.Parameters)
                {
                    try
                    {
                        if (param.Parameter.Name.Equals("Title"))
                        {
                            if (param.DefaultValueType == ParamDefaultValue.ProgramDefined)
                            {
                                report.Title = null;
                                param.Parameter.SetParameterValue(report.Title, true);
                            }
                        }
                        if (param.Parameter.Name.Equals(timerRefreshParamName))
                        {
                            double seconds = TimeSpan.Parse(param.Parameter.ParamValue).TotalMilliseconds;
                            // Stored in milliseconds, as in the chart version.
                            config.RefreshRate = Convert.ToInt32(seconds);
                        }
                         else if (param.DefaultValueType != ParamDefaultValue.ProgramDefined)
                        {
                            try
                            {
                                // The first attempt converts the edited value directly to the
                                // parameter type. When that throws, the fallbacks below run.
                                config.ParametersValues.Add(param.Parameter.Name, Convert.ChangeType(param.Parameter.ParamValue, param.Parameter.ParameterType)); 
                            }
                            catch
                            {
                                try
                                {
                                    if (param.Parameter.ParameterType == typeof(Date))
                                    {
                                        // Date parameters are built by passing the edited value to
                                        // a Date constructor.
                                        config.ParametersValues.Add(param.Parameter.Name, (Date)Activator.CreateInstance(typeof(Date), param.Parameter.ParamValue));
                                    }
                                    else
                                    {
                                        // Convert.ChangeType does not handle Nullable<T>, so the
                                        // value is converted to the underlying type. For example,
                                        // "5" for an int? parameter becomes int 5. A parameter
                                        // that still fails is left out of ParametersValues.
                                        Type paramType = Nullable.GetUnderlyingType(param.Parameter.ParameterType);
                                        if (paramType == null)
                                        {
                                            config.ParametersValues.Add(param.Parameter.Name, Convert.ChangeType(param.Parameter.ParamValue, param.Parameter.ParameterType));
                                        }
                                        else
                                        {
                                            config.ParametersValues.Add(param.Parameter.Name, Convert.ChangeType(param.Parameter.ParamValue, paramType));
                                        }
                                    }
                                }
                                catch
                                {
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }

                return config;
            }

            return null;
        }

        /// <summary>
        /// Reloads the saved dock layout with the default All mode.
        /// </summary>
        private void _viewModel_RaiseLoadViewSettings(object sender, EventArgs e)
        {
            this.LoadSettings();
        }

        /// <summary>
        /// Arranges the root items into a near-square grid once there are more than three. The
        /// column count is the rounded square root of the item count, and the rows are the ceiling
        /// of count divided by columns. For example, 5 items give 2 columns and 3 rows of 2, 2 and
        /// 1; 7 items give 3 columns and rows of 3, 3 and 1. Errors are logged.
        /// </summary>
        private void _viewModel_RaiseAutoSortPanels(object sender, EventArgs e)
        {
            try
            {
                // items is the live collection of LayoutRoot, so its Count falls as items move
                // into the row groups.
                var items = LayoutRoot.Items;

                if (items!= null && items.Count>3)
                {
                    int panelsCount = (int)Math.Round(Math.Sqrt(items.Count), 0, MidpointRounding.AwayFromZero);
                    // Integer ceiling division; for 5 items and 2 columns, (5 + 1) / 2 = 3 rows.
                    int rowsCount = (items.Count + panelsCount - 1) / panelsCount;
                    LayoutGroup layoutRoot = new LayoutGroup();
                    // Vertical orientation stacks the horizontal row groups from top to bottom.
                    LayoutRoot.Orientation = Orientation.Vertical;

                    //rows
                    for (int i = 0; i < rowsCount; i++)
                    {
                        //cols
                        LayoutGroup layoutGroup = new LayoutGroup() { Orientation = Orientation.Horizontal };
                        for (int j = 0; j < panelsCount; j++)
                        {
                            if (items.Count > 0)
                            {
                                // The loop always takes items[0], relying on Add to move the item
                                // out of LayoutRoot so the next one shifts to index 0.
                                layoutGroup.Add(items[0]);
                            }
                            else
                            {
                                break;
                            }
                        }

                        // A row with no items is not added, which happens only when every item has
                        // already been placed.
                        if (layoutGroup.Items.Count > 0)
                        {
                            layoutRoot.Add(layoutGroup);
                        }
                    }

                    LayoutRoot.Clear();
                    // The rows were collected in a temporary group and now become the root's
                    // direct children.
                    LayoutRoot.AddRange(layoutRoot.Items.ToArray());
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Close command for a widget panel, holding the view model and the widget it was made for.
        /// CanExecute is always true, so CanExecuteChanged is never raised.
        /// </summary>
        private class ClosePanelCommand : ICommand
        {
            DynamicDashboardConfigViewModel viewModelBase;
            Widget widget;

            public ClosePanelCommand(DynamicDashboardConfigViewModel viewModelBase, Widget widget)
            {
                this.viewModelBase = viewModelBase;
                this.widget = widget;
            }

            public bool CanExecute(object parameter)
            {
                return true;
            }

            public event EventHandler CanExecuteChanged;

            /// <summary>
            /// The parameter must be the LayoutPanel being closed. The panel is marked closed
            /// first, then the view model is told to remove the widget.
            /// </summary>
            public void Execute(object parameter)
            {
                (parameter as LayoutPanel).Closed = true;
                viewModelBase.RemovedPanel(widget);
            }
        }
    }
}
