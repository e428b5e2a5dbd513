using System;
using System.IO;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Data.UserTasksDataSetTableAdapters;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The back office's task planning: a resource, tasks on it and a dependency between them are
    /// saved through the table adapters of UserTasksDataSet (TableAdapterManager.UpdateAll) in a
    /// MariaDB database that the program creates, and read back as the current user sees them
    /// (the tasks of the resources the user may view). Needs RALNORA_TEST_MYSQL_* as
    /// DatabaseCreationTests does.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class UserTasksTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ralnora-tasks-" + Guid.NewGuid().ToString("N"));
        private readonly string[] _paths = { Constant.PathConfig, Constant.PathDatabase, Constant.PathLog };
        private readonly UserBE _user = SystemSettings.CurrentUser;
        private string _database;

        public UserTasksTests()
        {
            Directory.CreateDirectory(_folder);
            Constant.PathConfig = _folder + Path.DirectorySeparatorChar;
            Constant.PathDatabase = _folder + Path.DirectorySeparatorChar;
            Constant.PathLog = _folder + Path.DirectorySeparatorChar;
            IniFile.LoadDefaultValues();
            IniFile.ConfigID = 1;
            IniFile.Terminal = 1;
            IniFile.CheckDatabase = "OFF";
            IniFile.VerifyDatabase = "OFF";
            IniFile.UsePreconfig = "OFF";
            Localization.Language = new Languages("EN");
        }

        [Fact]
        public void TasksOnAResourceWithADependencyAreSavedAndReadBack()
        {
            string server = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_SERVER");
            if (string.IsNullOrEmpty(server))
            {
                Assert.True(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_REQUIRED")), "RALNORA_TEST_MYSQL_SERVER is not set");
                return;
            }
            _database = "ralnora_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
            IniFile.DbType = DatabaseType.MySql;
            IniFile.DbServer = server;
            IniFile.DbPort = Convert.ToInt32(Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PORT") ?? "3306");
            IniFile.DbUser = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_USER") ?? "root";
            IniFile.DbPassword = Environment.GetEnvironmentVariable("RALNORA_TEST_MYSQL_PASSWORD") ?? string.Empty;
            IniFile.DbName = _database;
            Db.Configure();
            Assert.Equal(0, Db.Connect());
            try
            {
                Db.InitializeDatabase(null, true);
            }
            catch (RalnoRa.Exceptions.MySqlServerNotRecommendedVersion)
            {
                GlobalVars.GlobalShownMySqlVersionCheck = true;
                Db.InitializeDatabase(null, true);
            }
            SystemSettings.CurrentUser = new UserBE { Id = 1 };

            var dataSet = new UserTasksDataSet();
            var manager = new TableAdapterManager
            {
                ResourcesTableAdapter = new ResourcesTableAdapter(),
                TaskDependenciesTableAdapter = new TaskDependenciesTableAdapter(),
                TasksTableAdapter = new TasksTableAdapter()
            };
            UserTasksDataSet.ResourcesRow resource = dataSet.Resources.NewResourcesRow();
            resource["Description"] = "Shop opening";
            dataSet.Resources.AddResourcesRow(resource);
            Assert.Equal(1, manager.UpdateAll(dataSet));
            Assert.True(resource.Id > 0);
            new UserTaskPermissionConfigProvider().Save(new[]
            {
                new UserTaskPermissionConfig { UserId = 1, TaskResourceId = resource.Id, Permission = UserTaskPermission.View | UserTaskPermission.EditTasks }
            });

            foreach (string subject in new[] { "Paint", "Stock shelves" })
            {
                UserTasksDataSet.TasksRow task = dataSet.Tasks.NewTasksRow();
                task.ResourceId = resource.Id;
                task.Subject = subject;
                task.StartTime = new DateTime(2026, 3, 2, 9, 0, 0);
                task.EndTime = new DateTime(2026, 3, 4, 18, 0, 0);
                task.AssignTo = 1;
                task.EstimatedDays = 3;
                dataSet.Tasks.AddTasksRow(task);
            }
            Assert.Equal(2, manager.UpdateAll(dataSet));
            manager.TasksTableAdapter.Fill(dataSet.Tasks);
            UserTasksDataSet.TasksRow paint = dataSet.Tasks.Single(x => x.Subject == "Paint");
            UserTasksDataSet.TasksRow shelves = dataSet.Tasks.Single(x => x.Subject == "Stock shelves");
            shelves.PercentComplete = 50;
            dataSet.TaskDependencies.Rows.Add(null, paint.Id, shelves.Id, 0);
            Assert.Equal(2, manager.UpdateAll(dataSet));

            var readBack = new UserTasksDataSet();
            new ResourcesTableAdapter().Fill(readBack.Resources);
            new TasksTableAdapter().Fill(readBack.Tasks);
            new TaskDependenciesTableAdapter().Fill(readBack.TaskDependencies);
            Assert.Equal("Shop opening", readBack.Resources.Single()["Description"]);
            Assert.Equal(new[] { "Paint", "Stock shelves" }, readBack.Tasks.Select(x => x.Subject).OrderBy(x => x));
            UserTasksDataSet.TasksRow readShelves = readBack.Tasks.Single(x => x.Id == shelves.Id);
            Assert.Equal(50, readShelves.PercentComplete);
            Assert.Equal(resource.Id, readShelves.ResourceId);
            Assert.Equal(new DateTime(2026, 3, 4, 18, 0, 0), readShelves.EndTime);
            Assert.Equal(1, readShelves.CreateUser);
            System.Data.DataRow dependency = readBack.TaskDependencies.Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal(paint.Id, dependency["Parent"]);
            Assert.Equal(shelves.Id, dependency["Dependent"]);

            // Another user without permission on the resource sees none of its tasks.
            SystemSettings.CurrentUser = new UserBE { Id = 2 };
            new TasksTableAdapter().Fill(readBack.Tasks);
            Assert.Empty(readBack.Tasks);
        }

        public void Dispose()
        {
            try
            {
                if (_database != null && Db.CurrentDatabase != null)
                {
                    Db.CurrentDatabase.ExecuteCommand("DROP DATABASE IF EXISTS `" + _database + "`;");
                }
                if (Db.CurrentDatabase != null)
                {
                    Db.CurrentDatabase.Close();
                }
            }
            finally
            {
                Db.CurrentDatabase = null;
                MySqlConnector.MySqlConnection.ClearAllPools();
                SystemSettings.CurrentUser = _user;
                Directory.Delete(_folder, true);
                Constant.PathConfig = _paths[0];
                Constant.PathDatabase = _paths[1];
                Constant.PathLog = _paths[2];
            }
        }
    }
}
