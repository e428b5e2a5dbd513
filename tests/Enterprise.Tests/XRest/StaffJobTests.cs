using System;
using System.Linq;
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

        /// <summary>
        /// The default cashier account chosen for a user in the users screen is shown again when the user is opened
        /// again there (his number and Return), as after a restart.
        /// </summary>
        [Fact]
        public void UsersScreenShowsTheDefaultCashierAccountAgain()
        {
            PosWindow main = StartPos();
            SaveCashier();
            var users = new UserUI(main);
            Field<FormatedEntryWT>(users, "entryNome").Text = "Ana";
            Field<ComboBox>(users, "cmbDefaultBusinessAccount").Active = 1;
            Field<XDctrButtonWT>(users, "btSave").Click();
            Field<XDctrButtonWT>(users, "btClose").Click();

            users = new UserUI(main);
            Field<EntryXD>(users, "entryNumero").Text = "2";
            typeof(UserUI).GetMethod("OnIDTextInsert", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(users, new object[] { null, null });
            Assert.Equal(("Ana", 1), (Field<FormatedEntryWT>(users, "entryNome").Text, Field<ComboBox>(users, "cmbDefaultBusinessAccount").Active));
        }

        /// <summary>
        /// A birth date typed key by key in the users screen's date entry gets each dash after the digits before it,
        /// and the user is saved with that date.
        /// </summary>
        [Fact]
        public void BirthDateTypedKeyByKeyOnTheUsersScreenIsSaved()
        {
            PosWindow main = StartPos();
            var users = new UserUI(main);
            Field<FormatedEntryWT>(users, "entryNome").Text = "Ana";
            var date = (Entry)Field<FormatedEntryWT>(users, "entryDataNascimento").Child;
            foreach (char digit in "19800315")
            {
                Gdk.Event key = Gdk.EventHelper.New(Gdk.EventType.KeyPress);
                System.Runtime.InteropServices.Marshal.WriteIntPtr(key.Handle, IntPtr.Size, date.GdkWindow.Handle); // GdkEventKey.window
                System.Runtime.InteropServices.Marshal.WriteInt32(key.Handle, 2 * IntPtr.Size + 12, digit); // GdkEventKey.keyval
                date.ProcessEvent(key);
            }
            Assert.Equal("1980-03-15", date.Text);

            Field<XDctrButtonWT>(users, "btSave").Click();
            Field<XDctrButtonWT>(users, "btClose").Click();
            Assert.Equal(new DateTime(1980, 3, 15), new RalnoRa.Data.UserProvider().Get(2).BirthDate.Date);
        }

        /// <summary>
        /// The clock-in and clock-out functions of the sale panel, pressed twice each by the employee logged in,
        /// store his four movements.
        /// </summary>
        [Fact]
        public void EmployeeClocksInAndOutTwice()
        {
            PosWindow main = StartPos();
            GlobalVars.GlobalEmployeeNumber = 1;
            foreach (string function in new[] { "PONTO_ON", "PONTO_OFF", "PONTO_ON", "PONTO_OFF" })
                main.itemsSelectionWT.ButtonClicked(new KeyboardFunctionStruct { Function = function, Parameter = "" }, EventArgs.Empty);

            var movements = _db.Context.GetDataTable("SELECT MovementType FROM EmployeeChecking WHERE EmployeeId = 1 ORDER BY Id;");
            Assert.Equal(new[] { 1, 2, 1, 2 }, movements.Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToInt32(r[0])).ToArray());
        }

        /// <summary>
        /// The buttons the screens make of the kinds named beside the drawn ones show the caption of the drawn kind
        /// of the same purpose: the users screen's Delete, Close and Save, the password keypad's OK.
        /// </summary>
        [Fact]
        public void ScreensShowTheCaptionsOfTheirButtons()
        {
            PosWindow main = StartPos();
            var users = new UserUI(main);
            var password = new PasswordUI(main, Hash.GetHash("1234", Hash.HashType.SHA1));
            try
            {
                Assert.Equal(Localization.Language.Translate(28), Caption(Field<XDctrButtonWT>(users, "btDelete")));
                Assert.Equal(Localization.Language.Translate(37), Caption(Field<XDctrButtonWT>(users, "btClose")));
                Assert.Equal(Localization.Language.Translate(31), Caption(Field<XDctrButtonWT>(users, "btSave")));
                Assert.Equal(Localization.Language.Translate(20), Caption(Field<XDctrButtonWT>(password, "_btOk")));
            }
            finally
            {
                users.Destroy();
                password.Destroy();
            }
        }

        /// <summary>The caption the button shows (a label in it).</summary>
        private static string Caption(XDctrButtonWT button)
        {
            return Widgets(button).OfType<Label>().Select(l => l.LabelProp.Trim()).FirstOrDefault(t => t != "");
        }
    }
}
