/*
 * Builds a scheduler preferences screen out of several child views. SchedulerPreferencesView takes
 * the objects returned by Clone() on the view model's settings, categories, statuses and
 * resources, sorts the resources into work-time and work-days buckets, and builds the child views
 * from them. SchedulerPreferencesXdGcView places those views in docking panels and saves, restores
 * and resets the panel layout. GeneralView edits work days, work hours and the overlap flag on a
 * settings object it shares with other views, and it forwards its CRM toggle to the categories and
 * statuses views. ResourcesGroupsView rebuilds the set of group names whenever a resource's group
 * cell is edited.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Scheduler;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.UI.Views.SchedulerPreferences
{
    public partial class GeneralView : UserControl, INotifyPropertyChanged
    {
        #region Privates
        /// <summary>
        /// The settings object handed in by SchedulerPreferencesView, which also passes it to the
        /// work time and work days views, so edits made here are visible to them.
        /// </summary>
        SchedulerSettings _settings;

        /// <summary>
        /// One flag per weekday, used as binding sources; CalcWorkDays folds them back into
        /// _settings.WorkDays after every change.
        /// </summary>
        bool _sunday;
        bool _monday;
        bool _tuesday;
        bool _wednesday;
        bool _thursday;
        bool _friday;
        bool _saturday;
        #endregion

        #region CRM Link
        #region Event Handlers
        /// <summary>
        /// Raised by the CrmLink setter with the new bool passed as the sender argument;
        /// SchedulerPreferencesView subscribes the categories and statuses views to it.
        /// </summary>
        public EventHandler UpdateCrmLinkRequest;
        #endregion // Event Handlers

        /// <summary>
        /// Starts from the global configuration value; the setter below changes only this field and
        /// its listeners, not that configuration.
        /// </summary>
        bool _crmLink;
        #endregion // CRM Link

        #region Constructors
        /// <summary>
        /// The settings must be non-null, because LoadData reads _settings.WorkDays straight away.
        /// </summary>
        public GeneralView(SchedulerSettings settings)
        {
            _settings = settings;

            #region CRM Link
            _crmLink = GlobalVars.GlobalXConfigBE.OtherConfigurations.SchedulerCrmLink;
            #endregion

            // Fills the day fields before InitializeComponent, so bindings created from the XAML
            // read the loaded values rather than false.
            LoadData();

            InitializeComponent();

            // Must follow InitializeComponent, because the named Sun..Sat controls do not exist
            // until then.
            LoadCultureLabels();

            if (!System.Diagnostics.Debugger.IsAttached)
            {
                CRM.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Splits the WorkDays flag set into the seven bools by masking each bit. For example,
        /// WorkDays = Monday | Friday sets only _monday and _friday to true. Writes fields
        /// directly, so no change notifications or CalcWorkDays calls happen here.
        /// </summary>
        private void LoadData()
        {
            #region Work days
            _sunday = (_settings.WorkDays & WeekDays.Sunday) == WeekDays.Sunday;
            _monday = (_settings.WorkDays & WeekDays.Monday) == WeekDays.Monday;
            _tuesday = (_settings.WorkDays & WeekDays.Tuesday) == WeekDays.Tuesday;
            _wednesday = (_settings.WorkDays & WeekDays.Wednesday) == WeekDays.Wednesday;
            _thursday = (_settings.WorkDays & WeekDays.Thursday) == WeekDays.Thursday;
            _friday = (_settings.WorkDays & WeekDays.Friday) == WeekDays.Friday;
            _saturday = (_settings.WorkDays & WeekDays.Saturday) == WeekDays.Saturday;
            #endregion
        }

        /// <summary>
        /// AbbreviatedDayNames is ordered Sunday first, matching DayOfWeek, whatever the culture's
        /// first day of the week, so index 0 always belongs to the Sun control.
        /// </summary>
        private void LoadCultureLabels()
        {
            #region Work days
            Sun.Content = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[0];
            Mon.Content = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[1];
            Tue.Content = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[2];
            Wed.Content = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[3];
            Thu.Content = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[4];
            Fri.Content = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[5];
            Sat.Content = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[6];
            #endregion
        }
        #endregion

        #region Properties
        /// <summary>
        /// Returns a 1.3 scale when GlobalVars.XDSpa is set and null otherwise, which leaves bound
        /// controls unscaled. A new transform is created on every read.
        /// </summary>
        public ScaleTransform CheckBoxSize
        {
            get
            {
                if (GlobalVars.XDSpa)
                    return new ScaleTransform(1.3, 1.3);
                else return null;
            }
        }

        #region Work days
        /// <summary>
        /// Each day setter stores the field, rebuilds _settings.WorkDays, then notifies. The
        /// notification comes last, so listeners already see the updated flag set.
        /// </summary>
        public bool Sunday
        {
            get
            {
                return _sunday;
            }
            set
            {
                _sunday = value;
                CalcWorkDays();
                RaisePropertyChanged("Sunday");
            }
        }

        public bool Monday
        {
            get
            {
                return _monday;
            }
            set
            {
                _monday = value;
                CalcWorkDays();
                RaisePropertyChanged("Monday");
            }
        }

        public bool Tuesday
        {
            get
            {
                return _tuesday;
            }
            set
            {
                _tuesday = value;
                CalcWorkDays();
                RaisePropertyChanged("Tuesday");
            }
        }

        public bool Wednesday
        {
            get
            {
                return _wednesday;
            }
            set
            {
                _wednesday = value;
                CalcWorkDays();
                RaisePropertyChanged("Wednesday");
            }
        }

        public bool Thursday
        {
            get
            {
                return _thursday;
            }
            set
            {
                _thursday = value;
                CalcWorkDays();
                RaisePropertyChanged("Thursday");
            }
        }

        public bool Friday
        {
            get
            {
                return _friday;
            }
            set
            {
                _friday = value;
                CalcWorkDays();
                RaisePropertyChanged("Friday");
            }
        }

        public bool Saturday
        {
            get
            {
                return _saturday;
            }
            set
            {
                _saturday = value;
                CalcWorkDays();
                RaisePropertyChanged("Saturday");
            }
        }
        #endregion

        #region Work time
        /// <summary>
        /// Exposes the TimeSpan as a DateTime on 1 January of year 1 for time-picker binding. Only
        /// hours and minutes are carried over: 08:30:45 reads as 08:30:00. A span of a day or more
        /// loses its day part, because Hours is only the hour component.
        /// </summary>
        public DateTime WorkTimeStart
        {
            get
            {
                return new DateTime(1, 1, 1, _settings.WorkTimeStart.Hours,
                                                _settings.WorkTimeStart.Minutes, 0);
            }
            set
            {
                // Keeps only the hour and minute of the picked value, so a value of 17:45:30 on
                // any date is stored as 17:45:00.
                _settings.WorkTimeStart = new TimeSpan(value.Hour, value.Minute, 0);
                RaisePropertyChanged("WorkTimeStart");
            }
        }

        /// <summary>
        /// Same mapping as WorkTimeStart, applied to the end of the working day.
        /// </summary>
        public DateTime WorkTimeEnd
        {
            get
            {
                return new DateTime(1, 1, 1, _settings.WorkTimeEnd.Hours,
                                                _settings.WorkTimeEnd.Minutes, 0);
            }
            set
            {
                _settings.WorkTimeEnd = new TimeSpan(value.Hour, value.Minute, 0);
                RaisePropertyChanged("WorkTimeEnd");
            }
        }
        #endregion

        #region Allow resource overlap
        /// <summary>
        /// Passes straight through to the shared settings object, so the value is stored the moment
        /// the control changes.
        /// </summary>
        public bool AllowResourceAppointmentOverlap
        {
            get { return _settings.AllowResourceAppointmentOverlap; }
            set
            {
                _settings.AllowResourceAppointmentOverlap = value;
                RaisePropertyChanged("AllowResourceAppointmentOverlap");
            }
        }
        #endregion

        #region CRM Link
        /// <summary>
        /// Determines whether CRM link is active
        /// </summary>
        public bool CrmLink
        {
            get
            {
                return _crmLink;
            }
            // The field is updated before the event fires, so a listener that reads CrmLink back
            // gets the new value. Listeners receive the boxed bool as the sender.
            set
            {
                _crmLink = value;
                if(UpdateCrmLinkRequest != null)
                {
                    UpdateCrmLinkRequest(value, new EventArgs());
                }

                RaisePropertyChanged("CrmLink");
            }
        }
        #endregion
        #endregion

        #region Privates
        /// <summary>
        /// Called by every day setter. The existing fields are the only input, so calling it again
        /// without changes gives the same flag set.
        /// </summary>
        private void CalcWorkDays()
        {
            // Rebuilds the whole flag set from the seven fields on every change, so the order in
            // which days are ticked does not matter. Monday and Friday give Monday | Friday, and
            // no ticked day gives None.
            _settings.WorkDays = (_sunday ? WeekDays.Sunday : WeekDays.None) |
                                 (_monday ? WeekDays.Monday : WeekDays.None) |
                                 (_tuesday ? WeekDays.Tuesday : WeekDays.None) |
                                 (_wednesday ? WeekDays.Wednesday : WeekDays.None) |
                                 (_thursday ? WeekDays.Thursday : WeekDays.None) |
                                 (_friday ? WeekDays.Friday : WeekDays.None) |
                                 (_saturday ? WeekDays.Saturday : WeekDays.None) |
                                 (_monday ? WeekDays.Monday : WeekDays.None);
        }
        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Reads the event once into a null check and then calls it. Each property passes its own
        /// name as a literal string, which must match the binding path.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

    public partial class ResourcesGroupsView : UserControl, INotifyPropertyChanged
    {
        #region Privates
        /// <summary>
        /// The same collection instance that SchedulerPreferencesView builds, so grid edits to
        /// resources change its items directly.
        /// </summary>
        private ObservableCollection<SchedulerResourceBE> _resources;

        /// <summary>
        /// Starts as the view model's group set. The change handler replaces it with a new set
        /// rather than editing it, so the view model's set is never modified here.
        /// </summary>
        private HashSet<string> _groupsList;
        #endregion

        #region Constructors
        /// <summary>
        /// Stores both collections before InitializeComponent so the XAML bindings find them
        /// already set.
        /// </summary>
        public ResourcesGroupsView(ObservableCollection<SchedulerResourceBE> resources, HashSet<string> groupsList)
        {
            _resources = resources;
            _groupsList = groupsList;
            InitializeComponent();
        }
        #endregion

        #region Properties
        public ObservableCollection<SchedulerResourceBE> ResourcesGroups
        {
            get { return _resources; }
            // Raises no change notification, unlike GroupsList, so a binding does not pick up a
            // replaced collection.
            set { _resources = value; }
        }
        public HashSet<string> GroupsList
        {
            get { return _groupsList; }
            set
            {
                // Replacing the reference and raising GroupsList is what makes bound lists, such
                // as a group picker, refresh.
                _groupsList = value;
                RaisePropertyChanged("GroupsList");
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Reacts only to edits in the Group column and ignores edits to any other field.
        /// </summary>
        private void TableView_CellValueChanged(object sender, DevExpress.Xpf.Grid.CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "Group")
            {
                // Rebuilds the set from every resource instead of adjusting it for the one edited
                // cell, so renamed or removed groups disappear. For example, groups "A", "", "A"
                // and "B" give {A, B}; null and empty names are left out.
                HashSet<string> groups = new HashSet<string>();

                foreach (SchedulerResourceBE resource in _resources)
                {
                    if (!string.IsNullOrEmpty(resource.Group) &&
                        !groups.Contains(resource.Group))
                    {
                        groups.Add(resource.Group);
                    }
                }

                // update the groups list
                this.GroupsList = groups;
            }
        }
        #endregion

        #region INotifyPropertyChanged implementation
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }

    public class SchedulerPreferencesView : UserControl
    {
        #region Privates
        SchedulerViewModel _viewModel;

        SchedulerSettings _settings;

        ObservableCollection<SchedulerResourceBE> _schedulerResourcesGroups;

        ObservableCollection<SchedulerResourceBE> _resourcesWithWorkTimeDefined;
        ObservableCollection<SchedulerResourceWorDays> _resourcesWithWorkDaysDefined;
        ObservableCollection<SchedulerResourceBE> _resourcesWithWorkTimeNotDefined;
        ObservableCollection<SchedulerResourceWorDays> _resourcesWithWorkDaysNotDefined;

        ObservableCollection<SchedulerCrmCategoriesBE> _categories;
        ObservableCollection<SchedulerCrmStatusesBE> _statuses;
        #endregion

        #region Controls content
        GeneralView _contentGeneralView;
        ResourcesGroupsView _contentResourcesGroupsView;
        WorkTimeByResourceView _contentWorkTimeByResourceView;
        WorkDaysByResourceView _contentWorkDaysByResourceView;
        CategoriesView _contentCategoriesView;
        StatusesView _contentStatusesView;
        #endregion

        /// <summary>
        /// Every child view is built here from these collections, so derived views can use the
        /// Content properties as soon as the base constructor returns.
        /// </summary>
        public SchedulerPreferencesView(SchedulerViewModel viewModel, AppointmentLabelCollection schedulerLabels, AppointmentLabelCollection originalLabels, AppointmentStatusCollection schedulerStatuses, AppointmentStatusCollection originalStatuses)
        {
            _viewModel = viewModel;
            // Settings, categories and statuses are taken through Clone(). The child views edit
            // these objects, not the view model's own collections.
            _settings = _viewModel.SchedulerSettings.Clone();
            _schedulerResourcesGroups = new ObservableCollection<SchedulerResourceBE>();

            _categories = new ObservableCollection<SchedulerCrmCategoriesBE>(
                _viewModel.SchedulerCrmCategories.Select(x => x.Clone())
            );

            _statuses = new ObservableCollection<SchedulerCrmStatusesBE>(
                _viewModel.SchedulerCrmStatuses.Select(x => x.Clone())
            );

            _resourcesWithWorkTimeDefined = new ObservableCollection<SchedulerResourceBE>();
            _resourcesWithWorkTimeNotDefined = new ObservableCollection<SchedulerResourceBE>();
            _resourcesWithWorkDaysDefined = new ObservableCollection<SchedulerResourceWorDays>();
            _resourcesWithWorkDaysNotDefined = new ObservableCollection<SchedulerResourceWorDays>();

            // Each resource goes through Clone() separately for the groups list and for each
            // bucket. It always lands in exactly one work-time bucket (by HasWorkTime) and exactly
            // one work-days bucket (by HasWorkDays).
            foreach (SchedulerResourceBE resource in _viewModel.ResourceData)
            {
                _schedulerResourcesGroups.Add(resource.Clone());

                #region WorkTime
                // add to the corresponding group
                if (resource.HasWorkTime)
                {
                    _resourcesWithWorkTimeDefined.Add(resource.Clone());
                }
                else
                {
                    _resourcesWithWorkTimeNotDefined.Add(resource.Clone());
                }
                #endregion

                #region WorkDays
                // add to the corresponding group
                if (resource.HasWorkDays)
                {
                    _resourcesWithWorkDaysDefined.Add(new SchedulerResourceWorDays(resource.Clone()));
                }
                else
                {
                    _resourcesWithWorkDaysNotDefined.Add(new SchedulerResourceWorDays(resource.Clone()));
                }
                #endregion
            }

            // The child views are created only after every collection is filled, since their
            // constructors receive the finished collections.
            _contentGeneralView = new GeneralView(_settings);
            _contentResourcesGroupsView = new ResourcesGroupsView(_schedulerResourcesGroups, _viewModel.SchedulerResourcesGroups);
            _contentWorkTimeByResourceView = new WorkTimeByResourceView(_settings, _resourcesWithWorkTimeDefined, _resourcesWithWorkTimeNotDefined);
            _contentWorkDaysByResourceView = new WorkDaysByResourceView(_settings, _resourcesWithWorkDaysDefined, _resourcesWithWorkDaysNotDefined);
            _contentCategoriesView = new CategoriesView(schedulerLabels, _categories, originalLabels);
            _contentStatusesView = new StatusesView(schedulerStatuses, _statuses, originalStatuses);

            #region Event Handlers
            // The categories view is subscribed before the statuses view, so a CRM toggle reaches
            // it first; a multicast delegate runs its handlers in the order they were added.
            _contentGeneralView.UpdateCrmLinkRequest += new EventHandler(_contentCategoriesView.UpdateCrmLinkRequest);
            _contentGeneralView.UpdateCrmLinkRequest += new EventHandler(_contentStatusesView.UpdateCrmLinkRequest);
            #endregion
        }

        #region Properties
        /// <summary>
        /// The setter only swaps the reference; the child views keep the object they were given at
        /// construction.
        /// </summary>
        public SchedulerSettings SchedulerSettings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }

        public ObservableCollection<SchedulerResourceBE> SchedulerResourcesGroups
        {
            get { return _schedulerResourcesGroups; }
            set { _schedulerResourcesGroups = value; }
        }

        public ObservableCollection<SchedulerResourceBE> ResourcesWithWorkTimeDefined
        {
            get
            {
                return _resourcesWithWorkTimeDefined;
            }
        }

        public ObservableCollection<SchedulerResourceWorDays> ResourcesWithWorkDaysDefined
        {
            get
            {
                return _resourcesWithWorkDaysDefined;
            }
        }

        public ObservableCollection<SchedulerCrmCategoriesBE> Categories
        {
            get
            {
                return _categories;
            }
        }

        public ObservableCollection<SchedulerCrmStatusesBE> Statuses
        {
            get
            {
                return _statuses;
            }
        }

        public GeneralView ContentGeneralView
        {
            get
            {
                return _contentGeneralView;
            }
        }

        public ResourcesGroupsView ContentResourcesGroupsView
        {
            get
            {
                return _contentResourcesGroupsView;
            }
        }

        public WorkTimeByResourceView ContentWorkTimeByResourceView
        {
            get
            {
                return _contentWorkTimeByResourceView;
            }
        }

        public WorkDaysByResourceView ContentWorkDaysByResourceView
        {
            get
            {
                return _contentWorkDaysByResourceView;
            }
        }

        public CategoriesView ContentCategoriesView
        {
            get
            {
                return _contentCategoriesView;
            }
        }

        public StatusesView ContentStatusesView
        {
            get
            {
                return _contentStatusesView;
            }
        }
        #endregion
    }

    /// <summary>
    /// Interaction logic for SchedulerPreferencesXdGcView.xaml
    /// </summary>
    public partial class SchedulerPreferencesXdGcView : SchedulerPreferencesView
    {
        #region Privates
        SchedulerViewModel _viewModel;

        System.IO.MemoryStream _originalLayout;

        AppointmentLabelCollection appointmentLabelCollection;
        AppointmentLabelCollection _labels;

        AppointmentStatusCollection appointmentStatusCollection;
        AppointmentStatusCollection _statuses;
        #endregion

        #region CRM Link
        #region Event Handlers
        public EventHandler SetSchedulerSettingsMenuVisibleRequest;
        #endregion
        
        #region Properties
        public bool CrmLink
        {
            get { return ContentGeneralView.CrmLink; }
        }
        #endregion // Properties
        #endregion

        /// <summary>
        /// Keeps its own view-model reference because the base class field is private; both refer
        /// to the same instance.
        /// </summary>
        public SchedulerPreferencesXdGcView(SchedulerViewModel viewModel, AppointmentLabelCollection schedulerLabels, AppointmentLabelCollection originalLabels, AppointmentStatusCollection schedulerStatuses, AppointmentStatusCollection originalStatuses) : base(viewModel, schedulerLabels, originalLabels, schedulerStatuses, originalStatuses)
        {
            _viewModel = viewModel;

            // The base constructor has already built the child views, so after InitializeComponent
            // creates the panels they can be filled at once.
            InitializeComponent();

            GeneralViewPanel.Content = ContentGeneralView;
            ResoucesGroupsViewPanel.Content = ContentResourcesGroupsView;
            WorkTimeByResourceViewPanel.Content = ContentWorkTimeByResourceView;
            WorkDaysByResourceViewPanel.Content = ContentWorkDaysByResourceView;
            CategoriesViewPanel.Content = ContentCategoriesView;
            StatusesViewPanel.Content = ContentStatusesView;
        }

        #region Public Methods
        /// <summary>
        /// Serializes the current docking layout and stores it as a Base64 string under the view's
        /// name, using SecondaryIdMode.User.
        /// </summary>
        public void SaveLayout()
        {
            System.IO.MemoryStream Stream = new System.IO.MemoryStream();
            FormLayoutManager.SaveLayoutToStream(Stream);
            ConfigHelper.Save("SchedulerPreferencesXdGcView", Convert.ToBase64String(Stream.ToArray()), SecondaryIdMode.User);
        }

        /// <summary>
        /// Does nothing when no layout string is stored. A stored string that is not valid Base64
        /// makes Convert.FromBase64String throw a FormatException.
        /// </summary>
        public void RestoreLayout()
        {
            System.IO.MemoryStream Stream = null;

            string xs = ConfigHelper.Load<string>("SchedulerPreferencesXdGcView", SecondaryIdMode.User);
            if (!String.IsNullOrEmpty(xs))
            {
                Stream = new System.IO.MemoryStream(Convert.FromBase64String(xs));

                // An empty decoded string gives a zero-length stream, which is skipped rather than
                // passed to the layout manager.
                if (Stream != null && Stream.Length > 0)
                {
                    FormLayoutManager.RestoreLayoutFromStream(Stream);
                }
            }
        }

        /// <summary>
        /// Needs FormLayoutManager_Loaded to have run first, because _originalLayout is only
        /// created there. The stream is rewound because RestoreLayoutFromStream reads from the
        /// current position, and an earlier reset leaves it at the end.
        /// </summary>
        public void ResetLayout()
        {
            _originalLayout.Seek(0, System.IO.SeekOrigin.Begin);
            FormLayoutManager.RestoreLayoutFromStream(_originalLayout);
        }
        #endregion

        /// <summary>
        /// The sender carries the panel name. Only panels that are currently closed are searched,
        /// so a name that is already open, unknown, or not a string leaves the layout unchanged.
        /// </summary>
        internal void OpenPanel(object sender, EventArgs e)
        {
            if (sender is string)
            {
                string viewId = sender.ToString();
                DevExpress.Xpf.Docking.LayoutPanel panel = FormLayoutManager.ClosedPanels.FirstOrDefault(x => x.Name == viewId);

                if (panel != null)
                {
                    FormLayoutManager.DockController.Dock(panel);
                }
            }
        }

        #region Event Handlers
        /// <summary>
        /// Runs once the layout manager is loaded, when its panels and captions exist and can be
        /// read.
        /// </summary>
        private void FormLayoutManager_Loaded(object sender, EventArgs e)
        {
            // Builds the settings menu from the panel names and captions only when the view model
            // reports it has not been built yet.
            if (!_viewModel.SchedulerSettingsMenuBuilted)
            {
                var items = FormLayoutManager.GetItems();

                var viewTranslations = new Dictionary<string, string>();

                foreach (var item in items)
                {
                    if (item is DevExpress.Xpf.Docking.LayoutPanel)
                    {
                        // Keys are panel names and values their captions. Dictionary.Add throws an
                        // ArgumentException if two panels share a name.
                        viewTranslations.Add(item.Name, item.Caption.ToString());
                    }
                }

                _viewModel.CreateSchedulerSettingsMenu(viewTranslations);
            }

            // Switches the ribbon to the settings menu each time the layout loads, whether or not
            // the menu was just built.
            _viewModel.ChangeSchedulerRibbon("schedulerSettingsMenu");

            // The snapshot is taken before RestoreLayout, so ResetLayout goes back to the layout
            // defined in the XAML rather than to the user's saved one.
            _originalLayout = new System.IO.MemoryStream();
            FormLayoutManager.SaveLayoutToStream(_originalLayout);

            RestoreLayout();
        }
        #endregion
    }
}
