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
    /// account without a server is refused and nothing is stored, a complete one is stored with the
    /// user groups that may use it and read back at the next start (the back office's MariaDB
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

        [Fact]
        public void AnSmtpAccountIsStoredWithTheUserGroupsThatMayUseIt()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    var screen = new EmailConfigurationViewModel();
                    var save = CommandBroker.Command("save", screen.ViewId);
                    EmailConfiguration account = screen.Model;
                    account.Description = "Shop mail";
                    account.ClientType = EmailClientType.XD;
                    account.SmtpServer = "localhost";
                    account.SmtpPort = 25;
                    account.SmtpUser = account.SenderEmail = "shop@example.test";
                    account.PermissionType = PermissionTypes.UserGroups;
                    account.UserGroupIds = new[] { 1, 2 };
                    screen.TextPassword = "secret";
                    save.Execute(new CommandParameter("save"));

                    // Read back as the program's next start, with no account in memory yet, reads them.
                    GlobalVars.GlobalDictionaryEmailConfiguration.Clear();
                    GlobalVars.LoadInitialConfigurations();
                    EmailConfiguration stored = new EmailConfigurationProvider().GetAll(1).Single();
                    Assert.Equal("Shop mail", stored.Description);
                    Assert.Equal(PermissionTypes.UserGroups, stored.PermissionType);
                    Assert.Equal(new[] { 1, 2 }, stored.UserGroupIds);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
