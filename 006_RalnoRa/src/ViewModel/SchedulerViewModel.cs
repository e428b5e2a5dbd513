/*
 * Backs the scheduler screen: it loads appointments, resources, customers and settings into
 * bindable lists, turns ribbon commands into typed events for the view, and saves appointment
 * inserts, changes and deletes through the presenter. Data flows from the shared GlobalVars lists
 * into local copies, and edits go back through the presenter and providers before the lists are
 * reloaded. The static _instance and the static RefreshSchedulerDataRequest let outside code
 * refresh whichever view model was built last. Startup loads run in a fixed order: appointment
 * fields, settings, then user settings, before resources, because later steps read what earlier
 * ones set. A startup flag forces the Day view until DisableStartupActiveVariables restores the
 * saved view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Presenter;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    public class SchedulerViewModel : BindableBase
    {
        #region Events

        /// <summary>
        /// Raised after a newly inserted appointment is saved, carrying the Id read after the save
        /// together with the temporary id the view used, so the view can remap its item.
        /// </summary>
        public event EventHandler<AppointmentEventArgs> UpdateIdRequest;

        public event EventHandler UpdateShowResourceImageRequest;

        public event EventHandler GetSchedulerMenuRequest;

        public event EventHandler OpenSchedulerSettingsRequest;

        public event EventHandler SaveSchedulerSettingsRequest;

        public event EventHandler OpenPanelSchedulerSettingsRequest;

        public event EventHandler ResetViewSchedulerSettingsRequest;

        public event EventHandler ExitSchedulerSettingsRequest;

        public event EventHandler OpenSchedulerUserSettingsRequest;

        public event EventHandler PrintPreviewRequest;

        public event EventHandler ShowErrorPermissionRequest;

        public event EventHandler ChangeSpaFilterGroupsMenuRequest;

        public event EventHandler OpenAppointmentRequest;

        public event EventHandler DeleteAppointmentRequest;

        /// <summary>
        /// Static, so a single subscriber list is shared by all instances; raised after appointment
        /// or resource data has been reloaded or a save was rejected, so the view can redraw.
        /// </summary>
        public static event EventHandler RefreshSchedulerDataRequest;

        /// <summary>
        /// Handlers may replace the Intervention in the event args; RaiseInterventionEditRequest
        /// keeps that replacement for the next AppointmentsChanged call.
        /// </summary>
        public event EventHandler<InterventionEditEventArgs> InterventionEditDialog;

        #endregion

        #region Members

        #region Vars

        /// <summary>
        /// Startup state: while _IsStartupActive is true, LoadSchedulerUserSettings forces the Day
        /// view and records the saved view type here, and the Modified flag says whether anything
        /// needs restoring.
        /// </summary>
        private bool _IsStartupActive = true;
        private bool _IsStartupActiveViewTypeModified = false;
        private SchedulerViewType _IsStartupActiveViewType;

        private SchedulerResourceProvider _resourceProvider;
        private SchedulerCrmProvider _schedulerCrmProvider;
        private EntityProvider _entityProvider;
        private SchedulerSettings _schedulerSettings;
        private MenuGroup _schedulerGroup;
        private MenuGroup _schedulerMenu;
        private MenuGroup _filterGroups;
        private MenuGroup _schedulerSettingsMenu;
        private SchedulerUserSettings _schedulerUserSettings;
        /// <summary>
        /// Set by every constructor run, so the static RefreshData overloads act on the most
        /// recently constructed view model.
        /// </summary>
        private static SchedulerViewModel _instance;

        private CustomerViewModel _customerVM;

        private BindingList<AppointmentBE> _appointmentsData = new BindingList<AppointmentBE>();
        private BindingList<SchedulerResourceBE> _resourcesData;
        private List<Entity> _entities;
        private List<XDfreeBE> _xdfree01s;
        private List<XDfreeBE> _xdfree02s;
        private List<XDfreeBE> _xdfree03s;

        private List<SchedulerCrmCategoriesBE> _schedulerCrmCategories;
        private List<SchedulerCrmStatusesBE> _schedulerCrmStatuses;

        private Intervention _intervention;

        /// <summary>
        /// Either "all" or the name of a resource group; the group filter buttons compare it to
        /// their own parameter to show their checked state.
        /// </summary>
        private string _selectedGroupFilter = "all";
        private HashSet<string> _schedulerResourcesGroups = new HashSet<string>();
        private int _resourcesPerPage;

        private bool _showResourceImage;

        private List<KeyValuePair<string, string>> _appointmentFields;
        /// <summary>
        /// Fourteen slots indexed by the position set in AppointmentPreferences; a slot holds an
        /// "Appointment"-prefixed field name or stays null when no field uses that position.
        /// </summary>
        private string[] _appointmentToolTipView;

        private string _resourcesFilter;

        private SchedulerPresenter _presenter;

        #endregion

        #region Properties

        /// <summary>
        /// Negation of the current user's SchedulerOwnEvents flag, so this is true only when that
        /// flag is off.
        /// </summary>
        public bool SchedulerOwnEvents => !SystemSettings.CurrentUser.SchedulerOwnEvents;

        public MenuGroup SchedulerGroup
        {
            get => _schedulerGroup;
            // Assigning a group replaces both the current ribbon group and the base scheduler
            // menu, then rebuilds the group filter submenu. Every item of the menu is cast to
            // MenuGroup while the "Scheduler_FilterGroups" child is searched for, so the menu must
            // hold only MenuGroup items. When that child is absent, _filterGroups becomes null and
            // ChangeFilterGroupsMenu does nothing.
            set
            {
                _schedulerGroup = value;
                _schedulerMenu = value;
                _filterGroups = (MenuGroup)_schedulerMenu.Items.FirstOrDefault(x => ((MenuGroup)x).Key == "Scheduler_FilterGroups");
                ResetSchedulerResourcesGroups();
                ChangeFilterGroupsMenu();
            }
        }

        public bool XdSpa => GlobalVars.XDSpa;

        public string ApplicationVersion => "v" + Constant.ApplicationVersion;

        public CustomerViewModel CustomerVM => _customerVM;

        public bool SchedulerSettingsMenuBuilted => (_schedulerSettingsMenu != null);
        public List<Entity> Entities => _entities;

        public List<XDfreeBE> XDfree01s
        {
            // Loaded lazily and cached on first read while table 1 is visible; returns null while
            // the table is hidden, but an earlier cached list is kept for when it becomes visible
            // again.
            get
            {

                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.VisibleTable1)
                {
                    if (_xdfree01s == null)
                        _xdfree01s = new XDfreeProvider("XDfree01").GetAll(false);
                    return _xdfree01s;
                }
                else
                    return null;
            }
        }
        public List<XDfreeBE> XDfree02s
        {
            // Same lazy caching as XDfree01s, keyed on table 2 visibility.
            get
            {
                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.VisibleTable2)
                {
                    if (_xdfree02s == null)
                        _xdfree02s = new XDfreeProvider("XDfree02").GetAll(false);
                    return _xdfree02s;
                }
                else
                    return null;
            }
        }
        public List<XDfreeBE> XDfree03s
        {
            // Same lazy caching as XDfree01s, keyed on table 3 visibility.
            get
            {
                if (GlobalVars.GlobalXConfigBE.OtherConfigurations.VisibleTable3)
                {
                    if (_xdfree03s == null)
                        _xdfree03s = new XDfreeProvider("XDfree03").GetAll(false);
                    return _xdfree03s;
                }
                else
                    return null;
            }
        }

        public BindingList<AppointmentBE> AppointmentsData
        {
            get => _appointmentsData;
            set
            {
                _appointmentsData = value;
                RaisePropertyChanged("AppointmentsData");
            }
        }

        public BindingList<SchedulerResourceBE> ResourceData => _resourcesData;

        public SchedulerSettings SchedulerSettings => _schedulerSettings;

        public List<SchedulerCrmCategoriesBE> SchedulerCrmCategories => _schedulerCrmCategories;

        public List<SchedulerCrmStatusesBE> SchedulerCrmStatuses => _schedulerCrmStatuses;

        public SchedulerUserSettings SchedulerUserSettings
        {
            get => _schedulerUserSettings;
            set => _schedulerUserSettings = value;
        }

        public SchedulerGroupType SelectedGroupType
        {
            // In Spa mode a stored group type of None is reported as Resource; the stored setting
            // itself is left as None.
            get
            {
                if (GlobalVars.XDSpa && _schedulerUserSettings.GroupType == SchedulerGroupType.None)
                {
                    return SchedulerGroupType.Resource;
                }

                return _schedulerUserSettings.GroupType;
            }

            set
            {
                _schedulerUserSettings.GroupType = value;
                RaisePropertyChanged("SelectedGroupType");
                UpdateSelectGroupRibbonButtons();
            }
        }

        public SchedulerViewType SelectedViewType
        {
            get => _schedulerUserSettings.ViewType;
            // Like SelectedGroupType, this changes the in-memory user settings only, then
            // refreshes the view ribbon buttons.
            set
            {
                _schedulerUserSettings.ViewType = value;
                RaisePropertyChanged("SelectedViewType");
                UpdateSelectViewRibbonButtons();
            }
        }

        public WeekDays WorkDays => _schedulerSettings.WorkDays;

        public TimeSpan WorkTimeStart => _schedulerSettings.WorkTimeStart;

        public TimeSpan WorkTimeEnd => _schedulerSettings.WorkTimeEnd;

        public bool ShowResourceImage
        {
            get => _showResourceImage;
            // Routed through UpdateShowResourceImage, which raises UpdateShowResourceImageRequest
            // rather than a property change notification.
            set => UpdateShowResourceImage(value);
        }

        public List<KeyValuePair<string, string>> AppointmentFields => _appointmentFields;

        public string FieldVisibleInCalendar
        {
            // Maps the stored field key to the name the view binds to, e.g. "Subject" becomes
            // "AppointmentSubject"; null or empty yields null.
            get
            {
                if (string.IsNullOrEmpty(_schedulerUserSettings.AppointmentPreferences.FieldVisibleInCalendar))
                {
                    return null;
                }

                return string.Format("Appointment{0}", _schedulerUserSettings.AppointmentPreferences.FieldVisibleInCalendar);
            }
        }

        public string[] AppointmentToolTipView => _appointmentToolTipView;

        public int ResourcesPerPage
        {
            get => _resourcesPerPage;
            set
            {
                _resourcesPerPage = value;
                RaisePropertyChanged("ResourcesPerPage");
            }
        }

        public string ResourcesFilter
        {
            get => _resourcesFilter;

            // The assigned value is ignored; callers assign "refresh" only to trigger this.
            // Raising a change to a non-empty filter and then back to the empty string makes bound
            // views always see two changes and re-apply their filtering, even though the final
            // value stays empty. When the user's SchedulerOwnEvents flag is set, the resource
            // type, entity type and group filters are reset to their defaults first.
            set
            {
                if (SystemSettings.CurrentUser.SchedulerOwnEvents)
                {
                    _schedulerUserSettings.ResourceType = ResourcesTypes.All;
                    _schedulerUserSettings.EntityType = -1;
                    _selectedGroupFilter = "all";
                    RaisePropertyChanged("SelectedRibbonButtonEntityType");
                    RaisePropertyChanged("SelectedGroupFilter");
                }
                RaisePropertyChanged("SchedulerOwnEvents");
                _resourcesFilter = "EntityType=''";
                RaisePropertyChanged("ResourcesFilter");
                _resourcesFilter = "";
                RaisePropertyChanged("ResourcesFilter");
            }
        }

        public string UserName => SystemSettings.CurrentUser.Name;

        public HashSet<string> SchedulerResourcesGroups => _schedulerResourcesGroups;

        public Intervention Intervention
        {
            get => _intervention;
            set => _intervention = value;
        }

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Providers and _instance are set first because the load steps below use them. Field
        /// definitions must exist before LoadSchedulerUserSettings builds the tooltip view from
        /// them, and user settings must be loaded before LoadResourceData assigns ResourcesFilter,
        /// which reads them.
        /// </summary>
        public SchedulerViewModel()
        {
            _resourceProvider = new SchedulerResourceProvider();
            _schedulerCrmProvider = new SchedulerCrmProvider();
            _entityProvider = new EntityProvider();

            _presenter = new SchedulerPresenter();

            _instance = this;

            LoadAppointmentFields();
            // The database is read only in Spa mode; otherwise the appointments already in
            // GlobalListAppointments are used.
            LoadAppointments(GlobalVars.XDSpa);
            LoadSchedulerSettings();
            LoadSchedulerUserSettings();
            LoadResourceData(false);
            LoadUserPreferences();
            LoadCustomers(GlobalVars.XDSpa);

            // Spa mode also builds the resource group set and a customer view model; outside Spa
            // mode CustomerVM stays null.
            if (GlobalVars.XDSpa)
            {
                ResetSchedulerResourcesGroups();
                _customerVM = new CustomerViewModel();
            }

            WriteLog("Abrir");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Thirteen pairs of appointment property name and translated caption; the keys must match
        /// int properties of AppointmentPreferencesBE, because LoadAppointmentToolTipView reads
        /// them by reflection. The EntityKeyId caption depends on Spa mode.
        /// </summary>
        private void LoadAppointmentFields()
        {
            _appointmentFields = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("Subject", Language.Translate(33383)),
                new KeyValuePair<string, string>("Location", Language.Translate(33384)),
                new KeyValuePair<string, string>("Duration", Language.Translate(33385)),
                new KeyValuePair<string, string>("Start", Language.Translate(33386)),
                new KeyValuePair<string, string>("End", Language.Translate(33387)),
                new KeyValuePair<string, string>("AllDay", Language.Translate(33388)),
                new KeyValuePair<string, string>("EntityKeyId", GlobalVars.XDSpa ? Language.Translate(33389) : Language.Translate(33390)),
                new KeyValuePair<string, string>("Resources", Language.Translate(33391)),
                new KeyValuePair<string, string>("Label", Language.Translate(33392)),
                new KeyValuePair<string, string>("Status", Language.Translate(33393)),
                new KeyValuePair<string, string>("Reminder", Language.Translate(33394)),
                new KeyValuePair<string, string>("Recurrence", Language.Translate(33395)),
                new KeyValuePair<string, string>("Description", Language.Translate(33396))
            };
        }



        /// <summary>
        /// Has the EventHandler signature so it can be subscribed directly to an event; it always
        /// reloads from the database.
        /// </summary>
        public static void RefreshData(object sender, EventArgs e)
        {
            RefreshData(true);
        }

        /// <summary>
        /// Does nothing until a view model has been constructed. Appointments are reloaded before
        /// resources, then RefreshSchedulerDataRequest tells listeners to redraw.
        /// </summary>
        public static void RefreshData(bool loadFromDb)
        {
            if (_instance != null)
            {

                _instance.LoadAppointments(loadFromDb);
                _instance.LoadResourceData(loadFromDb);

                if (RefreshSchedulerDataRequest != null)
                {
                    RefreshSchedulerDataRequest(null, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Command entry point for the ribbon; the parameter is ignored and a full database reload
        /// follows.
        /// </summary>
        public void RefreshData(CommandParameter obj)
        {
            RefreshData(null, null);
        }

        /// <summary>
        /// Each id is re-read from the database and replaces its entry in the global list; ids not
        /// already in that list are skipped, not added. The local bound list is then rebuilt from
        /// the global list without another full database load.
        /// </summary>
        public void RefreshAppointments(List<int> ids)
        {
            if (_instance != null)
            {
                AppointmentProvider provider = new AppointmentProvider(true);

                foreach (int id in ids)
                {
                    int index = GlobalVars.GlobalListAppointments.FindIndex(x => x.Id == id);
                    if (index >= 0)
                    {
                        GlobalVars.GlobalListAppointments[index] = provider.Get(id);
                    }
                }

                _instance.LoadAppointments(false);

                if (RefreshSchedulerDataRequest != null)
                {
                    RefreshSchedulerDataRequest(null, new EventArgs());
                }
            }
        }

        /// <summary>
        /// With fromDB false, the bound list is rebuilt from GlobalListAppointments as it stands.
        /// </summary>
        public void LoadAppointments(bool fromDB = false)
        {
            if (fromDB) GlobalVars.GlobalListAppointments = new AppointmentProvider(true).GetAll();

            // The bound list is filled with the Clone() results rather than with the global
            // entries themselves.
            var result = GlobalVars.GlobalListAppointments.Select(objEntity => (AppointmentBE)objEntity.Clone()).ToList();

            // List change events are switched off during the clear-and-fill so bound controls do
            // not react to each item; a single AppointmentsData property change then signals the
            // whole new content.
            _appointmentsData.RaiseListChangedEvents = false;
            _appointmentsData.Clear();
            foreach (AppointmentBE item in result)
            {
                _appointmentsData.Add(item);
            }
            _appointmentsData.RaiseListChangedEvents = true;
            RaisePropertyChanged("AppointmentsData");
        }



        /// <summary>
        /// The global resource list is fetched when it is still null or when fromDB is true; this
        /// view model then shares that same BindingList rather than copying it.
        /// </summary>
        public void LoadResourceData(bool fromDB = false)
        {
            if (GlobalVars.GlobalListSchedulerResources == null | fromDB)
                GlobalVars.GlobalListSchedulerResources = new BindingList<SchedulerResourceBE>(_resourceProvider.GetAll().ToList());
            _resourcesData = GlobalVars.GlobalListSchedulerResources;

            RaisePropertyChanged("ResourceData");
            // Forces bound views to re-filter against the new resource list.
            ResourcesFilter = "refresh";

            // Page size is the resource count capped at 10: with 7 resources it is 7, with 25 it
            // is 10, and with none it is 0.
            if (_resourcesData.Count < 10)
            {
                ResourcesPerPage = _resourcesData.Count;
            }
            else
            {
                ResourcesPerPage = 10;
            }
        }


        /// <summary>
        /// In Spa mode only entities with EntityType 0, or with a Types entry whose Value.Id is 0,
        /// are kept. Outside Spa mode either a fresh database list or the global list is used
        /// unfiltered.
        /// </summary>
        public void LoadCustomers(bool getFromDB)
        {
            if (GlobalVars.XDSpa)
            {
                if (getFromDB) GlobalVars.GlobalListEntity = _entityProvider.GetAll();
                _entities = GlobalVars.GlobalListEntity.FindAll(
                    x => x.EntityType == 0 || x.Types.FirstOrDefault(y => y.Value.Id == 0).Value != null);
            }
            else
            {
                if (getFromDB) _entities = _entityProvider.GetAll(); else _entities = GlobalVars.GlobalListEntity;
            }
        }

        /// <summary>
        /// Returns the InterventionGuid of the global appointment whose Id equals an int argument.
        /// Non-int or null arguments, unknown ids and any exception during the lookup all give
        /// Guid.Empty.
        /// </summary>
        public Guid IsIntervention(object p)
        {
            if (p != null && p is int)
            {
                AppointmentBE app = null;

                try
                {
                    app = GlobalVars.GlobalListAppointments.FirstOrDefault(x => x.Id == ((int)p));

                    if (app != null)
                    {
                        if (app != null)
                        {
                            return app.InterventionGuid;
                        }
                    }
                }
                catch (System.Exception)
                {
                    return System.Guid.Empty;
                }  
            }

            return System.Guid.Empty;
        }

        /// <summary>
        /// Action holds the numeric enum value; values outside SchedulerGroupType are ignored
        /// without a message. A null parameter, a null action or a missing permission raises
        /// ShowErrorPermissionRequest instead.
        /// </summary>
        public void SelectGroupType(CommandParameter param)
        {
            if (param != null && param.Action != null && SystemSettings.CurrentUser.CheckActionPermission(param.CommandId))
            {
                int groupType = Convert.ToInt32(param.Action);
                if (Enum.IsDefined(typeof(SchedulerGroupType), groupType))
                {
                    SelectedGroupType = (SchedulerGroupType)groupType;
                }
            }
            else
            {
                if (ShowErrorPermissionRequest != null)
                    ShowErrorPermissionRequest(null, null);
            }
        }

        /// <summary>
        /// Same flow as SelectGroupType, with SchedulerViewType.
        /// </summary>
        public void SelectViewType(CommandParameter param)
        {
            if (param != null && param.Action != null && SystemSettings.CurrentUser.CheckActionPermission(param.CommandId))
            {
                int viewType = Convert.ToInt32(param.Action);
                if (Enum.IsDefined(typeof(SchedulerViewType), viewType))
                {
                    SelectedViewType = (SchedulerViewType)viewType;
                }
            }
            else
            {
                if (ShowErrorPermissionRequest != null)
                    ShowErrorPermissionRequest(null, null);
            }
        }

        /// <summary>
        /// Only stores the flag and asks the view to redraw; persisting it is left to
        /// SaveUserPreferences.
        /// </summary>
        public void UpdateShowResourceImage(bool showResourceImage)
        {
            _showResourceImage = showResourceImage;
            if (UpdateShowResourceImageRequest != null)
            {
                UpdateShowResourceImageRequest(null, null);
            }
        }

        public void GetSchedulerMenu()
        {
            if (GetSchedulerMenuRequest != null)
            {
                GetSchedulerMenuRequest(null, new EventArgs());
            }
        }

        /// <summary>
        /// The command parameter is ignored; the view decides which appointment to open.
        /// </summary>
        internal void OpenAppointment(CommandParameter obj)
        {
            if (OpenAppointmentRequest != null)
            {
                OpenAppointmentRequest(null, null);
            }
        }

        /// <summary>
        /// The command parameter is ignored; the view performs the delete and later calls
        /// AppointmentsDeleted.
        /// </summary>
        internal void DeleteAppointment(CommandParameter obj)
        {
            if (DeleteAppointmentRequest != null)
            {
                DeleteAppointmentRequest(null, null);
            }
        }

        /// <summary>
        /// Returns translated error messages and an empty list when the appointment passes. Subject
        /// must be non-empty and under 100 characters; a 100-character subject fails because the
        /// check is &gt;= 100. Location must be under 100 and Description under 255 when present. A
        /// missing subject and a long subject give different messages, never both.
        /// </summary>
        public List<string> VerifyAppointment(AppointmentBE appointment)
        {
            List<string> result = new List<string>();

            if (string.IsNullOrEmpty(appointment.Subject))
            {
                result.Add(Language.Translate(33421));
            }
            else if (appointment.Subject.Length >= 100)
            {
                result.Add(Language.Translate(36753));
            }

            if (!string.IsNullOrEmpty(appointment.Location) && appointment.Location.Length >= 100)
            {
                result.Add(Language.Translate(36754));
            }

            if (!string.IsNullOrEmpty(appointment.Description) && appointment.Description.Length >= 255)
            {
                result.Add(Language.Translate(42764));
            }

            return result;
        }

        /// <summary>
        /// Deletes each id in turn and returns false as soon as one delete fails. In that case the
        /// appointments are reloaded from the database, an error is shown, and the remaining ids
        /// are left unprocessed. Ids that cannot be found are logged and skipped without changing
        /// the result.
        /// </summary>
        public bool AppointmentsDeleted(List<int> ids)
        {
            bool isValid = true;

            WriteLog("Apagar (method)", ids);

            foreach (int tmpId in ids)
            {
                AppointmentBE appointment = _presenter.GetFromGlobal(tmpId);

                WriteLog("Apagar antes validar", appointment);

                if (appointment != null)
                {
                    WriteLog("Apagar antes gravar", appointment);

                    if (!_presenter.Delete(appointment))
                    {
                        WriteLog("Apagar não gravado", appointment);

                        isValid = false;

                        LoadAppointments(true);

                        if (GlobalVars.XDSpa)
                            MessageDispatcher.Show(Language.Translate(33398), Language.Translate(33397), MessageButton.OK, MessageImage.Error);
                        else
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33397), Language.Translate(33398));
                        break;
                    }
                    else
                    {
                        WriteLog("Apagar gravado", appointment);

                        // A deleted appointment linked to an intervention gets that intervention's
                        // ToScheduler flag cleared. The user is then asked, with No as the default
                        // answer, whether to delete the intervention as well; No saves the
                        // intervention with the flag cleared.
                        if (!appointment.InterventionGuid.Equals(Guid.Empty))
                        {

                            var interventionPro = new InterventionProvider();
                            var intervention = interventionPro.Get(appointment.InterventionGuid);
                            if (intervention != null)
                            {

                                intervention.ToScheduler = false;

                                var res1 = MessageDispatcher.Show(Language.Translate(42765), Language.Translate(41905), MessageButton.YesNo, MessageImage.Question, MessageResult.No);

                                if (res1 == MessageResult.Yes) interventionPro.Delete(intervention);
                                else interventionPro.Save(intervention, false);

                            }

                        }
                    }
                }
                else
                {
                    WriteLog("Apagar não validado", appointment);
                }
            }

            return isValid;
        }


        /// <summary>
        /// Saves edited appointments from the bound list. Because SingleOrDefault is used, two
        /// entries with the same Id throw. A rejected overlap or a failed save reloads data and
        /// returns false at once, leaving later ids unsaved; ids not found are logged and skipped.
        /// </summary>
        public bool AppointmentsChanged(List<int> ids)
        {
            WriteLog("Alteração (method)", ids);

            foreach (int tmpId in ids)
            {
                AppointmentBE appointment = _appointmentsData.SingleOrDefault(x => x.Id == tmpId);

                WriteLog("Alteração antes validar", appointment);

                if (appointment != null)
                {
                    // Overlaps are checked only when the type-wide settings forbid resource
                    // overlaps; any overlap found aborts the whole batch.
                    if (!_schedulerSettings.AllowResourceAppointmentOverlap && (_presenter.GetAppointmentOverlaps(appointment).Count > 0))
                    {
                        WriteLog("Alteração rejeitada (sobreposição)", appointment);

                        if (GlobalVars.XDSpa)
                            MessageDispatcher.Show(Language.Translate(42767), Language.Translate(42770), MessageButton.OK, MessageImage.Error);
                        else
                            MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(42770), Language.Translate(42767));
                        LoadAppointments(true);

                        if (RefreshSchedulerDataRequest != null)
                        {
                            RefreshSchedulerDataRequest(null, new EventArgs());
                        }
                        return false;
                    }

                    WriteLog("Alteração antes de gravar", appointment);

                    // An id below 1 is treated as a new record in the save call.
                    if (!_presenter.Save(appointment, tmpId < 1))
                    {
                        WriteLog("Alteração não gravou");

                        LoadAppointments(true);
                        if (GlobalVars.XDSpa)
                            MessageDispatcher.Show(Language.Translate(33399), Language.Translate(33397), MessageButton.OK, MessageImage.Error);
                        else
                            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33397), Language.Translate(33399));
                        return false;
                    }
                    else
                    {
                        WriteLog("Alteração gravada", appointment);


                        // Syncs the linked intervention's opening time and estimated conclusion
                        // with the appointment. A pending Intervention set by
                        // RaiseInterventionEditRequest is used in place of a fresh database read,
                        // and it is cleared afterwards so it applies to one appointment only.
                        if (appointment.InterventionGuid != Guid.Empty)
                        {
                            try
                            {
                                var interventionPro = new InterventionProvider();
                                Intervention newT;


                                if (Intervention == null)
                                    newT = interventionPro.Get(appointment.InterventionGuid);
                                else
                                    newT = Intervention;

                                if (newT != null)
                                {
                                    string result = string.Empty;

                                    newT.OpeningTime = appointment.StartTime;
                                    newT.EstimatedConclusion = appointment.EndTime;

                                    // When the customer changes on an intervention with a non-zero
                                    // contract id, a warning is built and the save is skipped. The
                                    // EntityKeyId is still assigned in memory on that object.
                                    if (appointment.EntityKeyId != newT.EntityKeyId && newT.EntityContractId != 0)
                                        result += Language.Translate(42771);
                                    newT.EntityKeyId = appointment.EntityKeyId;

                                    if(result == string.Empty)
                                        interventionPro.Save(newT, false);
                                    else
                                        MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33397), result);
                                }
                                    

                                Intervention= null;
                            }
                            catch (Exception er)
                            {
                                Log.Write(er);
                                
                                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33397), Language.Translate(33399));
                            }
                        }
                    }
                }
                else
                {
                    WriteLog("Alteração não validada", appointment);
                }
            }
            return true;
        }

        /// <summary>
        /// Saves newly created appointments. Each pass looks up the bound-list item whose Id is -1,
        /// not the one matching tempId; tempId is only passed on in UpdateIdRequest. An overlap or
        /// a failed save reloads data, raises RefreshSchedulerDataRequest and returns false.
        /// </summary>
        public bool AppointmentsInserted(List<int> ids)
        {
            WriteLog("Adicionar (method)", ids);

            foreach (int tempId in ids)
            {
                AppointmentBE appointment = _appointmentsData.FirstOrDefault(x => x.Id == -1);

                WriteLog("Adicionar antes validar", appointment);

                if (appointment != null)
                {
                    if (!_schedulerSettings.AllowResourceAppointmentOverlap && (_presenter.GetAppointmentOverlaps(appointment).Count > 0))
                    {
                        WriteLog("Adicionar rejeitado (sobreposição)", appointment);

                        if (GlobalVars.XDSpa)
                            MessageDispatcher.Show(Language.Translate(42767), Language.Translate(42770), MessageButton.OK, MessageImage.Error);
                        else
                            MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(42770), Language.Translate(42767));

                        LoadAppointments(true);

                        if (RefreshSchedulerDataRequest != null)
                        {
                            RefreshSchedulerDataRequest(null, new EventArgs());
                        }
                        return false;
                    }
                    else
                    {
                        WriteLog("Adicionar antes de gravar", appointment);

                        // Save is called with the new-record flag set; afterwards the Id on the
                        // appointment is sent as NewId so the view can replace tempId.
                        if (_presenter.Save(appointment, true))
                        {
                            WriteLog("Adicionar gravado", appointment);

                            if (UpdateIdRequest != null)
                            {
                                UpdateIdRequest(this, new AppointmentEventArgs { NewId = appointment.Id, TempId = tempId });
                            }
                        }
                        else
                        {
                            WriteLog("Adicionar não gravou", appointment);

                            LoadAppointments(true);
                            if (GlobalVars.XDSpa)
                                MessageDispatcher.Show(Language.Translate(33400), Language.Translate(33397), MessageButton.OK, MessageImage.Error);
                            else
                                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(33397), Language.Translate(33400));

                            if (RefreshSchedulerDataRequest != null)
                            {
                                RefreshSchedulerDataRequest(null, new EventArgs());
                            }
                            return false;
                        }
                    }
                }
                else
                {
                    WriteLog("Adicionar não validado", appointment);
                }
            }
            return true;
        }

        /// <summary>
        /// Persists only the reminder of the appointment; a null appointment returns false without
        /// calling the presenter.
        /// </summary>
        public bool AppointmentReminderChanged(AppointmentBE app)
        {
            return app != null && _presenter.SaveReminder(app);
        }

        /// <summary>
        /// Only the permission on the command id is checked; the view builds the preview when
        /// PrintPreviewRequest fires.
        /// </summary>
        public void PreviewPrint(CommandParameter param)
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
                    ShowErrorPermissionRequest(null, null);
            }
        }

        /// <summary>
        /// The filter is reset to all resources and entity type -1 before the parameter narrows it.
        /// Parameter1 carries a Type: Entity selects entities, with ExtraData as the entity type
        /// number when present; UserBE selects users, ItemBE selects items, anything else keeps
        /// All. The filter refresh and ribbon notification run even when permission is denied.
        /// </summary>
        public void FilterResourcesType(CommandParameter obj)
        {
            if (SystemSettings.CurrentUser.CheckActionPermission(obj.CommandId))
            {
                _schedulerUserSettings.ResourceType = ResourcesTypes.All;
                _schedulerUserSettings.EntityType = -1;

                if (obj != null && obj.Parameter1 != null)
                {
                    if (obj.Parameter1 == typeof(Entity))
                    {
                        _schedulerUserSettings.ResourceType = ResourcesTypes.Entity;
                        if (obj.ExtraData != null) _schedulerUserSettings.EntityType = (int)obj.ExtraData;
                    }
                    else if (obj.Parameter1 == typeof(UserBE))
                    {
                        _schedulerUserSettings.ResourceType = ResourcesTypes.User;
                    }
                    else if (obj.Parameter1 == typeof(ItemBE))
                    {
                        _schedulerUserSettings.ResourceType = ResourcesTypes.Item;
                    }
                    else
                    {
                        _schedulerUserSettings.ResourceType = ResourcesTypes.All;
                    }
                }
            }
            else
            {
                if (ShowErrorPermissionRequest != null)
                    ShowErrorPermissionRequest(null, null);
            }

            ResourcesFilter = "refresh";
            RaisePropertyChanged("SelectedRibbonButtonEntityType");
        }

        /// <summary>
        /// The "all" button carries no ExtraData, so it falls into the else branch; group buttons
        /// carry their group name as a string.
        /// </summary>
        public void FilterResourcesGroups(CommandParameter obj)
        {
            if (obj.ExtraData != null && obj.ExtraData is string && !string.IsNullOrEmpty(obj.ExtraData.ToString()))
            {
                _selectedGroupFilter = obj.ExtraData.ToString();
            }
            else
            {
                _selectedGroupFilter = "all";
            }

            ResourcesFilter = "refresh";
            RaisePropertyChanged("SelectedGroupFilter");
        }
        
        /// <summary>
        /// Reloads preferences and user settings for the newly logged-in user. If
        /// DisableStartupActiveVariables has not been called yet, the Day view override is applied
        /// again to this user's settings.
        /// </summary>
        public void ChangeUser()
        {
            RaisePropertyChanged("UserName");
            LoadUserPreferences();
            LoadSchedulerUserSettings();
            ResourcesFilter = "Refresh";
        }

        /// <summary>
        /// Action strings match those given to the buttons built in CreateSchedulerSettingsMenu;
        /// unknown actions do nothing. "openPanel" passes the button's command id, the panel key,
        /// as the event sender.
        /// </summary>
        public void SchedulerSettingsMenu(CommandParameter obj)
        {
            if (obj != null && SystemSettings.CurrentUser.CheckActionPermission(obj.CommandId))
            {
                switch (obj.Action)
                {
                    case "open":
                        if (OpenSchedulerSettingsRequest != null)
                        {
                            OpenSchedulerSettingsRequest(null, null);
                        }

                        break;
                    case "save":
                        if (SaveSchedulerSettingsRequest != null)
                        {
                            SaveSchedulerSettingsRequest(null, null);
                        }

                        break;
                    case "openPanel":
                        if (OpenPanelSchedulerSettingsRequest != null)
                        {
                            OpenPanelSchedulerSettingsRequest(obj.CommandId, null);
                        }

                        break;
                    case "resetView":
                        if (ResetViewSchedulerSettingsRequest != null)
                        {
                            ResetViewSchedulerSettingsRequest(null, null);
                        }

                        break;
                    case "exit":
                        if (ExitSchedulerSettingsRequest != null)
                        {
                            ExitSchedulerSettingsRequest(null, null);
                        }

                        break;
                }
            }
            else
            {
                if (ShowErrorPermissionRequest != null)
                    ShowErrorPermissionRequest(null, null);
            }
        }

        public void ChangeSchedulerUserSettings(CommandParameter obj)
        {
            if (obj != null && SystemSettings.CurrentUser.CheckActionPermission(obj.CommandId))
            {
                if (OpenSchedulerUserSettingsRequest != null)
                {
                    OpenSchedulerUserSettingsRequest(null, null);
                }
            }
            else
            {
                if (ShowErrorPermissionRequest != null)
                    ShowErrorPermissionRequest(null, null);
            }
        }

        /// <summary>
        /// Persists the in-memory resource image flag into the current user's preferences.
        /// </summary>
        public void SaveUserPreferences()
        {
            SystemSettings.CurrentUser.Preferences.ShowSchedulerResourceImage = _showResourceImage;
            ConfigHelper.Save(SystemSettings.CurrentUser.Preferences, SecondaryIdMode.User);
        }

        /// <summary>
        /// Saves per user, then refreshes every binding that depends on user settings, including
        /// the tooltip layout, which is rebuilt from the saved preferences.
        /// </summary>
        public void SaveSchedulerUserSettings()
        {
            ConfigHelper.Save(_schedulerUserSettings, SecondaryIdMode.User);
            RaisePropertyChanged("SelectedGroupType");
            RaisePropertyChanged("SelectedViewType");
            RaisePropertyChanged("SelectedRibbonButtonEntityType");
            LoadAppointmentToolTipView();
            ResourcesFilter = "refresh";
        }

        /// <summary>
        /// Global settings are stored with SecondaryIdMode.Type, unlike the per-user ones. Outside
        /// Spa mode the group menu is rebuilt here; in Spa mode a handler does it.
        /// </summary>
        public void SaveSchedulerSettings()
        {
            // Type settings, the general configuration and both CRM lists are saved in that order
            // before the menus and filters are refreshed.
            ConfigHelper.Save(_schedulerSettings, SecondaryIdMode.Type);

            ConfigProvider provider = new ConfigProvider();
            provider.Save(GlobalVars.GlobalXConfigBE.OtherConfigurations);

            _schedulerCrmProvider.Save(_schedulerCrmCategories);
            _schedulerCrmProvider.Save(_schedulerCrmStatuses);

            if (!GlobalVars.XDSpa)
            {
                ChangeFilterGroupsMenu();
            }
            else
            {
                if (ChangeSpaFilterGroupsMenuRequest != null)
                {
                    ChangeSpaFilterGroupsMenuRequest(null, new EventArgs());
                }
            }

            // When the selected group no longer exists after the edit, the filter returns to "all"
            // so the view does not filter on a vanished group.
            if (!_schedulerResourcesGroups.Contains(_selectedGroupFilter))
            {
                _selectedGroupFilter = "all";
            }

            ResourcesFilter = "refresh";
            RaisePropertyChanged("SelectedGroupFilter");

            if (RefreshSchedulerDataRequest != null)
            {
                RefreshSchedulerDataRequest(null, new EventArgs());
            }
        }

        /// <summary>
        /// Applies settings from the settings panel. For each loaded resource, the group, work time
        /// and work days are taken from the matching entry of the given collections, and only
        /// resources that actually changed are saved. The group set is rebuilt along the way. Each
        /// resource is expected to have an entry in schedulerResourceGroups, because its Group is
        /// read without a null check.
        /// </summary>
        public void SetSchedulerSettings(SchedulerSettings schedulerSettings, bool crmLink, IEnumerable<SchedulerResourceBE> schedulerResourceGroups, IEnumerable<SchedulerResourceBE> resourcesWorkTime, IEnumerable<SchedulerResourceBE> resourcesWorkDays, IEnumerable<SchedulerCrmCategoriesBE> categories, IEnumerable<SchedulerCrmStatusesBE> statuses)
        {
            _schedulerSettings = schedulerSettings;
            GlobalVars.GlobalXConfigBE.OtherConfigurations.SchedulerCrmLink = crmLink;
            _schedulerCrmCategories = categories.ToList();
            _schedulerCrmStatuses = statuses.ToList();

            _schedulerResourcesGroups.Clear();

            for (int i = 0; i < _resourcesData.Count; i++)
            {
                bool modified = false;
                SchedulerResourceBE objGroup = schedulerResourceGroups.FirstOrDefault(x => x.Id == _resourcesData[i].Id);

                if (_resourcesData[i].Group != objGroup.Group)
                {
                    _resourcesData[i].Group = objGroup.Group;
                    modified = true;
                }

                if (!string.IsNullOrEmpty(objGroup.Group) && !_schedulerResourcesGroups.Contains(objGroup.Group))
                {
                    _schedulerResourcesGroups.Add(objGroup.Group);
                }

                SchedulerResourceBE objWorkTime = resourcesWorkTime.FirstOrDefault(x => x.Id == _resourcesData[i].Id);
                // A resource missing from resourcesWorkTime loses its own work time: HasWorkTime
                // is cleared, and the times already stored on it are left unchanged.
                if (objWorkTime != null)
                {
                    if (!_resourcesData[i].HasWorkTime || _resourcesData[i].WorkTimeStart != objWorkTime.WorkTimeStart || _resourcesData[i].WorkTimeEnd != objWorkTime.WorkTimeEnd)
                    {
                        _resourcesData[i].HasWorkTime = true;
                        _resourcesData[i].WorkTimeStart = objWorkTime.WorkTimeStart;
                        _resourcesData[i].WorkTimeEnd = objWorkTime.WorkTimeEnd;
                        modified = true;
                    }
                }
                else
                {
                    if (_resourcesData[i].HasWorkTime)
                    {
                        _resourcesData[i].HasWorkTime = false;
                        modified = true;
                    }
                }

                // This index reads the global list, which LoadResourceData made the same list
                // object as _resourcesData, so the same resource is matched.
                SchedulerResourceBE objWorkDays = resourcesWorkDays.FirstOrDefault(x => x.Id == GlobalVars.GlobalListSchedulerResources[i].Id);
                if (objWorkDays != null)
                {
                    if (!_resourcesData[i].HasWorkDays || _resourcesData[i].WorkDays != objWorkDays.WorkDays)
                    {
                        _resourcesData[i].HasWorkDays = true;
                        _resourcesData[i].WorkDays = objWorkDays.WorkDays;
                        modified = true;
                    }
                }
                else
                {
                    if (_resourcesData[i].HasWorkDays)
                    {
                        _resourcesData[i].HasWorkDays = false;
                        modified = true;
                    }
                }

                if (modified)
                {
                    _resourceProvider.Save(_resourcesData[i], false);
                }
            }
        }

        /// <summary>
        /// Builds the alternate ribbon shown while the settings panel is open, with three groups:
        /// save; one button per panel plus a reset-view button; and exit. Each dictionary entry
        /// gives the panel key used as command id and its caption. _schedulerMenu must already be
        /// set through SchedulerGroup, since its key and caption are reused.
        /// </summary>
        public void CreateSchedulerSettingsMenu(Dictionary<string, string> menu)
        {
            _schedulerSettingsMenu = new MenuGroup(_schedulerMenu.Key, _schedulerMenu.Caption + " : " + Language.Translate(36872));

            MenuGroup saveGroup = new MenuGroup("SchedulerSettingsSave", Language.Translate(30427));
            saveGroup.Items.Add(CreateMenuButton("saveSettings", "", "save", "16x16/save.png", "32x32/save.png", SchedulerSettingsMenu));

            MenuGroup panelGroup = new MenuGroup("SchedulerSettingsPanels", Language.Translate(37062));

            if (menu != null && menu.Count > 0)
            {
                foreach (KeyValuePair<string, string> item in menu)
                {
                    panelGroup.Items.Add(CreateMenuButton(item.Key, item.Value, "openPanel", "16x16/panel.png", "32x32/panel.png", SchedulerSettingsMenu));
                }
            }

            panelGroup.Items.Add(CreateMenuButton("resetSettingsView", Language.Translate(30938), "resetView", "16x16/panels.png", "32x32/panels.png", SchedulerSettingsMenu));

            MenuGroup exit = new MenuGroup("SchedulerSettingsExit", Language.Translate(30354));
            exit.Items.Add(CreateMenuButton("exitSettings", "", "exit", "16x16/close_window.png", "32x32/close_window.png", SchedulerSettingsMenu));

            _schedulerSettingsMenu.Items.Add(saveGroup);
            _schedulerSettingsMenu.Items.Add(panelGroup);
            _schedulerSettingsMenu.Items.Add(exit);
        }

        /// <summary>
        /// Swaps the ribbon between the normal scheduler menu and the settings menu, comparing by
        /// reference. The main window is notified only on an actual change. Unknown names are
        /// ignored.
        /// </summary>
        public void ChangeSchedulerRibbon(string menu)
        {
            switch (menu)
            {
                case "schedulerMenu":
                    if (_schedulerGroup != _schedulerMenu)
                    {
                        _schedulerGroup = _schedulerMenu;
                        MainWindowViewModel.OnMenuChanged(this, _schedulerGroup.Key, _schedulerGroup);
                    }

                    break;
                case "schedulerSettingsMenu":
                    if (_schedulerGroup != _schedulerSettingsMenu)
                    {
                        _schedulerGroup = _schedulerSettingsMenu;
                        MainWindowViewModel.OnMenuChanged(this, _schedulerGroup.Key, _schedulerGroup);
                    }

                    break;
            }
        }

        /// <summary>
        /// Collects the distinct non-empty Group values of the loaded resources; resources without
        /// a group add nothing.
        /// </summary>
        public void ResetSchedulerResourcesGroups()
        {
            _schedulerResourcesGroups.Clear();
            foreach (SchedulerResourceBE item in _resourcesData)
            {
                if (!string.IsNullOrEmpty(item.Group) && !_schedulerResourcesGroups.Contains(item.Group))
                {
                    _schedulerResourcesGroups.Add(item.Group);
                }
            }
        }

        /// <summary>
        /// Rebuilds the group filter ribbon: an "all" button first, then one check button per group
        /// in the set's enumeration order. With more than four groups, the first three get their
        /// own buttons and the rest go into a "more" split button. For example, five groups give
        /// buttons group_1 to group_3 and a dropdown holding group_4 and group_5; four groups give
        /// four plain buttons.
        /// </summary>
        public void ChangeFilterGroupsMenu()
        {
            if (_filterGroups != null)
            {
                _filterGroups.Items.Clear();
                _filterGroups.Items.Add(
                    CreateCheckMenuButton(
                        "all",
                        Language.Translate(32862),
                        new CommandParameter("group_0"),
                        "16x16/employees.png",
                        "32x32/employees.png",
                        FilterResourcesGroups,
                        new BindingOperation(this, "SelectedGroupFilter", "RalnoRa.GC.Utils.MatchValueToParameterConveter", "all", ModeOfBinding.OneWay)));

                int resourcesGroups = _schedulerResourcesGroups.Count;
                int index = 0;

                SplitMenuButton moreGroups = CreateSplitMenuButton("more_groups", Language.Translate(37380), "16x16/entityType.png", "32x32/entityType.png");
                foreach (string resGroup in _schedulerResourcesGroups)
                {
                    index++;
                    if (resourcesGroups > 4 && index > 3)
                    {

                        moreGroups.Items.Add(
                            CreateCheckMenuButton(
                                "group_" + index.ToString(),
                                resGroup,
                                new CommandParameter("group_" + index.ToString())
                                {
                                    ExtraData = resGroup
                                },
                                "16x16/employees.png",
                                "32x32/employees.png",
                                FilterResourcesGroups,
                                new BindingOperation(this, "SelectedGroupFilter", "RalnoRa.GC.Utils.MatchValueToParameterConveter", resGroup, ModeOfBinding.OneWay)));

                        continue;
                    }

                    _filterGroups.Items.Add(
                        CreateCheckMenuButton(
                            "group_" + index.ToString(),
                            resGroup,
                            new CommandParameter("group_" + index.ToString())
                            {
                                ExtraData = resGroup
                            },
                            "16x16/employees.png",
                            "32x32/employees.png",
                            FilterResourcesGroups,
                            new BindingOperation(this, "SelectedGroupFilter", "RalnoRa.GC.Utils.MatchValueToParameterConveter", resGroup, ModeOfBinding.OneWay)));
                }

                // The split button is added only when it received groups, so with four or fewer
                // groups no dropdown appears.
                if (moreGroups.Items.Count > 0)
                {
                    _filterGroups.Items.Add(moreGroups);
                }

                MainWindowViewModel.OnMenuChanged(this, _filterGroups.Key, _filterGroups);
            }
        }

        /// <summary>
        /// These properties are computed from the user settings, so change notifications are raised
        /// by hand to update the ribbon toggles.
        /// </summary>
        public void UpdateSelectViewRibbonButtons()
        {
            RaisePropertyChanged("SchedulerViewTypeDay");
            RaisePropertyChanged("SchedulerViewTypeWorkWeek");
            RaisePropertyChanged("SchedulerViewTypeWeek");
            RaisePropertyChanged("SchedulerViewTypeMonth");
            RaisePropertyChanged("SchedulerViewTypeTimeLine");
        }

        public bool SchedulerViewTypeDay => _schedulerUserSettings.ViewType == SchedulerViewType.Day;

        public bool SchedulerViewTypeWorkWeek => _schedulerUserSettings.ViewType == SchedulerViewType.WorkWeek;

        public bool SchedulerViewTypeWeek => _schedulerUserSettings.ViewType == SchedulerViewType.Week;

        public bool SchedulerViewTypeMonth => _schedulerUserSettings.ViewType == SchedulerViewType.Month;

        public bool SchedulerViewTypeTimeLine => _schedulerUserSettings.ViewType == SchedulerViewType.Timeline;

        public void UpdateSelectGroupRibbonButtons()
        {
            RaisePropertyChanged("SelectGroupTypeNone");
            RaisePropertyChanged("SelectGroupTypeDate");
            RaisePropertyChanged("SelectGroupTypeResource");
        }

        public bool SelectGroupTypeNone => _schedulerUserSettings.GroupType == SchedulerGroupType.None;

        public bool SelectGroupTypeDate => _schedulerUserSettings.GroupType == SchedulerGroupType.Date;

        public bool SelectGroupTypeResource => _schedulerUserSettings.GroupType == SchedulerGroupType.Resource;

        /// <summary>
        /// Maps the resource filter to a ribbon button key; EntityType 3, for example, gives
        /// "entity3" and -1 gives "allEntities". Unknown resource types give null.
        /// </summary>
        public string SelectedRibbonButtonEntityType
        {
            get
            {
                if (_schedulerUserSettings.ResourceType == ResourcesTypes.All) return "all";
                if (_schedulerUserSettings.ResourceType == ResourcesTypes.User) return "users";
                if (_schedulerUserSettings.ResourceType == ResourcesTypes.Item) return "items";
                if (_schedulerUserSettings.ResourceType == ResourcesTypes.Entity)
                {
                    if (_schedulerUserSettings.EntityType >= 0) return "entity" + _schedulerUserSettings.EntityType;
                    else return "allEntities";
                }
                return null;
            }
        }

        /// <summary>
        /// All and any other resource type give null, meaning no type restriction.
        /// </summary>
        public Type SelectedEntityFilter
        {
            get
            {
                switch (_schedulerUserSettings.ResourceType)
                {
                    case ResourcesTypes.Entity:
                        return typeof(Entity);
                    case ResourcesTypes.User:
                        return typeof(UserBE);
                    case ResourcesTypes.Item:
                        return typeof(ItemBE);
                    default:
                        return null;
                }
            }
        }

        public int EntityTypeFilter => _schedulerUserSettings.EntityType;

        public string SelectedGroupFilter => _selectedGroupFilter;

        /// <summary>
        /// Preferences are loaded from storage only when the user has none cached. Assigning
        /// ShowResourceImage raises UpdateShowResourceImageRequest.
        /// </summary>
        private void LoadUserPreferences()
        {
            if (SystemSettings.CurrentUser != null)
            {
                if (SystemSettings.CurrentUser.Preferences == null)
                {
                    SystemSettings.CurrentUser.Preferences = ConfigHelper.Load<Preferences>(SecondaryIdMode.User);
                }

                if (SystemSettings.CurrentUser.Preferences != null)
                {
                    ShowResourceImage = SystemSettings.CurrentUser.Preferences.ShowSchedulerResourceImage;
                }
            }
        }

        /// <summary>
        /// Missing stored settings fall back to defaults without the startup override. During
        /// startup a stored non-Day view is remembered and replaced by Day until
        /// DisableStartupActiveVariables restores it.
        /// </summary>
        private void LoadSchedulerUserSettings()
        {
            _schedulerUserSettings = ConfigHelper.Load<SchedulerUserSettings>(SecondaryIdMode.User);
            if (_schedulerUserSettings == null)
            {
                _schedulerUserSettings = new SchedulerUserSettings();
            }
            else
            {
                if (_IsStartupActive)
                {
                    if (_schedulerUserSettings.ViewType != SchedulerViewType.Day)
                    {
                        _IsStartupActiveViewType = _schedulerUserSettings.ViewType;
                        _schedulerUserSettings.ViewType = SchedulerViewType.Day;
                        _IsStartupActiveViewTypeModified = true;
                    }
                }
            }

            // The CRM categories and statuses are reloaded here, replacing the empty lists set by
            // LoadSchedulerSettings, so this must run after it.
            _schedulerCrmCategories = _schedulerCrmProvider.GetAll<SchedulerCrmCategoriesBE>();
            _schedulerCrmStatuses = _schedulerCrmProvider.GetAll<SchedulerCrmStatusesBE>();

            LoadAppointmentToolTipView();
            RaisePropertyChanged("SelectedGroupType");
            RaisePropertyChanged("SelectedViewType");
            RaisePropertyChanged("FieldVisibleInCalendar");
        }

        /// <summary>
        /// Restores a view type replaced during startup, then switches the startup logic off for
        /// later reloads; after the first call, further calls change nothing.
        /// </summary>
        public void DisableStartupActiveVariables()
        {
            if (_IsStartupActive)
            {
                if (_IsStartupActiveViewTypeModified)
                {
                    _schedulerUserSettings.ViewType = _IsStartupActiveViewType;
                    RaisePropertyChanged("SelectedViewType");
                }
            }

            _IsStartupActive = false;
            _IsStartupActiveViewTypeModified = false;
        }

        /// <summary>
        /// Loads the type-wide settings, or defaults when none are stored. The CRM lists start
        /// empty and are filled by LoadSchedulerUserSettings.
        /// </summary>
        private void LoadSchedulerSettings()
        {
            _schedulerSettings = ConfigHelper.Load<SchedulerSettings>(SecondaryIdMode.Type);
            if (_schedulerSettings == null)
            {
                _schedulerSettings = new SchedulerSettings();
            }

            _schedulerCrmCategories = new List<SchedulerCrmCategoriesBE>();
            _schedulerCrmStatuses = new List<SchedulerCrmStatusesBE>();

            if (_schedulerSettings == null)
            {
                _schedulerSettings = new SchedulerSettings();
            }
        }

        /// <summary>
        /// Each appointment field's preference property holds a position, and a negative value
        /// hides the field. For example, Subject at 0 and Start at 2 give slot 0
        /// "AppointmentSubject" and slot 2 "AppointmentStart". Positions must be below 14, and each
        /// preference property must hold an int, or the reflection cast fails.
        /// </summary>
        private void LoadAppointmentToolTipView()
        {
            _appointmentToolTipView = new string[14];

            int value;
            for (int i = 0; i < _appointmentFields.Count; i++)
            {
                value = (int)typeof(AppointmentPreferencesBE).GetProperty(_appointmentFields[i].Key).GetValue(_schedulerUserSettings.AppointmentPreferences, null);
                if (value >= 0)
                {
                    _appointmentToolTipView[value] = string.Format("Appointment{0}", _appointmentFields[i].Key);
                }
            }

            RaisePropertyChanged("AppointmentToolTipView");
            RaisePropertyChanged("FieldVisibleInCalendar");
        }

        /// <summary>
        /// Registers a command under the button key and sets that key as CommandId, so CanExecute
        /// checks the permission for this very button; the action string is what
        /// SchedulerSettingsMenu switches on.
        /// </summary>
        private MenuButton CreateMenuButton(string key, string caption, string action, string smallIcon, string icon, Action<CommandParameter> command)
        {
            CommandParameter commandParameter = new CommandParameter(action);
            commandParameter.CommandId = key;
            CommandBroker.Register(new DelegateCommand<CommandParameter>(key, command, CanExecute));

            return new MenuButton(key, caption, key, commandParameter)
            {
                SmallIcon = Resources.ResourceManager.GetImage(smallIcon),
                Icon = Resources.ResourceManager.GetImage(icon)
            };
        }

        /// <summary>
        /// The caller's CommandParameter receives the key as CommandId; the IsChecked binding
        /// decides the checked state, e.g. matching SelectedGroupFilter to a group name.
        /// </summary>
        private CheckMenuButton CreateCheckMenuButton(
            string key,
            string caption,
            CommandParameter commandParameter,
            string smallIcon,
            string icon,
            Action<CommandParameter> command,
            BindingOperation IsChecked,
            string hint = null)
        {
            DelegateCommand<CommandParameter> cmd = new DelegateCommand<CommandParameter>(key, command, CanExecute);
            commandParameter.CommandId = key;
            CommandBroker.Register(cmd);

            return new CheckMenuButton(key, caption, key, commandParameter, IsChecked)
            {
                SmallIcon = Resources.ResourceManager.GetImage(smallIcon),
                Icon = Resources.ResourceManager.GetImage(icon),
                Hint = hint
            };
        }

        /// <summary>
        /// Registers a command with no action, so the button opens its dropdown and runs no command
        /// of its own.
        /// </summary>
        private SplitMenuButton CreateSplitMenuButton(string key, string caption, string smallIcon, string icon, string hint = null)
        {
            CommandParameter cmdParameter = new CommandParameter(string.Empty);
            cmdParameter.CommandId = key;
            CommandBroker.Register(new DelegateCommand<CommandParameter>(key, null, CanExecute));

            return new SplitMenuButton(key, caption, key, cmdParameter)
            {
                SmallIcon = Resources.ResourceManager.GetImage(smallIcon),
                Icon = Resources.ResourceManager.GetImage(icon),
                Hint = hint
            };
        }

        /// <summary>
        /// A null parameter is allowed; otherwise the current user's permission for the command id
        /// decides.
        /// </summary>
        private bool CanExecute(CommandParameter param)
        {
            if (param == null)
            {
                return true;
            }

            return SystemSettings.CurrentUser.CheckActionPermission(param.CommandId);
        }

        /// <summary>
        /// Stores whatever intervention the handler leaves in the args so AppointmentsChanged can
        /// use it; without a handler the pending intervention is cleared and null is returned.
        /// </summary>
        public InterventionEditEventArgs RaiseInterventionEditRequest(Intervention i)
        {
            if (InterventionEditDialog != null)
            {
                var e = new InterventionEditEventArgs() { Intervention = i };
                InterventionEditDialog(this, e);
                Intervention = e.Intervention;
                return e;
            }
            else
            {
                Intervention = null;
                return null;
            }
        }

        /// <summary>
        /// Writes only when the log mode is "FULL", compared case-insensitively. Each entry starts
        /// with the mode prefix and terminal and is followed by the object serialized to JSON with
        /// Newtonsoft when one is given.
        /// </summary>
        private void WriteLog(string description, object obj = null)
        {
            if ("FULL".Equals(IniFile.LogMode, StringComparison.InvariantCultureIgnoreCase))
            {
                Log.Write((GlobalVars.XDSpa ? "XD" : "GC") + "-" + IniFile.Terminal + "\n"
           + description + (obj == null ? "" : "\n" + Newtonsoft.Json.JsonConvert.SerializeObject(obj)), Constant.PathLog + "Scheduler.log");
            }
        }

        #endregion
    }

}
