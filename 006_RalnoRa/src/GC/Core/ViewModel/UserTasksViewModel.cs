using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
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
    public partial class UserTasksViewModel : BindableBase, RalnoRa.GC.Core.Model.ILayoutViewData
    {
        private readonly UserTasksPresenter _presenter = new UserTasksPresenter();
        private readonly UserTasksDataSet _userTasksDataSet = new UserTasksDataSet();
        private UserTasksDataSet.TasksRow _selectedUserTask;

        public event EventHandler<UserTaskEventArgs> OpenUserTaskRequest;
        public event EventHandler<ResourceTaskManagerArgs> ResourceTaskManagerRequest;
        public event EventHandler<RalnoRa.GC.Core.ViewModel.EventArgsWithHandle> OpenUserTaskConfigurationsRequest;
        public event EventHandler<UserTaskEventArgs> AttachFileRequest;
        public EventHandler RefreshDataRequest;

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
            set
            {
                SetProperty(ref _selectedUserTask, value, "SelectedUserTask");
                SetDigitalArchiveUserTask(value);
            }
        }

        /// <summary>The adapters the gantt reads and stores the data set's tables with.</summary>
        public TasksTableAdapter TasksTableAdapter { get; } = new TasksTableAdapter();
        public ResourcesTableAdapter ResourcesTableAdapter { get; } = new ResourcesTableAdapter();
        public TaskDependenciesTableAdapter TaskDependenciesTableAdapter { get; } = new TaskDependenciesTableAdapter();

        /// <summary>A task was deleted (in the task window or the gantt): nothing is selected any more.</summary>
        public void AfterDeleteUserTask()
        {
            SelectedUserTaskInList = null;
            SelectedUserTaskInGantt = null;
            SelectedUserTask = null;
        }

        /// <summary>The tasks' settings shared by all users (the categories); read by LoadUserTaskConfigurations.</summary>
        public UserTaskConfigurations UserTaskConfigurations { get; private set; } = new UserTaskConfigurations();

        /// <summary>The current user's tasks settings; read by LoadUserTaskConfigurations.</summary>
        public UserTaskUserConfiguration UserTaskUserConfiguration { get; private set; } = new UserTaskUserConfiguration { Id = (SystemSettings.CurrentUser?.Id ?? 0).ToString() };

        /// <summary>Reads the shared and the current user's tasks settings (defaults where none is stored).</summary>
        public void LoadUserTaskConfigurations()
        {
            var provider = new ExtraConfigDataProvider();
            var configurations = new UserTaskConfigurations();
            provider.Get(configurations);
            UserTaskConfigurations = configurations;
            var userConfiguration = new UserTaskUserConfiguration { Id = (SystemSettings.CurrentUser?.Id ?? 0).ToString() };
            provider.Get(userConfiguration);
            UserTaskUserConfiguration = userConfiguration;
        }

        public bool SaveUserTaskConfigurations()
        {
            return new ExtraConfigDataProvider().Save(UserTaskConfigurations);
        }

        public bool SaveUserTaskUserConfigurations()
        {
            return new ExtraConfigDataProvider().Save(UserTaskUserConfiguration);
        }

        /// <summary>The list's rows are tasks.</summary>
        public Type ModelType => typeof(UserTask);

        public ObservableCollection<Column> ModelColumns { get; } = new ObservableCollection<Column>(typeof(UserTask).GetColumns(BrowsableFlagTypes.List));

        /// <summary>The list's layout views (the panel manages them) and the grid's settings the panel writes.</summary>
        public ObservableCollection<RalnoRa.GC.Core.Model.LayoutView> Views { get; set; } = new ObservableCollection<RalnoRa.GC.Core.Model.LayoutView>();
        public string IntialViewId { get; set; }
        public string GridSettings { get; set; }
        public string DefaultGridSettings => GetLayoutSettings?.Invoke(this, EventArgs.Empty) ?? GetOriginalGridSettings?.Invoke(this, EventArgs.Empty) ?? string.Empty;

        public event EventHandler SetGridSettings;
        public event Func<object, EventArgs, string> GetLayoutSettings;
        public event Func<object, EventArgs, string> GetOriginalGridSettings;
        /// <summary>Asked once, when the tasks are first read: the panel takes the grid's original settings.</summary>
        public event EventHandler GetGridOriginalSettingsRequest;
        public event EventHandler ManageViewsRequest;
        public event EventHandler SaveActualViewRequest;
        /// <summary>Asks the panel for the list's row of a task (among the rows it shows).</summary>
        public event EventHandler<DataRowViewEventArgs> GetUserTaskDataRowView;

        /// <summary>The task row selected in the list (a row of the tasks' view).</summary>
        public DataRowView SelectedUserTaskInList { get; set; }

        /// <summary>The task selected in the gantt.</summary>
        public UserTasksDataSet.TasksRow SelectedUserTaskInGantt { get; set; }

        /// <summary>The interval selected in the gantt when no task is (a new task's times).</summary>
        public UserTask SelectionUserTaskInGantt { get; set; }

        /// <summary>The id the task the gantt just added got when it was stored (the highest id in the tasks, ids growing).</summary>
        public int NextAppointmentId => _userTasksDataSet.Tasks.Rows.Cast<UserTasksDataSet.TasksRow>().Where(x => x.RowState != DataRowState.Deleted).Select(x => x.Id).DefaultIfEmpty(0).Max();

        /// <summary>Asks the gantt to show its selected task again (set to null by the panel when it closes).</summary>
        public EventHandler RefreshSelectedUserTaskInGanttRequest;

        /// <summary>
        /// Selects again, after the tasks are read anew, the task listId in the list and ganttId in the
        /// gantt (0 or a task no longer there: none); the list's one is the selected task.
        /// </summary>
        public void ReSetSelectedUserTask(int listId, int ganttId)
        {
            var shown = new DataRowViewEventArgs { Id = listId };
            GetUserTaskDataRowView?.Invoke(this, shown);
            SelectedUserTaskInList = shown.DataRowView ?? _userTasksDataSet.Tasks.DefaultView.Cast<DataRowView>().FirstOrDefault(x => ((UserTasksDataSet.TasksRow)x.Row).Id == listId);
            SelectedUserTaskInGantt = _userTasksDataSet.Tasks.Rows.Cast<UserTasksDataSet.TasksRow>().FirstOrDefault(x => x.RowState != DataRowState.Deleted && x.Id == ganttId);
            SelectedUserTask = (UserTasksDataSet.TasksRow)SelectedUserTaskInList?.Row;
            RefreshSelectedUserTaskInGanttRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The department (the top resource) a resource belongs to; null when the resource is not in the data set.</summary>
        public UserTaskResource GetDepartment(int resourceId)
        {
            var resources = _userTasksDataSet.Resources.Rows.Cast<UserTasksDataSet.ResourcesRow>().Where(x => x.RowState != DataRowState.Deleted).ToList();
            UserTasksDataSet.ResourcesRow resource = resources.FirstOrDefault(x => x.Id == resourceId);
            while (resource != null && resource.ParentId != 0)
                resource = resources.FirstOrDefault(x => x.Id == resource.ParentId);
            return (UserTaskResource)resource;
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
            UserTasksResourcesSorted = SortResources();
        }

        /// <summary>Reads the tasks, reminders, resources, dependencies and the tasks' settings again; refreshData tells the panel.</summary>
        public void LoadAll(bool refreshData)
        {
            UserTasksDataSet read = _presenter.GetEntityList(true)[0];
            _userTasksDataSet.Clear();
            _userTasksDataSet.Resources.Merge(read.Resources);
            _userTasksDataSet.Tasks.Merge(read.Tasks);
            _userTasksDataSet.TasksReminders.Merge(read.TasksReminders);
            _userTasksDataSet.TaskDependencies.Merge(read.TaskDependencies);
            LoadUserTaskConfigurations();
            if (FirstLoad)
                GetGridOriginalSettingsRequest?.Invoke(this, EventArgs.Empty);
            FirstLoad = false;
            if (refreshData)
                RefreshDataRequest?.Invoke(this, EventArgs.Empty);
        }

        public void NewUserTask(CommandParameter param)
        {
            OpenUserTaskRequest?.Invoke(this, new UserTaskEventArgs(this, null) { NewTask = new UserTask { StartTime = DateTime.Now, EndTime = DateTime.Now, CreateDate = DateTime.Now, CreateUser = SystemSettings.CurrentUser?.Id ?? 0, AssignTo = SystemSettings.CurrentUser?.Id ?? 0 } });
        }

        /// <summary>Opens the selected task; the gantt hands a reminder's task (a copy of its row) in the parameter's ExtraData.</summary>
        public void EditUserTask(CommandParameter param = null)
        {
            if (param?.ExtraData is UserTasksDataSet.TasksRow reminder)
                OpenUserTaskRequest?.Invoke(this, new UserTaskEventArgs(this, reminder) { IsReminder = true });
            else if (_selectedUserTask != null)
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
            ResourceTaskManagerRequest?.Invoke(this, new ResourceTaskManagerArgs { Action = param.Action, UserTasksViewModel = this });
        }

        public void OpenUserTaskConfigurations(CommandParameter param)
        {
            OpenUserTaskConfigurationsRequest?.Invoke(this, new RalnoRa.GC.Core.ViewModel.EventArgsWithHandle());
        }

        /// <summary>The list's layout view applied (a LayoutView's id).</summary>
        public string AppliedView { get; set; }

        public event EventHandler UpdateViewRequest;

        public void ShowTaskView(CommandParameter param)
        {
            UserTaskViewEventArgs state = ViewState.Clone();
            switch (param.Action)
            {
                case "simple": state.ShowGantt = false; state.ShowPriority = false; state.SelectedView = param.Action; break;
                case "priority": state.ShowGantt = false; state.ShowPriority = true; state.SelectedView = param.Action; break;
                case "gantt": state.ShowGantt = true; state.ShowPriority = false; state.SelectedView = param.Action; break;
                case "detail": state.ShowDetail = !state.ShowDetail; break;
                case "filter": state.ShowFilter = !state.ShowFilter; break;
                case "cleanSettings": state = new UserTaskViewEventArgs { ShowGantt = true, ShowDetail = true, ShowFilter = true }; break;
            }
            ViewState = state;
            UpdateViewRequest?.Invoke(this, EventArgs.Empty);
            RefreshViewRequest?.Invoke(this, state.Clone());
        }

        /// <summary>The panel's layout (what is shown and the sizes the user gave it), kept while the session's tasks model lives.</summary>
        public UserTaskViewEventArgs ViewState { get; private set; } = new UserTaskViewEventArgs { ShowGantt = true, ShowDetail = true, ShowFilter = true };

        /// <summary>Asks the panel to show the given layout.</summary>
        public event EventHandler<UserTaskViewEventArgs> RefreshViewRequest;

        /// <summary>Keeps the layout handed in (a UserTaskViewEventArgs; anything else: the current one, changed in place).</summary>
        public void SaveViewState(object sender, object e)
        {
            if (e is UserTaskViewEventArgs state)
                ViewState = state.Clone();
        }

        /// <summary>What the tasks panel shows: the gantt, the priority columns, the detail and the filter, and the sizes of its parts.</summary>
        public class UserTaskViewEventArgs : BindableBase
        {
            public bool ShowGantt { get; set; }
            public bool ShowPriority { get; set; }
            public bool ShowDetail { get; set; }
            public bool ShowFilter { get; set; }
            public string SelectedView { get; set; }
            private bool _filterTasksCompleted, _filterTasksNotCompleted, _filterTasksDelayed;

            /// <summary>Asks the panel to filter the list again (a filter below changed).</summary>
            public event EventHandler<UserTaskViewEventArgs> RaiseFilterRequest;

            public bool HasRaiseFilterRequestEvent => RaiseFilterRequest != null;

            /// <summary>A filter changed and the list is not filtered on it yet.</summary>
            public bool FilterChanged { get; set; }

            public bool FilterTasksCompleted { get => _filterTasksCompleted; set => SetFilter(ref _filterTasksCompleted, value, "FilterTasksCompleted"); }
            public bool FilterTasksNotCompleted { get => _filterTasksNotCompleted; set => SetFilter(ref _filterTasksNotCompleted, value, "FilterTasksNotCompleted"); }
            public bool FilterTasksDelayed { get => _filterTasksDelayed; set => SetFilter(ref _filterTasksDelayed, value, "FilterTasksDelayed"); }

            private void SetFilter(ref bool field, bool value, string name)
            {
                if (field == value)
                    return;
                field = value;
                FilterChanged = true;
                RaisePropertyChanged(name);
                RaiseFilterRequest?.Invoke(this, this);
            }
            /// <summary>The priorities the list is filtered on (a List&lt;object&gt; of the boxed priority values); null: all.</summary>
            public object FilterTasksPriority { get; set; }
            public double NavBarWidth { get; set; }
            public double DetailWidth { get; set; }
            public double FilterHeight { get; set; }

            public UserTaskViewEventArgs Clone()
            {
                return new UserTaskViewEventArgs { ShowGantt = ShowGantt, ShowPriority = ShowPriority, ShowDetail = ShowDetail, ShowFilter = ShowFilter, SelectedView = SelectedView,
                    FilterTasksPriority = FilterTasksPriority, _filterTasksCompleted = _filterTasksCompleted, _filterTasksNotCompleted = _filterTasksNotCompleted, _filterTasksDelayed = _filterTasksDelayed, FilterChanged = FilterChanged, NavBarWidth = NavBarWidth, DetailWidth = DetailWidth, FilterHeight = FilterHeight };
            }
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

        /// <summary>The list's row of the task Id (the panel sets DataRowView when the task is shown).</summary>
        public class DataRowViewEventArgs : EventArgs
        {
            public int Id { get; set; }
            public DataRowView DataRowView { get; set; }
        }

        public class ResourceTaskManagerArgs : EventArgs
        {
            public string Action { get; set; }

            /// <summary>The tasks whose resources are managed.</summary>
            public UserTasksViewModel UserTasksViewModel { get; set; }
        }
    }
}
