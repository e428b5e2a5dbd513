using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using AlriMex;
using AlriMex.Controller;
using AlriMex.Model;
using AlriMex.View;
using DalnoTo;
using Enterprise.Tests.Core;
using FingerPrintEngine;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;
using Enums = DiscoCardVerification.Enums;
using MainController = AlriMex.Controller.MainController;

namespace Enterprise.Tests.AlriMex
{
    [Collection(CoreSettingsCollection.Name)]
    public class EntranceTests
    {
        [DllImport("libgtk-x11-2.0.so.0")]
        private static extern bool gtk_test_widget_send_key(IntPtr widget, uint keyval, int modifiers);

        /// <summary>
        /// The entrance terminal behind its licence check, on a MariaDB database of its own (the
        /// POS's and, through config.xml, the terminal's): the doorman logs in with his PIN; the
        /// search finds Maria; a customer not found (Joana) is added from the search; Joana gets
        /// card 150 of the series 100-199 and the card read again shows her; Joana is banned and
        /// unbanned; Maria's finger, enrolled from the reader, identifies her and another finger
        /// nobody. No message box comes up on the way.
        /// </summary>
        [Fact]
        public void DoormanChecksCustomersInWithCardsBansAndFingerprints()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            string previous = Directory.GetCurrentDirectory();
            string root = Path.Combine(Path.GetTempPath(), "alrimex-" + Guid.NewGuid().ToString("N"));
            var messages = new List<string>();
            uint watcher = 0;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                try
                {
                    IniFile.Save();
                    Application.Init();
                    // The installation's button images that the login window loads (blank here).
                    string controls = Directory.CreateDirectory(Path.Combine(root, "images", "skins", "Base", "system", "controls")).FullName;
                    foreach (string image in new[] { "leftarrow", "rightarrow", "ok", "exit" })
                        new Gdk.Pixbuf(Gdk.Colorspace.Rgb, false, 8, 8, 8).Save(Path.Combine(controls, image + ".png"), "png");
                    Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(root, "bin", "debug")).FullName);

                    new UserProvider(db.Context).Save(new UserBE { Id = 7, Name = "Porteiro", Password = Hash.GetHash("1234", Hash.HashType.SHA512) }, true);
                    new SeriesDiscountProvider(db.Context).Save(new SeriesDiscountBE { Id = 1, Name = "Pista", Observation = "", StartSerie = 100, EndSerie = 199, MinConsumption = 20m, Active = true }, true);
                    new EntityProvider(db.Context).Save(new Entity { KeyId = "C2", Name = "Maria Silva", Vat = "", City = "Campinas" }, true);
                    GlobalVars.LoadListEmployees();
                    GlobalVars.LoadListEntities();
                    XmlSerializable.SerializeToXML<ConfigurationModel>("config.xml", new ConfigurationModel
                    {
                        DatabaseType = Enums.DatabaseType.MYSQL, MysqlHost = IniFile.DbServer, MysqlPort = IniFile.DbPort, MysqlUsername = IniFile.DbUser,
                        MysqlPassword = IniFile.DbPassword, MysqlDatabaseName = IniFile.DbName, SearchByName = true, ScreenWidth = 1024, ScreenHeight = 768
                    });
                    // Any message box is noted and closed (none is expected).
                    watcher = GLib.Timeout.Add(100, () =>
                    {
                        foreach (Gtk.Window shown in Gtk.Window.ListToplevels())
                            if (shown is MessageDialog dialog && dialog.Visible)
                            {
                                messages.Add(dialog.Text);
                                dialog.Respond(ResponseType.Ok);
                            }
                        return true;
                    });

                    var view = (MainView)MainClass.Start();
                    MainController controller = MainController.Singleton;
                    RunEvents();

                    // Log in: the doorman's button, his PIN and Enter.
                    UserLoginWT login = Gtk.Window.ListToplevels().OfType<UserLoginWT>().Single();
                    Widgets(login).OfType<UserButton>().Single(button => button.Name == "7").Click();
                    Type(login, "1234");
                    Assert.Equal(7, MainController.GlobalUser.Id);

                    // Find a customer: the search lists Maria; choosing her loads her.
                    Get<SearchEntryWidget>(view, "srhCustomers").Value = "Maria";
                    DataGridList<SimpleEntity> found = Get<DataGridList<SimpleEntity>>(view, "customersDGL");
                    RunEventsUntil(() => found.DocumentList.Count > 0);
                    Assert.Equal("C2", found.DocumentList.Single().KeyId);
                    found.TreeView.SetCursor(new TreePath("0"), null, false);
                    RunEvents();
                    Assert.Equal("Maria Silva", Get<EntryWidget>(view, "txtName").Value);

                    // Add a customer the search does not find: the add button takes the text as
                    // her name, and a second press saves her.
                    Get<Button>(view, "btnCancelOperation").Click();
                    Get<SearchEntryWidget>(view, "srhCustomers").Value = "Joana Costa";
                    RunEventsUntil(() => Get<Button>(view, "btnAddCustomer").Visible);
                    Get<Button>(view, "btnAddCustomer").Click();
                    Assert.Equal("Joana Costa", Get<EntryWidget>(view, "txtName").Value);
                    Get<Button>(view, "btnAddCustomer").Click();
                    RunEvents();
                    Entity joana = new EntityProvider(db.Context).GetAll().Single(customer => customer.Name == "Joana Costa");
                    Assert.Equal(joana.KeyId, Get<Entity>(view, "currentCustomer").KeyId);

                    // Her entry card: read 150, check her in; the card is hers, activated.
                    ReadCard(view, "150");
                    Get<Button>(view, "btnCheckInOperation").Click();
                    RunEvents();
                    var card = db.Context.GetDataTable("SELECT CustomerKeyId, Status FROM XConfigSaleZonesAreaObjects WHERE Id = 150").Rows.Cast<System.Data.DataRow>().Single();
                    Assert.Equal((joana.KeyId, 4), (card["CustomerKeyId"].ToString(), Convert.ToInt32(card["Status"])));
                    Assert.Null(Get<Entity>(view, "currentCustomer"));
                    ReadCard(view, "150");
                    Assert.Equal(joana.KeyId, Get<Entity>(view, "currentCustomer").KeyId);

                    // Ban her (from the loaded card), then lift the ban from the ban list.
                    Get<Button>(view, "btnBanOperation").Click();
                    BanCustomerView ban = Gtk.Window.ListToplevels().OfType<BanCustomerView>().Single(window => window.Visible);
                    ban.Reason = "Briga na pista";
                    ban.Ban();
                    RunEvents();
                    var banned = db.Context.GetDataTable("SELECT Id, EndDate, Reason FROM CustomersBlackList WHERE CustomerKeyId = '" + joana.KeyId + "'").Rows.Cast<System.Data.DataRow>().Single();
                    Assert.Equal(("Briga na pista", new DateTime(1900, 1, 1)), (banned["Reason"].ToString(), Convert.ToDateTime(banned["EndDate"]).Date));
                    DataGridList<CustomerBlacklistBE> bans = Get<DataGridList<CustomerBlacklistBE>>(view, "customersBlacklistedDGL");
                    Assert.Equal(joana.KeyId, bans.DocumentList.Single().CustomerKeyId);
                    bans.TreeView.SetCursor(new TreePath("0"), null, false);
                    Get<Button>(view, "btnUnlockUser").Click();
                    RunEvents();
                    Assert.Equal(DateTime.Today, Convert.ToDateTime(db.Context.GetDataTable("SELECT EndDate FROM CustomersBlackList WHERE Id = " + banned["Id"]).Rows[0][0]).Date);
                    Assert.Empty(bans.DocumentList);

                    // Fingerprints through the reader: Maria's finger is enrolled; the same
                    // finger later identifies her, another finger nobody.
                    Entity maria = GlobalVars.GlobalListEntity.Single(customer => customer.KeyId == "C2");
                    DPUruNet.Reader.PlaceFinger(new byte[] { 1, 2, 3, 4 });
                    controller.identificationEngine.Add(controller.captureEngine.Enroll(maria.Id));
                    DPUruNet.Reader.PlaceFinger(new byte[] { 1, 2, 3, 4 });
                    MyPerson person = controller.identificationEngine.Identify(controller.captureEngine.CaptureTemplate());
                    Assert.Equal("C2", view.LoadCustomerFromMyPerson(person).KeyId);
                    DPUruNet.Reader.PlaceFinger(new byte[] { 9, 9, 9 });
                    Assert.Null(controller.identificationEngine.Identify(controller.captureEngine.CaptureTemplate()));

                    Assert.Empty(messages);
                    controller.View = null;
                    RunEvents();
                }
                finally
                {
                    if (watcher != 0)
                        GLib.Source.Remove(watcher);
                    Directory.SetCurrentDirectory(previous);
                    Directory.Delete(root, true);
                }
            }
        }

        /// <summary>
        /// Series 100-199 charges an entry fee of 10.00. Card 150 is activated for a customer and
        /// charged; card 151 is refused for a customer who already holds card 160, and nothing is
        /// charged on it.
        /// </summary>
        [Fact]
        public void SecondCardRefusedForARegisteredCustomerIsNotCharged()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                try
                {
                    new SeriesDiscountProvider(db.Context).Save(new SeriesDiscountBE { Id = 1, Name = "Pista", Observation = "", StartSerie = 100, EndSerie = 199, EntryPrice = 10m, Active = true }, true);
                    MainController controller = MainController.Singleton;
                    controller.Configuration = new ConfigurationModel { DatabaseType = Enums.DatabaseType.MYSQL };
                    controller.Database = new MySQL(IniFile.DbServer, IniFile.DbPort, IniFile.DbUser, IniFile.DbPassword, IniFile.DbName);

                    controller.Database.CardsModel.ActivateCard(150, "C2", 1);
                    db.Context.ExecuteCommand("INSERT INTO XConfigSaleZonesAreaObjects (Id, SaleZoneAreaId, Description, CustomerKeyId, Status, Total) VALUES (160, 1, '160', 'C1', 4, 0)");
                    Assert.Throws<CustomerAlreadyRegisteredException>(() => controller.Database.CardsModel.ActivateCard(151, "C1", 1));

                    Func<int, decimal> charged = card => Convert.ToDecimal(db.Context.GetDataTable("SELECT IFNULL(SUM(Total), 0) FROM TmpDocumentsTables WHERE ItemKeyId = '9016' AND SaleZoneAreaObjectId = " + card).Rows[0][0]);
                    Assert.Equal((10m, 0m), (charged(150), charged(151)));
                }
                finally
                {
                    typeof(MainController).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                }
            }
        }

        /// <summary>
        /// On the POS's SQLite database, card 150 activated for a customer is among the session's
        /// cards, of the series 100-199 that holds its number; card 151, given the series 200-299 at
        /// the entrance, keeps that series.
        /// </summary>
        [Fact]
        public void CardActivatedOnSqliteIsAmongTheSessionsCards()
        {
            using (var db = new SalesDatabase())
            {
                try
                {
                    new SeriesDiscountProvider(db.Context).Save(new SeriesDiscountBE { Id = 1, Name = "Pista", Observation = "", StartSerie = 100, EndSerie = 199, Active = true }, true);
                    new SeriesDiscountProvider(db.Context).Save(new SeriesDiscountBE { Id = 2, Name = "VIP", Observation = "", StartSerie = 200, EndSerie = 299, Active = true }, true);
                    MainController controller = MainController.Singleton;
                    controller.Database = new SQLite(IniFile.DbName);

                    controller.Database.CardsModel.ActivateCard(150, "C1", 1);
                    SaleZoneAreaObjectBE card = controller.Database.CardsModel.GetPresentSessionCards(false).Single(c => c.Id == 150);
                    Assert.Equal(("C1", 1), (card.CustomerKeyId, card.CardSerieId));
                    controller.Database.CardsModel.ActivateCard(151, "C2", 2);
                    Assert.Equal(2, controller.Database.CardsModel.GetPresentSessionCards(false).Single(c => c.Id == 151).CardSerieId);
                }
                finally
                {
                    typeof(MainController).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
                }
            }
        }

        /// <summary>The card reader: the number in the card box, then Enter.</summary>
        private static void ReadCard(MainView view, string number)
        {
            EntryWidget card = Get<EntryWidget>(view, "txtCard");
            card.entry.GrabFocus();
            card.Value = number;
            gtk_test_widget_send_key(view.Handle, (uint)Gdk.Key.Return, 0);
            RunEvents();
        }

        /// <summary>Keys typed on the window, then Enter.</summary>
        private static void Type(Gtk.Window window, string text)
        {
            foreach (char key in text)
                gtk_test_widget_send_key(window.Handle, key, 0);
            gtk_test_widget_send_key(window.Handle, (uint)Gdk.Key.Return, 0);
            RunEvents();
        }

        private static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private static void RunEvents()
        {
            for (int i = 0; i < 20; i++)
            {
                while (Application.EventsPending())
                    Application.RunIteration();
                Thread.Sleep(20);
            }
        }

        private static void RunEventsUntil(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
                RunEvents();
        }

        private static IEnumerable<Widget> Widgets(Widget widget)
        {
            var found = new List<Widget>();
            var pending = new Stack<Widget>(new[] { widget });
            while (pending.Count > 0)
            {
                Widget next = pending.Pop();
                if (found.Contains(next))
                    continue;
                found.Add(next);
                if (next is Container container)
                    foreach (Widget child in container.AllChildren)
                        pending.Push(child);
            }
            return found;
        }
    }
}
