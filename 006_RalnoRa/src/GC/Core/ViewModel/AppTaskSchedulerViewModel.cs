/*
 * Drives a schedule screen for app tasks of the single type given by an IAppTaskScheduler. It
 * loads existing tasks of that type through AppTaskProvider, lets the user draft a new task and
 * saves tasks in two stages. SaveSchedule hands the selected task to the scheduler's SaveTaskData.
 * The task is persisted only when the scheduler raises OnTaskSaved with true. At that point it is
 * stored through the provider and then added to or updated in MainWindowViewModel.AppTaskManager.
 * The NewTask* properties read and write the draft that NewTask creates. Without a draft, their
 * setters only raise notifications and their getters return defaults.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Core.ViewModel
{
    public class AppTaskSchedulerViewModel : BindableBase
    {
        private string _title;
        
        /// <summary>
        /// Draft created by NewTask. SaveTaskAndSchedules copies it into _selectedAppTask once it
        /// passes validation.
        /// </summary>
        private BaseAppTask _newTask;
        private IAppTaskScheduler _iAppTask;
        /// <summary>
        /// Task passed to SaveTaskData and later persisted by OnTaskDataSaved. The callback always
        /// works on whatever this field holds when the event fires.
        /// </summary>
        private BaseAppTask _selectedAppTask;
        private ObservableCollection<Column> _columns;
        private ObservableCollection<BaseAppTask> _scheduleData;

        /// <summary>
        /// Subscribes to OnTaskSaved before loading, so the two-stage save works from construction
        /// onward.
        /// </summary>
        public AppTaskSchedulerViewModel(IAppTaskScheduler iAppTask)
        {
            _iAppTask = iAppTask;
            _columns = _iAppTask.TaskType.GetColumns();
            _iAppTask.OnTaskSaved += OnTaskDataSaved;

            LoadScheduleData();
        }



        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public bool NewTaskNotify
        {
            get { return _newTask != null && _newTask.IsNotify; }
            set
            {
                if (_newTask != null)
                {
                    _newTask.IsNotify = value;
                }
                RaisePropertyChanged("NewTaskNotify");
            }
        }

        public DateTime NewTaskDate
        {
            get
            {
                // With no draft, the getter reports a default of seven days from now.
                if (_newTask != null)
                    return _newTask.ExecutionDate;
                else
                    return DateTime.Now.AddDays(7);
            }
            set
            {
                if (_newTask != null)
                {
                    // Drops the seconds but keeps the milliseconds. For example, 10:15:42 becomes
                    // 10:15:00.
                    _newTask.ExecutionDate = value.AddSeconds(-value.Second);
                }
                RaisePropertyChanged("NewTaskDate");
            }
        }

        public string NewTaskDescription
        {
            get
            {
                if (_newTask != null)
                    return _newTask.Description;
                else
                    return string.Empty;
            }
            set
            {
                if (_newTask != null)
                {
                    _newTask.Description = value;
                }
                RaisePropertyChanged("NewTaskDescription");
            }
        }

        public BaseAppTask SelectedAppTask
        {
            get { return _selectedAppTask; }
            set { _selectedAppTask = value; }
        }

        public ObservableCollection<Column> Columns
        {
            get { return _columns; }
        }

        public ObservableCollection<BaseAppTask> ScheduleData
        {
            get { return _scheduleData; }
        }

        #region Metodos

        /// <summary>
        /// Concatenates the translated errors without a separator and returns an empty string when
        /// the draft is valid. The execution date must be strictly in the future.
        /// </summary>
        private string CanSaveTask()
        {
            var error = string.Empty;

            if (string.IsNullOrEmpty(_newTask.Description))
                error += Language.Translate(35698);
            if (_newTask.ExecutionDate <= DateTime.Now)
                error += Language.Translate(35699);

            return error;
        }

        private string CanSaveSchedule()
        {
            var error = string.Empty;
            if (_selectedAppTask == null)
                error += Language.Translate(35700);
            return error;
        }

        /// <summary>
        /// Clears the selection and builds a draft of the scheduler's task type. The draft is
        /// marked new with a fresh Guid and NotExecuted status, and is set for seven days ahead
        /// with the seconds removed. The three draft notifications are then raised so the form
        /// refreshes.
        /// </summary>
        public  void NewTask()
        {
            SelectedAppTask = null;
            var dateTime = DateTime.Now.AddDays(7);
            dateTime = dateTime.AddSeconds(-dateTime.Second);
            _newTask = (BaseAppTask)Activator.CreateInstance(_iAppTask.TaskType);
            _newTask.IsNew = true;
            _newTask.TaskGuid = Guid.NewGuid();
            _newTask.Status = AppTaskStatus.NotExecuted;
            _newTask.ExecutionDate = dateTime; 
            RaisePropertyChanged("NewTaskDescription");
            RaisePropertyChanged("NewTaskDate");
            RaisePropertyChanged("NewTaskNotify");
        }

        /// <summary>
        /// Only calls SaveTaskData. Storing the task happens later, in the OnTaskSaved callback.
        /// </summary>
        public  void SaveSchedule()
        {
            var result = CanSaveSchedule();
            if (string.IsNullOrEmpty(result))
            {
                _iAppTask.SaveTaskData(_selectedAppTask);
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35705), result);
            }
        }

        public  void CancelNewTask()
        {
            SelectedAppTask = null;
        }

        /// <summary>
        /// A load failure is logged and leaves an empty list. Otherwise the first loaded task
        /// becomes the selected one.
        /// </summary>
        public void LoadScheduleData()
        {
            try
            {
                var provider = new Data.AppTaskProvider();
                _scheduleData = new ObservableCollection<BaseAppTask>(provider.GetFromType(_iAppTask.TaskType));
            }
            catch (Exception cEx)
            {
                _scheduleData = new ObservableCollection<BaseAppTask>();
                Log.Write(cEx);
            }
            if (_scheduleData.Count > 0)
            {
                _selectedAppTask = _scheduleData[0];
            }
        }

        /// <summary>
        /// Returns true once the draft has been handed to SaveSchedule, before the scheduler has
        /// reported the result of the save.
        /// </summary>
        public bool SaveTaskAndSchedules()
        {
            bool result = true;
            var message = CanSaveTask();
            if (string.IsNullOrEmpty(message))
            {
                _selectedAppTask = _newTask;
                SaveSchedule();
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(35705), message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Persists the selected task only when the scheduler reports success. The provider
        /// receives the IsNew flag before it is reset. A new task is then added to the list and to
        /// AppTaskManager, while an existing task is updated there.
        /// </summary>
        private void OnTaskDataSaved(bool result)
        {
            if (result)
            {
                var provider = new Data.AppTaskProvider();
                provider.Save(_selectedAppTask, (_selectedAppTask.IsNew ? true : false));
                if (_selectedAppTask.IsNew)
                {
                    _selectedAppTask.IsNew = false;
                    _scheduleData.Add(_selectedAppTask);
                    MainWindowViewModel.AppTaskManager.AddTask(_selectedAppTask);
                }
                else
                {
                    MainWindowViewModel.AppTaskManager.UpdateTask(_selectedAppTask);
                }
                RaisePropertyChanged("ScheduleData");
            }
            else
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(37891), Language.Translate(39330));
            }
        }
        #endregion
    }
}
