/*
 * Backs the editor for one scheduled task and the menu that installs or removes the Windows
 * service named by SERVICENAME. The task being edited lives in _xdTaskScheduler, and bindable
 * properties read and write its fields directly. The view's lists of month numbers, day numbers
 * and weekday checkboxes are converted to and from the task's bit-flag fields. Assigning
 * TaskScheduler loads an existing task into this state, and NewTask resets it to an EmptyTask
 * placeholder. The IDataErrorInfo indexer checks input only for new tasks. Save asks the selected
 * task type to build a concrete task, copies the edited fields into it and passes it to the
 * presenter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Entities.SMS;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using BaseRequestItem = RalnoRa.Utils.BaseRequestItem;

namespace RalnoRa.GC.ViewModel
{
    public class XDTaskSchedulerViewModel : EntityViewModel<ScheduledTask>, System.ComponentModel.IDataErrorInfo
    {
        /// <summary>
        /// Each value is a translation id handed to Language.Translate by SelectedMonthsStrings.
        /// Enum.GetValues returns members in ascending value order, so the values must stay
        /// ascending from January to December to keep the list in calendar order.
        /// </summary>
        private enum TranslatedMonths
        {
            January = 10356,
            February = 10357,
            March = 10358,
            April = 10359,
            May = 10360,
            June = 10361,
            July = 10362,
            August = 10363,
            September = 10364,
            October = 10365,
            November = 10366,
            December = 10367,
        }

        /// <summary>
        /// Placeholder bound to the editor while no real task is loaded, so the property getters
        /// and setters always have an object to touch. Its Execute and Clone return null. Save does
        /// not persist this object; it copies its fields into a task built by the selected task
        /// type.
        /// </summary>
        private sealed class EmptyTask : ScheduledTask
        {
            #region Constructors
            public EmptyTask(IConfig settings) : base(settings)
            {
            }

            /// <summary>
            /// Passes null settings to the base constructor. This is the form used by the view
            /// model's constructor and by NewTask.
            /// </summary>
            public EmptyTask() : base(null)
            {
            }
            #endregion Constructors

            #region Implemented Methods
            public override Guid TaskSchedulerId
            {
                get { return Guid.Empty; }
            }

            public override FunctionResponse Execute(DateTime executionContextDate)
            {
                return null;
            }

            public override ScheduledTask Clone()
            {
                return null;
            }
            #endregion Implemented Methods
        }

        #region Constants
        private const string SERVICENAME = "XDTaskScheduler";
        private const string _serviceDirectory = @"\XDTaskScheduler";
        private const string _serviceInstallFileName = @"\XDTaskScheduler\Install.bat";
        private const string _serviceUninstallFileName = @"\XDTaskScheduler\Uninstall.bat";

        private static readonly string _userName = SolroMex.Number;

        /// <summary>
        /// Folder of the running assembly. The install and uninstall file names start with a
        /// backslash, so plain concatenation gives "&lt;folder&gt;\XDTaskScheduler\Install.bat".
        /// </summary>
        private readonly string _serviceDirPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Queries the installed and running state of the service named by SERVICENAME. It is used
        /// after each install or uninstall attempt and to drive the menu button visibility.
        /// </summary>
        private readonly WindowsServiceUtils _windowsServiceUtils = new WindowsServiceUtils(SERVICENAME);

        private readonly RalnoRa.GC.Core.Presenter.XDTaskSchedulerPresenter _presenter;
        private bool _isNew;
        private bool _isRecurrent;
        private bool _isWeekly;
        private bool _isMonthly;
        private RalnoRa.Entities.ScheduledTask _xdTaskScheduler;
        private List<ITaskScheduler> _taskOptions;
        private List<EmailConfiguration> _configuredEmails;
        private EmailConfiguration _configuredEmail;
        /// <summary>
        /// Built from the same provider list as _taskOptions. Only the TaskScheduler setter uses
        /// it, to resolve the task type from a stored TaskSchedulerId.
        /// </summary>
        private readonly List<ITaskScheduler> _tasks;
        private bool _isActive;

        /// <summary>
        /// Month numbers 1 to 12 and day numbers 1 to 31 picked in the check combo boxes. Save
        /// folds them into the Months and DaysOfMonth bit masks.
        /// </summary>
        private List<int> _selectedMonthIndexes = new List<int>();
        private List<int> _selectedDayIndexes = new List<int>();
        private int _selectedRecoveryOptionIndex;
        private int _selectedNotifyIndex;

        private bool _isSundayChecked;
        private bool _isMondayChecked;
        private bool _isTuesdayChecked;
        private bool _isWednesdayChecked;
        private bool _isThursdayChecked;
        private bool _isFridayChecked;
        private bool _isSaturdayChecked;

        private string _error;
        private List<BaseRequestItem> _settings;
        private ITaskScheduler _settingsTask; // USED TO KNOW WHAT SETTINGS COMPANY IS CORRECT
        /// <summary>
        /// Inclusive bounds for MinutesInterval, checked by the "MinToRepeat" validation only when
        /// the frequency is recurrent.
        /// </summary>
        private readonly int _minToRepeatMin = 1;
        private readonly int _minToRepeatMax = 59;
        #endregion Constants

        #region Properties
        private bool _isSmsInstalled;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
                base.RaisePropertyChanged("IsActive");
            }
        }

        public bool IsSmsInstalled
        {
            get { return _isSmsInstalled; }
            set
            {
                _isSmsInstalled = value; 
                base.RaisePropertyChanged("IsSmsInstalled");
            }
        }

        /// <summary>
        /// Setting the date keeps the current hour, minute and second, so a start of 14:30:00 stays
        /// at 14:30:00 on the new day. Milliseconds are dropped, the kind is forced to Local, and
        /// no change notification is raised.
        /// </summary>
        public DateTime TaskStartDate
        {
            get { return _xdTaskScheduler.StartTime.Date; }
            set { _xdTaskScheduler.StartTime = new DateTime(value.Year, value.Month, value.Day, _xdTaskScheduler.StartTime.Hour, _xdTaskScheduler.StartTime.Minute, _xdTaskScheduler.StartTime.Second, DateTimeKind.Local); }
        }

        /// <summary>
        /// Replaces only the time of day and keeps the date already in StartTime. The incoming
        /// value's date part is ignored.
        /// </summary>
        public DateTime TaskStartTime
        {
            get { return _xdTaskScheduler.StartTime; }
            set { _xdTaskScheduler.StartTime = new DateTime(_xdTaskScheduler.StartTime.Year, _xdTaskScheduler.StartTime.Month, _xdTaskScheduler.StartTime.Day, value.Hour, value.Minute, value.Second, DateTimeKind.Local); }
        }

        public bool ServiceIsInstalled { get; private set; }

        public bool ServiceIsNotInstalled { get; private set; }

        /// <summary>
        /// Loads a task into the editor. _isNew is true only when the value is null. _settingsTask
        /// is resolved first and then set again through SelectedTask, which also overwrites the
        /// task's Description with the type's TaskName.
        /// </summary>
        public ScheduledTask TaskScheduler
        {
            get { return _xdTaskScheduler; }
            set
            {
                _xdTaskScheduler = value;
                _isNew = value == null;
                _settingsTask = _tasks.Find(x => x.Id == _xdTaskScheduler?.TaskSchedulerId);
                _isActive = true;

                // When no configured account has the task's ConfiguredEmailId, ConfiguredEmail
                // becomes null and its setter writes Guid.Empty back into the task.
                ConfiguredEmail = ConfiguredEmails.Find(e => e.Id.Equals(_xdTaskScheduler?.ConfiguredEmailId));

                // The frequency and weekday flags are written to backing fields rather than
                // through setters. The weekday setters would call FillSelectedDays and rebuild
                // DaysOfWeek from half-loaded flags.
                GetSelectedFrequency(_xdTaskScheduler);
                SelectedTask = _taskOptions.Find(x => x.Id == _xdTaskScheduler?.TaskSchedulerId);
                GetSelectedDayOfWeek(_xdTaskScheduler);

                SelectedNotifyIndex = _xdTaskScheduler.NotifyOption;
                SelectedRecoveryOptionIndex = _xdTaskScheduler.RecoveryOption;

                IsEnabledToNotifyByEmail = _xdTaskScheduler.IsEnabledToNotifyByEmail;
                IsEnabledToNotifyBySMS = _xdTaskScheduler.IsEnabledToNotifyBySMS;

                RaisePropertyChanged("TaskScheduler");

                // Runs after the TaskScheduler notification. It updates _isSmsInstalled directly,
                // so no IsSmsInstalled notification is raised here.
                ConfigureSmsSettings();
            }
        }

        public bool IsRecurrent
        {
            get { return _isRecurrent; }
            set
            {
                _isRecurrent = value;
                RaisePropertyChanged("IsRecurrent");

            }
        }

        public bool IsWeekly
        {
            get { return _isWeekly; }
            set
            {
                _isWeekly = value;
                RaisePropertyChanged("IsWeekly");
            }
        }

        public bool IsMonthly
        {
            get { return _isMonthly; }
            set
            {
                _isMonthly = value;
                RaisePropertyChanged("IsMonthly");
            }
        }

        public List<int> SelectedMonthIndexes
        {
            get { return _selectedMonthIndexes; }
            set { _selectedMonthIndexes = value; RaisePropertyChanged("SelectedMonthIndexes"); }
        }

        public List<int> SelectedDayIndexes
        {
            get { return _selectedDayIndexes; }
            set { _selectedDayIndexes = value; RaisePropertyChanged("SelectedDayIndexes"); }
        }

        public int SelectedNotifyIndex
        {
            get { return _selectedNotifyIndex; }
            set
            {
                _selectedNotifyIndex = value;
                base.RaisePropertyChanged("SelectedNotifyIndex");
            }
        }

        public int SelectedRecoveryOptionIndex
        {
            get { return _selectedRecoveryOptionIndex; }
            set
            {
                _selectedRecoveryOptionIndex = value;
                base.RaisePropertyChanged("SelectedRecoveryOptionIndex");
            }
        }

        /// <summary>
        /// Builds a fresh collection of twelve translated month names on every read, in
        /// TranslatedMonths value order.
        /// </summary>
        public ObservableCollection<string> SelectedMonthsStrings
        {
            get
            {
                return new ObservableCollection<string>(Enum.GetValues(typeof(TranslatedMonths)).Cast<TranslatedMonths>().Select(month => Language.Translate((int)month)));
            }
        }

        public ObservableCollection<string> SelectedDaysStrings
        {
            get
            {
                // Builds the strings "1" through "31" on every read, one per possible day of the
                // month.
                return new ObservableCollection<string>(new ObservableCollection<int>(Enumerable.Range(1, 31)).Select(day => day.ToString()));
            }
        }

        /// <summary>
        /// The position in this array is the value kept in SelectedRecoveryOptionIndex and saved as
        /// the task's RecoveryOption, so the order must not change.
        /// </summary>
        public string[] RecoveryOptions
        {
            get
            {
                return new string[]
                {
                    Language.Translate(32248), // Retoma a tarefa após o arranque
                    Language.Translate(46675), // Execute imediatamente a próxima execução após o arranque
                };
            }
        }
        
        /// <summary>
        /// Positions 0, 1 and 2 are the only values that GetSelectedNotifyOption passes through
        /// unchanged when saving.
        /// </summary>
        public string[] NotifyOptions
        {
            get
            {
                return new string[]
                {
                    Language.Translate(46683), // "Notify only when task fails
                    Language.Translate(46684), // "Notify only when task completes
                    Language.Translate(46685) // "Notify both when task fails as completes
                };
            }
        }

        /// <summary>
        /// Every weekday setter calls FillSelectedDays before notifying. The task's DaysOfWeek is
        /// therefore rebuilt from all seven flags on each toggle, not just the changed one.
        /// </summary>
        public bool IsSundayChecked
        {
            get { return _isSundayChecked; }
            set { _isSundayChecked = value; FillSelectedDays(); RaisePropertyChanged("IsSundayChecked"); }
        }

        public bool IsMondayChecked
        {
            get { return _isMondayChecked; }
            set { _isMondayChecked = value; FillSelectedDays(); RaisePropertyChanged("IsMondayChecked"); }
        }

        public bool IsTuesdayChecked
        {
            get { return _isTuesdayChecked; }
            set { _isTuesdayChecked = value; FillSelectedDays(); RaisePropertyChanged("IsTuesdayChecked"); }
        }

        public bool IsWednesdayChecked
        {
            get { return _isWednesdayChecked; }
            set { _isWednesdayChecked = value; FillSelectedDays(); RaisePropertyChanged("IsWednesdayChecked"); }
        }

        public bool IsThursdayChecked
        {
            get { return _isThursdayChecked; }
            set { _isThursdayChecked = value; FillSelectedDays(); RaisePropertyChanged("IsThursdayChecked"); }
        }

        public bool IsFridayChecked
        {
            get { return _isFridayChecked; }
            set { _isFridayChecked = value; FillSelectedDays(); RaisePropertyChanged("IsFridayChecked"); }
        }

        public bool IsSaturdayChecked
        {
            get { return _isSaturdayChecked; }
            set { _isSaturdayChecked = value; FillSelectedDays(); RaisePropertyChanged("IsSaturdayChecked"); }
        }

        public List<ITaskScheduler> TaskOptions { get { return _taskOptions; } }

        /// <summary>
        /// A null selection clears the chosen type but leaves the task's Description unchanged.
        /// </summary>
        public ITaskScheduler SelectedTask
        {
            get { return _settingsTask; }
            set
            {
                _settingsTask = value;
                
                if (value != null)
                {
                    _xdTaskScheduler.Description = _settingsTask.TaskName;
                }

                RaisePropertyChanged("SelectedTask");
            }
        }

        public List<EmailConfiguration> ConfiguredEmails { get { return _configuredEmails; } }

        /// <summary>
        /// Writes the account id into the task only when a task is loaded. A null account stores
        /// Guid.Empty, which the "EmailCombox" validation reports as missing when e-mail
        /// notification is on.
        /// </summary>
        public EmailConfiguration ConfiguredEmail
        {
            get { return _configuredEmail; }
            set
            {
                _configuredEmail = value;
                if (_xdTaskScheduler != null)
                {
                    _xdTaskScheduler.ConfiguredEmailId = value == null ? Guid.Empty : _configuredEmail.Id;
                }
                RaisePropertyChanged("ConfiguredEmail");
            }
        }

        /// <summary>
        /// Toggling either notification channel recomputes IsGroupNotityOptionEnabled, so the
        /// shared notify options stay enabled while at least one channel is on.
        /// </summary>
        public bool IsEnabledToNotifyByEmail
        {
            get { return _isEnabledToNotifyByEmail; }
            set
            {
                _isEnabledToNotifyByEmail = value;
                EnabledOrDisableNotifyGroup();
                base.RaisePropertyChanged("IsEnabledToNotifyByEmail");
            }
        }

        public bool IsEnabledToNotifyBySMS
        {
            get { return _isEnabledToNotifyBySMS; }
            set
            {
                _isEnabledToNotifyBySMS = value;
                EnabledOrDisableNotifyGroup();
                base.RaisePropertyChanged("IsEnabledToNotifyBySMS");
            }
        }

        private bool _isEnabledToNotifyByEmail;
        private bool _isEnabledToNotifyBySMS;

        public bool IsGroupNotityOptionEnabled
        {
            get 
            { 
                return _isGroupNotityOptionEnabled;
            } 
            set 
            {
                _isGroupNotityOptionEnabled = value; 
                base.RaisePropertyChanged("IsGroupNotityOptionEnabled");
            }
        }

        private bool _isGroupNotityOptionEnabled;

        /// <summary>
        /// True when e-mail, SMS or both are enabled, and false only when both are off.
        /// </summary>
        private void EnabledOrDisableNotifyGroup()
        {
            IsGroupNotityOptionEnabled = _isEnabledToNotifyBySMS || _isEnabledToNotifyByEmail;
        }

        #endregion

        /// <summary>
        /// Fills _settings as a side effect, and Save later reads that field, so this getter must
        /// be read before Save. A new task uses the type's default Settings. An existing task has
        /// its settings rebuilt from the stored task. Keys follow list order, so three settings
        /// give "item0", "item1" and "item2". _settingsTask must be set first.
        /// </summary>
        public Dictionary<string, RalnoRa.Utils.BaseRequestItem> SettingValuesDic
        {
            get
            {
                var answer = new Dictionary<string, RalnoRa.Utils.BaseRequestItem>();
                _settings = _isNew ? _settingsTask.Settings : _settingsTask.CreateSettings(_xdTaskScheduler);
                var index = 0;
                foreach (var setting in _settings)
                {
                    answer.Add("item" + index, setting);
                    index++;
                }

                return answer;
            }
        }

        /// <summary>
        /// Turns month flags into numbers 1 to 12 in list order. Any value that is not one of the
        /// twelve single months is skipped.
        /// </summary>
        public List<int> GetSelectedMonthsInCheckComboBox(List<RalnoRa.Entities.Months> monthsList)
        {
            var list = new List<int>();

            foreach (var month in monthsList)
            {
                switch (month)
                {
                    case RalnoRa.Entities.Months.January:
                        list.Add(1);
                        break;
                    case RalnoRa.Entities.Months.February:
                        list.Add(2);
                        break;
                    case RalnoRa.Entities.Months.March:
                        list.Add(3);
                        break;
                    case RalnoRa.Entities.Months.April:
                        list.Add(4);
                        break;
                    case RalnoRa.Entities.Months.May:
                        list.Add(5);
                        break;
                    case RalnoRa.Entities.Months.June:
                        list.Add(6);
                        break;
                    case RalnoRa.Entities.Months.July:
                        list.Add(7);
                        break;
                    case RalnoRa.Entities.Months.August:
                        list.Add(8);
                        break;
                    case RalnoRa.Entities.Months.September:
                        list.Add(9);
                        break;
                    case RalnoRa.Entities.Months.October:
                        list.Add(10);
                        break;
                    case RalnoRa.Entities.Months.November:
                        list.Add(11);
                        break;
                    case RalnoRa.Entities.Months.December:
                        list.Add(12);
                        break;
                }
            }

            return list;
        }

        /// <summary>
        /// Decodes a Months bit mask into the month numbers the check combo box shows. For example,
        /// January | March gives [1, 3].
        /// </summary>
        public ObservableCollection<int> GetSelectedMonthsInCheckComboBox(RalnoRa.Entities.Months months)
        {
            var monthsList = GetSelectedMonths(months);

            return new ObservableCollection<int>(GetSelectedMonthsInCheckComboBox(monthsList));
        }

        /// <summary>
        /// Wraps GetSelectedDaysOfMonth in an observable collection for the day check combo box.
        /// </summary>
        public ObservableCollection<int> GetSelectedDaysInCheckComboBox(int days)
        {
            return new ObservableCollection<int>(GetSelectedDaysOfMonth(days));
        }

        /// <summary>
        /// Keeps every Months member whose bits are all present in the mask. A member whose value
        /// is 0 passes this test for any input, and the list overload's switch then drops anything
        /// that is not one of the twelve months.
        /// </summary>
        private List<RalnoRa.Entities.Months> GetSelectedMonths(RalnoRa.Entities.Months months)
        {
            var list = new List<RalnoRa.Entities.Months>();

            foreach (RalnoRa.Entities.Months month in Enum.GetValues(typeof(RalnoRa.Entities.Months)))
            {
                if ((months & month) == month)
                {
                    list.Add(month);
                }
            }

            return list;
        }

        /// <summary>
        /// Bit (d − 1) stands for day d. For example, days = 5 (binary 101) gives [1, 3], and day
        /// 31 is bit 30. A mask of 0 gives an empty list.
        /// </summary>
        public List<int> GetSelectedDaysOfMonth(int days)
        {
            var list = new List<int>();

            for (int ret = 1; ret <= 31; ret++)
            {
                if ((days & (1 << (ret - 1))) != 0)
                {
                    list.Add(ret);
                }
            }

            return list;
        }

        /// <summary>
        /// Inverse of GetSelectedMonthsInCheckComboBox. Numbers outside 1 to 12 are ignored,
        /// duplicates are harmless because of the OR, and an empty list gives Months.None.
        /// </summary>
        private RalnoRa.Entities.Months CreateMonthsFromCombobox(List<int> monthsList)
        {
            var months = RalnoRa.Entities.Months.None;

            foreach (var list in monthsList)
            {
                switch (list)
                {
                    case 1:
                        months |= Months.January;
                        break;
                    case 2:
                        months |= Months.February;
                        break;
                    case 3:
                        months |= Months.March;
                        break;
                    case 4:
                        months |= Months.April;
                        break;
                    case 5:
                        months |= Months.May;
                        break;
                    case 6:
                        months |= Months.June;
                        break;
                    case 7:
                        months |= Months.July;
                        break;
                    case 8:
                        months |= Months.August;
                        break;
                    case 9:
                        months |= Months.September;
                        break;
                    case 10:
                        months |= Months.October;
                        break;
                    case 11:
                        months |= Months.November;
                        break;
                    case 12:
                        months |= Months.December;
                        break;
                }
            }

            return months;
        }

        /// <summary>
        /// Reads each of the seven weekday bits of DaysOfWeek into the backing fields. The property
        /// setters are bypassed, so nothing is notified and DaysOfWeek is not rewritten.
        /// </summary>
        private void GetSelectedDayOfWeek(ScheduledTask scheduledTask)
        {
            _isSundayChecked = ((int)scheduledTask.DaysOfWeek & (int)WeekDays.Sunday) == (int)WeekDays.Sunday;
            _isMondayChecked = ((int)scheduledTask.DaysOfWeek & (int)WeekDays.Monday) == (int)WeekDays.Monday;
            _isTuesdayChecked = ((int)scheduledTask.DaysOfWeek & (int)WeekDays.Tuesday) == (int)WeekDays.Tuesday;
            _isWednesdayChecked = ((int)scheduledTask.DaysOfWeek & (int)WeekDays.Wednesday) == (int)WeekDays.Wednesday;
            _isThursdayChecked = ((int)scheduledTask.DaysOfWeek & (int)WeekDays.Thursday) == (int)WeekDays.Thursday;
            _isFridayChecked = ((int)scheduledTask.DaysOfWeek & (int)WeekDays.Friday) == (int)WeekDays.Friday;
            _isSaturdayChecked = ((int)scheduledTask.DaysOfWeek & (int)WeekDays.Saturday) == (int)WeekDays.Saturday;
        }

        /// <summary>
        /// SMS notification is offered only when the provider finds an SMS configuration and the
        /// client country code is 351. The result goes to the backing field without a notification.
        /// </summary>
        private void ConfigureSmsSettings()
        {
            var _dataConfig = new ConfigProvider();
            // The licence number (SmsConfig.SecondaryId) is the key used to look up the SMS configuration.
            var _tem_config = new SmsConfig();

            _isSmsInstalled = _dataConfig.Get(_tem_config) && SolroMex.ClientCountryCode == 351; //351 Ã© o cÃ³digo do paÃ­s de portugal;
        }

        /// <summary>
        /// Inverse of GetSelectedDaysOfMonth: [1, 3] gives 1 | 4 = 5. Values outside 1 to 31 are
        /// skipped, so the highest bit used is 1 &lt;&lt; 30 and the mask stays positive.
        /// </summary>
        private int CreateDaysOfMonthFromCombobox(List<int> daysList)
        {
            var days = 0;

            foreach (var list in daysList)
            {
                if (list >= 1 && list <= 31)
                {
                    days |= (1 << (list - 1));
                }
            }

            return days;
        }

        /// <summary>
        /// Clears DaysOfWeek and sets one flag for each checked day. This needs a loaded task,
        /// which the constructor ensures by starting with an EmptyTask.
        /// </summary>
        private void FillSelectedDays()
        {
            _xdTaskScheduler.DaysOfWeek = default(WeekDays);

            if (_isSundayChecked)
            {
                _xdTaskScheduler.DaysOfWeek |= WeekDays.Sunday;
            }

            if (_isMondayChecked)
            {
                _xdTaskScheduler.DaysOfWeek |= WeekDays.Monday;
            }

            if (_isTuesdayChecked)
            {
                _xdTaskScheduler.DaysOfWeek |= WeekDays.Tuesday;
            }

            if (_isWednesdayChecked)
            {
                _xdTaskScheduler.DaysOfWeek |= WeekDays.Wednesday;
            }

            if (_isThursdayChecked)
            {
                _xdTaskScheduler.DaysOfWeek |= WeekDays.Thursday;
            }

            if (_isFridayChecked)
            {
                _xdTaskScheduler.DaysOfWeek |= WeekDays.Friday;
            }

            if (_isSaturdayChecked)
            {
                _xdTaskScheduler.DaysOfWeek |= WeekDays.Saturday;
            }
        }

        /// <summary>
        /// Recurrent wins over Weekly, which wins over Monthly. When no flag is set the result
        /// falls through to Monthly, so IsAnyFrequencyChecked is the check that catches an empty
        /// choice.
        /// </summary>
        private Frequency GetFrequency()
        {
            if (_isRecurrent)
            {
                return Frequency.Recurrent;
            }
            else if (_isWeekly)
            {
                return Frequency.Weekly;
            }
            else
            {
                return Frequency.Monthly;
            }
        }

        /// <summary>
        /// InitializeComposition runs before the provider's AllTaskSchedulers is read. The view
        /// model starts in the new-task state with an EmptyTask and the presenter it saves through.
        /// </summary>
        public XDTaskSchedulerViewModel()
        {
            var tscheduler = new ScheduledTaskProvider();
            var loader = new RalnoRa.TaskScheduling.TaskSchedulerLoader();
            loader.InitializeComposition();

            _isNew = true;
            _taskOptions = tscheduler.AllTaskSchedulers.Select(x => x.Value).ToList();
            // Only e-mail configurations open to all users and sent by the program itself (SMTP) are offered: the service sends unattended.
            _configuredEmails = new EmailConfigurationProvider().GetAll().Where(x => x.PermissionType == PermissionTypes.AllUsers && x.ClientType == EmailClientType.XD).ToList();
            _xdTaskScheduler = new EmptyTask();
            _tasks = tscheduler.AllTaskSchedulers?.Select(x => x.Value).ToList();
            _presenter = new RalnoRa.GC.Core.Presenter.XDTaskSchedulerPresenter();
        }

        /// <summary>
        /// Chains to the default constructor so the task and e-mail lists exist before the
        /// TaskScheduler setter searches them.
        /// </summary>
        public XDTaskSchedulerViewModel(ScheduledTask xdTaskScheduler) : this()
        {
            TaskScheduler = xdTaskScheduler;
        }

        /// <summary>
        /// Clears all three flags, then sets the one matching the task. A null task leaves all
        /// three false.
        /// </summary>
        private void GetSelectedFrequency(ScheduledTask scheduledTask)
        {
            _isRecurrent = _isWeekly = _isMonthly = false;
            switch (scheduledTask?.Frequency)
            {
                case Frequency.Recurrent: _isRecurrent = true; break;
                case Frequency.Weekly: _isWeekly = true; break;
                case Frequency.Monthly: _isMonthly = true; break;
            }
        }

        /// <summary>
        /// Values 0, 1 and 2 pass through unchanged. Anything else, including the -1 that NewTask
        /// sets for "nothing chosen", is saved as -1.
        /// </summary>
        private int GetSelectedNotifyOption(int NotifyOption)
        {
            switch (NotifyOption)
            {
                case 0:
                    NotifyOption = 0;
                    break;
                case 1:
                    NotifyOption = 1;
                    break;
                case 2:
                    NotifyOption = 2;
                    break;
                default:
                    NotifyOption = -1;
                    break;
            }

            return NotifyOption;
        }

        /// <summary>
        /// Shows a warning and returns false when none of the three frequencies is set.
        /// </summary>
        public bool IsAnyFrequencyChecked()
        {
            if (!_isRecurrent && !_isWeekly && !_isMonthly)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(43609), Language.Translate(46171)); //Deve escolher pelo menos uma frequencia
                return false;
            }

            return true;
        }

        /// <summary>
        /// Shows a warning and returns false when no weekday is checked, so a weekly task cannot be
        /// saved with an empty day set.
        /// </summary>
        public bool IsAnyDayOfWeekChecked()
        {
            if (_isSundayChecked || _isMondayChecked || _isTuesdayChecked || IsWednesdayChecked || _isThursdayChecked || _isFridayChecked || _isSaturdayChecked)
            {
                return true;
            }

            MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(43609), Language.Translate(41746));
            return false;
        }

        /// <summary>
        /// Needs _settingsTask and the _settings filled by SettingValuesDic. CopyFrom runs before
        /// the explicit assignments, so the day and month masks, settings, frequency and option
        /// values built here win over whatever was copied. _isNew tells the presenter whether this
        /// is a new task or an update.
        /// </summary>
        public bool Save()
        {
            var setting = _settingsTask.CreateSettings(_settings);
            ScheduledTask taskToSave = _settingsTask.CreateTask(setting);

            taskToSave.CopyFrom(_xdTaskScheduler);
            taskToSave.DaysOfMonth = CreateDaysOfMonthFromCombobox(_selectedDayIndexes);
            taskToSave.Months = CreateMonthsFromCombobox(_selectedMonthIndexes);
            taskToSave.Settings = setting;
            taskToSave.Frequency = GetFrequency();
            taskToSave.RecoveryOption = _selectedRecoveryOptionIndex;
            taskToSave.NotifyOption = GetSelectedNotifyOption(_selectedNotifyIndex);
            taskToSave.IsEnabledToNotifyByEmail = this._isEnabledToNotifyByEmail;
            taskToSave.IsEnabledToNotifyBySMS = this._isEnabledToNotifyBySMS;

            // Checked only after everything has been assigned. The method then returns false
            // without showing any message.
            if (taskToSave.Settings == null)
            {
                return false;
            }

            // On success the user is told and RaiseRefreshData is called. On failure an error
            // message is shown and false is returned.
            if (_presenter.Save(taskToSave, _isNew))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Success, Language.Translate(43609), Language.Translate(1105));
                RaiseRefreshData();

                return true;
            }

            MessageDispatcher.ViewMessage(ViewMessageImage.Error, Language.Translate(38168), Language.Translate(41951));
            return false;
        }

        #region ViewModelBase Implementations
        public override bool IsNew
        {
            get
            {
                return _isNew;
            }
            protected set
            {
                _isNew = value;
            }
        }

        /// <summary>
        /// One key, the model's Id as text, or a single empty string when there is no model.
        /// </summary>
        public override string[] BindingEntityKeysValues
        {
            get
            {

                return this.Model != null ? new string[] { this.Model.Id.ToString() } : new string[] { string.Empty };
            }
        }

        public override ScheduledTask Model
        {
            get
            {
                return _xdTaskScheduler;
            }
        }

        public override PresenterBase<ScheduledTask> Presenter
        {
            get
            {
                return _presenter;
            }
        }

        public override Type ModelType
        {
            get { return typeof(ScheduledTask); }
        }

        public override string Title
        {
            get { return Language.Translate(46155); }
        }

        private MenuGroups _entityListExtraMenu;

        /// <summary>
        /// The menu is created on first read and reused afterwards.
        /// </summary>
        public override MenuGroups EntityListExtraMenu
        {
            get
            {
                if (_entityListExtraMenu == null)
                {
                    CreateMenu();
                }

                return _entityListExtraMenu;
            }
        }

        public override PresenterBase BasePresenter => _presenter;

        public override object BaseModel => this;

        public override void DeleteEntity(CommandParameter param)
        {

        }

        public override void NewEntity(CommandParameter param)
        {
        }

        /// <summary>
        /// Resets the editor to a fresh placeholder without raising notifications. A notify index
        /// of -1 means "none chosen", which the "NotifyOption" validation reports once either
        /// channel is enabled.
        /// </summary>
        public void NewTask()
        {
            _isNew = true;
            _xdTaskScheduler = new EmptyTask();
            _settingsTask = null;
            _xdTaskScheduler.Active = true;

            _configuredEmail = null;
            _isActive = false;
            GetSelectedFrequency(_xdTaskScheduler);
            GetSelectedDayOfWeek(_xdTaskScheduler);

            _selectedRecoveryOptionIndex = 0;
            _selectedNotifyIndex = -1;

            ConfigureSmsSettings();
        }

        public override void SaveEntity(CommandParameter param)
        {

        }

        protected override bool CanExecute(CommandParameter param)
        {
            return true;
        }
        #endregion

        #region IDataErrorInfo implementation

        public string Error
        {
            get {
                return _error;
            }
        }

        /// <summary>
        /// Clears _error on every call, so Error holds the result for the last column checked.
        /// Existing tasks and a missing task are never validated. Column names not listed here
        /// produce no error.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                _error = null;
                if (!_isNew || _xdTaskScheduler == null)
                {
                    return _error;
                }

                switch (columnName)
                {
                    case "TaskOptionsCombox":
                        if (string.IsNullOrEmpty(_settingsTask?.TaskName))
                        {
                            _error = Language.Translate(46135); //Dever escolher a tarefa
                        }
                        break;

                    case "RecoveryOptionCombox":
                        if (_selectedRecoveryOptionIndex < 0)
                        {
                            _error = Language.Translate(46676); //Deve segolher uma opção para recuparar as tarefas quendo a licensa do atualiza
                        }
                        break;

                    // Compares the full start date and time with the current local time, so a
                    // start earlier today is also rejected.
                    case "DateInitial":
                        if (_xdTaskScheduler.StartTime < DateTime.Now)
                        {
                            _error = Language.Translate(46138); //Data inicial nÃ£o pode ser menor que a atual
                        }
                        break;

                    case "EmailToNotify":
                        if (this.IsEnabledToNotifyByEmail && string.IsNullOrEmpty(_xdTaskScheduler.EmailToNotify))
                        {
                            _error = Language.Translate(112); //Campo e-mail nÃ£o pode ser vazio
                        }
                        break;

                    case "EmailCombox":
                        if (this.IsEnabledToNotifyByEmail && Guid.Empty == _xdTaskScheduler.ConfiguredEmailId)
                        {
                            _error = Language.Translate(46287); //Deve vincular uma conta de e-mails configurada
                        }
                        break;

                    case "NotifyOption":
                        if ((this.IsEnabledToNotifyByEmail || this.IsEnabledToNotifyBySMS) && _selectedNotifyIndex < 0)
                        {
                            _error = Language.Translate(39412); //Deve escolher uma opção
                        }
                        break;

                    // SMS numbers are checked only when SMS notification is on. An empty number
                    // and a number that fails the format check get the same message.
                    case "PhoneNumber":
                        if (this.IsEnabledToNotifyBySMS)
                        {
                            if (string.IsNullOrEmpty(_xdTaskScheduler.PhoneNumberToNotify))
                            {
                                _error = Language.Translate(42705); //Campo telemovel nÃ£o pode ser vazio
                            }
                            else
                            {
                                if (!this.IsValidPortugalMobileNumber(_xdTaskScheduler.PhoneNumberToNotify))
                                {
                                    _error = Language.Translate(42705);//NÃ£o Ã© um nÃºmero de telemovel de Portugal;
                                }
                            }
                        }
                        break;

                    // Both bounds are inclusive: 1 and 59 pass, while 0 and 60 fail. The check is
                    // made only for recurrent tasks.
                    case "MinToRepeat":
                        if (_isRecurrent && (_xdTaskScheduler.MinutesInterval < _minToRepeatMin || _xdTaskScheduler.MinutesInterval > _minToRepeatMax))
                        {
                            _error = Language.Translate(46140); //O intervalo entre tarefas deve ser maior que 1 e menor que 59
                        }
                        break;

                    // An end date is required to follow the start only for weekly and monthly
                    // tasks.
                    case "DateFinal":
                        if ((_isWeekly || _isMonthly) && _xdTaskScheduler.EndDate < _xdTaskScheduler.StartTime)
                        {
                            _error = Language.Translate(33080); //A data final nÃ£o pode ser menor que a data inicial
                        }
                        break;

                    case "MonthsCheckComboBox":
                        if (_isMonthly && SelectedMonthIndexes.Count == 0)
                        {
                            _error = Language.Translate(46137); //Deve selecionar pelo menos um mÃªs
                        }
                        break;

                    case "DaysCheckComboBox":
                        if (_isMonthly && _selectedDayIndexes.Count == 0)
                        {
                            _error = Language.Translate(46136); //Deve selecionar pelo menos um dia
                        }
                        break;
                }

                return _error;
            }
        }

        /// <summary>
        /// Removes every non-digit, then requires exactly nine digits starting with 9. "912 345
        /// 678" becomes "912345678" and passes, while "+351 912345678" becomes twelve digits and
        /// fails.
        /// </summary>
        private bool IsValidPortugalMobileNumber(string phoneNumber)
        {
            //NÃ£o permitir letras ou simbols no nÃºmero de telemovel;
            phoneNumber = Regex.Replace(phoneNumber, @"[^0-9]", "");

            //Numero de telemovel de portugal sempre tem 9 digitos e comeÃ§a sempre por 9;
            if (phoneNumber.Length != 9)
            {
                return false;
            }

            if (!phoneNumber.StartsWith("9"))
            {
                return false;
            }

            return true;
        }
        #endregion

        #region Services

        /// <summary>
        /// Builds one group with install and uninstall buttons whose visibility is bound to the two
        /// service flags, so only one button shows at a time. The first flag read raises no
        /// notification because nothing is bound yet.
        /// </summary>
        private void CreateMenu()
        {
            _entityListExtraMenu = new MenuGroups();

            var schedulerMenu = new MenuGroup("SchedulerGroup", Language.Translate(4009));
            var installService = this.CreateMenuButton("installXDTaskScheduler", Language.Translate(46389), "InstallXDTaskScheduler", "16x16/gear.png",
                "32x32/gear.png", InstallTaskSchedulerService);
            var uninstallService = this.CreateMenuButton("uninstallXDTaskScheduler", Language.Translate(46837), "UninstallXDTaskScheduler", "16x16/gear.png",
                "32x32/gear.png", UninstallTaskSchedulerService);

            SetServiceInstalledFlags(false);
            installService.Visible = ServiceIsNotInstalled;
            installService.VisibleBinding = new BindingOperation(this, nameof(ServiceIsNotInstalled), ModeOfBinding.OneWay);
            uninstallService.Visible = ServiceIsInstalled;
            uninstallService.VisibleBinding = new BindingOperation(this, nameof(ServiceIsInstalled), ModeOfBinding.OneWay);

            schedulerMenu.Items.Add(installService);
            schedulerMenu.Items.Add(uninstallService);

            _entityListExtraMenu.Items.Add(schedulerMenu);
        }

        /// <summary>
        /// Runs Install.bat through "cmd /C" with the "runas" verb, which asks Windows for
        /// elevation, in a hidden window. A refused elevation or a failed start throws, and the
        /// exception is caught and shown as a warning. The flags are refreshed with notifications
        /// at the end in every case, so the menu swaps buttons.
        /// </summary>
        private void InstallTaskSchedulerService(CommandParameter obj)
        {
            try
            {
                var waitingDialogToken = MessageDispatcher.ShowWaitingDialog(Language.Translate(44282), true);

                var processStartInfo = new ProcessStartInfo
                { Arguments = "/C \"" + _serviceDirPath + _serviceInstallFileName + "\"", FileName = "cmd.exe", Verb = "runas", CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden };

                var p = new Process { StartInfo = processStartInfo };
                try
                {
                    p.Start();

                    // The process is not awaited. After a fixed five seconds the service state is
                    // read once, so success depends on the batch file having finished by then.
                    Thread.Sleep(5000);
                }
                finally
                {
                    waitingDialogToken?.Cancel();
                    waitingDialogToken?.Dispose();
                }

                // Success is judged by whether the service is running, not by whether it is only
                // installed.
                if (_windowsServiceUtils.IsRunning())
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(43609), Language.Translate(46150)); //Serviço instalado com sucesso!
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(63), Language.Translate(46152)); //Serviço não instalado! Tente novamente, caso persista entre em contato com o suporte
                }
            }
            catch (Exception e)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(63), e.Message);
            }

            SetServiceInstalledFlags(true);
        }

        /// <summary>
        /// Same pattern as InstallTaskSchedulerService, using Uninstall.bat. Success here means the
        /// service is no longer running after the wait.
        /// </summary>
        private void UninstallTaskSchedulerService(CommandParameter obj)
        {
            try
            {
                var waitingDialogToken = MessageDispatcher.ShowWaitingDialog(Language.Translate(44282), true);

                var processStartInfo = new ProcessStartInfo
                { Arguments = "/C \"" + _serviceDirPath + _serviceUninstallFileName + "\"", FileName = "cmd.exe", Verb = "runas", CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden };

                var p = new Process { StartInfo = processStartInfo };
                try
                {
                    p.Start();

                    Thread.Sleep(5000);
                }
                finally
                {
                    waitingDialogToken?.Cancel();
                    waitingDialogToken?.Dispose();
                }

                if (!_windowsServiceUtils.IsRunning())
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Information, Language.Translate(43609), Language.Translate(46151)); //Serviço desinstalado com sucesso!
                }
                else
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(65), Language.Translate(46153)); //Serviço não desinstalado! Tente novamente, caso persista entre em contato com o suporte
                }
            }
            catch (Exception e)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(63), e.Message);
            }

            SetServiceInstalledFlags(true);
        }

        /// <summary>
        /// Reads the install state once and derives the inverse flag from it. Notifications are
        /// raised only when asked, which the install and uninstall handlers do so the bound buttons
        /// update.
        /// </summary>
        private void SetServiceInstalledFlags(bool raisePropertyChanged)
        {
            ServiceIsInstalled = _windowsServiceUtils.CheckServiceIsInstalled();
            ServiceIsNotInstalled = !ServiceIsInstalled;

            if (raisePropertyChanged)
            {
                RaisePropertyChanged(nameof(ServiceIsInstalled));
                RaisePropertyChanged(nameof(ServiceIsNotInstalled));
            }
        }
        #endregion
    }
}
