using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using Xunit;
using PosWindow = XRest.MainWindow;

namespace Enterprise.Tests.XRest
{
    public partial class PosSessionJobTests
    {
        /// <summary>The password the forced password change is given as the current one.</summary>
        private string _currentPassword = "";

        /// <summary>
        /// A user made in the users screen with the password 4321 is made to change it when he is chosen (an
        /// employee function, MainWindow.SetEmployee): the change takes 4321 as his password and sets 1234, and he
        /// is logged in.
        /// </summary>
        [Fact]
        public void UserMadeInTheUsersScreenLogsInWithItsPasswordAndAChangedOne()
        {
            PosWindow main = StartPos();
            GlobalVars.GlobalEmployeeNumber = 0;
            var users = new UserUI(main);
            Field<FormatedEntryWT>(users, "entryNome").Text = "Ana";
            Field<Entry>(users, "entryPassword").Text = "4321";
            Field<XDctrButtonWT>(users, "btSave").Click();
            Field<XDctrButtonWT>(users, "btClose").Click();
            _currentPassword = "4321";

            Assert.True(main.SetEmployee(PosWindow.GetUserOnGlobalListEmployee(2), false, false, true, false), string.Join("|", _messages));
            Assert.Equal(2, GlobalVars.GlobalEmployeeNumber);
            Assert.Equal(Hash.GetHash("1234", Hash.HashType.SHA1), new RalnoRa.Data.UserProvider().Get(2).Password);
        }
    }
}
