/*
 * Shows the rows of a report, created from a given type, as scheduler appointments, with a ribbon
 * menu for running the report, choosing a calendar view, printing and mapping parameters. Refresh
 * runs the report and the conversion on a BackgroundWorker, then raises
 * RaiseAppoitmentBEtoSchedulerAppointment so a listener can read Appointments. Rows either derive
 * from SchedulerReportBaseData and are reused, or are copied into new SchedulerReportBaseData
 * objects under the SchedulerReportMapping attribute, which names the Location, StartTime, EndTime
 * and Subject properties. The selected view type lives in per-user settings loaded by report name,
 * and five boolean properties mirror it for the check buttons. When the view loads, the mapping is
 * validated, and a failure shows an error and closes the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.GC.Reports.Model;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using System.ComponentModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.Utils.Printing;
using System.Reflection;
using RalnoRa.Entities;

namespace RalnoRa.GC.Core.ViewModel
{

    /// <summary>
    /// Owns one ReportBase instance built from the type given to the constructor; Model and
    /// BaseModel both return it, while Presenter and BasePresenter return null.
    /// </summary>
    public class SchedulerReportViewModel : ViewModelBase<ReportBase>, IDisposable
    {
        #region Events

        /// <summary>
        /// Raised from Bw_RunWorkerCompleted after every background refresh, with this view model
        /// as sender, once Appointments holds the new rows.
        /// </summary>
        public event EventHandler RaiseAppoitmentBEtoSchedulerAppointment;
        /// <summary>
        /// Raised by PreviewPrint only when the current user holds permission for the command.
        /// </summary>
        public event EventHandler PrintPreviewRequest;
        /// <summary>
        /// Raised by LaunchParametersMappingView with an EventArgsWithHandle whose Handle starts
        /// false; after handlers return, _obligatoryParamsDictionary is saved, so a handler must
        /// change that dictionary or replace it through ObligatoryParamsDictionary.
        /// </summary>
        public event EventHandler ParametersMappingViewRequest;

        /// <summary>The mapping request's arguments: Handle tells whether a handler took it.</summary>
        public class EventArgsWithHandle : EventArgs
        {
            public bool Handle { get; set; }
        }
        /// <summary>
        /// Raised with a null sender and null arguments by SelectViewType and PreviewPrint when the
        /// parameter is null or the permission check fails.
        /// </summary>
        public event EventHandler ShowErrorPermissionRequest;

        #endregion Events

        #region Members

        private ReportBase _report;
        MenuGroups _menu;
        List<Layout> _layouts;
        private LayoutPresenter _layoutPresenter;
        /// <summary>
        /// AutoGenerate looks here for the entry whose ViewID equals _appliedView; SingleOrDefault
        /// throws if more than one entry matches.
        /// </summary>
        private List<LayoutView> _views = new List<LayoutView>();
        private string _appliedViewDescription;
        private DelegateCommand<CommandParameter> _refresh;
        /// <summary>
        /// Rebuilt as a new list by every ConvertValuesToAppointment call, so rows from an earlier
        /// refresh are dropped; HasDetails reads it.
        /// </summary>
        private List<SchedulerReportBaseData> _appointments;
        /// <summary>
        /// True only when rows are mapped through a SchedulerReportMapping attribute rather than
        /// derived from SchedulerReportBaseData; CanExecute uses it to enable the
        /// LaunchParamMapping button.
        /// </summary>
        private bool _mappingSchedulerBaseData = false;
        object _appliedView;
        object _masterViewData;
        /// <summary>
        /// Keeps refreshes from overlapping: Refresh sets it before starting the worker, and
        /// Bw_RunWorkerCompleted or a startup failure clears it.
        /// </summary>
        bool _refreshing = false;
        /// <summary>
        /// Holds the view type behind SelectedViewType and the five SchedulerViewType flags; never
        /// null after construction, since LoadSchedulerUserSettings falls back to a new instance.
        /// </summary>
        private SchedulerUserSettings _schedulerUserSettings;



        // New widgets menu
        MenuGroup _printgroup;
        MenuGroup _paramMapping;
        MenuGroup _viewsGroup;
        MenuGroup _configGroup;

        /// <summary>
        /// Loaded from and saved to configuration under "SchedulerReportParametersMap." followed by
        /// ViewId.
        /// </summary>
        private Dictionary<string, string> _obligatoryParamsDictionary = new Dictionary<string, string>();
        #endregion Members

        #region Constructor

        public SchedulerReportViewModel(Type reportType)
            : base()
        {
            // Allow multiple instances
            base.AllowMultipleInstances = true;

            // reportType needs a public parameterless constructor and must derive from ReportBase,
            // otherwise Activator or the cast throws and construction fails.
            _report = (ReportBase)Activator.CreateInstance(reportType);
            // CloseView removes these three subscriptions again.
            _report.ReportRefreshed += new EventHandler(_report_ReportRefreshed);
            _report.ViewModelPropertyChanged += _report_ViewModelPropertyChanged;
            _report.RefreshDataRequest += new EventHandler(_report_RefreshDataEquest);

            this._layoutPresenter = new LayoutPresenter();

            // Must run after _report is created, because the settings are keyed by _report.Name.
            LoadSchedulerUserSettings();

            // ViewId is set only when multiple views are disallowed, giving one fixed id per
            // report type; the same id keys the saved parameter map and travels with the panel
            // configuration button.
            if (!SystemSettings.CurrentUser.Preferences.AllowMultipleViews)
            {
                ViewId = "ReportViewModel." + reportType.Name;
            }

            _refresh = new DelegateCommand<CommandParameter>("Refresh", Refresh);
        }
        #endregion Constructor

        /// <summary>
        /// Drops the three event delegates; Dispose does the same and also calls ClearLinks.
        /// </summary>
        ~SchedulerReportViewModel()
        {
            RaiseAppoitmentBEtoSchedulerAppointment = null;
            PrintPreviewRequest = null;
            ParametersMappingViewRequest = null;
        }

        /// <summary>
        /// Clears only these three events before the base links; the report subscriptions are
        /// removed by CloseView, not here.
        /// </summary>
        public void Dispose()
        {
            RaiseAppoitmentBEtoSchedulerAppointment = null;
            PrintPreviewRequest = null;
            ParametersMappingViewRequest = null;

            base.ClearLinks();
        }

        /// <summary>
        /// Re-notifies Model and HasDetails so bindings read the refreshed report and its first
        /// appointment again.
        /// </summary>
        private void _report_ReportRefreshed(object sender, EventArgs e)
        {
            RaisePropertyChanged("Model");
            RaisePropertyChanged("HasDetails");
        }

        /// <summary>
        /// The report sends the property name as the sender; for example sender "Title" raises
        /// PropertyChanged for "Title", while a non-string or empty sender is ignored.
        /// </summary>
        private void _report_ViewModelPropertyChanged(object sender, EventArgs e)
        {
            if (sender != null && sender is string)
            {
                string propertyName = sender.ToString();
                if (!string.IsNullOrEmpty(propertyName))
                {
                    RaisePropertyChanged(propertyName);
                }
            }
        }
        private void _report_RefreshDataEquest(object sender, EventArgs e)
        {
            RaiseRefreshData();
        }
        public override ReportBase Model
        {
            get { return _report; }
        }

        public override Framework.PresenterBase<ReportBase> Presenter
        {
            get { return null; }
        }

        public override Type ModelType
        {
            get { return _report.GetType(); }
        }

        /// <summary>
        /// Uses the display name of the report's runtime type when the report name is null, empty
        /// or whitespace.
        /// </summary>
        public override string Title
        {
            get
            {
                if (_report != null && !String.IsNullOrWhiteSpace(_report.Name))
                {
                    return _report.Name;
                }
                return ModelType.GetClassDisplayName();
            }
        }

        /// <summary>
        /// The menu is built on first access and then reused.
        /// </summary>
        public override MenuGroups Menu
        {
            get
            {
                if (_menu == null)
                {
                    CreateMenu();
                }
                return _menu;
            }
        }

        /// <summary>
        /// "execute" is disabled while a refresh runs and "LaunchParamMapping" is enabled only
        /// while mapping is active; any other action, or a null parameter, is allowed.
        /// </summary>
        protected override bool CanExecute(CommandParameter param)
        {
            if (param != null)
            {
                if (param.Action == "execute")
                {
                    return !_refreshing;
                }
                else if (param.Action == "LaunchParamMapping")
                {
                    return _mappingSchedulerBaseData;
                }
            }
            return true;
        }

        public override Framework.PresenterBase BasePresenter
        {
            get { return null; }
        }

        public override object BaseModel
        {
            get { return _report; }
        }

        /// <summary>
        /// Builds one top-level group holding, in order: execute, the report's own options if any,
        /// views, print, configuration and parameter mapping, with close set as LastItem.
        /// CreatePrintPreviewMenu and CreateViewsGroup run first because their fields are added to
        /// the group further down and would otherwise still be null.
        /// </summary>
        private void CreateMenu()
        {
            this._menu = new MenuGroups();
            this._menu.Caption = Language.Translate(30360);

            /* Report group */
            MenuGroup execGroup = new MenuGroup("ExecuteGroup", Language.Translate(30362));
            String executeTooltip = Language.Translate(30368) +
                Utils.Utils.GetCommandShortcutCaption(WindowTypes.Report, "executeButton");
            // The "execute" action string is the one CanExecute checks to block the button during
            // a refresh.
            execGroup.Items.Add(CreateMenuButton("executeButton", executeTooltip, "execute", "16x16/execute.png", "32x32/execute.png", Refresh));

            // Widget print preview: show print preview (export widget)
            this.CreatePrintPreviewMenu();

            // Widget: Views configuration
            this.CreateViewsGroup();

            /* Close button */
            MenuGroup close = new MenuGroup("CloseGroup", Language.Translate(30364));
            close.Items.Add(CreateMenuButton("close", Language.Translate(30380), "close", "16x16/close_window.png", "32x32/close_window.png", CloseView));

            /* Main group */
            MenuGroup reportGroup = new MenuGroup("BaseReportMenu", Language.Translate(30361));
            reportGroup.Items.Add(execGroup);

            // Report-specific options sit right after the execute group, and only when the report
            // returns a non-null group.
            if (_report.HasMenuOptions)
            {
                MenuGroup options = _report.GetMenuOptions(this.ViewId);
                if (options != null)
                {
                    reportGroup.Items.Add(options);
                }
            }


            // Widget: settings
            this._configGroup = new MenuGroup("Configurations", Language.Translate(30102));
            // ViewId rides in ExtraData so that ShowPanelsConfiguration can pass it on.
            _configGroup.Items.Add(CreateMenuButton("PanelConfig", Language.Translate(30413), new CommandParameter("PanelConfig") { ExtraData = this.ViewId }, "16x16/window_gear.png", "32x32/panel_config.png", this.ShowPanelsConfiguration));
            this._paramMapping = new MenuGroup("ParamMapping", "");
            // The action "LaunchParamMapping" ties this button to the _mappingSchedulerBaseData
            // check in CanExecute.
            _paramMapping.Items.Add(CreateMenuButton("LaunchParamMapping", Language.Translate(45086), new CommandParameter("LaunchParamMapping"), "16x16/document_references.png", "32x32/document_references.png", LaunchParametersMappingView));

            reportGroup.Items.Add(_viewsGroup);
            reportGroup.Items.Add(_printgroup);
            reportGroup.Items.Add(_configGroup);
            reportGroup.Items.Add(_paramMapping);
            reportGroup.LastItem = close;
            _menu.Items.Add(reportGroup);
        }

        /// <summary>
        /// Each check button carries its enum value as a decimal string in the action, for example
        /// Day formatted with "D", which SelectViewType converts back; its checked state binds
        /// one-way to the matching SchedulerViewType property.
        /// </summary>
        private void CreateViewsGroup()
        {

            this._viewsGroup = new MenuGroup("SchedulerReport_ViewsGroup", Language.Translate(30367));

            // Day view 
            this._viewsGroup.Items.Add(CreateCheckMenuButton("SchedulerReport_dayView", Language.Translate(10337),
                new CommandParameter(((int)SchedulerViewType.Day).ToString("D"), "ViewGroup"), "16x16/day_view.png", "32x32/day_view.png", SelectViewType,
                new BindingOperation(this, "SchedulerViewTypeDay", ModeOfBinding.OneWay)));
            // Work Week
            this._viewsGroup.Items.Add(CreateCheckMenuButton("SchedulerReport_workWeekView", Language.Translate(31458),
                new CommandParameter(((int)SchedulerViewType.WorkWeek).ToString("D"), "ViewGroup"), "16x16/work_week_view.png", "32x32/work_week_view.png", SelectViewType,
                new BindingOperation(this, "SchedulerViewTypeWorkWeek", ModeOfBinding.OneWay)));
            // Week View
            this._viewsGroup.Items.Add(CreateCheckMenuButton("SchedulerReport_weekview", Language.Translate(31459),
                new CommandParameter(((int)SchedulerViewType.Week).ToString("D"), "ViewGroup"), "16x16/week_view.png", "32x32/week_view.png", SelectViewType,
                new BindingOperation(this, "SchedulerViewTypeWeek", ModeOfBinding.OneWay)));
            // Month View
            this._viewsGroup.Items.Add(CreateCheckMenuButton("SchedulerReport_monthView", Language.Translate(10321),
                new CommandParameter(((int)SchedulerViewType.Month).ToString("D"), "ViewGroup"), "16x16/month_view.png", "32x32/month_view.png", SelectViewType,
                new BindingOperation(this, "SchedulerViewTypeMonth", ModeOfBinding.OneWay)));
            // TimeLine view
            this._viewsGroup.Items.Add(CreateCheckMenuButton("SchedulerReport_timeLine", Language.Translate(31460),
                new CommandParameter(((int)SchedulerViewType.Timeline).ToString("D"), "ViewGroup"), "16x16/time_line_view.png", "32x32/time_line_view.png", SelectViewType,
                new BindingOperation(this, "SchedulerViewTypeTimeLine", ModeOfBinding.OneWay)));
        }

        /// <summary>
        /// Convert.ToInt32 throws on a non-numeric action, while a number that SchedulerViewType
        /// does not define is ignored without a message. A null parameter or failed permission
        /// check raises ShowErrorPermissionRequest instead.
        /// </summary>
        public void SelectViewType(CommandParameter param)
        {
            if (param != null && param.Action != null && SystemSettings.CurrentUser.CheckActionPermission(param.CommandId))
            {
                int viewValue = Convert.ToInt32(param.Action);
                if (Enum.IsDefined(typeof(SchedulerViewType), viewValue))
                {
                    // The setter stores the type in the user settings and re-raises all five
                    // button states.
                    SelectedViewType = (SchedulerViewType)viewValue;
                }
            }
            else
            {
                if (ShowErrorPermissionRequest != null)
                {
                    ShowErrorPermissionRequest(null, null);
                }
            }
        }

        private void CreatePrintPreviewMenu()
        {
            this._printgroup = new MenuGroup("Scheduler_PrintGroup", Language.Translate(32691));
            this._printgroup.Items.Add(CreateMenuButton("Scheduler_printPreview", Language.Translate(32692), "printPreview", "16x16/print_preview.png", "32x32/print_preview.png", PreviewPrint));
        }


        /// <summary>
        /// Close the current View
        /// </summary>
        /// <param name="param"></param>
        private void CloseView(CommandParameter param)
        {
            // Unsubscribing before the close request stops the report from calling back into this
            // view model; ValidateMappingProperties also calls this with a null parameter, which
            // is not read.
            _report.ReportRefreshed -= new EventHandler(_report_ReportRefreshed);
            _report.RefreshDataRequest -= new EventHandler(_report_RefreshDataEquest);
            _report.ViewModelPropertyChanged -= _report_ViewModelPropertyChanged;
            RaiseViewClosureRequest(false);
        }

        /// <summary>
        /// Returns at once while a refresh is running. Otherwise it starts a BackgroundWorker and
        /// returns without waiting; the catch covers only failures to create or start the worker,
        /// since errors inside bw_DoWork are handled there.
        /// </summary>
        public void Refresh(CommandParameter param)
        {
            if (_refreshing)
            {
                return;
            }
            _refreshing = true;

            try
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(bw_DoWork);
                worker.RunWorkerCompleted += Bw_RunWorkerCompleted;
                worker.RunWorkerAsync();
            }
            catch (Exception error)
            {
                _refreshing = false;
                Log.Write(error);
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(33101), Language.Translate(33130) + error.Message);
            }
        }

        /// <summary>
        /// Runs after bw_DoWork ends, including after it caught an error, so the flag is always
        /// cleared and listeners are always told to re-read Appointments.
        /// </summary>
        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _refreshing = false;
            if (RaiseAppoitmentBEtoSchedulerAppointment != null)
            {
                RaiseAppoitmentBEtoSchedulerAppointment(this, new EventArgs());
            }
        }

        /// <summary>
        /// Errors from the report refresh or the conversion are caught and shown here, so they
        /// never reach the completion handler as e.Error.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The flag is already set by Refresh before the worker starts, and CanExecute
                // disables "execute" while it is true.
                _refreshing = true;
                // Must come before the conversion, which reads the report's Values and ValuesType.
                _report.Refresh();
                ConvertValuesToAppointment();
            }
            catch (Exception error)
            {
                _refreshing = false;
                MessageDispatcher.ViewMessage(ViewMessageImage.Exclamation, Language.Translate(33131), Language.Translate(33132) + error.Message);
            }
        }

        public DelegateCommand<CommandParameter> ExecuteRefresh
        {
            get { return _refresh; }
            set { _refresh = value; }
        }

        /// <summary>
        /// Does nothing without ExtraData, which CreateMenu sets to ViewId.
        /// </summary>
        protected void ShowPanelsConfiguration(CommandParameter parameter)
        {
            if (parameter != null && parameter.ExtraData != null)
            {
                MainWindowViewModel.ShowPanelConfiguration(this, parameter.ExtraData);
            }
        }

        /// <summary>
        /// ConvertValuesToAppointment writes the field rather than this setter, so after a refresh
        /// listeners learn of new rows through RaiseAppoitmentBEtoSchedulerAppointment, not this
        /// notification.
        /// </summary>
        public List<SchedulerReportBaseData> Appointments
        {
            get { return _appointments; }
            set
            {
                _appointments = value;
                RaisePropertyChanged("Appointments");
            }
        }
        public SchedulerUserSettings SchedulerUserSettings
        {
            get { return _schedulerUserSettings; }
            set { _schedulerUserSettings = value; }
        }
        /// <summary>
        /// Picks a path from the row type. Rows deriving from SchedulerReportBaseData are reused
        /// and mapping is switched off; otherwise the first SchedulerReportMapping attribute drives
        /// the copy and mapping is switched on. With neither, the list stays empty and the flag
        /// keeps its value.
        /// </summary>
        private void ConvertValuesToAppointment()
        {
            _appointments = new List<SchedulerReportBaseData>();

            if (_report.ValuesType.InheritsFrom(typeof(SchedulerReportBaseData)))
            {
                this.SchedulerBaseDataConvert();
                this._mappingSchedulerBaseData = false;
            }
            else
            {
                object[] propAttributes = _report.ValuesType.GetCustomAttributes(typeof(SchedulerReportMapping), true);
                if (propAttributes != null && propAttributes.Length > 0)
                {
                    SchedulerReportMapping propAttribute = propAttributes[0] as SchedulerReportMapping;
                    this._mappingSchedulerBaseData = true;
                    this.SchedulerBaseDataMapping(propAttribute);
                }
            }
        }

        /// <summary>
        /// Builds one new SchedulerReportBaseData per row. Properties named by the attribute fill
        /// Location, StartTime, EndTime and Subject; the rest go into the indexer under their
        /// localized display name as a pair of declared type and value. For example, with Room
        /// mapped as Location, a row's Room sets Location and its unmapped Notes becomes an indexer
        /// entry of type string.
        /// </summary>
        private void SchedulerBaseDataMapping(SchedulerReportMapping propAttribute)
        {
            foreach (var value in _report.Values)
            {
                SchedulerReportBaseData sValue = new SchedulerReportBaseData();
                // Both property arrays are read again for every row and come out the same each
                // time.
                PropertyInfo[] valuesProps = _report.ValuesType.GetProperties();
                PropertyInfo[] schedulerProps = typeof(SchedulerReportBaseData).GetProperties();
                for (int i = 0; i < valuesProps.Length; i++)
                {
                    string propName = valuesProps[i].Name;

                    object[] propGridBrowsableAttributes = valuesProps[i].GetCustomAttributes(typeof(BrowsableFlagsAttribute), true);
                    if (propGridBrowsableAttributes != null && propGridBrowsableAttributes.Length > 0)
                    {
                        BrowsableFlagsAttribute flagsAttribute = propGridBrowsableAttributes[0] as BrowsableFlagsAttribute;
                        if (flagsAttribute.Flags == BrowsableFlagTypes.ShortGrid || flagsAttribute.Flags == BrowsableFlagTypes.LongGrid)
                        {
                            // This skips only this property. Properties listed after a ShortGrid
                            // or LongGrid one are still copied into the appointment.
                            continue;
                        }
                    }
                    object[] propLocalizerAttributes = valuesProps[i].GetCustomAttributes(typeof(DisplayNameLocalized), true);
                    if (propLocalizerAttributes != null && propLocalizerAttributes.Length > 0)
                    {
                        propName = (propLocalizerAttributes[0] as DisplayNameLocalized).DisplayName;
                    }

                    // A property reaches the indexer only if it is none of the four mapped names
                    // and SchedulerReportBaseData has no property of the same name; a same-named
                    // property that is not mapped matches no branch below and is not copied.
                    if (!schedulerProps.Any(x => x.Name == valuesProps[i].Name) && valuesProps[i].Name != propAttribute.Location && valuesProps[i].Name != propAttribute.StartTime && valuesProps[i].Name != propAttribute.EndTime && valuesProps[i].Name != propAttribute.Subject)
                    {
                        KeyValuePair<Type, object> pair = new KeyValuePair<Type, object>();
                        object obj = null;
                        obj = valuesProps[i].GetValue(value, null);
                        pair = new KeyValuePair<Type, object>(valuesProps[i].PropertyType, obj);
                        sValue[propName] = pair;
                    }
                    else
                    {
                        string propToSwitch = valuesProps[i].Name;
                        object propValue = null;
                        propValue = valuesProps[i].GetValue(value, null);
                        if (propToSwitch.Equals(propAttribute.Location))
                        {
                            // A null location becomes an empty string.
                            sValue.Location = propValue != null ? (string)propValue : string.Empty;
                        }
                        else if (propToSwitch.Equals(propAttribute.StartTime))
                        {
                            // Date values are unwrapped through DateTimeValue; any other value is
                            // cast to DateTime, the other type ValidateMappingProperties accepts.
                            sValue.StartTime = propValue is RalnoRa.Framework.Date date ? date.DateTimeValue : (DateTime)propValue;
                        }
                        else if (propToSwitch.Equals(propAttribute.EndTime))
                        {
                            sValue.EndTime = propValue is RalnoRa.Framework.Date date ? date.DateTimeValue : (DateTime)propValue;
                        }
                        else if (propToSwitch.Equals(propAttribute.Subject))
                        {
                            sValue.Subject = (string)propValue;
                        }
                    }
                }
                _appointments.Add(sValue);
            }

        }
        /// <summary>
        /// Rows already are SchedulerReportBaseData, so each row object itself is added. Properties
        /// declared only on the derived row type are copied into the row's own indexer under their
        /// display name, and properties flagged ShortGrid or LongGrid are left out.
        /// </summary>
        private void SchedulerBaseDataConvert()
        {
            foreach (var value in _report.Values)
            {
                SchedulerReportBaseData BEValue = value as SchedulerReportBaseData;
                PropertyInfo[] props = _report.ValuesType.GetProperties();
                PropertyInfo[] SchedulerReportProps = typeof(SchedulerReportBaseData).GetProperties();
                for (int i = 0; i < props.Length; i++)
                {
                    string propName = props[i].Name;

                    object[] propGridBrowsableAttributes = props[i].GetCustomAttributes(typeof(BrowsableFlagsAttribute), true);
                    if (propGridBrowsableAttributes != null && propGridBrowsableAttributes.Length > 0)
                    {
                        BrowsableFlagsAttribute flagsAttribute = propGridBrowsableAttributes[0] as BrowsableFlagsAttribute;
                        if (flagsAttribute.Flags == BrowsableFlagTypes.ShortGrid || flagsAttribute.Flags == BrowsableFlagTypes.LongGrid)
                        {
                            continue;
                        }
                    }
                    object[] propLocalizerAttributes = props[i].GetCustomAttributes(typeof(DisplayNameLocalized), true);
                    if (propLocalizerAttributes != null && propLocalizerAttributes.Length > 0)
                    {
                        propName = (propLocalizerAttributes[0] as DisplayNameLocalized).DisplayName;
                    }

                    // Properties SchedulerReportBaseData already has are not duplicated into the
                    // indexer.
                    if (!SchedulerReportProps.Any(x => x.Name == props[i].Name))
                    {
                        KeyValuePair<Type, object> pair = new KeyValuePair<Type, object>();
                        object obj = null;
                        obj = props[i].GetValue(BEValue, null);
                        pair = new KeyValuePair<Type, object>(props[i].PropertyType, obj);
                        BEValue[propName] = pair;
                    }
                }
                _appointments.Add(BEValue);
            }
        }

        /// <summary>
        /// Changes live in memory until SaveSchedulerUserSettings persists them.
        /// </summary>
        public SchedulerViewType SelectedViewType
        {
            set
            {
                this._schedulerUserSettings.ViewType = value;
                RaisePropertyChanged("SelectedViewType");
                UpdateSelectViewRibbonButtons();
            }
            get { return this._schedulerUserSettings.ViewType; }
        }

        /// <summary>
        /// Sets all the select view type buttons for the current opened window
        /// </summary>
        public void UpdateSelectViewRibbonButtons()
        {
            // All five are raised because a change unchecks the old button as well as checking the
            // new one.
            RaisePropertyChanged("SchedulerViewTypeDay");
            RaisePropertyChanged("SchedulerViewTypeWorkWeek");
            RaisePropertyChanged("SchedulerViewTypeWeek");
            RaisePropertyChanged("SchedulerViewTypeMonth");
            RaisePropertyChanged("SchedulerViewTypeTimeLine");
        }

        public bool SchedulerViewTypeDay
        {
            // Only one of the five flags can be true at a time, since each compares the same
            // ViewType with a different value.
            get => this._schedulerUserSettings.ViewType == SchedulerViewType.Day;
        }

        public bool SchedulerViewTypeWorkWeek
        {
            get => this._schedulerUserSettings.ViewType == SchedulerViewType.WorkWeek;
        }

        public bool SchedulerViewTypeWeek
        {
            get => this._schedulerUserSettings.ViewType == SchedulerViewType.Week;
        }

        public bool SchedulerViewTypeMonth
        {
            get => this._schedulerUserSettings.ViewType == SchedulerViewType.Month;
        }

        public bool SchedulerViewTypeTimeLine
        {
            get => this._schedulerUserSettings.ViewType == SchedulerViewType.Timeline;
        }

        private void LoadSchedulerUserSettings()
        {
            // Keyed by report name for the current user; with nothing saved, defaults are used.
            this._schedulerUserSettings = ConfigHelper.Load<SchedulerUserSettings>(this._report.Name, SecondaryIdMode.User);
            if (this._schedulerUserSettings == null)
            {
                this._schedulerUserSettings = new SchedulerUserSettings();
            }
        }

        public void SaveSchedulerUserSettings()
        {
            ConfigHelper.Save(this._report.Name, this._schedulerUserSettings, SecondaryIdMode.User);
            // Re-raised after saving so bindings re-read the stored view type.
            RaisePropertyChanged("SelectedViewType");
        }

        public void RefreshSchedulerData()
        {
            EventArgs e;

            e = new EventArgs();

            RefreshData(this, e);
        }

        public bool AllowAutoGenerate
        {
            get
            {
                // True when the report itself does not auto-generate.
                return !_report.AutoGenerate;
            }
        }

        public bool? AutoGenerate
        {
            get
            {
                // True if either the report or the applied view entry auto-generates; with no
                // matching view only the report's flag counts. For example, a report with false
                // and a view with true gives true.
                LayoutView currentView = (from v in this._views where v.ViewID.Equals(_appliedView) select v).SingleOrDefault();
                return currentView != null ? currentView.AutoGenerateReport || this._report.AutoGenerate : this._report.AutoGenerate;
            }
            set
            {
                // Writes only to the matching view, with null becoming false; without a match the
                // value is discarded.
                LayoutView currentView = (from v in this._views where v.ViewID.Equals(_appliedView) select v).SingleOrDefault();
                if (currentView != null)
                {
                    currentView.AutoGenerateReport = value.GetValueOrDefault();
                }
            }
        }

        public bool HasDetails
        {
            get
            {
                // Looks only at the first appointment: true when it carries at least one indexer
                // value, false for a null or empty list.
                return this._appointments != null && this._appointments.Count > 0 ? this._appointments.First().CustomValues.Count > 0 : false;
            }
        }

        private void PreviewPrint(CommandParameter param)
        {
            if (param != null && SystemSettings.CurrentUser.CheckActionPermission(param.CommandId))
            {
                if (PrintPreviewRequest != null)
                {
                    PrintPreviewRequest(this, EventArgs.Empty);
                }
            }
            else
            {
                if (ShowErrorPermissionRequest != null)
                {
                    ShowErrorPermissionRequest(null, null);
                }
            }
        }

        /// <summary>
        /// Method to check if the current report mapped object has the mapping property
        /// </summary>
        private void CheckSchedulerReportBaseParameters()
        {
            // Runs when the view loads, before any refresh, so a badly mapped row type is reported
            // and the view closed before data is shown.
            Type valueType = this._report.ValuesType;
            if (valueType.InheritsFrom(typeof(SchedulerReportBaseData)))
            {
                this._mappingSchedulerBaseData = false;
            }
            else
            {
                this.ValidateMappingProperties(valueType);
            }
        }

        /// <summary>
        /// Method to validate the mapped reference and types before using SchedulerReport 
        /// </summary>
        /// <param name="valueType"></param>
        private void ValidateMappingProperties(Type valueType)
        {
            // Each check throws with a translated message and the single catch shows it and closes
            // the view, so only the first failing check is reported. Location is checked only when
            // its name is non-empty; a name matching no property also ends in the catch, through
            // reading PropertyType of a null result.
            object[] propAttributes = valueType.GetCustomAttributes(typeof(SchedulerReportMapping), true);
            try
            {
                if (propAttributes == null || propAttributes.Length < 1)
                {
                    throw new Exception(Language.Translate(45087));
                }

                SchedulerReportMapping propAttribute = propAttributes[0] as SchedulerReportMapping;
                Type testedPropType;
                if (propAttribute.Location != String.Empty)
                {
                    //Validar Location
                    testedPropType = valueType.GetProperty(propAttribute.Location).PropertyType;
                    if (!testedPropType.Equals(typeof(String)))
                    {
                        throw new Exception(Language.Translate(45088));
                    }
                }

                //Validar StartTime
                testedPropType = valueType.GetProperty(propAttribute.StartTime).PropertyType;
                // Start and end times may be declared as DateTime or as RalnoRa.Framework.Date.
                if (!testedPropType.Equals(typeof(RalnoRa.Framework.Date)) && !testedPropType.Equals(typeof(DateTime)))
                {
                    throw new Exception(Language.Translate(45089));
                }

                //Validar EndTime
                testedPropType = valueType.GetProperty(propAttribute.EndTime).PropertyType;
                if (!testedPropType.Equals(typeof(RalnoRa.Framework.Date)) && !testedPropType.Equals(typeof(DateTime)))
                {
                    throw new Exception(Language.Translate(45090));
                }

                //Validar Subject
                testedPropType = valueType.GetProperty(propAttribute.Subject).PropertyType;
                if (!testedPropType.Equals(typeof(String)))
                {
                    throw new Exception(Language.Translate(45091));
                }

                // Reached only when every check passes.
                this._mappingSchedulerBaseData = true;
            }
            catch (Exception ex)
            {
                Framework.MessageDispatcher.Show(ex.Message,
                    Language.Translate(65), MessageButton.OK, MessageImage.Error);
                CloseView(null);
            }
        }

        public bool MappingSchedulerBaseData
        {
            get
            {
                return _mappingSchedulerBaseData;
            }
            set
            {
                _mappingSchedulerBaseData = value;
            }
        }

        public Dictionary<string, string> ObligatoryParamsDictionary
        {
            get { return _obligatoryParamsDictionary; }
            set { _obligatoryParamsDictionary = value; }
        }
        private void LaunchParametersMappingView(CommandParameter obj)
        {
            // The saved map replaces the in-memory one only when it exists and is non-empty;
            // whatever map remains after the handlers run is saved, even an empty one.
            Dictionary<string, string> savedDictionary =
                ConfigHelper.Load<Dictionary<string, string>>("SchedulerReportParametersMap." + ViewId);
            if (savedDictionary != null && savedDictionary.Count > 0)
            {
                this._obligatoryParamsDictionary = savedDictionary;
            }

            EventArgsWithHandle eargs = new EventArgsWithHandle { Handle = false };
            if (ParametersMappingViewRequest != null)
            {
                ParametersMappingViewRequest(this, eargs);
            }

            ConfigHelper.Save("SchedulerReportParametersMap." + ViewId, _obligatoryParamsDictionary);
        }

        protected override void ViewModelBase_ViewLoaded(object sender, EventArgs e)
        {
            // The base handling runs first, then the mapping check, which may close the view.
            base.ViewModelBase_ViewLoaded(sender, e);
            CheckSchedulerReportBaseParameters();
        }
        public bool HasParameters
        {
            get
            {
                // False when there is no report.
                return this._report != null && this._report.HasParameters();
            }
        }

        public List<ReportParameterGroup> ParameterGroups
        {
            get
            {
                // Returns a new empty list when there is no report, so callers need no null check.
                return this._report != null ? this._report.ParameterGroups : new List<ReportParameterGroup>();
            }
        }
    }
}
