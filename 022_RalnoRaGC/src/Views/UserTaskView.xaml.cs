/*
 * Edits one user task in a modal window. The task row from the event args is cloned, and the
 * ribbon and editors work only on the clone through properties that raise change notifications. A
 * hash of the clone's JSON, taken when the task is loaded, is compared with a fresh hash to tell
 * whether anything changed. Save, delete and close all use that comparison to decide whether to
 * ask the user first. Saving copies the clone into the existing row, or into a new row of the task
 * table. On close, the window updates the task's file flag and selection in the shared view model.
 */
using DevExpress.Office.Utils;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using Key = System.Windows.Input.Key;
using RalnoRa.Utils.Printing;
using RalnoRa.ViewModel;
using MatchValueToParameterConveter = RalnoRa.UI.Utils.MatchValueToParameterConveter;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for UserTaskView.xaml
    /// </summary>
    public partial class UserTaskView : DXWindow, INotifyPropertyChanged
    {
        #region Private Fields

        /// <summary>
        /// The Base ribbon page starts selected. FocusedElement swaps this flag with
        /// _ribbonPage_Format_IsSelected so that only one page is flagged at a time.
        /// </summary>
        private bool _ribbonPage_Base_IsSelected = true;
        private bool _ribbonPage_Format_IsSelected;
        /// <summary>
        /// Set only by FocusedElement, and read by RibbonPage_Format_IsEnabled, so the Format page
        /// is enabled only while this is true.
        /// </summary>
        private bool _richtEditIsFocused;

        /// <summary>
        /// Copied once from the Gantt storage labels. A label's position in this list is the
        /// integer stored in the task's Label field, so Label, LabelId and the category check items
        /// all depend on this order.
        /// </summary>
        private List<DevExpress.XtraScheduler.IAppointmentLabel>
            _labels = UserTasksView.GanttView.GanttStorage.Appointments.Labels.ToList();

        private UserTasksViewModel _viewModel;
        /// <summary>
        /// Carries the task row or the new task, the reminder-mode flag and the view model. Save,
        /// Delete and the close handler write back through it.
        /// </summary>
        private UserTasksViewModel.UserTaskEventArgs _e;
        /// <summary>
        /// Row handed in by the caller. _task is a clone of it, and edits reach this row only when
        /// Save copies them into _e.Task.
        /// </summary>
        private UserTask _originalTask;
        private UserTask _task;
        /// <summary>
        /// Baseline hash of _task, taken by LoadTask and again when the editor loads. Setting it to
        /// null tells OnClosing to close without asking, which happens after save-and-close or
        /// delete.
        /// </summary>
        private string _taskHash;
        /// <summary>
        /// Reminder state is kept apart from the task. SetReminderInfo writes it into the task's
        /// ReminderInfo whenever either field changes.
        /// </summary>
        private bool _hasReminder;
        private DateTime _reminder;
        /// <summary>
        /// Number of attached files when the window opened. DXWindow_Closed compares it with the
        /// count at close to decide whether the task's HasFiles flag needs updating.
        /// </summary>
        private int _numberOfFiles;

        private UserPresenter _userPresenter = new UserPresenter();

        #endregion Private Fields

        #region --> Constructors and destructors

        /// <summary>
        /// Costruttore classe TaskView
        /// </summary>
        public UserTaskView(UserTasksViewModel.UserTaskEventArgs e, UserTasksViewModel viewModel)
        {
            var dxToolWindow = new DXToolWindow(this, new DXToolWindowStyle { Maximize = true });

            _e = e;
            _viewModel = viewModel;

            // LoadTask runs before InitializeComponent, so richEdit is still null inside
            // RaiseAllProperties. That is why the description is assigned to the editor again
            // further down.
            LoadTask();
            InitializeComponent();
            // With neither Task nor NewTask in the event args, nothing is loaded and _task stays
            // null. The window closes here, and the return skips setup code that would read _task.
            if (_originalTask == null)
            {
                this.Close();
                return;
            }

            BuildCategories();
            BuildPrintOptions();
            
            richEdit.RtfText = this.Description;
            richEdit.Loaded += this.richEdit_Loaded;
            _numberOfFiles = _e.ViewModel.DigitalArchiveViewModel.DigitalArchivesPreview.Count;
            
        }

        private void richEdit_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribed at once so this setup runs only for the first load.
            richEdit.Loaded -= richEdit_Loaded;
            //Workaround: Lo zoom a 100% fa comparire la sqauarebar
            richEdit.ActiveView.ZoomFactor = 0.7f;

            // The baseline hash is taken again after the editor has loaded, so whatever the task
            // holds at this point counts as unchanged.
            _taskHash = ComputeUserTaskHash(_task);

            // In reminder mode the reminder fields are locked, leaving the reminder as it was.
            if (_e.IsReminder)
            {
                this.LIHasReminder.IsEnabled = false;
                this.LIReminder.IsEnabled = false;
                this.LIReminderHour.IsEnabled = false;
            }

        }

        /// <summary>
        /// Adds one check item per label, each with a square glyph in the label's colour. The
        /// square runs from 2,2 to 14,14 as a closed path.
        /// </summary>
        private void BuildCategories()
        {
            MatchValueToParameterConveter matchValueToParameterConveter = new MatchValueToParameterConveter();

            foreach (var item in _labels)
            {
                var bbci = new DevExpress.Xpf.Bars.BarCheckItem
                {
                    Content = item.DisplayName,

                    Glyph = new DrawingImage(new GeometryDrawing
                    {
                        Brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(item.Color.A, item.Color.R, item.Color.G,item.Color.B)),
                        Geometry = Geometry.Parse("M 2,14 2,2 14,2 14,14 Z")
                    })
                };
                // IsChecked is bound two-way to LabelId, with this label's list index as the
                // converter parameter. The converter decides how the checked state and the index
                // map to each other.
                bbci.SetBinding(DevExpress.Xpf.Bars.BarCheckItem.IsCheckedProperty, new Binding()
                {
                    Source = this,
                    Converter = matchValueToParameterConveter,
                    ConverterParameter = this._labels.IndexOf(item),
                    Path = new PropertyPath("LabelId"),
                    Mode = BindingMode.TwoWay,
                    UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });
            
                this.uiRibbonCategories.Items.Add(bbci);
            }
        }

        /// <summary>
        /// Offers one print-preview button per active document layout whose entity type maps to
        /// UserTask and whose content type is General or Task. When no layout matches, no buttons
        /// are added.
        /// </summary>
        private void BuildPrintOptions()
        {
            var list =
                _e.ViewModel.TaskLayouts.Where(
                    x =>
                    _e.ViewModel.ExtractModelTypeFromEntityType(x.EntityType) == typeof (UserTask) &&
                    (x.ContentType == LayoutProjectType.General || x.ContentType == LayoutProjectType.Task) &&
                    x.LayoutType == LayoutTypes.Document && !x.Inactive).ToList();

            if (list != null && list.Count > 0)
                for (int i = 0; i < list.Count; i++)
                {
                    var bbi = new DevExpress.Xpf.Bars.BarButtonItem();
                    bbi.Content = list[i].Name;
                    bbi.ItemClick += this.bbi_ItemClick;
                    // The parameter carries the layout Guid as a string, the "Preview" task name
                    // and the UserTask type. bbi_ItemClick hands it to the view model.
                    bbi.CommandParameter = new CommandParameter(list[i].Guid.ToString(), task: "Preview")
                    {
                        Parameter1 = typeof(UserTask)
                    };
                    uiRibbonPrint.Items.Add(bbi);
                }
        }

        private void bbi_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (sender != null && sender is BarButtonItem)
            {
                var commandParameter = (CommandParameter)((BarButtonItem)sender).CommandParameter;
                // Passes the clone, so the preview shows unsaved edits as well.
                _e.ViewModel.LayoutPreviewFromTask(commandParameter, _task);
            }
        }

        public DigitalArchiveViewModel DigitalArchiveViewModel => this._e.ViewModel.DigitalArchiveViewModel;

        public List<RalnoRa.Entities.UserTaskResource> UserTasksResources => _e.ViewModel.UserTasksResourcesSorted;

        public UserPresenter UserPresenter => _userPresenter;

        #endregion --> Constructors and destructors

        #region Properties

        public List<DevExpress.XtraScheduler.IAppointmentLabel> Labels => _labels;

        /// <summary>
        /// Dirty when the current JSON hash differs from the baseline. Once _taskHash is null this
        /// is true for any loaded task, because the computed hash of a non-null task is a string.
        /// </summary>
        public bool IsDirty => _taskHash != ComputeUserTaskHash(_task);

        /// <summary>
        /// LoadTask turns negative ids into 0, so a task that has not been saved yet counts as new
        /// here.
        /// </summary>
        public bool IsNotNew => _task.Id > 0;

        /// <summary>
        /// Write-only. A KeyCodeConverter value is taken to mean the rich editor has focus, which
        /// selects and enables the Format page. Any other value, null included, returns to the Base
        /// page and disables Format.
        /// </summary>
        public object FocusedElement
        {
            set
            {
                if (value != null && value is KeyCodeConverter)
                {
                    _richtEditIsFocused = true;
                    _ribbonPage_Base_IsSelected = false;
                    this.RaisePropertyChanged(nameof(RibbonPage_Base_IsSelected));
                    _ribbonPage_Format_IsSelected = true;
                    this.RaisePropertyChanged(nameof(RibbonPage_Format_IsSelected));

                }
                else
                {
                    _richtEditIsFocused = false;
                    _ribbonPage_Format_IsSelected = false;
                    this.RaisePropertyChanged(nameof(RibbonPage_Format_IsSelected));
                    _ribbonPage_Base_IsSelected = true;
                    this.RaisePropertyChanged(nameof(RibbonPage_Base_IsSelected));
                }
                this.RaisePropertyChanged(nameof(RibbonPage_Format_IsEnabled));
            }
        }

        public bool RibbonPage_Base_IsSelected
        {
            get => _ribbonPage_Base_IsSelected;
            set
            {
                _ribbonPage_Base_IsSelected = value;
                this.RaisePropertyChanged(nameof(RibbonPage_Base_IsSelected));
            }
        }


        public bool RibbonPage_Format_IsSelected
        {
            get => _ribbonPage_Format_IsSelected;
            set
            {
                _ribbonPage_Format_IsSelected = value;
                this.RaisePropertyChanged(nameof(RibbonPage_Format_IsSelected));
            }
        }

        public bool RibbonPage_Format_IsEnabled => _richtEditIsFocused;

        /// <summary>
        /// The setters below write to the clone and call RaisePropertysChanged, which also
        /// refreshes IsDirty and IsNotNew after every edit.
        /// </summary>
        public int ResourceId
        {
            get => _task.ResourceId;
            set
            {
                _task.ResourceId = value;
                RaisePropertysChanged(nameof(ResourceId));
            }

        }

        public string Subject
        {
            get => _task.Subject;
            set
            {
                _task.Subject = value;
                RaisePropertysChanged(nameof(Subject));
            }
        }

        public string Description
        {
            get => _task.Description;
            set
            {
                _task.Description = value;
                RaisePropertysChanged(nameof(Description));
            }
        }

        /// <summary>
        /// Changing either date also raises TotalWorkDays, because that value is computed from
        /// both.
        /// </summary>
        public DateTime StartTime
        {
            get => _task.StartTime;
            set
            {
                _task.StartTime = value;
                RaisePropertysChanged(nameof(StartTime));
                this.RaisePropertyChanged(nameof(TotalWorkDays));
            }
        }

        public DateTime EndTime
        {
            get => _task.EndTime;
            set
            {
                _task.EndTime = value;
                RaisePropertysChanged(nameof(EndTime));
                this.RaisePropertyChanged(nameof(TotalWorkDays));
            }
        }

        public int TotalWorkDays => RalnoRa.GC.Core.Utils.Utils.BusinessDaysUntil(_task.StartTime, _task.EndTime);

        public int EstimatedDays
        {
            get => _task.EstimatedDays;
            set
            {
                _task.EstimatedDays = value;
                RaisePropertysChanged(nameof(EstimatedDays));
            }
        }

        /// <summary>
        /// Toggling this sets or clears the task's ReminderInfo at once through SetReminderInfo,
        /// using the current _reminder value.
        /// </summary>
        public bool HasReminder
        {
            get => _hasReminder;
            set
            {
                _hasReminder = value;
                SetReminderInfo();
                RaisePropertysChanged(nameof(HasReminder));
            }
        }

        public DateTime Reminder
        {
            get => _reminder;
            set
            {
                _reminder = value;
                SetReminderInfo();
                RaisePropertysChanged(nameof(Reminder));
            }
        }

        /// <summary>
        /// Builds the creation text from the creator's name and id, or a translated fallback, plus
        /// the creation date. A change part with the SyncStamp date is added only when the creating
        /// and changing users differ. For example, CreateUser 7 and ChangeUser 7 yield only the
        /// creation part. The format string has a leading space, so each date is written after a
        /// space.
        /// </summary>
        public string CreationInformation
        {
            get
            {
                var createUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == _task.CreateUser);
                var changeUser = GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == _task.ChangeUser);
                var info = Language.Translate(39050);

                info += " ";
                if (createUser != null)
                    info += createUser.Name + " (" + createUser.Id + ") ";
                else
                    info += Language.Translate(39033);

                info += Language.Translate(39051) + _task.CreateDate.ToString(" dd/MM/yyyy");

                if (_task.CreateUser != _task.ChangeUser)
                {
                    info += ", ";
                    info += Language.Translate(39052);
                    info += " ";
                    if (changeUser != null)
                        info += changeUser.Name + " (" + changeUser.Id + ") ";
                    else
                        info += Language.Translate(39033);
                    info += " ";
                    info += Language.Translate(39051) + _task.SyncStamp.ToString(" dd/MM/yyyy");
                }

                return info;
            }
        }



        /// <summary>
        /// Pushes the separate reminder fields into the clone. When no reminder is wanted,
        /// ReminderInfo is set to null.
        /// </summary>
        private void SetReminderInfo()
        {
            if (_hasReminder)
                _task.SetReminder(_reminder);
            else
                _task.ReminderInfo = null;
        }

        public bool AllDay
        {
            get => _task.AllDay;
            set
            {
                _task.AllDay = value;
                RaisePropertysChanged(nameof(AllDay));
            }
        }


        /// <summary>
        /// Label and LabelId both read _task.Label, so each setter raises both names to keep
        /// category bindings and label editors in step.
        /// </summary>
        public int LabelId
        {
            get => _task.Label;
            set
            {
                _task.Label = value;
                RaisePropertysChanged(nameof(Label));
                RaisePropertyChanged(nameof(LabelId));
            }
        }

        public DevExpress.XtraScheduler.IAppointmentLabel Label
        {
            // An index outside the list gives null. For example, -1, or 8 when there are 8 labels.
            get => _task.Label < 0 || _task.Label >= _labels.Count ? null : _labels[_task.Label];
            set
            {
                // Null, or a label that is not in _labels (IndexOf returns -1), stores -1.
                _task.Label = value != null ? _labels.IndexOf(value) : -1;
                RaisePropertysChanged(nameof(Label));
                RaisePropertyChanged(nameof(LabelId));
            }
        }

        public string Location
        {
            get => _task.Location;
            set
            {
                _task.Location = value;
                RaisePropertysChanged(nameof(Location));
            }
        }

        public bool TaskNotCompleted => _task.PercentComplete != 100;

        public int PercentComplete
        {
            get => _task.PercentComplete;
            set
            {
                _task.PercentComplete = value;
                RaisePropertysChanged(nameof(PercentComplete));
                RaisePropertyChanged(nameof(TaskNotCompleted));
            }
        }

        public int EventType
        {
            get => _task.EventType;
            set
            {
                _task.EventType = value;
                RaisePropertysChanged(nameof(EventType));
            }
        }

        /// <summary>
        /// After the assignee changes, the code warns if that user lacks View permission on the
        /// resource's department. The assignment stays as set.
        /// </summary>
        public int AssignTo
        {
            get => _task.AssignTo;
            set
            {
                _task.AssignTo = value;
                RaisePropertysChanged(nameof(AssignTo));
                CheckPermission(_task.ResourceId);
            }
        }

        public int FollowUp
        {
            get => _task.FollowUp;
            set
            {
                _task.FollowUp = value;
                RaisePropertysChanged(nameof(FollowUp));
            }
        }

        /// <summary>
        /// Buttons cover the range 0 to 5. A value of 5 disables increase and 0 disables decrease.
        /// The setter itself does not clamp, and the click handlers enforce the bounds.
        /// </summary>
        public int Priority
        {
            get => _task.Priority;
            set
            {
                _task.Priority = value;
                if (value >= 5)
                {
                    this.uiIncreasePriority.IsEnabled = false;
                }
                else
                {
                    this.uiIncreasePriority.IsEnabled = true;
                }

                if (value <= 0)
                {
                    this.uiDecreasePriority.IsEnabled = false;
                }
                else
                {
                    this.uiDecreasePriority.IsEnabled = true;
                }

                RaisePropertysChanged(nameof(Priority));
            }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Re-raises every bound property after _task has been replaced. The description is pushed
        /// into the editor by direct assignment, and this is skipped while the editor does not
        /// exist yet.
        /// </summary>
        public void RaiseAllProperties()
        {
            RaisePropertyChanged(nameof(ResourceId));
            RaisePropertyChanged(nameof(Subject));
            if (richEdit != null)
                this.richEdit.RtfText = Description;
            RaisePropertyChanged(nameof(StartTime));
            RaisePropertyChanged(nameof(EndTime));
            RaisePropertyChanged(nameof(HasReminder));
            RaisePropertyChanged(nameof(Reminder));
            RaisePropertyChanged(nameof(AllDay));
            RaisePropertyChanged(nameof(Label));
            RaisePropertyChanged(nameof(LabelId));
            RaisePropertyChanged(nameof(EstimatedDays));
            RaisePropertyChanged(nameof(Location));
            RaisePropertyChanged(nameof(PercentComplete));
            RaisePropertyChanged(nameof(TaskNotCompleted));
            RaisePropertyChanged("RecurrenceInfo");
            RaisePropertyChanged(nameof(EventType));
            RaisePropertyChanged(nameof(AssignTo));
            RaisePropertyChanged(nameof(FollowUp));
            RaisePropertyChanged(nameof(Priority));
            RaisePropertyChanged(nameof(IsNotNew));
            RaisePropertyChanged(nameof(CreationInformation));
            RaisePropertyChanged(nameof(TotalWorkDays));
        }

        /// <summary>
        /// An existing row takes precedence over NewTask, and NewTask is cleared in that case.
        /// After a new task is saved, _e.Task is set, so a reload takes this branch and the window
        /// then treats the task as existing.
        /// </summary>
        private void LoadTask()
        {

            if (_e.Task != null)
            {
                _originalTask = (UserTask)_e.Task;
                _e.NewTask = null;
                if (!_e.IsReminder)
                    _e.ViewModel.SetEditableDigitalArchive(false, true);
                else
                    _e.ViewModel.SetEditableDigitalArchive(true, false);
            }
            else
            {
                if (_e.NewTask != null)
                {
                    _originalTask = _e.NewTask;
                    _e.ViewModel.SetEditableDigitalArchive(true, true);
                }
            }
            if (_originalTask != null)
            {
                // Negative ids are reset to 0, which makes IsNotNew false for unsaved tasks.
                if (_originalTask.Id < 0)
                    _originalTask.Id = 0;

                //controllo se il resourceId è corretto, in caßo contrario lo assegno alla prima riga
                if (_e.ViewModel.UserTasksDataSet.Resources.FirstOrDefault(x => x.Id == _originalTask.ResourceId) == null)
                    _originalTask.ResourceId = _e.ViewModel.UserTasksDataSet.Resources.First().Id;


                // With no reminder stored, the reminder defaults to the task's end time but stays
                // switched off.
                var reminder = UserTask.GetReminder(_originalTask.ReminderInfo);
                if (reminder == null)
                {
                    _hasReminder = false;
                    _reminder = _originalTask.EndTime;
                }
                else
                {
                    _hasReminder = true;
                    _reminder = reminder.Value;
                }

                // Edits go to a clone, so ResetChanges_Click can discard them by calling LoadTask
                // again, which clones the untouched row. The baseline hash is taken from the fresh
                // clone.
                _task = _originalTask.Clone();
                RaiseAllProperties();
                _taskHash = ComputeUserTaskHash(_task);
                RaisePropertyChanged(nameof(IsDirty));

            }
        }

        /// <summary>
        /// An unchanged task counts as saved without asking. A No answer returns false and leaves
        /// the rows untouched.
        /// </summary>
        private bool Save()
        {
            if (_taskHash == ComputeUserTaskHash(_task))
                return true;

            if (MessageBox.Show(Language.Translate(39054), Language.Translate(39053), MessageBoxButton.YesNo) ==
                MessageBoxResult.Yes)
            {
                if (_e.Task != null)
                {
                    // Existing task: the clone's values are copied into the original row, which
                    // _originalTask also refers to, so a later LoadTask sees the saved values.
                    _task.Update(_e.Task);
                    _e.ViewModel.SetSavedTask((UserTask)_e.Task);
                }
                else if (_e.NewTask != null)
                {
                    // New task: a fresh row is filled from the clone, added to the table and
                    // stored in _e.Task. The lock flag stays set through the refresh below.
                    _e.Task = _task.Update(_e.ViewModel.UserTasksDataSet.Tasks.NewTasksRow());
                    _e.ViewModel.UserTasksDataSet.Tasks.AddTasksRow(_e.Task);
                    _e.ViewModel.SelectedDigitalArchiveUserTaskLock = true;
                }

                // In reminder mode the grid refresh is skipped.
                if (!_e.IsReminder)
                {
                    _e.ViewModel.RefreshDataRequest(UserTasksRefreshType.UserTasksRestricted, null);
                }

                if (_e.NewTask != null)
                {
                    _e.ViewModel.SelectedDigitalArchiveUserTaskLock = false;
                    _e.ViewModel.SetSavedTask((UserTask)_e.Task);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// With unsaved edits, the row is marked deleted directly. Without edits, the row is only
        /// marked deleted, and only if it is found in the table. Both confirmed paths return true,
        /// so the caller goes on to close.
        /// </summary>
        private bool Delete()
        {


            // Edited and unedited tasks use different confirmation texts (39055 against 39056).
            if (_taskHash != ComputeUserTaskHash(_task))
            {
                if (MessageBox.Show(Language.Translate(39055), Language.Translate(39053), MessageBoxButton.YesNo) ==
                    MessageBoxResult.Yes)
                {
                    _e.Task.Delete();
                    _e.ViewModel.AfterDeleteUserTask();
                    _e.ViewModel.RefreshDataRequest(UserTasksRefreshType.UserTasksRestricted, null);
                    return true;
                }
            }
            else
            {
                if (MessageBox.Show(Language.Translate(39056), Language.Translate(39053), MessageBoxButton.YesNo) ==
                    MessageBoxResult.Yes)
                {
                    // IndexOf gives -1 when the row is not in the table. Nothing is deleted then,
                    // but true is still returned and the window closes.
                    var rowIndex = _e.ViewModel.UserTasksDataSet.Tasks.Rows.IndexOf(_e.Task);
                    if (rowIndex >= 0)
                    {
                        _e.ViewModel.UserTasksDataSet.Tasks.Rows[rowIndex].Delete();
                        _e.ViewModel.AfterDeleteUserTask();
                        _e.ViewModel.RefreshDataRequest(UserTasksRefreshType.UserTasksRestricted, null);
                    }
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Hashes the JSON form of the task, so a change to any serialized property makes the task
        /// dirty. Null input gives null.
        /// </summary>
        private string ComputeUserTaskHash(UserTask value)
        {
            if (value != null)
                return
                    RalnoRa.Utils.Hash.GetHash(
                        JsonConvert.SerializeObject(value));
            return null;
        }

        /// <summary>
        /// Runs only when there are edits. After confirmation, LoadTask re-clones the stored row
        /// and resets the baseline.
        /// </summary>
        private void ResetChanges_Click(object sender, ItemClickEventArgs e)
        {
            if (_taskHash != ComputeUserTaskHash(_task))
                if (MessageBox.Show(Language.Translate(39057), Language.Translate(39053), MessageBoxButton.YesNo) ==
                    MessageBoxResult.Yes)
                {
                    LoadTask();
                }
        }

        /// <summary>
        /// The EditTasks check runs against the department of the task's resource. When no
        /// department is found, the check is skipped.
        /// </summary>
        private void Save_Click(object sender, ItemClickEventArgs e)
        {
            if (_e.ViewModel != null && _task != null)
            {
                var department = this._e.ViewModel.GetDepartment(_task.ResourceId);
                if (department!=null && !RalnoRa.Utils.Utils.UserTaskHasPermission(department.Id, UserTaskPermission.EditTasks))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(39053),
                        Language.Translate(39058, department.Description));
                    return;
                }
            }
            // LoadTask runs whatever Save returns, so answering No also reloads from the stored
            // row and drops the edits.
            if (_taskHash != ComputeUserTaskHash(_task))
            {
                Save();
                LoadTask();
            }
        }

       

        private void SaveAndClose_Click(object sender, ItemClickEventArgs e)
        {
            if (_e.ViewModel != null && _task != null)
            {
                var department = this._e.ViewModel.GetDepartment(_task.ResourceId);
                if (department!=null && !RalnoRa.Utils.Utils.UserTaskHasPermission(department.Id, UserTaskPermission.EditTasks))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(39053),
                        Language.Translate(39058, department.Description));
                    return;
                }
            }

            if (Save())
            {
                // Clearing the hash lets OnClosing close without asking again.
                _taskHash = null;
                this.Close();
            }
        }

        private void Delete_Click(object sender, ItemClickEventArgs e)
        {
            if (_e.ViewModel != null && _task != null)
            {
                var department = this._e.ViewModel.GetDepartment(_task.ResourceId);
                if (department != null && !RalnoRa.Utils.Utils.UserTaskHasPermission(department.Id, UserTaskPermission.EditTasks))
                {
                    MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(39053),
                        Language.Translate(39059, department.Description));
                    return;
                }
            }
            if (Delete())
            {
                // With _e.Task cleared, DXWindow_Closed skips the file-flag update and resets the
                // selection to 0.
                _taskHash = null;
                _e.Task = null;
                this.Close();
            }
        }

        private void Print_Click(object sender, ItemClickEventArgs e)
        {

        }

        private void MarkComplete_Click(object sender, ItemClickEventArgs e)
        {
            // Goes through the property so that TaskNotCompleted and the dirty state are raised.
            this.PercentComplete = 100;
        }

        private void AttachFile_Click(object sender, ItemClickEventArgs e)
        {
            if (_e.ViewModel.DigitalArchiveViewModel != null)
                _e.ViewModel.DigitalArchiveViewModel.AddDigitalArchive(null);
        }

        /// <summary>
        /// Keeps the priority at 5 or below. Decrease keeps it at 0 or above.
        /// </summary>
        private void IncreasePriority_Click(object sender, ItemClickEventArgs e)
        {
            if (this.Priority < 5)
                this.Priority++;
        }

        private void DecreasePriority_Click(object sender, ItemClickEventArgs e)
        {
            if (this.Priority > 0)
                this.Priority--;
        }

        private void Close_Click(object sender, ItemClickEventArgs e)
        {
            this.Close();
        }

        private void AssignTo_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
            // Cancelling the popup means the assign-to drop-down never opens from here.
            e.Cancel = true;
        }

        /// <summary>
        /// Opens modally and returns the dialog result.
        /// </summary>
        public bool? Show()
        {
            return ShowDialog();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // A null hash means the task was already saved or deleted, so the window closes
            // without asking.
            if (_taskHash == null)
            {
                base.OnClosing(e);
                return;
            }

            // Unsaved edits prompt first. No cancels the close and keeps the window open.
            if (_taskHash != ComputeUserTaskHash(_task))
            {
                if (MessageBox.Show(Language.Translate(39060), Language.Translate(39053), MessageBoxButton.YesNo) ==
                    MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                base.OnClosing(e);
            }
        }
       
        /// <summary>
        /// Zooms the editor so the first section's page, margins included, fits the window.
        /// Document units are converted to pixels, and the smaller of the height and width ratios
        /// is used. For example, window 900 by 800 against a page of 1200 by 1000 pixels gives
        /// min(0.75, 0.8) = 0.75.
        /// </summary>
        private void DXWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var section = this.richEdit.Document.Sections.First();
            if (section != null)
            {
                //Altezza
                var heightInPixels = Convert.ToInt32(section.Page.Height + section.Margins.Bottom + section.Margins.Top);
                var viewPageHeight = Units.DocumentsToPixels(heightInPixels, richEdit.DpiY);
                var zoomHeight = (float)this.Height / viewPageHeight;

                //Larghezza
                var widthInPixels = Convert.ToInt32(section.Page.Width + section.Margins.Left + section.Margins.Right);
                var viewPageWidth = Units.DocumentsToPixels(widthInPixels, richEdit.DpiX);
                var zoompWidth = (float)this.Width / viewPageWidth;

                richEdit.ActiveView.ZoomFactor = Math.Min(zoomHeight, zoompWidth);
            }
        }

        #endregion Methods

        #region Events
        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Raises the given name, then IsDirty and IsNotNew, so dirty state follows every edit made
        /// through the task setters.
        /// </summary>
        public void RaisePropertysChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
            RaisePropertyChanged(nameof(IsDirty));
            RaisePropertyChanged(nameof(IsNotNew));
        }
        #endregion Events

        /// <summary>
        /// Only shows a message when the assignee lacks View permission on the department. Nothing
        /// is reverted.
        /// </summary>
        private void CheckPermission(int resourceId)
        {
            var department = this._e.ViewModel.GetDepartment(resourceId);
            if (department != null && !RalnoRa.Utils.Utils.UserTaskHasPermission(this._task.AssignTo, department.Id, UserTaskPermission.View))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Info, Language.Translate(39053),
                    Language.Translate(39061, this.uiAssignToCombo.DisplayText, department.Description));
            }
        }

        /// <summary>
        /// If the attachment count changed while the window was open, HasFiles is synced and the
        /// grid refreshed. For example, opening with 0 files and closing with 2 sets HasFiles to
        /// true when it was false.
        /// </summary>
        private void DXWindow_Closed(object sender, EventArgs e)
        {
            var count = _e.ViewModel.DigitalArchiveViewModel.DigitalArchivesPreview.Count;

            if (_numberOfFiles != count)
            {
                if (count > 0 && _e.Task != null && _e.Task.HasFiles == false)
                {
                    _e.Task.HasFiles = true;
                    _e.ViewModel.RefreshDataRequest(UserTasksRefreshType.UserTasksRestricted, null);
                }
                else if (count == 0 && _e.Task != null && _e.Task.HasFiles)
                {
                    _e.Task.HasFiles = false;
                    _e.ViewModel.RefreshDataRequest(UserTasksRefreshType.UserTasksRestricted, null);
                }
                    
            }
            // Reselects the task by id when it exists and has a positive id, otherwise resets the
            // selection with 0.
            if (_e.Task != null && _e.Task.Id > 0)
                _e.ViewModel.ReSetSelectedUserTask(_e.Task.Id,_e.Task.Id);
            else
                _e.ViewModel.ReSetSelectedUserTask(0,0);
        }

        private void DXWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves focus to the next control instead of being handled by the focused
            // control.
            if (e.Key == Key.Return)
                Utils.Utils.FocusNext();
        }
    }
}
