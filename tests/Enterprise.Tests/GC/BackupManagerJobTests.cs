using System.IO;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The backup settings screen (BackupManagerViewModel, as the ribbon opens it): a notice
    /// interval out of 1..90 days is refused; the folder and intervals saved are what the screen
    /// shows when it opens again.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BackupManagerJobTests
    {
        [Fact]
        public void TheBackupSettingsAreSavedAndReadBack()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    string folder = Path.Combine(Constant.PathConfig, "backups");
                    var screen = new BackupManagerViewModel();
                    Assert.NotNull(screen.Menu);
                    var save = CommandBroker.Command("save", screen.ViewId);
                    screen.BackupPath = folder;
                    screen.NoticationInterval = 0;
                    save.Execute(new CommandParameter("save"));
                    Assert.Contains(dispatcher.Messages, x => x.Contains("30329"));

                    screen.NoticationInterval = 10;
                    screen.MandatoryInterval = 20;
                    save.Execute(new CommandParameter("save"));

                    ConfigHelper.Cache.Clear();
                    var again = new BackupManagerViewModel();
                    Assert.Equal(folder, again.BackupPath);
                    Assert.Equal(10, again.NoticationInterval);
                    Assert.Equal(20, again.MandatoryInterval);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
