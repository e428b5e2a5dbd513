using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's login through StartupPresenter, as its start screen runs it: a user of
    /// its MariaDB database chosen from the users offered, a wrong password refused, the right one
    /// making the user the current one and counting the login in the database.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BackOfficeLoginJobTests
    {
        [Fact]
        public void AUserLogsInWithItsPassword()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (new SalesDatabase(DatabaseType.MySql))
            {
                var users = new UserProvider();
                users.Save(new UserBE { Id = 41, Name = "Ana", Password = Hash.GetHash("1234", Hash.HashType.SHA512) }, true);
                GlobalVars.GlobalListEmployee = null;

                var presenter = new StartupPresenter();
                presenter.SelectedUser = presenter.GetUsersList().Single(x => x.Id == 41);
                Assert.False(presenter.ValidateSeletedUser("4321"));
                Assert.True(presenter.ValidateSeletedUser("1234"));
                Assert.Equal(41, presenter.CurrentUser.Id);
                Assert.Equal(41, GlobalVars.GlobalEmployeeNumber);
                Assert.Equal(1, users.Get(41).Logins);
            }
        }
    }
}
