/*
 * Runs the editor for one dynamic dashboard. It keeps the stored DynamicDashboardData next to a
 * runtime Dashboard that holds the live widgets, builds the ribbon groups (widget gallery, chart
 * themes, configure, print, export), and turns their commands into events that the view handles.
 * SetDynamicDashboard reads the stored JSON config and rebuilds every widget through its factory.
 * NewWidget, RemovedPanel and ChangedChartTheme keep the widget list and Config.Configs in step
 * and set the change flag. SaveEntity gets details from the view, serializes Config back to JSON,
 * saves, then writes permission groups, the user's default-dashboard preference and cleanup for
 * removed widgets. Print layouts belong to a dashboard when their first metadata entry holds the
 * dashboard Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel.Composition;
using RalnoRa.Framework;
using static RalnoRa.Framework.Services;
using RalnoRa.Utils;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Presenter;
using RalnoRa.GC.Widgets;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.Model;
using System.ComponentModel;
using RalnoRa.GC.HtmlEngine;
using System.Collections.ObjectModel;
using System.IO;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Framework.Charts;
using RalnoRa.GC.Reports;

using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Printing;

using RalnoRa.Data;
using RalnoRa.Utils.Printing;
using RalnoRa.GC.Reports.Utils;
using Newtonsoft.Json;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// Entity view model for DynamicDashboardData. The constructor turns off multiple instances and
    /// builds the whole ribbon before any dashboard is loaded. The view does most of the visible
    /// work by handling the events declared below, so a step whose event has no handler usually
    /// does nothing.
    /// </summary>
    public class DynamicDashboardConfigViewModel : EntityViewModel<DynamicDashboardData>
    {
        /// <summary>
        /// Raised by NewPrintLayoutDesign. The handler must fill Name, ProjectType and LayoutType
        /// and set Handled, or no layout is created.
        /// </summary>
        public event EventHandler<NewPrintLayoutEventArgs> NewPrintLayoutRequest;
        
        /// <summary>
        /// Raised by NewEntity and SetDynamicDashboard before any widget is added, so the view can
        /// drop the panels of the previous dashboard.
        /// </summary>
        public event EventHandler<EventArgs> ClearDashboardRequest;
        /// <summary>
        /// Raised by the Backup command. The view does the export itself.
        /// </summary>
        public event EventHandler<EventArgs> BackupRequest;
        /// <summary>
        /// Raised by the Restore command, after which the dashboard is marked as changed.
        /// </summary>
        public event EventHandler<EventArgs> RestoreRequest;

        /// <summary>
        /// The sender is the new widget itself, not this view model. WidgetAddEventArgs.SortedAdd
        /// is set only for "sortedAdd" requests. NewWidget and SetDynamicDashboard do nothing when
        /// this event has no handler.
        /// </summary>
        public event EventHandler<WidgetAddEventArgs> RaiseNewWidget;
        /// <summary>
        /// Raised by SaveEntity unless the action is "Skip_DetailsDialog". The handler edits name,
        /// description, ribbon flag, permissions and the default flag in the args and sets Handled,
        /// or the save stops.
        /// </summary>
        public event EventHandler<DynamicDashboardSaveDetailsArgs> RaiseGenericDashboardSaveDetails;

        /// <summary>
        /// Raised by RemovedPanel after the widget and its config entry are gone.
        /// </summary>
        public event EventHandler<EventArgs> RaiseClosedWidget;
        /// <summary>
        /// Raised by the configure-widget button. CanExecute enables that button only while
        /// IsPanelSelected is true.
        /// </summary>
        public event EventHandler<EventArgs> RaiseSelecteWidgetConfig;
        /// <summary>
        /// Raised during SaveEntity just before Config is serialized, so layout data the view
        /// writes through LayoutSettings ends up in the saved JSON.
        /// </summary>
        public event EventHandler<EventArgsWithHandle> RaiseLayoutSettingsUpdate;
        /// <summary>
        /// Raised at the end of a successful SetDynamicDashboard, after every stored widget has
        /// been sent through RaiseNewWidget.
        /// </summary>
        public event EventHandler<EventArgs> RaiseUpdateAllWidgets;
        /// <summary>
        /// Raised by ChangedChartTheme after the palette has been applied to the
        /// chart-with-parameters widgets.
        /// </summary>
        public event EventHandler<EventArgs> RaiseChangeChartTheme;
        /// <summary>
        /// Raised by PreviewSelectedPanel before RaisePrintPreviewSelectedPanel, so SelectedReport
        /// is up to date when the preview starts.
        /// </summary>
        public event EventHandler<EventArgs> RaiseSelectedReportUpdate;
        public event EventHandler<EventArgs> RaisePrintPreviewAllPanels;
        public event EventHandler<EventArgs> RaisePrintPreviewSelectedPanel;
        /// <summary>
        /// Raised by SetDynamicDashboard after the widgets are rebuilt, so the view can apply the
        /// stored layout to them.
        /// </summary>
        public event EventHandler<EventArgs> RaiseLoadViewSettings;
        /// <summary>
        /// Raised by GenerateDefaultDashboard on the new view model once its seven default widgets
        /// are added.
        /// </summary>
        public event EventHandler<EventArgs> RaiseAutoSortPanels;

        /// <summary>
        /// Does the Save and Delete of the DynamicDashboardData record.
        /// </summary>
        DynamicDashboardPresenter _presenter;
        /// <summary>
        /// The stored record. Its Config holds the widget settings while editing, and its
        /// DashboardConfig holds the JSON text that is saved and loaded.
        /// </summary>
        DynamicDashboardData _dynamicDashboardData;
        /// <summary>
        /// Groups allowed to see the dashboard when PermissionType is 2. SetDynamicDashboard fills
        /// it from the store, the details dialog can replace it, and SaveEntity writes it after a
        /// successful save.
        /// </summary>
        List<UserGroupBE> _savedPermissionGroups;
        /// <summary>
        /// Runtime dashboard with the live widgets. Its Id is the key that print layouts are
        /// matched on, and while it is null RefreshPrintButton leaves the print buttons untouched.
        /// </summary>
        Dashboard _currentDash;
        /// <summary>
        /// Id that NewEntity gave the new runtime dashboard. SaveEntity compares it with
        /// _currentDash.Id to decide which Guid a new record gets.
        /// </summary>
        Guid _newDashId;

        bool _isNew;
        /// <summary>
        /// Set from the view through IsPanelSelected and read by CanExecute for "config_widget".
        /// </summary>
        bool _isPanelSelected;

        /// <summary>
        /// Set by widget add, remove and restore and by SetIsNew. Cleared after a successful load
        /// or save.
        /// </summary>
        bool _hasChanges;
        /// <summary>
        /// Set by UpdateModel from its isEntityModel argument.
        /// </summary>
        bool _isModel;

        MenuGroup _widgetMenuGroup;
        GalleryMenuGroup _widgetGallery;
        MenuGroup _chartWidgetMenuGroup;
        MenuGroup _reportWidgetMenuGroup;
        MenuGroup _otherWidgetMenuGroup;

        MenuGroup _themesMenuGroup;
        GalleryMenuGroup _themesGallery;
        MenuGroup _allthemesMenuGroup;
        /// <summary>
        /// Palette used for new widgets and chosen from the theme gallery. While it still holds
        /// default(PaletteName), SetDynamicDashboard takes the palette of the first stored chart
        /// that has one.
        /// </summary>
        PaletteName _selectedTheme;

        /// <summary>
        /// Built on the first read of EntityListExtraMenu and reused after that.
        /// </summary>
        MenuGroups _entityListExtraMenu;

        ReportBase _selectedReport;
        LayoutPresenter _layoutPresenter;

        /// <summary>
        /// Reads and updates print layouts for the preview and design commands.
        /// </summary>
        LayoutProvider _layoutProvider = new LayoutProvider();

        /// <summary>The print layouts of dashboards.</summary>
        public List<Layout> Layouts { get; private set; }

        /// <summary>
        /// When true, a successful save also closes the view if CanBeClosed allows it.
        /// </summary>
        bool _isMainWindowButtonConfig;

        /// <summary>
        /// Kept as fields so their dropdown items can be rebuilt whenever a dashboard is loaded or
        /// a new layout is saved.
        /// </summary>
        SplitMenuButton _designButton;
        SplitMenuButton _previewButton;

        /// <summary>
        /// Widgets removed since the last save. Their stored widget and report-parameter settings
        /// are deleted only after the next successful save, and then the list is emptied.
        /// </summary>
        List<Widget> _removedWidgets = new List<Widget>();

        /// <summary>
        /// Layouts must be loaded before BuildMenu because RefreshPrintButton walks them.
        /// _currentDash is still null here, so the print dropdowns stay empty until
        /// SetDynamicDashboard or a new layout fills them.
        /// </summary>
        public DynamicDashboardConfigViewModel()
            : base()
        {
            _presenter = new DynamicDashboardPresenter();
            AllowMultipleInstances = false;
            Layouts = _layoutProvider.GetAll(typeof(DashboardData), true, false, false);
            BuildMenu();
        }

        /// <summary>
        /// Drops the handler references of six of the events when the object is finalized. The
        /// other events are not cleared here.
        /// </summary>
        ~DynamicDashboardConfigViewModel()
        {
            ClearDashboardRequest = null;
            BackupRequest = null;
            RestoreRequest = null;
            RaiseNewWidget = null;
            RaiseClosedWidget = null;
            RaiseSelecteWidgetConfig = null;
        }

        /// <summary>
        /// Each group is appended to Menu.Items[0], so the ribbon order is: widget gallery, chart
        /// themes, configure widget, print, export.
        /// </summary>
        void BuildMenu()
        {
            BuildWidgetGallery();
            BuildChartThemesGallery();

            MenuGroup configwidget = new MenuGroup("configwidget", Language.Translate(39253));
            // The button's parameter "config_widget" is the action that CanExecute checks against
            // _isPanelSelected.
            configwidget.Items.Add((CreateMenuButton("config", RalnoRa.Utils.Localization.Language.Translate(314), "config_widget", "16x16/gear.png", "32x32/gear.png", ConfigSelectedWidgetRequest)));
            Menu.Items[0].Items.Add(configwidget);

            MenuGroup printgroup = new MenuGroup("print", Language.Translate(818));
            // The "print all" and "print selected" buttons only raise events, so the view does the
            // printing of panels.
            printgroup.Items.Add((CreateMenuButton("print_all", Language.Translate(14412), new CommandParameter("printAll"), "16x16/print.png", "32x32/print.png", PrintPreviewAllPanels)));
            printgroup.Items.Add((CreateMenuButton("print_selected", Language.Translate(39512), new CommandParameter("printSelected"), "16x16/print_preview.png", "32x32/print_preview.png", PreviewSelectedPanel)));
            // These two split buttons run print layouts rather than the view's own panel printing.
            // Their dropdowns list the layouts linked to the current dashboard.
            _previewButton = CreateLayoutPrintMenu("DashboardPrint", Language.Translate(41923));
            _designButton = CreateLayoutDesignMenu("DashboardLayoutDesign", Language.Translate(41924));
            printgroup.Items.Add(_previewButton);
            printgroup.Items.Add(_designButton);
            Menu.Items[0].Items.Add(printgroup);

            MenuGroup exportgroup = new MenuGroup("export", Language.Translate(34700));
            // The "backup" and "restore" actions are also CanExecute cases. Backup needs at least
            // one widget, and restore is always allowed.
            exportgroup.Items.Add(CreateMenuButton("backup", Language.Translate(30313), "backup", "16x16/archive-export.png", "32x32/archive-export.png", Backup));
            exportgroup.Items.Add(CreateMenuButton("restore", Language.Translate(30325), "restore", "16x16/archive-import.png", "32x32/archive-import.png", Restore));
            Menu.Items[0].Items.Add(exportgroup);

        }

        /// <summary>
        /// The main button's key runs NewPrintLayoutDesign, and the registered "DesignLayout"
        /// command runs EditDefaultLayoutDesign. Both are enabled by CanPrintLayoutDesign. Each
        /// dropdown item opens one existing layout in the designer, and the last item creates a new
        /// layout.
        /// </summary>
        private SplitMenuButton CreateLayoutDesignMenu(string key, string caption)
        {
            var btnRetorno = new SplitMenuButton(key, caption);

            btnRetorno.HaveMainButton = true;

            btnRetorno.CommandID = key;
            btnRetorno.SmallIcon = Resources.ResourceManager.GetImage("16x16/report-design.png");
            btnRetorno.Icon = Resources.ResourceManager.GetImage("32x32/report-design.png");
            // The "PrintGroup" category in the parameter is the same category the "new layout"
            // dropdown item uses.
            btnRetorno.CommandParameter = new CommandParameter(key, "PrintGroup");

            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key,
                    NewPrintLayoutDesign, CanPrintLayoutDesign));
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>("DesignLayout",
                    EditDefaultLayoutDesign, CanPrintLayoutDesign));
            // AddNew is true here, so a "new layout" item is appended after the layouts of this
            // dashboard.
            RefreshPrintButton(btnRetorno, "DesignLayout", EditLayoutDesign, true);
            return btnRetorno;
        }

        /// <summary>
        /// Builds the preview split button. Its main key and the "DesignLayout" command are
        /// registered to the same handlers as the design button, and only its dropdown items
        /// differ: each one previews a layout.
        /// </summary>
        private SplitMenuButton CreateLayoutPrintMenu(string key, string caption)
        {
            var btnRetorno = new SplitMenuButton(key, caption);

            btnRetorno.HaveMainButton = true;

            btnRetorno.CommandID = key;
            btnRetorno.SmallIcon = Resources.ResourceManager.GetImage("16x16/print.png");
            btnRetorno.Icon = Resources.ResourceManager.GetImage("32x32/print.png");
            btnRetorno.CommandParameter = new CommandParameter(key, "PrintGroup");

            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>(key,
                    NewPrintLayoutDesign, CanPrintLayoutDesign));
            CommandBroker.RegisterViewCommand(ViewId, new DelegateCommand<CommandParameter>("DesignLayout",
                    EditDefaultLayoutDesign, CanPrintLayoutDesign));
            // AddNew is false, so the preview dropdown lists only existing layouts.
            RefreshPrintButton(btnRetorno, "PreviewLayout", PreviewLayout, false);
            return btnRetorno;
        }

        /// <summary>
        /// Rebuilds a split button's dropdown from Layouts. A layout is listed only when it is not
        /// Internal and its first MetaData entry's Name equals the current dashboard Id as a
        /// string. Items are keyed KeyPrefix plus a running count, for example "PreviewLayout0" and
        /// "PreviewLayout1". Each item's parameter is the layout Guid string, which the action
        /// turns back into a Guid.
        /// </summary>
        private void RefreshPrintButton(SplitMenuButton button, String KeyPrefix, Action<CommandParameter> action, bool AddNew)
        {
            if (_currentDash == null)
            {
                return;
            }

            
            int count = 0;
            
            // A new list replaces the old one, so layouts of a previously loaded dashboard do not
            // remain.
            button.Items = new List<MenuItem>();
            foreach (Layout layout in Layouts)
            {
                // MetaData must hold at least one entry, because only entry 0 is compared.
                if (!layout.Internal && layout.MetaData != null && layout.MetaData.Count > 0 )
                {
                    if (layout.MetaData[0].Name.Equals(_currentDash.Id.ToString()))
                    {
                        button.Items.Add(CreateMenuButton(KeyPrefix + count.ToString(), layout.Name, layout.Guid.ToString(), "", "", action));
                        ++count;
                    }
                        
                }
            }

            // The separator is added only when at least one layout was listed, so a dashboard with
            // no layouts shows just the "new layout" item.
            if (AddNew)
            {
                if (button.Items.Count > 0)
                {
                    button.Items.Add(new MenuSeparator());
                }
                button.Items.Add(CreateMenuButton("newLayout", "<" + Language.Translate(30356) + ">", new CommandParameter("newLayout", "PrintGroup"), "", "", NewPrintLayoutDesign));
            }
        }

        /// <summary>
        /// Checks run in a fixed order. An expired SolroMex protection shows a message,
        /// consultation mode returns silently, and a missing "Dashboard.layoutDesign" permission
        /// shows an error. After that, the view is asked for the new layout's details through
        /// NewPrintLayoutRequest.
        /// </summary>
        private void NewPrintLayoutDesign(CommandParameter param)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage(null));
                return;
            }

            if (GlobalVars.ConsultationMode)
                return;

            if (SystemSettings.CurrentUser.CheckActionPermission("Dashboard.layoutDesign"))
            {
                if (NewPrintLayoutRequest != null)
                {
                    // The layout object is created before the event but filled only when the
                    // handler sets Handled.
                    Layout layout = new Layout();
                    NewPrintLayoutEventArgs args = new NewPrintLayoutEventArgs();

                    NewPrintLayoutRequest(this, args);

                    if (args.Handled)
                    {
                        layout.Name = args.Name;
                        layout.ContentType = args.ProjectType;
                        layout.Guid = Guid.NewGuid();
                        layout.EntityType = typeof(DashboardData);
                        // New layouts are stored under the reports layout path of this view
                        // model's model type.
                        layout.Path = this.ModelType.GetReportsLayoutPath(true);
                        layout.LayoutType = args.LayoutType;

                        // A snapshot of the current widgets is built before the designer opens,
                        // and its report widgets later supply the extra metadata entries.
                        DashboardData dashboardData = this._currentDash.GenerateDashboardData();
                        bool VisualDesignerUpdated = false;

                        // Only ListAndLabel layouts open the designer. For any other type
                        // VisualDesignerUpdated stays false, so nothing is saved.
                        if (layout.LayoutType == LayoutTypes.ListAndLabel)
                        {
                            try
                            {
                                VisualDesignerUpdated = PrintEngine.Design(layout, dashboardData);
                            }
                            catch (Exception exc)
                            {
                                VisualDesignerUpdated = false;
                                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(41894), Language.Translate(41925) + "\n" + exc.Message);
                            }
                        }

                        // The layout is saved only when the designer reports an update. A designer
                        // error also leaves the flag false.
                        if (VisualDesignerUpdated)
                        {
                            layout.CreationUser = SystemSettings.CurrentUser;
                            layout.CreationDate = DateTime.Now;
                            layout.LastChange = DateTime.Now;

                            // The dashboard Id must be entry 0, because RefreshPrintButton matches
                            // layouts only on MetaData[0].
                            layout.MetaData = new List<LayoutMetaData>
                            {
                                new LayoutMetaData{Name = _currentDash.Id.ToString(), ContentType = _currentDash.GetType()}
                            };

                            // One more entry per report widget, named by its ReportGuid. For
                            // example, a dashboard with two report widgets ends up with three
                            // entries.
                            layout.MetaData.AddRange(dashboardData.ReportWidgets.Select(x => new LayoutMetaData { Name = x.ReportGuid.ToString(), ContentType = x.GetType() }).ToList());

                            // Saved with the second argument true through a new LayoutPresenter,
                            // not through _layoutProvider.
                            new LayoutPresenter().Save(layout, true);
                            // Both dropdowns are rebuilt and the print group is pushed to the main
                            // window so the ribbon shows the change.
                            RefreshPrintButton(_previewButton, "PreviewLayout", PreviewLayout, false);
                            RefreshPrintButton(_designButton, "DesignLayout", EditLayoutDesign, true);
                            MainWindowViewModel.OnMenuChanged(this, "print", this.Menu.Items[0].FindGroup("print"),ViewId);
                        }
                    }
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33103), Language.Translate(33112));
            }

        }

        /// <summary>
        /// Opens an existing layout chosen from the design dropdown. param.Action holds the layout
        /// Guid string set by RefreshPrintButton. The same protection, consultation and permission
        /// checks as NewPrintLayoutDesign apply.
        /// </summary>
        private void EditLayoutDesign(CommandParameter param)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage(null));
                return;
            }

            if (GlobalVars.ConsultationMode)
                return;

            if (SystemSettings.CurrentUser.CheckActionPermission("Dashboard.layoutDesign"))
            {
                Layout layout = _layoutProvider.Select(new Guid(param.Action));
                // Layouts stored without an entity type are treated as DashboardData layouts.
                if (layout.EntityType == null)
                    layout.EntityType = typeof(DashboardData);

                bool VisualDesignerUpdated = false;
                // Only ListAndLabel layouts open in the designer. A true result updates LastChange
                // and saves the layout through _layoutProvider.
                if (layout.LayoutType == LayoutTypes.ListAndLabel)
                    VisualDesignerUpdated = PrintEngine.Design(layout, _currentDash.GenerateDashboardData());

                if (VisualDesignerUpdated)
                {
                    layout.LastChange = DateTime.Now;
                    _layoutProvider.Update(layout);
                }

            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33103), Language.Translate(33112));
            }

        }

        /// <summary>
        /// Previews the layout whose Guid string is in param.Action, filled with a fresh snapshot
        /// of the current dashboard. It needs the "Dashboard.layoutPrint" permission. No protection
        /// or consultation check is made here, and print errors are shown as a message.
        /// </summary>
        private void PreviewLayout(CommandParameter param)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission("Dashboard.layoutPrint"))
            {
                Layout layout = _layoutProvider.Select(new Guid(param.Action));
                if (layout.EntityType == null)
                    layout.EntityType = typeof(DashboardData);

                try
                {
                    PrintEngine.Print<DashboardData>(_currentDash.GenerateDashboardData(), layout, new PrintingSetting {PrintMode = PrintingMode.Preview});
                }
                catch (Exception exc)
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(30393), exc.Message);
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33103), Language.Translate(33113));
            }
        }
        /// <summary>
        /// Runs for the registered "DesignLayout" command. It opens the first default layout whose
        /// Path equals the listings layout path of the model type. An empty Layouts list and no
        /// matching default both show the same error.
        /// </summary>
        private void EditDefaultLayoutDesign(CommandParameter param)
        {
            if (SolroMex.IsActiveProtectionExpired)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32290), SolroMex.GetActiveProtectionRestrictionMessage(null));
                return;
            }

            if (GlobalVars.ConsultationMode)
                return;

            if (SystemSettings.CurrentUser.CheckActionPermission("Dashboard.layoutDesign"))
            {
                if (Layouts.Count > 0)
                {
                    Layout layout = Layouts.FirstOrDefault(x => x.IsDefault && x.Path == this.ModelType.GetListingsLayoutPath(false));
                    if (layout == null)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33114), Language.Translate(33115));
                        return;
                    }
                    if (layout.EntityType == null)
                        layout.EntityType = typeof(DashboardData);
                    // Unlike EditLayoutDesign, this opens the designer whatever the layout's
                    // LayoutType is.
                    if (PrintEngine.Design(layout, _currentDash.GenerateDashboardData()))
                    {
                        layout.LastChange = DateTime.Now;
                        _layoutProvider.Update(layout);
                    }
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33114), Language.Translate(33115));
                    return;
                }
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(33103), Language.Translate(33112));
            }

        }

        /// <summary>
        /// Enables the layout design commands. It checks only consultation mode and the permission,
        /// so the SolroMex protection check happens when the command runs.
        /// </summary>
        private bool CanPrintLayoutDesign(CommandParameter arg)
        {
            return !GlobalVars.ConsultationMode && SystemSettings.CurrentUser.CheckActionPermission("Dashboard.layoutDesign");
        }

        /// <summary>
        /// Builds one theme button per PaletteName value, three to a row. The enum name is the key,
        /// the caption and the command parameter, and ChangedChartTheme parses that name back into
        /// the enum.
        /// </summary>
        void BuildChartThemesGallery()
        {
            _themesMenuGroup = new MenuGroup("ChartThemesMenuGroup", Language.Translate(39254));
            _themesGallery = new GalleryMenuGroup("");

            _themesGallery.Key = "GaleryThemes";
            _themesGallery.Caption = Language.Translate(39254);
            _themesGallery.ColCount = 3;

            _allthemesMenuGroup = new MenuGroup("chartThemes", Language.Translate(32952));


            // Enum.GetValues gives the values in numeric order, so the buttons follow the enum
            // order.
            List<String> enumNames =
                Enum.GetValues(typeof(PaletteName))
                    .Cast<PaletteName>()
                    .Select(v => v.ToString())
                    .ToList();

            foreach (string enumName in enumNames)
            {

                MenuButton btnTheme = CreateMenuButton(enumName, enumName, new CommandParameter(enumName), "", "", ChangedChartTheme);
                _allthemesMenuGroup.Items.Add(btnTheme);
            }
            _themesGallery.Items.Add(_allthemesMenuGroup);
            _themesMenuGroup.Items.Add(_themesGallery);
            Menu.Items[0].Items.Add(_themesMenuGroup);
        }

        /// <summary>
        /// Builds the widget gallery from every registered widget factory and puts it in five
        /// columns under three groups: charts, reports and others. A factory is skipped when it
        /// cannot be resolved or the user lacks the "Widget_" plus WidgetKeyId permission.
        /// </summary>
        void BuildWidgetGallery()
        {
            _widgetMenuGroup = new MenuGroup("WidgetMenuGroup", Language.Translate(39255));


            _widgetGallery = new GalleryMenuGroup("");


            _widgetGallery.AllowItemSelection = false;
            _widgetGallery.Key = "GaleryWidgets";
            _widgetGallery.Caption = Language.Translate(39255);
            _widgetGallery.ColCount = 5;

            _chartWidgetMenuGroup = new MenuGroup("chartWidgets", Language.Translate(32953));
            _reportWidgetMenuGroup = new MenuGroup("reportWidgets", Language.Translate(32954));
            _otherWidgetMenuGroup = new MenuGroup("otherWidgets", Language.Translate(32955));

            foreach (string widgetServiceKey in AvailableWidgetsKeys)
            {

                IWidgetFactory service = WidgetService.GetService(widgetServiceKey);
                if (service != null && SystemSettings.CurrentUser.CheckActionPermission("Widget_" + service.WidgetKeyId))
                {

                    // The type comparison is exact, so only a DisplayNameLocalized attribute
                    // itself is found, not a subclass of it.
                    DisplayNameLocalized displayName = (DisplayNameLocalized)service.GetType().GetCustomAttributes(true).FirstOrDefault(x => x.GetType() == typeof(DisplayNameLocalized));
                    // The WidgetKeyId start value is always replaced: by the attribute's
                    // DisplayName when the attribute exists, otherwise by service.Title.
                    string title = service.WidgetKeyId;
                    if (displayName != null)
                    {
                        title = displayName.DisplayName;
                    }
                    else
                        title = service.Title;

                    // Icon used when the factory gives no Uri thumbnail.
                    Uri uriResult = new Uri("32x32/listTask.png", UriKind.Relative);

                    if ((service.Thumbnail != null) && (service.Thumbnail is Uri))
                        uriResult = service.Thumbnail as Uri;

                    // The command parameter is the service key, not WidgetKeyId, because NewWidget
                    // resolves the factory by that key.
                    MenuButton widgetButton = CreateMenuButton(  service.WidgetKeyId,
                                                                          title,
                                                                         new CommandParameter(widgetServiceKey),
                                                                          uriResult.OriginalString,
                                                                          uriResult.OriginalString, NewWidget);

                    // Chart and ChartWithParams go to the chart group, Report and ReportWithParams
                    // to the report group, and every other type to the other group.
                    if (service.WidgetType == WidgetTypeId.Chart || service.WidgetType == WidgetTypeId.ChartWithParams)
                        _chartWidgetMenuGroup.Items.Add(widgetButton);
                    else if (service.WidgetType == WidgetTypeId.Report || service.WidgetType == WidgetTypeId.ReportWithParams)
                        _reportWidgetMenuGroup.Items.Add(widgetButton);
                    else
                        _otherWidgetMenuGroup.Items.Add(widgetButton);

                }
            }


            _widgetGallery.Items.Add(_chartWidgetMenuGroup);
            _widgetGallery.Items.Add(_reportWidgetMenuGroup);
            _widgetGallery.Items.Add(_otherWidgetMenuGroup);
            // Item selection is off and no item is selected, so a gallery click only runs the
            // button's command.
            _widgetGallery.SelectedItem = null;

            _widgetMenuGroup.Items.Add(_widgetGallery);

            Menu.Items[0].Items.Add(_widgetMenuGroup);

        }

        /// <summary>
        /// Adds two groups to the entity list's ribbon: run the selected dashboard (InsertOrder 1)
        /// and build the default dashboard (InsertOrder 2).
        /// </summary>
        public override MenuGroups EntityListExtraMenu
        {
            get
            {
                if (_entityListExtraMenu == null)
                {
                    _entityListExtraMenu = new MenuGroups();

                    var executeGroup = new MenuGroup("ExecuteGroup", Language.Translate(30362));
                    executeGroup.InsertOrder = 1;

                    MenuButton executebtn = CreateMenuButton("executeButton", Language.Translate(30368), "execute", "16x16/execute.png", "32x32/execute.png", ExecuteDynamicDash);
                    executeGroup.Items.Add(executebtn);
                    _entityListExtraMenu.Items.Add(executeGroup);

                    var defaultDash = new MenuGroup("DefaultGroup", Language.Translate(36444));
                    defaultDash.InsertOrder = 2;
                    MenuButton GenerateDash = CreateMenuButton("defaultDashboard", Language.Translate(36444), "defaultDashboard", "16x16/slide-gear.png", "32x32/slide-gear.png", GenerateDefaultDashboard);
                    defaultDash.Items.Add(GenerateDash);
                    _entityListExtraMenu.Items.Add(defaultDash);
                }
                return _entityListExtraMenu;
            }
        }

        /// <summary>
        /// Save flow: assign the Guid if new, work out the default and current-panel flags, run the
        /// details dialog unless skipped, check that there are widgets, validate, let the view
        /// write layout settings, serialize Config, save, then apply permissions, preferences and
        /// widget cleanup. The "Skip_DetailsDialog" action also suppresses the success message and
        /// keeps the default preference from being cleared.
        /// </summary>
        public override void SaveEntity(CommandParameter param)
        {
            var defaultDashboard = false;
            var isRestoringOriginalDashboard = false;
            var skipInfoWindow = param.Action.Equals("Skip_DetailsDialog");
            // A new dashboard gets its Guid here, before the default comparison and the save: the
            // Id NewEntity gave it, or a fresh one when another dashboard was loaded into it. Once
            // a save succeeds, _isNew is cleared and the Guid stays fixed.
            if (_isNew)
                _dynamicDashboardData.Guid = (_currentDash != null && _currentDash.Id == _newDashId) ? _currentDash.Id.ToString() : Guid.NewGuid().ToString();

            // Compares the string form of the user's default dashboard Guid with the record's Guid
            // string, so the dialog opens with the default box already reflecting the current
            // preference.
            defaultDashboard = SystemSettings.CurrentUser.Preferences.DefaultDynamicDashboard.ToString().Equals(
                    _dynamicDashboardData.Guid);
            
            // True when the global config's DashboardPanel names this dashboard. After a
            // successful save that triggers a panel refresh in the main window.
            isRestoringOriginalDashboard = GlobalVars.GlobalXConfigBE.OtherConfigurations.DashboardPanel == _dynamicDashboardData.Guid;
            
            if (!skipInfoWindow)
            {
                // The dialog args start from the record, the computed default flag and any
                // permission groups already loaded.
                var dashboardPanelInfoArgs = new DynamicDashboardSaveDetailsArgs(_dynamicDashboardData, defaultDashboard);
                if (_savedPermissionGroups != null && _savedPermissionGroups.Count > 0)
                {
                    if (dashboardPanelInfoArgs.PermissionGroups == null)
                        dashboardPanelInfoArgs.PermissionGroups = new List<UserGroupBE>();
                    dashboardPanelInfoArgs.PermissionGroups.AddRange(_savedPermissionGroups);
                }
                if (this.RaiseGenericDashboardSaveDetails != null)
                {
                    this.RaiseGenericDashboardSaveDetails(this, dashboardPanelInfoArgs);
                }
                // If Handled is false after the event, for example because no handler is attached,
                // the method returns before validation and nothing is saved.
                if (dashboardPanelInfoArgs.Handled)
                {
                    this._dynamicDashboardData.AddToRibbon = dashboardPanelInfoArgs.AddToRibbon;
                    this._dynamicDashboardData.Description = dashboardPanelInfoArgs.Description;
                    this._dynamicDashboardData.Name = dashboardPanelInfoArgs.Name;
                    this._dynamicDashboardData.PermissionType = dashboardPanelInfoArgs.PermissionType;
                    // PermissionType 1 makes the current user the owner. Type 2 clears UserId and
                    // takes the groups chosen in the dialog. Any other value, such as the 0 set by
                    // GenerateDefaultDashboard, leaves UserId unchanged.
                    if (dashboardPanelInfoArgs.PermissionType == 1)
                        this._dynamicDashboardData.UserId = SystemSettings.CurrentUser.Id;
                    else if (dashboardPanelInfoArgs.PermissionType == 2)
                    {
                        _dynamicDashboardData.UserId = 0;
                        _savedPermissionGroups = dashboardPanelInfoArgs.PermissionGroups;
                    }
                    defaultDashboard = dashboardPanelInfoArgs.DefaultDynamicDashboard;
                }
                else
                    return;
            }
            // Runs after the dialog, so a dashboard with no widgets is rejected only after its
            // details have been entered, with an error message.
            if (!CanSaveDashboard())
                return;
            // Validation runs here, but its result is checked only after the view has written
            // layout settings and Config has been serialized.
            FunctionResponse response = this.Validate(param);

            var layoutSettingsArgs = new EventArgsWithHandle();
            if (this.RaiseLayoutSettingsUpdate != null)
                this.RaiseLayoutSettingsUpdate(this, layoutSettingsArgs);


            //compacta configurações do dashboard
            _dynamicDashboardData.DashboardConfig = JsonConvert.SerializeObject(_dynamicDashboardData.Config);
            // _isNew is passed to the presenter, so a dashboard restarted with SetIsNew is saved
            // under its new Guid.
            if (response.Success && _presenter.Save(_dynamicDashboardData, _isNew))
            {

                OnResponseSuccess();
                // For type 2 all group rows are deleted and then written again. If no group was
                // chosen, the user's own group is added. For example, groups 3 and 7 give one
                // Delete and then Save calls for 3 and 7. Other permission types only delete the
                // rows.
                if (_dynamicDashboardData.PermissionType == 2)
                {
                    AssetsGroupsPermissionsProvider.Delete(_dynamicDashboardData.Guid);
                    if (_savedPermissionGroups == null)
                        _savedPermissionGroups = new List<UserGroupBE>();
                    if (_savedPermissionGroups.Count == 0)
                        _savedPermissionGroups.Add(new UserGroupBE { Id = SystemSettings.CurrentUser.GroupId });
                    for (int i = 0; i < _savedPermissionGroups.Count; i++)
                    {
                        AssetsGroupsPermissionsProvider.Save(_dynamicDashboardData.Guid, _savedPermissionGroups[i].Id);
                    }
                }
                else
                    AssetsGroupsPermissionsProvider.Delete(_dynamicDashboardData.Guid);
                // When this dashboard is chosen as default, the user preference is pointed at its
                // Guid with the User option, saved, and the main window panels are rebuilt. Any
                // failure is only logged.
                if (defaultDashboard)
                {
                    try
                    {
                        
                        SystemSettings.CurrentUser.Preferences.DefaultDynamicDashboard = Guid.Parse(_dynamicDashboardData.Guid);
                        SystemSettings.CurrentUser.Preferences.DashboardOption = RalnoRa.Utils.DashboardOption.User;
                        ConfigHelper.Save(SystemSettings.CurrentUser.Preferences, SecondaryIdMode.User);
                        MainWindowViewModel.SetViewContainerPanelsRequest(this, new EventArgs());
                    }
                    catch (Exception ex)
                    {
                        RalnoRa.Utils.Log.Write(ex);
                    }
                }
                else if (SystemSettings.CurrentUser.Preferences.DefaultDynamicDashboard.ToString().Equals(_dynamicDashboardData.Guid))
                {
                    // Reached when the dialog unticked default on the current default dashboard.
                    // The preference goes back to Guid.Empty and the System option. With the
                    // dialog skipped, the preference is kept.
                    if (!skipInfoWindow)
                    {
                        SystemSettings.CurrentUser.Preferences.DefaultDynamicDashboard = Guid.Empty;
                        SystemSettings.CurrentUser.Preferences.DashboardOption = RalnoRa.Utils.DashboardOption.System;
                        ConfigHelper.Save(SystemSettings.CurrentUser.Preferences, SecondaryIdMode.User);
                        MainWindowViewModel.SetViewContainerPanelsRequest(this, new EventArgs());
                    }
                }

                //Remove configurações de todos widgets e parametros removidos
                foreach (Widget itemWidget in _removedWidgets)
                {
                    // The stored settings of removed widgets are deleted only now that the save
                    // has succeeded.
                    RemoveWidgetData(itemWidget);
                }
                _removedWidgets.Clear();

                //Indica que o usuario logado também tem o mesmo dashboard ativo
                if (isRestoringOriginalDashboard)
                    MainWindowViewModel.SetViewContainerPanelsRequest(this, new EventArgs());

                // Shown only when the details dialog was used.
                if (!skipInfoWindow)
                    MessageDispatcher.ViewMessage("Dashboard", Language.Translate(34694));
                // Cleared only after a successful save, so a failed save keeps the Guid and the
                // new state for the next try.
                _isNew = false;
                _hasChanges = false;
                RaiseRefreshData();
                this.OnEntitySaved(_dynamicDashboardData);
                MainWindowViewModel.OnMenuChanged(this, "DynamicDashboard");
                // A view opened from the main window's button closes itself after saving.
                if (IsMainWindowButtonConfig && this.CanBeClosed)
                    this.CloseView(new CommandParameter("close"));
            }
            else
            {
                this.OnResponseUnsuccess(response);
            }

            

        }

        /// <summary>
        /// Starts an empty dashboard with a fresh Dashboard Id. The stored Guid of the data is
        /// assigned only at first save, where it takes this Dashboard Id so print layouts keyed
        /// by it stay linked.
        /// </summary>
        public override void NewEntity(CommandParameter param = null)
        {
            // The record and the runtime dashboard are replaced together, so later steps never see
            // a mix of the old and new dashboard.
            this.DynamicDashboard = new DynamicDashboardData();
            this.CurrentDash = new Dashboard();
            // The same Id is kept in _newDashId so that SaveEntity can tell this dashboard apart
            // from one loaded later into the same view.
            CurrentDash.Id = _newDashId = Guid.NewGuid();
            this.IsNew = true;
            this.RaisePropertyChanged("IsNew");

            // Lets the view clear the panels of the previous dashboard.
            if (this.ClearDashboardRequest != null)
                this.ClearDashboardRequest(this, new EventArgs());

        }

        /// <summary>
        /// Loads a stored dashboard into the view. Apart from resetting _isNew, it does nothing
        /// unless a RaiseNewWidget handler is attached and the argument is non-null. The record's
        /// Guid must parse as a Guid, because it becomes the runtime dashboard Id that print
        /// layouts are matched on.
        /// </summary>
        public void SetDynamicDashboard(DynamicDashboardData dynamicDash)
        {
            _isNew = false;
            if (RaiseNewWidget != null && dynamicDash != null)
            {
                if (this.ClearDashboardRequest != null)
                    this.ClearDashboardRequest(this, new EventArgs());

                this.DynamicDashboard = dynamicDash;

                this._currentDash = new Dashboard();
                _currentDash.Id = Guid.Parse(DynamicDashboard.Guid);
                _currentDash.Name = DynamicDashboard.Name;
                // Print dropdowns are rebuilt here because only now is _currentDash set, so
                // layouts of this dashboard can be matched.
                RefreshPrintButton(_previewButton, "PreviewLayout", PreviewLayout, false);
                RefreshPrintButton(_designButton, "DesignLayout", EditLayoutDesign, true);
                MainWindowViewModel.OnMenuChanged(this, "print", this.Menu.Items[0].FindGroup("print"),ViewId);

                if (dynamicDash.PermissionType == 2)
                {
                    // _dynamicDashboardData is the same record as dynamicDash at this point,
                    // because DynamicDashboard was assigned above.
                    this._savedPermissionGroups = RalnoRa.Data.AssetsGroupsPermissionsProvider.GetGroups(this._dynamicDashboardData.Guid);
                }

                //descompacta configurações do dashboard
                try
                {
                    // The custom converter rebuilds Config from the JSON text. On a parse error
                    // the exception is logged and Config keeps whatever value the record already
                    // had.
                    DynamicDashboard.Config = JsonConvert.DeserializeObject<DynamicDashboardConfig>(DynamicDashboard.DashboardConfig, new DynamicDashboardConfigsConverter());
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }

                // With no Config there are no widgets to rebuild. The method then returns without
                // raising RaiseUpdateAllWidgets or clearing _hasChanges.
                if (DynamicDashboard.Config == null)
                    return;

                // Each entry maps a widget Id to a pair of the widget factory's service key and
                // its stored configuration.
                foreach (Guid key in DynamicDashboard.Config.Configs.Keys)
                {
                    string serviceKey = DynamicDashboard.Config.Configs[key].Item1;

                    // Entries whose service key no longer resolves to a factory are skipped, and
                    // they stay in Config.
                    IWidgetFactory service = WidgetService.GetService(serviceKey);
                    if (service != null)
                    {
                        IWidget widget;
                        if (DynamicDashboard.Config.Configs.ContainsKey(key))
                        {
                            // The widget is rebuilt from its stored configuration with palette 0
                            // and false as the last argument, the reverse of the true that
                            // NewWidget passes.
                            widget = service.BuildWidget(DynamicDashboard.Config.Configs[key].Item2, 0, false);
                            if (widget.Configuration is ChartWithParamWidgetConfig)
                            {

                                ChartWithParamWidgetConfig config = widget.Configuration as ChartWithParamWidgetConfig;
                                // The first chart with a nonzero palette sets the theme while
                                // SelectedTheme is still at its default. Later charts do not
                                // change it. For example, palettes 0, 4 and 2 give theme 4. The
                                // setter also selects that theme in the gallery.
                                if (config.ChartPalette != 0 && SelectedTheme == default(PaletteName))
                                {
                                    SelectedTheme = (PaletteName)config.ChartPalette;
                                }
                                widget.Configuration = config;
                            }
                            else if (widget.Configuration is ChartWidgetConfig)
                            {
                                ChartWidgetConfig config = widget.Configuration as ChartWidgetConfig;
                                if (config.ChartPalette != 0 && SelectedTheme == default(PaletteName))
                                {
                                    SelectedTheme = (PaletteName)config.ChartPalette;
                                }
                            }
                        }
                        else
                            widget = service.BuildWidget(0, false);
                        if (widget != null)
                        {
                            // The widget takes its config key as Id, so RemovedPanel and
                            // ChangedChartTheme can find its entry in Configs.
                            widget.Id = key;
                            _currentDash.Widgets.Add(widget);
                            RaiseNewWidget(widget, new WidgetAddEventArgs());
                        }
                    }
                    
                }

                // _isNew was cleared at the top of the method, so this event fires on every load
                // that gets this far.
                if (!_isNew)
                {
                    //chama gambiarra para ajustar aspecto visual :-)
                    if (RaiseLoadViewSettings != null)
                        RaiseLoadViewSettings(this, new EventArgs());
                }
                if (RaiseUpdateAllWidgets != null)
                    RaiseUpdateAllWidgets(this, new EventArgs());
                RaisePropertyChanged("Title");
                // Building the widgets is not an edit, so the change flag is cleared after they
                // have been added.
                _hasChanges = false;

            }
        }

        /// <summary>
        /// A new, unsaved dashboard cannot be deleted, and an error message is shown. After a
        /// successful delete the list is refreshed and the view closes.
        /// </summary>
        public override void DeleteEntity(CommandParameter param)
        {
            if (!CanDeleteDashboard())
                return;
            if (_presenter.Delete(_dynamicDashboardData))
            {
                RaiseRefreshData();
                CloseView(null);
            }
        }

        public override bool IsNew
        {
            get { return _isNew; }
            protected set { _isNew = value; }
        }

        /// <summary>
        /// The record's Guid identifies the bound entity. Without a record, a single empty string
        /// is returned.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {
                if (this.Model != null)
                {
                    return new string[] { this.Model.Guid };
                }
                return new string[] { "" };
            }
        }

        public override DynamicDashboardData Model
        {
            get { return _dynamicDashboardData; }
        }

        public override PresenterBase<DynamicDashboardData> Presenter
        {
            get { return _presenter; }
        }

        public override Type ModelType
        {
            get { return typeof(DynamicDashboardData); }
        }

        /// <summary>
        /// Example: a record named "Sales" gives the translated base title plus " - Sales". A new
        /// record with an empty name gives the base title plus the translated new-item text.
        /// </summary>
        public override string Title
        {
            get
            {
                string title = Language.Translate(30021);

                if (_dynamicDashboardData != null && _dynamicDashboardData.Name != string.Empty)
                    title += " - " + _dynamicDashboardData.Name;
                else if (_isNew)
                    title += " - " + Language.Translate(32);
                return title;
            }
        }

        /// <summary>
        /// Enables ribbon commands without messages: save and backup need at least one widget,
        /// delete needs a saved dashboard, and configure needs a selected panel. A null parameter
        /// or any other action is allowed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param == null)
                return true;
            switch (param.Action)
            {
                case "save":
                    return CanSaveDashboard(false);
                case "delete":
                    return CanDeleteDashboard(false);
                case "backup":
                    return CanSaveDashboard(false);
                case "restore":
                    return true;
                case "config_widget":
                    return _isPanelSelected;
            }
            return true;
        }

        public override RalnoRa.Framework.PresenterBase BasePresenter
        {
            get { return this._presenter; }
        }
        public override Object BaseModel
        {
            get { return _dynamicDashboardData; }
        }

        protected override bool AllowViewConfig
        {
            get { return false; }
        }

        protected override bool AllowExtraFieldsConfig
        {
            get
            {

                return false;
            }
        }

        /// <summary>
        /// Runtime dashboard. NewEntity sets it through this property, and SetDynamicDashboard sets
        /// the field directly.
        /// </summary>
        public Dashboard CurrentDash
        {
            get { return _currentDash; }
            set { _currentDash = value; }
        }

        public DynamicDashboardData DynamicDashboard
        {
            get { return _dynamicDashboardData; }
            set { _dynamicDashboardData = value; }
        }

        /// <summary>
        /// Marks the loaded dashboard as new and unsaved. Because its runtime Id differs from
        /// _newDashId, the next SaveEntity gives it a fresh Guid and saves it as a new record.
        /// </summary>
        public void SetIsNew()
        {
            _isNew = true;
            _hasChanges = true;
            base.RaisePropertyChanged("IsNew");
        }

        /// <summary>
        /// Opens the dashboard in a DefaultGenericDashboardViewModel built from
        /// _dynamicDashboardData with false as its second argument. If no view factory is
        /// registered, nothing happens.
        /// </summary>
        private void ShowDashboard()
        {
            ViewFactory factory = ViewFactoryService.GetService<DefaultGenericDashboardViewModel>();

            if (factory != null)
            {
                DefaultGenericDashboardViewModel viewModel = new DefaultGenericDashboardViewModel(_dynamicDashboardData, false);
                IView view = factory.CreateOrAppendView(viewModel);
                view.Show();
            }


        }
        
        /// <summary>
        /// The view handles the export.
        /// </summary>
        void Backup(CommandParameter param)
        {
            this.BackupRequest(this, new EventArgs());
        }
        /// <summary>
        /// The change flag is set after the handler returns, so restored content counts as unsaved.
        /// </summary>
        void Restore(CommandParameter param)
        {
            this.RestoreRequest(this, new EventArgs());
            this._hasChanges = true;
        }

        /// <summary>
        /// Runs from the entity list. ExtraData is either the record itself or a list view model
        /// whose SelectedEntity is used. The chosen record replaces this view model's
        /// _dynamicDashboardData, and it must have a non-empty Guid, so an unsaved dashboard only
        /// gets an error message.
        /// </summary>
        void ExecuteDynamicDash(CommandParameter obj)
        {
            this._dynamicDashboardData = obj.ExtraData as DynamicDashboardData;
            if (this._dynamicDashboardData == null)
            {
                EntityListViewModel vm = obj.ExtraData as EntityListViewModel;
                if (vm != null)
                {
                    this._dynamicDashboardData = vm.SelectedEntity as DynamicDashboardData;
                }
            }

            if (this._dynamicDashboardData != null && !String.IsNullOrEmpty(this._dynamicDashboardData.Guid))
            {
                ShowDashboard();
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(63), Language.Translate(39256));
            }

        }
        /// <summary>
        /// Returns false without a message when there is no record. When the runtime dashboard has
        /// no widgets, an error text is built and shown if showMessage is true, and false is
        /// returned.
        /// </summary>
        public bool CanSaveDashboard(bool showMessage = true)
        {
            String strError = "";

            if (_dynamicDashboardData != null)
            {
                // Verifica se tem pelo menos um campo no quadro:
                if (_currentDash == null || _currentDash.Widgets == null || _currentDash.Widgets.Count < 1)
                {
                    strError += Language.Translate(37868) + " " + Language.Translate(31085) + "\n";
                }
            }
            else
                return false;

            if (strError != "")
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36653), strError);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only a new dashboard is refused. Its message uses the same translated text for both
        /// title and body.
        /// </summary>
        bool CanDeleteDashboard(bool showMessage = true)
        {
            if (_isNew)
            {
                if (showMessage)
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(36654), Language.Translate(36654));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Has its own storage. SaveEntity and SetDynamicDashboard read and write the
        /// _savedPermissionGroups field, not this property.
        /// </summary>
        public List<UserGroupBE> SavedPermissionGroups { get; set; }

        /// <summary>
        /// Every registered widget service key. BuildWidgetGallery filters these by permission.
        /// </summary>
        public IEnumerable<string> AvailableWidgetsKeys
        {
            get
            {
                return WidgetService.GetServiceKeys();
            }
        }



        /// <summary>
        /// param.Action is a widget service key. The widget is built with the current palette as an
        /// int and true, added to the runtime dashboard, and stored in Config.Configs under its Id
        /// as a pair of service key and configuration. That is the same shape SetDynamicDashboard
        /// reads back. An unknown key gives no widget, and exceptions are only logged.
        /// </summary>
        private void NewWidget(CommandParameter param)
        {
            if (RaiseNewWidget != null && param.Action != null)
            {

                try
                {
                    IWidget widget = null;
                    var template = WidgetService.GetService(param.Action);
                    
                    int paletteId = (int)_selectedTheme;
                    
                    if (template != null)
                    {
                        widget = template.BuildWidget(paletteId, true);

                    }
                    
                    if (widget != null)
                    {
                        // A dashboard without a widget collection gets an empty one before the
                        // first add.
                        if (_currentDash.Widgets == null)
                            _currentDash.Widgets = new ObservableCollection<IWidget>();
                        _currentDash.Widgets.Add(widget);

                        var cfg = new Tuple<string, IConfigExtended>(param.Action, widget.Configuration);
                        // The config entry is added only when the record has a Config. Without one
                        // the widget is shown but not stored.
                        if (this._dynamicDashboardData.Config != null)
                            this._dynamicDashboardData.Config.Configs.Add(widget.Id, cfg);

                        // GenerateDefaultDashboard sends "sortedAdd" so the view can place panels
                        // for the later automatic sort.
                        if (param.ActionCategory == "sortedAdd")
                            RaiseNewWidget(widget, new WidgetAddEventArgs { SortedAdd = true });
                        else
                            RaiseNewWidget(widget, new WidgetAddEventArgs());
                        _hasChanges = true;
                    }


                }
                catch(Exception exc)
                {
                    RalnoRa.Utils.Log.Write(exc);
                }
            }
        }
        /// <summary>
        /// Only a DynamicDashboardData model is loaded, through SetDynamicDashboard. Any other
        /// object is ignored.
        /// </summary>
        public override void UpdateModel(Object model, Boolean isEntityModel)
        {
            if (model is DynamicDashboardData)
            {
                SetDynamicDashboard((DynamicDashboardData)model);
                _isModel = isEntityModel;
            }
        }
        /// <summary>
        /// Called by the view when a panel is closed. The widget is queued for settings cleanup at
        /// the next save, and its config entry and runtime entry are removed. Exceptions are
        /// swallowed, so if the Configs removal fails the later steps and the change flag are
        /// skipped.
        /// </summary>
        public void RemovedPanel(Widget widget)
        {
            if (widget != null)
            {
                try
                {

                    _removedWidgets.Add(widget);
                    this._dynamicDashboardData.Config.Configs.Remove(widget.Id);
                    _currentDash.Widgets.Remove(widget);
                    if (RaiseClosedWidget != null)
                    {
                        RaiseClosedWidget(this, new EventArgs());
                    }
                    _hasChanges = true;
                }
                catch (Exception)
                {
                }
            }

        }
        private void ConfigSelectedWidgetRequest(CommandParameter obj)
        {
            if (RaiseSelecteWidgetConfig != null)
            {
                RaiseSelecteWidgetConfig(this, new EventArgs());
            }
        }


        /// <summary>
        /// Set by the view as panel selection changes. CanExecute reads it for the configure-widget
        /// command.
        /// </summary>
        public bool IsPanelSelected
        {
            get
            {
                return _isPanelSelected;
            }
            set
            {
                _isPanelSelected = value;
            }
        }

        /// <summary>
        /// Printing and exporting are off for this view model. The dashboard prints through its own
        /// print group and layouts instead.
        /// </summary>
        public override bool SupportsPrinting
        {
            get { return false; }
        }

        public override bool SupportsExporting
        {
            get { return false; }
        }

        /// <summary>
        /// An empty LayoutSettings string is returned as null, as is any missing record or Config.
        /// For example, "" gives null. Setting the value does nothing while there is no record or
        /// Config.
        /// </summary>
        public string LayoutSettings
        {
            get
            {
                if (this._dynamicDashboardData != null && this._dynamicDashboardData.Config != null && this._dynamicDashboardData.Config.LayoutSettings!= null && this._dynamicDashboardData.Config.LayoutSettings != string.Empty)
                {
                    return this._dynamicDashboardData.Config.LayoutSettings;
                }
                return null;
            }
            set
            {
                if (this._dynamicDashboardData != null && this._dynamicDashboardData.Config != null)
                {
                    this._dynamicDashboardData.Config.LayoutSettings = value;
                }
            }
        }

        /// <summary>
        /// For a defined palette value, the setter selects the gallery item by the enum name and
        /// pushes the gallery to the main window ribbon. The field is stored even for an undefined
        /// value.
        /// </summary>
        public PaletteName SelectedTheme
        {
            get
            {
                return _selectedTheme;
            }
            set
            {
                if (Enum.IsDefined(typeof(PaletteName), value))
                {
                    if (_themesGallery != null)
                        _themesGallery.SelectedItem = Enum.GetName(typeof(PaletteName), value);
                    if (_themesMenuGroup != null)
                        MainWindowViewModel.OnMenuChanged(this, _themesMenuGroup.Key, _themesGallery, ViewId);
                }
                _selectedTheme = value;
            }
        }

        public ReportBase SelectedReport
        {
            get
            {
                return _selectedReport;
            }
            set
            {
                _selectedReport = value;
            }
        }


        /// <summary>
        /// Read by the view. NewWidget, RemovedPanel and Restore set it, and a successful load or
        /// save clears it.
        /// </summary>
        public bool HasChanges
        {
            get
            {
                return _hasChanges;
            }
            set
            {
                _hasChanges = value;
            }
        }


        /// <summary>
        /// param.Action is the enum name set by BuildChartThemesGallery. The theme is stored in the
        /// field, bypassing the SelectedTheme setter. Only ChartWithParamWidget panels are changed
        /// here: each gets the palette, its stored config is updated so the change is saved, and it
        /// is refreshed.
        /// </summary>
        private void ChangedChartTheme(CommandParameter obj)
        {
            if (obj.Action != null && obj.Action != string.Empty)
            {
                _selectedTheme = (PaletteName)Enum.Parse(typeof(PaletteName), obj.Action);
                foreach (Widget item in CurrentDash.Widgets)
                {
                    if (item is ChartWithParamWidget)
                    {
                        ChartWithParamWidget chartWithParamsWidget = item as ChartWithParamWidget;
                        chartWithParamsWidget.Palette = (int)_selectedTheme;
                        // The config is found by the widget's Id, which SetDynamicDashboard and
                        // NewWidget both use as the Configs key.
                        IConfigExtended cfg = this._dynamicDashboardData.Config.Configs[chartWithParamsWidget.Id].Item2;
                        if (cfg is ChartWithParamWidgetConfig)
                            (cfg as ChartWithParamWidgetConfig).ChartPalette = (int)_selectedTheme;
                        chartWithParamsWidget.OnRefresh(chartWithParamsWidget, new EventArgs());
                    }
                }
                if (RaiseChangeChartTheme != null)
                    RaiseChangeChartTheme(this, new EventArgs());
            }
        }

        /// <summary>
        /// The selected report is updated first so the preview uses the panel that is currently
        /// selected.
        /// </summary>
        private void PreviewSelectedPanel(CommandParameter obj)
        {
            if (RaiseSelectedReportUpdate != null)
                RaiseSelectedReportUpdate(this, new EventArgs());
            if (RaisePrintPreviewSelectedPanel != null)
                RaisePrintPreviewSelectedPanel(this, new EventArgs());
        }

        private void PrintPreviewAllPanels(CommandParameter obj)
        {
            if (RaisePrintPreviewAllPanels != null)
                RaisePrintPreviewAllPanels(this, new EventArgs());
        }



        /// <summary>
        /// Builds a default dashboard in a new editor window: a new record that is added to the
        /// ribbon, with translated name and description, PermissionType 0 and seven widgets added
        /// with "sortedAdd". NewWidget does nothing while RaiseNewWidget has no handler, so the
        /// widgets are added only after the view is created and shown. An unknown widget key is
        /// skipped silently.
        /// </summary>
        public void GenerateDefaultDashboard(CommandParameter obj = null)
        {
            try
            {
                ViewFactory factory = ViewFactoryService.GetService<DynamicDashboardConfigViewModel>();
                if (factory != null)
                {
                    //Criar nova DASH
                    DynamicDashboardConfigViewModel viewModel = new DynamicDashboardConfigViewModel();
                    IView window = factory.CreateOrAppendView(viewModel);
                    window.Show();
                    // NewEntity also raises ClearDashboardRequest on the new view model, so its
                    // view starts empty.
                    viewModel.NewEntity(null);
                    viewModel.Model.AddToRibbon = true;
                    viewModel.Model.Description = RalnoRa.Utils.Localization.Language.Translate(39510);
                    viewModel.Model.Name = RalnoRa.Utils.Localization.Language.Translate(39511);
                    viewModel.Model.PermissionType = 0;
                    viewModel.NewWidget(new CommandParameter("TotalMonthlySalesChartReportWidget", "sortedAdd"));
                    viewModel.NewWidget(new CommandParameter("TotalSalesByFamilyChartReportWidget", "sortedAdd"));
                    viewModel.NewWidget(new CommandParameter("TopCustomersDebitReportWidget", "sortedAdd"));
                    viewModel.NewWidget(new CommandParameter("TotalSalesBySalesmanChartReportWidget", "sortedAdd"));
                    viewModel.NewWidget(new CommandParameter("TotalSalesByYearChartReportWidget", "sortedAdd"));
                    viewModel.NewWidget(new CommandParameter("TopCustomersReportWidget", "sortedAdd"));
                    viewModel.NewWidget(new CommandParameter("TotalSalesByMonthForCustomerChartReportWidget", "sortedAdd"));

                    // The sender is this view model, not the new one.
                    if (viewModel.RaiseAutoSortPanels != null)
                        viewModel.RaiseAutoSortPanels(this, new EventArgs());

                    // When the new window closes, this view model's data is refreshed so the
                    // entity list can show the new dashboard.
                    window.ViewClosed += new EventHandler<ViewClosedEventArgs>(Entity_View_ViewClosed);
                }

            }
            catch (Exception exc)
            {
                RalnoRa.Utils.Log.Write(exc);
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(32284),
                    Language.Translate(32758) + ":\n" + exc.Message);
            }
        }

        void Entity_View_ViewClosed(object sender, ViewClosedEventArgs e)
        {
            RaiseRefreshData();
        }

        /// <summary>
        /// Set by the caller when the editor is opened from the main window. When true, SaveEntity
        /// closes the view after a successful save.
        /// </summary>
        public bool IsMainWindowButtonConfig
        {
            get { return _isMainWindowButtonConfig; }
            set { _isMainWindowButtonConfig = value; }
        }

        /// <summary>
        /// Deletes the stored settings of one removed widget. Its configuration is deleted from the
        /// config store when present. Its report-parameter settings are then found under
        /// "ReportParamConfig_widget_" plus the widget Id, an underscore and the report's Guid, and
        /// removed from both the store and ReportGlobalVars.ParametersConfig.
        /// </summary>
        private void RemoveWidgetData(Widget item)
        {
            RalnoRa.Data.ConfigProvider configProvider = new RalnoRa.Data.ConfigProvider();
            //Remover todas configurações do widget
            if (configProvider.ConfigExists(item.Configuration))
            {
                configProvider.Delete(item.Configuration);
            }
            // The report Guid comes from the view model behind the widget's content view, so the
            // widget's Content must be an IView whose BaseModel is a ReportBase.
            ReportBase reportBase = (item.Content as IView).ViewModel.BaseModel as ReportBase;
            string rptParamKey = "ReportParamConfig_widget_" + item.Id.ToString() + "_" + reportBase.ReportGuid.ToString();

            if (ReportGlobalVars.ParametersConfig.ContainsKey(rptParamKey))
            {
                IConfig rptParamConfig = ReportGlobalVars.ParametersConfig[rptParamKey];
                configProvider.Delete(rptParamConfig);
                ReportGlobalVars.ParametersConfig.Remove(rptParamKey);
            }
        }
    }
}
