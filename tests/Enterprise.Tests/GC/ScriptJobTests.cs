using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The scripts screen (ScriptViewModel, as the ribbon opens it): a script written and saved is
    /// listed for its owner; its test button compiles it through the core's ScriptHost, and its
    /// run button runs its Execute.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ScriptJobTests
    {
        [Fact]
        public void AScriptIsSavedTestedAndRun()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            string file = Path.GetTempFileName();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    var screen = new ScriptViewModel();
                    screen.Name = "Mark";
                    screen.Description = "Writes a mark";
                    screen.ScriptData = "public class Script { public static void Execute(ScriptHost host) { System.IO.File.WriteAllText(@\"" + file + "\", \"ran\"); } }";
                    screen.ScriptPermissionType = PermissionTypes.CurrenUser;
                    screen.SaveEntity(new CommandParameter("save"));

                    Script stored = new ScriptPresenter().GetEntityList().Single();
                    Assert.Equal("Mark", stored.Name);
                    CommandBroker.Command("testScript", screen.ViewId).Execute(new CommandParameter("testScript"));
                    Assert.Contains(dispatcher.Messages, x => x.EndsWith(": 36522:TRANSLATE"));
                    CommandBroker.Command("executeScript", screen.ViewId).Execute(new CommandParameter("executeScript"));
                    Assert.Equal("ran", File.ReadAllText(file));

                    SystemSettings.CurrentUser = new UserBE { Id = 2, Preferences = new Preferences() };
                    Assert.Empty(new ScriptPresenter().GetEntityList());
                }
            }
            finally
            {
                File.Delete(file);
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
