using System;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's user tasks, as its task screens run them through UserTasksPresenter on
    /// MariaDB: a department and a project under it with two tasks, saved through the presenter's
    /// data set, then listed for the user who may view the project (and for nobody else), with the
    /// resource tree the Gantt view sums them by.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class UserTasksJobTests
    {
        [Fact]
        public void TheTasksOfTheResourcesTheUserMayViewAreListed()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (new SalesDatabase(DatabaseType.MySql))
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1 };
                var presenter = new UserTasksPresenter();
                UserTasksDataSet tasks = presenter.GetEntityList().Single();

                UserTasksDataSet.ResourcesRow department = tasks.Resources.NewResourcesRow();
                department["Description"] = "Shop";
                tasks.Resources.AddResourcesRow(department);
                Assert.True(presenter.Save(tasks, true));
                UserTasksDataSet.ResourcesRow project = tasks.Resources.NewResourcesRow();
                project["Description"] = "Opening";
                project.ParentId = department.Id;
                tasks.Resources.AddResourcesRow(project);
                presenter.Save(tasks, true);
                new UserTaskPermissionConfigProvider().Save(new[]
                {
                    new UserTaskPermissionConfig { UserId = 1, TaskResourceId = project.Id, Permission = UserTaskPermission.View | UserTaskPermission.EditTasks }
                });
                foreach (string subject in new[] { "Paint", "Stock shelves" })
                {
                    var task = new UserTask { ResourceId = project.Id, Subject = subject, AssignTo = 1, StartTime = new System.DateTime(2026, 3, 2, 9, 0, 0), EndTime = new System.DateTime(2026, 3, 4, 18, 0, 0) };
                    tasks.Tasks.AddTasksRow(task.Update(tasks.Tasks.NewTasksRow()));
                }
                presenter.Save(tasks, true);

                presenter.FillProviderResources();
                var listed = presenter.GetTasks();
                Assert.Equal(new[] { "Paint", "Stock shelves" }, listed.Select(x => x.Subject).OrderBy(x => x));
                Assert.All(listed, x => Assert.Equal(1, x.CreateUser));
                Assert.Equal(new[] { department.Id, project.Id }, presenter.GetChildResourcesIds(department.Id));
                Assert.Equal(department.Id, presenter.GetResourceDepartmentId(project.Id));
                Assert.Equal(project.Id, presenter.GetResourceProjectId(project.Id));

                // The task windows ask the tasks model for a resource's department; the settings go through ExtraConfigData.
                var viewModel = new UserTasksViewModel();
                viewModel.LoadAll(false);
                UserTaskResource found = viewModel.GetDepartment(project.Id);
                Assert.Equal(department.Id, found.Id);
                Assert.Equal("Shop", found.Description);
                Assert.Null(viewModel.GetDepartment(project.Id + 1000));
                viewModel.UserTaskUserConfiguration.ShowGroupPanel = true;
                Assert.True(viewModel.SaveUserTaskUserConfigurations());
                var reread = new UserTasksViewModel();
                reread.LoadUserTaskConfigurations();
                Assert.True(reread.UserTaskUserConfiguration.ShowGroupPanel);

                SystemSettings.CurrentUser = new UserBE { Id = 2 };
                Assert.Empty(presenter.GetTasks());
            }
        }
    

        /// <summary>
        /// The tasks panel's navigation: my tasks, all tasks, each department (with the projects below it) and each
        /// project still in progress (a complete one only when the user's settings show them); choosing an entry asks
        /// the gantt for its resources.
        /// </summary>
        [Fact]
        public void TheNavigationShowsTheDepartmentsAndTheProjectsInProgress()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (new SalesDatabase(DatabaseType.MySql))
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1 };
                var presenter = new UserTasksPresenter();
                UserTasksDataSet tasks = presenter.GetEntityList().Single();
                UserTasksDataSet.ResourcesRow department = tasks.Resources.NewResourcesRow();
                department["Description"] = "Workshop";
                tasks.Resources.AddResourcesRow(department);
                presenter.Save(tasks, true);
                var projects = new[] { "Roof", "Doors" }.Select(name =>
                {
                    UserTasksDataSet.ResourcesRow project = tasks.Resources.NewResourcesRow();
                    project["Description"] = name;
                    project.ParentId = department.Id;
                    tasks.Resources.AddResourcesRow(project);
                    return project;
                }).ToList();
                presenter.Save(tasks, true);
                int roof = projects[0].Id, doors = projects[1].Id;
                new UserTaskPermissionConfigProvider().Save(new[] { roof, doors }.Select(id =>
                    new UserTaskPermissionConfig { UserId = 1, TaskResourceId = id, Permission = UserTaskPermission.View | UserTaskPermission.EditTasks }).ToArray());
                tasks.Tasks.AddTasksRow(new UserTask { ResourceId = roof, Subject = "Tiles", AssignTo = 1, PercentComplete = 100, StartTime = new System.DateTime(2026, 3, 2), EndTime = new System.DateTime(2026, 3, 3) }.Update(tasks.Tasks.NewTasksRow()));
                tasks.Tasks.AddTasksRow(new UserTask { ResourceId = doors, Subject = "Hinges", AssignTo = 1, PercentComplete = 40, StartTime = new System.DateTime(2026, 3, 2), EndTime = new System.DateTime(2026, 3, 6) }.Update(tasks.Tasks.NewTasksRow()));
                presenter.Save(tasks, true);

                var viewModel = new UserTasksViewModel();
                viewModel.LoadAll(false);
                Assert.False(viewModel.UpdateNavBarData());
                Assert.Equal(new[] { "Workshop", "Doors", "Roof" }, viewModel.UserTasksResourcesSorted.Select(x => x.Description));
                Assert.Equal("Workshop", viewModel.UserTasksResourcesSorted[1].Belongs);
                Assert.Equal(new System.Collections.Generic.List<UserTaskGroup> { UserTaskGroup.MyTasks, UserTaskGroup.AllTasks, UserTaskGroup.ByDepartment, UserTaskGroup.ByProject }, viewModel.NavBarItems.Select(x => x.Group).ToList());
                Assert.Equal(new[] { doors }, viewModel.NavBarItems[0].Resources);
                Assert.Equal(doors, viewModel.NavBarItems[3].Id);

                object shown = null;
                viewModel.RefreshDataRequest += (sender, e) => shown = sender;
                viewModel.SelectInNavBar((int)UserTaskGroup.ByDepartment, department.Id);
                Assert.Equal(new[] { department.Id, doors, roof }, (System.Collections.Generic.List<int>)shown);
                viewModel.UserTaskUserConfiguration.ShowProjectsCompleted = true;
                Assert.True(viewModel.UpdateNavBarData());
                Assert.Equal(new[] { doors, roof }, viewModel.NavBarItems.Where(x => x.Group == UserTaskGroup.ByProject).Select(x => x.Id));
            }
        }
    

        /// <summary>
        /// The tasks tab of the main window's ribbon: the tasks screen fills its views group (manage, save, the user's
        /// default view) and has the ribbon show it; a view's button applies that view to the list.
        /// </summary>
        [Fact]
        public void TheTasksTabOffersTheListsViews()
        {
            using (new SalesDatabase())
            {
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                var tasks = new UserTasksViewModel();
                new RalnoRa.GC.Core.ViewModel.MainWindowViewModel(null, new SchedulerViewModel(), tasks);
                var changed = new System.Collections.Generic.List<string>();
                EventHandler<RalnoRa.GC.Core.ViewModel.MenuChangedEventArgs> menuChanged = (sender, e) => { if (sender == tasks) changed.Add(e.GroupName); };
                RalnoRa.GC.Core.ViewModel.MainWindowViewModel.MenuChanged += menuChanged;
                try
                {
                    tasks.BuildUserTasksMenu();
                    Assert.Equal(new[] { "UserTasks_PrintOptions", "UserTasks_ManageView" }, changed);
                    MenuGroup views = tasks.UserTasksGroup.FindGroup("UserTasks_ManageView");
                    Assert.Equal(new[] { "UserTasks_ManageViews", "UserTasks_SaveActualView", "UserTasks_View_0" }, views.Items.Cast<MenuButton>().Select(x => x.Key));
                    Assert.Contains(tasks.UserTasksGroup.FindGroup("UserTasks_PrintOptions").Items.OfType<SplitMenuButton>().Single().Items.Cast<MenuButton>(), x => x.Key == "UserTasks_NewLayout");

                    bool applied = false;
                    tasks.UpdateViewRequest += (sender, e) => applied = true;
                    var view = (MenuButton)views.Items[2];
                    CommandBroker.Execute(view.CommandID, view.CommandParameter);
                    Assert.True(applied);
                    Assert.Equal("0", tasks.AppliedView);
                }
                finally
                {
                    RalnoRa.GC.Core.ViewModel.MainWindowViewModel.MenuChanged -= menuChanged;
                    RalnoRa.GC.Core.ViewModel.MainWindowViewModel.GetMainMenuDelegate = null;
                }
            }
        }
    }
}
