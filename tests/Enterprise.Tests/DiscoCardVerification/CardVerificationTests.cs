using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using DalnoTo;
using DiscoCardVerification;
using Enterprise.Tests.Core;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;
using ZennoVex;
using CheckingAccountCustomersBE = DiscoCardVerification.CheckingAccountCustomersBE;
using DocumentBodyBE = DiscoCardVerification.DocumentBodyBE;
using Enums = DiscoCardVerification.Enums;

namespace Enterprise.Tests.DiscoCardVerification
{
    [Collection(CoreSettingsCollection.Name)]
    public class CardVerificationTests
    {
        [DllImport("libgtk-x11-2.0.so.0")]
        private static extern bool gtk_test_widget_send_key(IntPtr widget, uint keyval, int modifiers);

        /// <summary>
        /// The consultation terminal, behind its licence check, on a MariaDB database of its own:
        /// the card reader types card 101 (open, two lines of 15.00 in a series with a minimum
        /// consumption of 20.00): the screen shows its state, the 20.00 it will pay and its lines.
        /// Card 102 is closed: the screen says so and offers to reopen it (the series allows it) with
        /// a button within the window, and reopening makes it an activated card again.
        /// </summary>
        [Fact]
        public void TypedCardShowsItsTotalAndLinesAndClosedCardIsReopened()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            string previous = Directory.GetCurrentDirectory();
            string terminal = Path.Combine(Path.GetTempPath(), "zennovex-" + Guid.NewGuid().ToString("N"));
            using (var db = new SalesDatabase(DatabaseType.MySql))
            {
                try
                {
                    IniFile.Save();
                    Directory.SetCurrentDirectory(Directory.CreateDirectory(terminal).FullName);
                    new SeriesDiscountProvider(db.Context).Save(new SeriesDiscountBE { Id = 1, Name = "Disco", Observation = "", StartSerie = 100, EndSerie = 199, MinConsumption = 20m, Active = true, InitializedCardsOnly = true, OpenTablesOnce = true, AllowCardReactivationOnDiscoP = true }, true);
                    db.Context.ExecuteCommand("INSERT INTO XConfigSaleZonesAreaObjects (Id, SaleZoneAreaId, Description, Status, Total) VALUES (101, 1, '101', 1, 15), (102, 1, '102', 2, 0)");
                    var documents = new SalesDocumentProvider(db.Context);
                    foreach (var line in new[] { new { Key = "A", Price = 10m }, new { Key = "B", Price = 5m } })
                        documents.DocumentBodyInsert(new RalnoRa.Entities.DocumentBodyBE { SaleZoneAreaObjectId = 101, ItemKeyId = line.Key, ItemDescription = "Item " + line.Key, Quantity = 1, RetailPrice = line.Price, Total = line.Price, TaxId = 1, Terminal = 1 }, "TmpDocumentsTables");
                    CardVerificatorDG view = ConsultationTerminal(Enums.DatabaseType.MYSQL);
                    Type(view, "101");
                    Assert.Contains(Functions.Lang.Translate(14474), Texts(view));
                    Assert.Contains("20.00", Texts(view));
                    Assert.Equal(new[] { "Item A", "Item B" }, Widgets(view).OfType<DataGridList<DocumentBodyBE>>().Single().DocumentList.Select(line => line.ItemDescription));

                    Type(view, "102");
                    Assert.Contains(Functions.Lang.Translate(14478), Texts(view));
                    EventBox reopen = Widgets(view).OfType<EventBox>().Single(box => box.Child is EventBox inner && (inner.Child as Label)?.Text == "Reabrir Cartão");
                    reopen.TranslateCoordinates(view, 0, 0, out int x, out int y);
                    view.GetSize(out int width, out int height);
                    Assert.True(x >= 0 && y >= 0 && x + reopen.Allocation.Width <= width && y + reopen.Allocation.Height <= height, $"reopen button at ({x}, {y}), {reopen.Allocation.Width} x {reopen.Allocation.Height}, in a {width} x {height} window");
                    Click(reopen);
                    Assert.Equal(4, Convert.ToInt32(db.Context.GetDataTable("SELECT Status FROM XConfigSaleZonesAreaObjects WHERE Id = 102").Rows[0][0]));
                    view.Destroy();
                }
                finally
                {
                    Directory.SetCurrentDirectory(previous);
                    Directory.Delete(terminal, true);
                }
            }
        }

        /// <summary>
        /// A card never used, in a series with a minimum consumption of 10.00 that takes cards not initialised before,
        /// on SQLite and on MariaDB: the consultation terminal shows it with its minimum and activates it.
        /// </summary>
        [Fact]
        public void NewCardOfASeriesWithAMinimumConsumptionIsShownAndActivated()
        {
            string previous = Directory.GetCurrentDirectory();
            using (var db = new SalesDatabase())
                db.CheckAlsoOnMariaDb(name =>
                {
                    string terminal = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zennovex-" + Guid.NewGuid().ToString("N"))).FullName;
                    try
                    {
                        IniFile.Save();
                        Directory.SetCurrentDirectory(terminal);
                        new SeriesDiscountProvider(db.Context).Save(new SeriesDiscountBE { Id = 1, Name = "Disco", Observation = "", StartSerie = 200, EndSerie = 299, MinConsumption = 10m, Active = true }, true);
                        CardVerificatorDG view = ConsultationTerminal(name == "SQLite" ? Enums.DatabaseType.SQLITE : Enums.DatabaseType.MYSQL);
                        Type(view, "201");
                        Assert.Contains("10.00", Texts(view));
                        Assert.Equal(4, Convert.ToInt32(db.Context.GetDataTable("SELECT Status FROM XConfigSaleZonesAreaObjects WHERE Id = 201").Rows[0][0]));
                        view.Destroy();
                    }
                    finally
                    {
                        Directory.SetCurrentDirectory(previous);
                        Directory.Delete(terminal, true);
                    }
                });
        }

        /// <summary>
        /// A closed card whose number is in no series, on SQLite and on MariaDB: the consultation terminal shows it
        /// as closed and removes the paid card.
        /// </summary>
        [Fact]
        public void ClosedCardOfNoSeriesIsShownAndRemoved()
        {
            string previous = Directory.GetCurrentDirectory();
            using (var db = new SalesDatabase())
                db.CheckAlsoOnMariaDb(name =>
                {
                    string terminal = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zennovex-" + Guid.NewGuid().ToString("N"))).FullName;
                    try
                    {
                        IniFile.Save();
                        Directory.SetCurrentDirectory(terminal);
                        db.Context.ExecuteCommand("INSERT INTO XConfigSaleZonesAreaObjects (Id, SaleZoneAreaId, Description, Status, Total) VALUES (302, 1, '302', 2, 0)");
                        CardVerificatorDG view = ConsultationTerminal(name == "SQLite" ? Enums.DatabaseType.SQLITE : Enums.DatabaseType.MYSQL);
                        Type(view, "302");
                        Assert.Contains(Functions.Lang.Translate(14478), Texts(view));
                        Assert.Equal(0, db.Context.GetDataTable("SELECT Id FROM XConfigSaleZonesAreaObjects WHERE Id = 302").Rows.Count);
                        view.Destroy();
                    }
                    finally
                    {
                        Directory.SetCurrentDirectory(previous);
                        Directory.Delete(terminal, true);
                    }
                });
        }

        /// <summary>
        /// The card series as the terminal reads them at its start, on SQLite and on MariaDB: one with "initialised
        /// cards only" and "open tables once" off and one with both on are read back as stored.
        /// </summary>
        [Fact]
        public void SeriesAreReadWithTheirInitializedCardsOnlyAndOpenTablesOnce()
        {
            using (var db = new SalesDatabase())
                db.CheckAlsoOnMariaDb(name =>
                {
                    var series = new SeriesDiscountProvider(db.Context);
                    series.Save(new SeriesDiscountBE { Id = 1, Name = "Off", Observation = "", StartSerie = 100, EndSerie = 199, Active = true }, true);
                    series.Save(new SeriesDiscountBE { Id = 2, Name = "On", Observation = "", StartSerie = 200, EndSerie = 299, Active = true, InitializedCardsOnly = true, OpenTablesOnce = true }, true);
                    IniFile.Save();
                    Database database = name == "SQLite" ? new SQLite(IniFile.DbName) : (Database)new MySQL(IniFile.DbServer, IniFile.DbPort, IniFile.DbUser, IniFile.DbPassword, IniFile.DbName);
                    Assert.Equal(new[] { "100 False False", "200 True True" }, new SeriesDiscountController(database).RetrieveSeriesDiscount(null)
                        .Select(serie => $"{serie.StartSerie} {serie.InitializedCardsOnly} {serie.OpenTablesOnce}"));
                });
        }

        /// <summary>
        /// A customer's minimum consumption movement, on SQLite and on MariaDB: its name and description are stored
        /// as typed, a quote and a backslash included.
        /// </summary>
        [Fact]
        public void MinimumConsumptionMovementKeepsTheNameAndDescriptionAsTyped()
        {
            using (var db = new SalesDatabase())
                db.CheckAlsoOnMariaDb(name =>
                {
                    IniFile.Save();
                    Database database = name == "SQLite" ? new SQLite(IniFile.DbName) : (Database)new MySQL(IniFile.DbServer, IniFile.DbPort, IniFile.DbUser, IniFile.DbPassword, IniFile.DbName);
                    var movements = new CheckingAccountCustomersController(database);
                    Assert.Equal(1, movements.InsertMinimumConsumption(new CheckingAccountCustomersBE { CustomerKeyId = "C1", CustomerName = "Bar D'Ouro", Description = @"Mesa 5\6", Type = "D", InternalNumber = 7, RegisterDate = DateTime.Today, ExpirationDate = DateTime.Today }));
                    Assert.Equal(new object[] { "Bar D'Ouro", @"Mesa 5\6" }, db.Context.GetDataTable("SELECT CustomerName, Description FROM CheckingAccountCustomers WHERE InternalNumber = 7").Rows[0].ItemArray);
                });
        }

        /// <summary>
        /// The consultation terminal on the current database (its settings in config.xml of the current folder), as its
        /// start opens it behind the licence check, with the card series loaded as at the POS's start.
        /// </summary>
        private static CardVerificatorDG ConsultationTerminal(Enums.DatabaseType type)
        {
            GlobalVars.LoadListSeriesDiscounts();
            XMLStringSerializer.XmlSerializeToString(new PreferencesBE
            {
                DatabaseType = type, DatabaseURI = IniFile.DbName, MysqlHost = IniFile.DbServer, MysqlPort = IniFile.DbPort, MysqlUsername = IniFile.DbUser,
                MysqlPassword = IniFile.DbPassword, MysqlDatabaseName = IniFile.DbName, TerminalType = Enums.TerminalType.CARD_CONSULTATION
            }, "config.xml");
            Application.Init();
            ScaleUtil.scaleInit(1024, 768);
            return new CardVerificator_Controller().RetrieveNewView();
        }

        /// <summary>The card reader: the number's keys, then Enter, on the terminal's window.</summary>
        private static void Type(Window window, string card)
        {
            foreach (char digit in card)
                gtk_test_widget_send_key(window.Handle, digit, 0);
            gtk_test_widget_send_key(window.Handle, (uint)Gdk.Key.Return, 0);
            RunEvents();
        }

        /// <summary>The button let go on the widget, as at the end of a click or touch.</summary>
        private static void Click(Widget widget)
        {
            widget.ProcessEvent(Gdk.EventHelper.New(Gdk.EventType.ButtonRelease));
            RunEvents();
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

        private static List<string> Texts(Widget widget)
        {
            return Widgets(widget).OfType<Label>().Select(label => label.Text).ToList();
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
