using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Model;
using RalnoRa.TaskScheduling;
using RalnoRa.Utils;
using XDTaskScheduler;
using Xunit;

namespace Enterprise.Tests.TaskScheduler
{
    [Collection(CoreSettingsCollection.Name)]
    public class TaskSchedulerServiceTests
    {
        /// <summary>
        /// The service on a MariaDB database, with a backup saved as the back office saves it and a
        /// missed run to catch up: its timer (made short) runs it once, the dump is written and the
        /// run's history row too. Due in the same tick, the back office's birthday greetings (which
        /// read the customers through the program's database) run and a backup without a folder
        /// fails, each as its history says.
        /// </summary>
        [Fact]
        public void DueTaskRunsOnceAndRecordsItsResult()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var database = new SalesDatabase(DatabaseType.MySql))
            {
                // Without the TaskScheduling module the loader finds no task kinds.
                ScheduledTaskProvider.SetTaskSchedulers(Enumerable.Empty<Lazy<ITaskScheduler>>());
                new TaskSchedulerLoader().InitializeComposition();
                Assert.Empty(new ScheduledTaskProvider().AllTaskSchedulers);
                // Behind the licence: the kinds of the core and the back office, as the loader composes them.
                ScheduledTaskProvider.SetTaskSchedulers(new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(Log).Assembly), new AssemblyCatalog(typeof(TaskSchedulerLoader).Assembly))).GetExports<ITaskScheduler>());
                database.Context.ExecuteCommand("INSERT INTO Entities (KeyId, EntityGuid, Name, EntityType, DateOfBirth) SELECT CONCAT('E', seq), CONCAT('g', seq), 'Born', 0, '1990-01-01' FROM seq_1_to_200;");

                string folder = Path.Combine(Constant.PathConfig, "backups");
                var manager = new TaskSchedulerManager();
                var backup = new AutomaticBackup(new BackupTaskSettings { Path = folder }) { Description = "Backup" };
                var birthdays = new BirthdayTask(new BirthdayTaskSettings { IncludeExtraContacts = true }) { Description = "Birthdays" };
                var failing = new AutomaticBackup(new BackupTaskSettings()) { Description = "No folder" };
                foreach (var task in new ScheduledTask[] { backup, birthdays, failing })
                {
                    task.StartTime = DateTime.Now.AddMinutes(-10);
                    task.Frequency = Frequency.Recurrent;
                    task.MinutesInterval = 4;
                    task.RecoveryOption = RecoveryOptions.ExecuteImmediately;
                    Assert.True(manager.Save(task, true));
                }
                Assert.Equal(3, RunService());

                DataTable history = database.Context.GetDataTable("Select TaskId, Occurrence From HistoryTaskScheduler");
                string Occurrence(ScheduledTask task) => history.Rows.Cast<DataRow>().Single(r => r["TaskId"].ToString() == task.Id.ToString())["Occurrence"].ToString();
                Assert.StartsWith("Backup " + Localization.Language.Translate(46177), Occurrence(backup));
                Assert.StartsWith("Birthdays " + Localization.Language.Translate(46177), Occurrence(birthdays));
                Assert.StartsWith("No folder " + Localization.Language.Translate(46178), Occurrence(failing));
                Assert.Contains("CREATE TABLE", File.ReadAllText(Directory.GetFiles(folder, "*.sql").Single()));

                int RunService()
                {
                    var service = new TaskSchedulerService();
                    var timer = (System.Timers.Timer)typeof(TaskSchedulerService).GetField("_timer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service);
                    timer.Interval = 200;
                    service.StartExecution();
                    // The run is over when no task runs and each one's next run is ahead.
                    var executioners = (List<TaskExecutioner>)typeof(TaskSchedulerService).GetField("_executingTasks", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(service);
                    for (int i = 0; i < 100 && !executioners.All(x => !x.Executing && x.NextExecutionDate > DateTime.Now); i++)
                        Thread.Sleep(100);
                    Thread.Sleep(500);
                    timer.Stop();
                    return database.Context.GetDataTable("Select Occurrence From HistoryTaskScheduler").Rows.Count;
                }
            }
        }

        /// <summary>
        /// A monthly task of May alone, on the 20th at 08:00, on the 10th of May: its last run is
        /// the 20th of May a year before and its next the 20th of this May, as the service works
        /// them out when it takes the task.
        /// </summary>
        [Fact]
        public void MonthlyTaskOfTheCurrentMonthAloneRunsOnItsDay()
        {
            var task = new AutomaticBackup(new BackupTaskSettings()) { Frequency = Frequency.Monthly, Months = Months.May, DaysOfMonth = 1 << 19, StartTime = new DateTime(2020, 1, 1, 8, 0, 0) };
            var now = new DateTime(2025, 5, 10, 9, 0, 0);
            MethodInfo Method(string name) => typeof(TaskExecutioner).GetMethod(name, BindingFlags.Static | BindingFlags.NonPublic);
            var last = (DateTime)Method("GetPreviousExecutionTime").Invoke(null, new object[] { task, now });
            Assert.Equal(new DateTime(2024, 5, 20, 8, 0, 0), last);
            Assert.Equal(new DateTime(2025, 5, 20, 8, 0, 0), Method("GetNextExecutionTime").Invoke(null, new object[] { task, now, DateTime.MinValue, last }));
        }
    }
}
