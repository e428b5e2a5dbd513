using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The e-mail accounts screen (EmailConfigurationViewModel) through its ribbon command: an SMTP
    /// account without a server is refused and nothing is stored (the back office's MariaDB
    /// database).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class EmailConfigurationJobTests
    {
        [Fact]
        public void AnSmtpAccountWithoutServerIsRefused()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    var screen = new EmailConfigurationViewModel();
                    var save = CommandBroker.Command("save", screen.ViewId);
                    screen.Model.Description = "Shop mail";
                    screen.Model.ClientType = EmailClientType.XD;
                    screen.Model.SmtpUser = "shop@example.test";
                    screen.Model.PermissionType = PermissionTypes.CurrenUser;
                    screen.TextPassword = "secret";
                    save.Execute(new CommandParameter("save"));
                    Assert.Empty(new EmailConfigurationProvider().GetAll());
                    Assert.Contains(dispatcher.Messages, x => x.Contains("45786"));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
