using System;
using System.Data;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Data.UserTasksDataSetTableAdapters;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The users' tasks of the main window's tasks panel and tab: the tasks, reminders, resources
    /// and dependencies in one data set, and the tab's commands. What needs a dialog (a task to
    /// edit, the resources, the settings) is asked of the tasks panel through its requests.
    /// </summary>
    public class UserTasksViewModel : BindableBase
    {
        private readonly UserTasksPresenter _presenter = new UserTasksPresenter();
        private readonly UserTasksDataSet _userTasksDataSet = new UserTasksDataSet();
        private UserTasksDataSet.TasksRow _selectedUserTask;

        public event EventHandler<UserTaskEventArgs> OpenUserTaskRequest;
        public event EventHandler<ResourceTaskManagerArgs> ResourceTaskManagerRequest;
        public event EventHandler OpenUserTaskConfigurationsRequest;
        public event EventHandler<UserTaskEventArgs> AttachFileRequest;
        public event EventHandler RefreshDataRequest;

        public UserTasksPresenter Presenter
        {
            get { return _presenter; }
        }

        public UserTasksDataSet UserTasksDataSet
        {
            get { return _userTasksDataSet; }
        }

        /// <summary>The tasks tab of the ribbon (set by the main window's ribbon).</summary>
        public MenuGroup UserTasksGroup { get; set; }

        /// <summary>True until the tasks are read the first time.</summary>
        public bool FirstLoad { get; private set; } = true;

        public UserTasksDataSet.TasksRow SelectedUserTask
        {
            get { return _selectedUserTask; }
            set { SetProperty(ref _selectedUserTask, value, "SelectedUserTask"); }
        }

        /// <summary>Reads the reminders of the user's tasks; false when they can't be read.</summary>
        public bool LoadDataTableReminders()
        {
            try
            {
                _userTasksDataSet.TasksReminders.Clear();
                new TasksTableAdapter().FillReminders(_userTasksDataSet.TasksReminders);
                return true;
            }
            catch (Exception e)
            {
                Log.Write(e);
                return false;
            }
        }

        public void LoadDataTableResources()
        {
            _userTasksDataSet.Resources.Clear();
            new ResourcesTableAdapter().Fill(_userTasksDataSet.Resources);
        }

        /// <summary>Reads the tasks, reminders, resources and dependencies again; refreshData tells the panel.</summary>
        public void LoadAll(bool refreshData)
        {
            UserTasksDataSet read = _presenter.GetEntityList(true)[0];
            _userTasksDataSet.Clear();
            _userTasksDataSet.Resources.Merge(read.Resources);
            _userTasksDataSet.Tasks.Merge(read.Tasks);
            _userTasksDataSet.TasksReminders.Merge(read.TasksReminders);
            _userTasksDataSet.TaskDependencies.Merge(read.TaskDependencies);
            FirstLoad = false;
            if (refreshData)
                RefreshDataRequest?.Invoke(this, EventArgs.Empty);
        }

        public void NewUserTask(CommandParameter param)
        {
            OpenUserTaskRequest?.Invoke(this, new UserTaskEventArgs(this, null) { NewTask = new UserTask { StartTime = DateTime.Now, EndTime = DateTime.Now, CreateDate = DateTime.Now, CreateUser = SystemSettings.CurrentUser?.Id ?? 0, AssignTo = SystemSettings.CurrentUser?.Id ?? 0 } });
        }

        public void EditUserTask(CommandParameter param)
        {
            if (_selectedUserTask != null)
                OpenUserTaskRequest?.Invoke(this, new UserTaskEventArgs(this, _selectedUserTask));
        }

        /// <summary>Deletes the selected task (after the user confirms) and stores the change.</summary>
        public void DeleteUserTask(CommandParameter param)
        {
            if (_selectedUserTask == null || MessageDispatcher.Show(Localization.Language.Translate(30309) + "?", "", MessageButton.YesNo) != MessageResult.Yes)
                return;
            _selectedUserTask.Delete();
            _presenter.Delete(_userTasksDataSet);
            SelectedUserTask = null;
            RefreshDataRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The task actions: markComplete completes the selected task (stored at once); assignTo
        /// opens the task for the user to choose whom it goes to.
        /// </summary>
        public void ActionUserTask(CommandParameter param)
        {
            if (_selectedUserTask == null)
                return;
            if (param.Action == "markComplete")
            {
                _selectedUserTask.PercentComplete = 100;
                _presenter.Save(_userTasksDataSet, false);
                RefreshDataRequest?.Invoke(this, EventArgs.Empty);
            }
            else
            {
                OpenUserTaskRequest?.Invoke(this, new UserTaskEventArgs(this, _selectedUserTask) { Action = param.Action });
            }
        }

        public void AttachFileFromMain(CommandParameter param)
        {
            if (_selectedUserTask != null)
                AttachFileRequest?.Invoke(this, new UserTaskEventArgs(this, _selectedUserTask) { Action = param.Action });
        }

        public void ResourceTaskManager(CommandParameter param)
        {
            ResourceTaskManagerRequest?.Invoke(this, new ResourceTaskManagerArgs { Action = param.Action });
        }

        public void OpenUserTaskConfigurations(CommandParameter param)
        {
            OpenUserTaskConfigurationsRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The panel's view (simple, priority, gantt, detail, filter; cleanSettings: back to the defaults).</summary>
        public string AppliedView { get; private set; }

        public event EventHandler UpdateViewRequest;

        public void ShowTaskView(CommandParameter param)
        {
            AppliedView = param.Action;
            UpdateViewRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>A task to open (null: a new one) and what is asked of it.</summary>
        public class UserTaskEventArgs : EventArgs
        {
            public UserTaskEventArgs(UserTasksViewModel viewModel, UserTasksDataSet.TasksRow task)
            {
                ViewModel = viewModel;
                Task = task;
            }

            /// <summary>The tasks the task belongs to (the task window saves into its data set).</summary>
            public UserTasksViewModel ViewModel { get; }

            /// <summary>The task's row; null for a new task until the task window saves it.</summary>
            public UserTasksDataSet.TasksRow Task { get; set; }

            /// <summary>The values a new task starts with.</summary>
            public UserTask NewTask { get; set; }

            /// <summary>The task is opened from its reminder.</summary>
            public bool IsReminder { get; set; }

            public string Action { get; set; }
        }

        public class ResourceTaskManagerArgs : EventArgs
        {
            public string Action { get; set; }
        }
    }
}
