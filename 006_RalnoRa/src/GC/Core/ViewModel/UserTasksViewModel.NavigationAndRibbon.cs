using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Printing;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The tasks panel's navigation (the groups of UserTaskGroup with the departments and projects), its print
    /// layouts and list views in the ribbon, and the files (digital archive) of the task shown.
    /// </summary>
    public partial class UserTasksViewModel
    {
        private UserTaskNavBarItem _selectedQuery;
        private DigitalArchiveViewModel _digitalArchiveViewModel;

        #region Navigation

        /// <summary>An entry of the navigation: a group and the resource (department or project) it shows, Id 0 for the whole group.</summary>
        public class UserTaskNavBarItem
        {
            public UserTaskGroup Group { get; set; }
            public int Id { get; set; }
            public string Caption { get; set; }

            /// <summary>The resources whose tasks the gantt shows; empty: all of them.</summary>
            public List<int> Resources { get; set; } = new List<int>();
        }

        public ObservableCollection<UserTaskNavBarItem> NavBarItems { get; } = new ObservableCollection<UserTaskNavBarItem>();

        /// <summary>The resources, each department followed by the projects below it (by description); null until they are read.</summary>
        public List<UserTaskResource> UserTasksResourcesSorted { get; private set; }

        /// <summary>The entry chosen: the gantt is asked to show its resources (RefreshDataRequest with the list of their ids).</summary>
        public UserTaskNavBarItem SelectedQuery
        {
            get { return _selectedQuery; }
            set
            {
                SetProperty(ref _selectedQuery, value, "SelectedQuery");
                if (value != null)
                    RefreshDataRequest?.Invoke(new List<int>(value.Resources), EventArgs.Empty);
            }
        }

        public UserTaskNavBarItem GetFirstNavBarItem()
        {
            return NavBarItems.FirstOrDefault();
        }

        /// <summary>Chooses the entry of the group with the resource id (the first entry when there is none such).</summary>
        public void SelectInNavBar(int group, int id)
        {
            SelectedQuery = NavBarItems.FirstOrDefault(x => (int)x.Group == group && x.Id == id) ?? GetFirstNavBarItem();
        }

        /// <summary>
        /// Builds the navigation again from the resources and tasks: my tasks (the resources of my tasks in progress), all
        /// tasks, each department (with its projects) and each project; a project whose tasks are all complete only when the
        /// user's settings show them. True when the entry chosen before is still there (it stays chosen).
        /// </summary>
        public bool UpdateNavBarData()
        {
            UserTasksResourcesSorted = SortResources();
            var tasks = _userTasksDataSet.Tasks.Rows.Cast<UserTasksDataSet.TasksRow>().Where(x => x.RowState != DataRowState.Deleted).ToList();
            int user = SystemSettings.CurrentUser?.Id ?? 0;
            NavBarItems.Clear();
            NavBarItems.Add(new UserTaskNavBarItem
            {
                Group = UserTaskGroup.MyTasks,
                Caption = UserTaskGroup.MyTasks.GetEnumDisplayName(),
                Resources = tasks.Where(x => x.AssignTo == user && x.PercentComplete < 100).Select(x => x.ResourceId).Distinct().ToList()
            });
            NavBarItems.Add(new UserTaskNavBarItem { Group = UserTaskGroup.AllTasks, Caption = UserTaskGroup.AllTasks.GetEnumDisplayName() });
            foreach (UserTaskResource department in UserTasksResourcesSorted.Where(x => x.ParentId == 0))
                NavBarItems.Add(new UserTaskNavBarItem { Group = UserTaskGroup.ByDepartment, Id = department.Id, Caption = department.Description, Resources = Below(department.Id) });
            foreach (UserTaskResource project in UserTasksResourcesSorted.Where(x => x.ParentId != 0))
            {
                var projectTasks = tasks.Where(x => x.ResourceId == project.Id).ToList();
                bool completed = projectTasks.Count > 0 && projectTasks.All(x => x.PercentComplete >= 100);
                if (!completed || UserTaskUserConfiguration.ShowProjectsCompleted)
                    NavBarItems.Add(new UserTaskNavBarItem { Group = UserTaskGroup.ByProject, Id = project.Id, Caption = project.Description, Resources = new List<int> { project.Id } });
            }
            UserTaskNavBarItem chosen = _selectedQuery == null ? null : NavBarItems.FirstOrDefault(x => x.Group == _selectedQuery.Group && x.Id == _selectedQuery.Id);
            if (chosen == null)
                return false;
            SelectedQuery = chosen;
            return true;
        }

        /// <summary>The resource and every resource below it.</summary>
        private List<int> Below(int resourceId)
        {
            var ids = new List<int> { resourceId };
            foreach (UserTaskResource child in UserTasksResourcesSorted.Where(x => x.ParentId == resourceId && x.Id != resourceId))
                ids.AddRange(Below(child.Id));
            return ids;
        }

        private List<UserTaskResource> SortResources()
        {
            var resources = _userTasksDataSet.Resources.Rows.Cast<UserTasksDataSet.ResourcesRow>().Where(x => x.RowState != DataRowState.Deleted)
                .Select(x => (UserTaskResource)x).OrderBy(x => x.Description, StringComparer.CurrentCultureIgnoreCase).ToList();
            var sorted = new List<UserTaskResource>();
            void Add(UserTaskResource resource, string belongs)
            {
                resource.Belongs = belongs;
                sorted.Add(resource);
                foreach (UserTaskResource child in resources.Where(x => x.ParentId == resource.Id && x.Id != resource.Id))
                    Add(child, resource.Description);
            }
            foreach (UserTaskResource department in resources.Where(x => x.ParentId == 0 || resources.All(p => p.Id != x.ParentId)))
                Add(department, null);
            return sorted;
        }

        #endregion

        #region Files of the task

        /// <summary>The files of the task shown (the panel's detail and the task window).</summary>
        public DigitalArchiveViewModel DigitalArchiveViewModel
        {
            get { return _digitalArchiveViewModel ?? (_digitalArchiveViewModel = new DigitalArchiveViewModel(typeof(UserTask), true)); }
        }

        /// <summary>While set, choosing another task leaves the files shown on the task they are.</summary>
        public bool SelectedDigitalArchiveUserTaskLock { get; set; }

        /// <summary>Shows the files of the task (a new task's are kept until it is saved).</summary>
        public void SetDigitalArchiveUserTask(UserTask task)
        {
            if (SelectedDigitalArchiveUserTaskLock)
                return;
            DigitalArchiveViewModel.CurrentEntity = task == null || task.Id <= 0 ? null : new DigitalArchiveEntity { KeyId = task.Id.ToString(), Description = task.Subject };
        }

        public void SetDigitalArchiveUserTask(UserTasksDataSet.TasksRow task)
        {
            SetDigitalArchiveUserTask((UserTask)task);
        }

        /// <summary>Whether files can be added to the task shown, and whether it is a new one (its files kept until it is saved).</summary>
        public void SetEditableDigitalArchive(bool isNewEntity, bool editable = false)
        {
            DigitalArchiveViewModel.IsNewEntity = isNewEntity;
            DigitalArchiveViewModel.IsNewEntityEditable = isNewEntity && editable;
            DigitalArchiveViewModel.Editable = editable;
        }

        /// <summary>A task window stored the task: its files go to its folder and it becomes the task chosen.</summary>
        public void SetSavedTask(UserTask task)
        {
            if (task == null)
                return;
            SetDigitalArchiveUserTask(task);
            DigitalArchiveViewModel.Saved = true;
            ReSetSelectedUserTask(task.Id, task.Id);
        }

        #endregion

        #region Print layouts

        /// <summary>The layouts of the tasks (of one task or of the list of tasks).</summary>
        public List<Layout> TaskLayouts { get; private set; } = new List<Layout>();

        /// <summary>What a new layout prints (the key), with its name.</summary>
        public Dictionary<Type, string> LayoutEntityTypes { get; } = new Dictionary<Type, string>
        {
            { typeof(List<UserTask>), LayoutProjectType.List.GetEnumDisplayName() },
            { typeof(UserTask), typeof(UserTask).GetClassDisplayName(false) }
        };

        /// <summary>What the new layout prints (a key of LayoutEntityTypes), chosen in the new layout's dialog.</summary>
        public Type NewLayoutEntityType { get; set; }

        /// <summary>Asks the panel for the new layout's name and kind.</summary>
        public event EventHandler<NewPrintLayoutEventArgs> NewTaskLayoutRequest;

        /// <summary>Asks the panel for the tasks the list shows, in UserTasksVisibleData.</summary>
        public event EventHandler GetUserTasksVisibleDataRequest;

        public List<UserTask> UserTasksVisibleData { get; set; }

        /// <summary>The task a layout prints: the element type of a list's layout, the type itself otherwise.</summary>
        public Type ExtractModelTypeFromEntityType(Type entityType)
        {
            if (entityType != null && entityType.IsGenericType && entityType.GetGenericTypeDefinition() == typeof(List<>))
                return entityType.GetGenericArguments()[0];
            return entityType;
        }

        /// <summary>Prints (or, for the task "Preview", previews) the task with the layout whose guid is the action.</summary>
        public void LayoutPreviewFromTask(CommandParameter param, UserTask task)
        {
            Layout layout = TaskLayouts.FirstOrDefault(x => x.Guid.ToString() == param?.Action);
            if (layout == null || task == null)
                return;
            PrintEngine.Print(task, layout, new PrintingSetting { PrintMode = param.ActionCategory == "Preview" ? PrintingMode.Preview : PrintingMode.Print });
        }

        private List<UserTask> GetVisibleTasks()
        {
            UserTasksVisibleData = null;
            GetUserTasksVisibleDataRequest?.Invoke(this, EventArgs.Empty);
            return UserTasksVisibleData ?? _userTasksDataSet.Tasks.Rows.Cast<UserTasksDataSet.TasksRow>().Where(x => x.RowState != DataRowState.Deleted).Select(x => (UserTask)x).ToList();
        }

        /// <summary>Previews the tasks the list shows with the layout whose guid is the action.</summary>
        private void PrintTasks(CommandParameter param)
        {
            Layout layout = TaskLayouts.FirstOrDefault(x => x.Guid.ToString() == param?.Action);
            if (layout != null)
                PrintEngine.Print(GetVisibleTasks(), layout, new PrintingSetting { PrintMode = PrintingMode.Preview });
        }

        /// <summary>Designs a new layout of the tasks (named in the panel's dialog) on the tasks shown, and keeps it.</summary>
        private void NewTaskLayout(CommandParameter param)
        {
            var request = new NewPrintLayoutEventArgs();
            NewTaskLayoutRequest?.Invoke(this, request);
            if (!request.Handled)
                return;
            Type entityType = NewLayoutEntityType ?? typeof(List<UserTask>);
            var layout = new Layout
            {
                Guid = Guid.NewGuid(),
                Name = request.Name,
                ContentType = request.ProjectType,
                LayoutType = request.LayoutType,
                EntityType = entityType,
                Path = typeof(UserTask).GetListingsLayoutPath()
            };
            List<UserTask> tasks = GetVisibleTasks();
            object example = entityType == typeof(UserTask) ? (object)(SelectedUserTask == null ? tasks.FirstOrDefault() : (UserTask)SelectedUserTask) : tasks;
            if (!PrintEngine.Design(layout, example))
                return;
            layout.CreationUser = SystemSettings.CurrentUser;
            layout.CreationDate = layout.LastChange = DateTime.Now;
            new LayoutPresenter().Save(layout, true);
            BuildUserTasksMenu();
        }

        #endregion

        #region Ribbon

        /// <summary>Fills the tab's print options (the list's layouts and a new layout) and views, and has the ribbon show them.</summary>
        public void BuildUserTasksMenu()
        {
            TaskLayouts = new LayoutProvider().GetLayoutsForPath(typeof(UserTask).GetListingsLayoutPath(), false, true, true, true, true);
            MenuGroup print = UserTasksGroup?.FindGroup("UserTasks_PrintOptions");
            if (print != null)
            {
                print.Items.Clear();
                SplitMenuButton layouts = CreateSplitMenuButton("UserTasks_Print", Localization.Language.Translate(39215), "16x16/printer.png", "32x32/printer.png");
                foreach (Layout layout in TaskLayouts.Where(x => !x.Inactive && ExtractModelTypeFromEntityType(x.EntityType) == typeof(UserTask) && x.EntityType != typeof(UserTask)))
                    layouts.Items.Add(CreateMenuButton("UserTasks_Print_" + layout.Guid, layout.Name, layout.Guid.ToString(), "16x16/report_open.png", "32x32/report_open.png", PrintTasks));
                layouts.Items.Add(CreateMenuButton("UserTasks_NewLayout", "<" + Localization.Language.Translate(30356) + ">", "newLayout", "", "", NewTaskLayout));
                print.Items.Add(layouts);
                MainWindowViewModel.OnMenuChanged(this, print.Key);
            }
            UpdateViewMenu(true);
        }

        /// <summary>Builds the tab's views group again (reading the views first with reload) and has the ribbon show it.</summary>
        public void UpdateViewMenu(bool reload)
        {
            if (reload)
                LoadViews();
            MenuGroup views = UserTasksGroup?.FindGroup("UserTasks_ManageView");
            if (views == null)
                return;
            views.Items.Clear();
            views.Items.Add(CreateMenuButton("UserTasks_ManageViews", Localization.Language.Translate(30378), "manageViews", "16x16/view.png", "32x32/view.png", p => ManageViewsRequest?.Invoke(this, EventArgs.Empty)));
            views.Items.Add(CreateMenuButton("UserTasks_SaveActualView", Localization.Language.Translate(30377), "saveActualView", "16x16/view-save.png", "32x32/view-save.png", p => SaveActualViewRequest?.Invoke(this, EventArgs.Empty)));
            foreach (RalnoRa.GC.Core.Model.LayoutView view in Views)
                views.Items.Add(CreateMenuButton("UserTasks_View_" + view.ViewID, view.Description, view.ViewID, "16x16/view-execute.png", "32x32/view-execute.png", ApplyView));
            MainWindowViewModel.OnMenuChanged(this, views.Key);
        }

        private void ApplyView(CommandParameter param)
        {
            AppliedView = param.Action;
            UpdateViewRequest?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The user's default view of the list (made from the grid the first time) and the views stored for the tasks.</summary>
        private void LoadViews()
        {
            string key = typeof(UserTask).Name + ".EntityList";
            RalnoRa.GC.Core.Model.LayoutView defaultView = null;
            try
            {
                defaultView = ConfigHelper.Load<RalnoRa.GC.Core.Model.LayoutView>(key + ".DefaultView", SecondaryIdMode.User);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            if (defaultView == null)
            {
                SetGridSettings?.Invoke(this, EventArgs.Empty);
                defaultView = RalnoRa.GC.Core.Model.LayoutView.CreateDefault();
                defaultView.LayoutSettings = GridSettings ?? DefaultGridSettings;
                defaultView.Details = new Dictionary<string, GridDetailDescriptorSettings> { { ModelType.FullName, new GridDetailDescriptorSettings { VisibleColumns = ModelColumns.Where(c => c.Visible).Select(c => c.FieldName).ToList() } } };
                ConfigHelper.Save(key + ".DefaultView", defaultView, SecondaryIdMode.User);
            }
            var views = new ObservableCollection<RalnoRa.GC.Core.Model.LayoutView> { defaultView };
            foreach (FilterAndViewSettings stored in new FilterAndViewSettingsPresenter().GetAll(ModelType.Name, AssetsType.View))
            {
                var view = JsonConvert.DeserializeObject<RalnoRa.GC.Core.Model.LayoutView>(stored.FilterAndViewData);
                view.PermissionType = stored.PermissionType;
                view.UserCreation = stored.UserId;
                views.Add(view);
            }
            Views = views;
            IntialViewId = new RalnoRa.Presenter.InitialViewConfigPresenter().Get(key + ".InitialView")?.InitialViewId ?? IntialViewId;
        }

        private MenuButton CreateMenuButton(string key, string caption, string action, string smallIcon, string icon, Action<CommandParameter> command)
        {
            var commandParameter = new CommandParameter(action) { CommandId = key };
            CommandBroker.Register(new DelegateCommand<CommandParameter>(key, command, CanExecute));
            return new MenuButton(key, caption, key, commandParameter)
            {
                SmallIcon = Resources.ResourceManager.GetImage(smallIcon),
                Icon = Resources.ResourceManager.GetImage(icon)
            };
        }

        private SplitMenuButton CreateSplitMenuButton(string key, string caption, string smallIcon, string icon)
        {
            var commandParameter = new CommandParameter(string.Empty) { CommandId = key };
            CommandBroker.Register(new DelegateCommand<CommandParameter>(key, null, CanExecute));
            return new SplitMenuButton(key, caption, key, commandParameter)
            {
                SmallIcon = Resources.ResourceManager.GetImage(smallIcon),
                Icon = Resources.ResourceManager.GetImage(icon)
            };
        }

        private bool CanExecute(CommandParameter param)
        {
            return param == null || SystemSettings.CurrentUser == null || SystemSettings.CurrentUser.CheckActionPermission(param.CommandId);
        }

        #endregion
    }
}
