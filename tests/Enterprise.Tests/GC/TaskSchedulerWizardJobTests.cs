using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The task scheduler wizard's view model (XDTaskSchedulerViewModel, as TaskSchedulerWizardViewFactory opens it):
    /// a daily backup chosen, its folder given and saved lands in ScheduledTasks; a backup without a folder is refused.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class TaskSchedulerWizardJobTests
    {
        [Fact]
        public void ADailyBackupIsSavedAndOneWithoutFolderIsRefused()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    // Behind the licence: the task kinds of the core, as the loader composes them when licensed.
                    ScheduledTaskProvider.SetTaskSchedulers(new CompositionContainer(new AssemblyCatalog(typeof(Log).Assembly)).GetExports<ITaskScheduler>());
                    var wizard = new XDTaskSchedulerViewModel();
                    foreach (string folder in new[] { null, Path.Combine(Constant.PathConfig, "backups") })
                    {
                        wizard.NewTask();
                        wizard.SelectedTask = wizard.TaskOptions.Single(x => x.Id == TaskSchedulerBackup.SchedulerId);
                        var path = (RequestItem<string>)wizard.SettingValuesDic.Values.First(x => x is RequestItem<string>);
                        path.Value = folder;
                        wizard.IsRecurrent = true;
                        Assert.Equal(folder != null, wizard.Save());
                    }

                    ScheduledTask saved = new ScheduledTaskProvider().GetAll().Single();
                    Assert.Equal(Frequency.Recurrent, saved.Frequency);
                    Assert.Equal(TaskSchedulerBackup.SchedulerId, saved.TaskSchedulerId);
                    Assert.EndsWith("backups", ((BackupTaskSettings)saved.Settings).Path);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
