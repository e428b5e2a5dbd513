using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using DalnoTo;
using Enterprise.Tests.Core;
using Gtk;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using SytaRix;
using Xunit;
using MainController = SytaRix.MainController;

namespace Enterprise.Tests.SytaRix
{
    [Collection(CoreSettingsCollection.Name)]
    public class TablesBoardTests
    {
        /// <summary>
        /// The kitchen board started as Main starts it, on a POS database of its own with two open tables (5: A and B, 7: A):
        /// each table's board lists its items, none prepared. Table 5 chosen and its detail shown,
        /// the kitchen marks A prepared; then it closes the table: all its items are prepared, the
        /// table is finished, and its two lines are written as kitchen requests for the POS.
        /// </summary>
        [Fact]
        public void BoardShowsTablesMarksPreparedAndClosesTable()
        {
            RunBoard(new[] { (Table: 5, Key: "A"), (Table: 5, Key: "B"), (Table: 7, Key: "A") }, UseBoard);
        }

        /// <summary>
        /// Thirteen open tables fill five rows of boards; the first is closed, and stays on the board
        /// map as a finished table while its lines are still open at the POS. Every other table keeps
        /// a board on the grid.
        /// </summary>
        [Fact]
        public void BoardKeepsEveryOpenTableAfterOneIsClosed()
        {
            RunBoard(Enumerable.Range(1, 13).Select(table => (table, "A")), db =>
            {
                MainController controller = MainController.Singleton;
                var window = controller.View;
                int first = controller.Database.DocumentsBodysModel.Map.Keys.First();
                Press(((Fixed)Boards(window).Single(grid => grid.DocumentList.Any(line => line.SaleZoneAreaObjectId == first)).Parent).Children.OfType<EventBox>().Last());
                Press(Widgets(window).OfType<EventBox>().Single(box => box.Child is Image image && image.WidthRequest == 30));
                Widgets(window).OfType<Button>().Single(button => button.Label == global::SytaRix.Functions.Lang.Translate(20124)).Click();
                Assert.True(controller.Database.DocumentsBodysModel.Map[first].IsFinished);

                Assert.Equal(Enumerable.Range(1, 13).Where(table => table != first),
                    Boards(window).SelectMany(grid => grid.DocumentList.Select(line => line.SaleZoneAreaObjectId)).Distinct().OrderBy(table => table));
                window.timer.Dispose();
                controller.ExitApplication();
                window.Destroy();
            });
        }

        /// <summary>
        /// The board started as Main starts it, on a POS database of its own holding the given open
        /// lines (table, item); use runs once its window is up.
        /// </summary>
        private static void RunBoard(IEnumerable<(int Table, string Key)> open, System.Action<SalesDatabase> use)
        {
            // A process starts one board: its controller (read from the working folder's config.xml)
            // is made anew for this one and dropped after it.
            FieldInfo controller = typeof(MainController).GetField("singleton", BindingFlags.NonPublic | BindingFlags.Static);
            controller.SetValue(null, null);
            string previous = Directory.GetCurrentDirectory();
            string board = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sytarix-" + Guid.NewGuid().ToString("N"))).FullName;
            using (var db = new SalesDatabase())
            {
                DocumentCurrencyBE currency = GlobalVars.GlobalActualCurrency;
                List<PaymentTypeBE> paymentTypes = GlobalVars.GlobalListPaymentType;
                try
                {
                    var lines = new SalesDocumentProvider(db.Context);
                    foreach (var line in open)
                        lines.DocumentBodyInsert(new DocumentBodyBE { SaleZoneAreaObjectId = line.Table, ItemKeyId = line.Key, ItemDescription = "Item " + line.Key, Quantity = 1, TaxId = 1, Terminal = 1 }, "TmpDocumentsTables");
                    Directory.SetCurrentDirectory(board);
                    XmlSerializable.SerializeToXML(Constants.ConfigurationFileUri, new ConfigurationModel { DatabaseURI = IniFile.DbName, NotifyXD = true });

                    // The board starts as its own process (Main): no connection open, the core's lists not loaded yet;
                    // the steps below run once its window is up.
                    db.Context.Close();
                    GlobalVars.GlobalActualCurrency = null;
                    GlobalVars.GlobalListPaymentType = null;
                    ExceptionDispatchInfo failure = null;
                    uint steps = GLib.Idle.Add(() =>
                    {
                        try
                        {
                            use(db);
                        }
                        catch (Exception e)
                        {
                            failure = ExceptionDispatchInfo.Capture(e);
                            Application.Quit();
                        }
                        return false;
                    });
                    try
                    {
                        MainClass.Main(new string[0]);
                    }
                    catch
                    {
                        GLib.Source.Remove(steps);
                        throw;
                    }
                    failure?.Throw();
                }
                finally
                {
                    GlobalVars.GlobalActualCurrency = currency;
                    GlobalVars.GlobalListPaymentType = paymentTypes;
                    Directory.SetCurrentDirectory(previous);
                    Directory.Delete(board, true);
                    controller.SetValue(null, null);
                }
            }
        }

        /// <summary>The boards on the grid (and the list of the chosen table's items).</summary>
        private static List<DataGridList<DocumentBodyBE>> Boards(Widget window)
        {
            return Widgets(window).OfType<DataGridList<DocumentBodyBE>>().ToList();
        }

        private static void UseBoard(SalesDatabase db)
        {
            MainController controller = MainController.Singleton;
            var window = controller.View;
            var grids = Boards(window);
            DataGridList<DocumentBodyBE> table5 = grids.Single(grid => grid.DocumentList.Any(line => line.SaleZoneAreaObjectId == 5));
            Assert.Equal(new[] { "Item A", "Item B" }, table5.DocumentList.Select(line => line.ItemDescription));
            Assert.Contains(grids, grid => grid.DocumentList.Select(line => line.SaleZoneAreaObjectId).SequenceEqual(new[] { 7 }));
            Assert.DoesNotContain(controller.Database.DocumentsBodysModel.Map.Values.SelectMany(table => table.Items), line => line.IsPrepared);

            Press(((Fixed)table5.Parent).Children.OfType<EventBox>().Last());
            Press(Widgets(window).OfType<EventBox>().Single(box => box.Child is Image image && image.WidthRequest == 30));
            VBox detail = Widgets(window).OfType<VBox>().Single(box => box.Children.Length == 50);
            Press(detail.Children[0]);
            Assert.Equal(new[] { true, false }, controller.Database.DocumentsBodysModel.Map[5].Items.Select(line => line.IsPrepared));

            Widgets(window).OfType<Button>().Single(button => button.Label == global::SytaRix.Functions.Lang.Translate(20124)).Click();
            DocumentsBodysModelSQL.TableInformation closed = controller.Database.DocumentsBodysModel.Map[5];
            Assert.True(closed.IsFinished);
            Assert.All(closed.Items, line => Assert.True(line.IsPrepared));
            Assert.Equal(new[] { "A", "B" }, db.Context.GetDataTable("SELECT ItemKeyId FROM KitchenRequests WHERE XconfigSaleZoneAreaObjectId = 5 ORDER BY ItemKeyId").Rows.Cast<System.Data.DataRow>().Select(row => row[0].ToString()));
            window.timer.Dispose();
            controller.ExitApplication();
            window.Destroy();
        }

        /// <summary>A finger on the widget (the button pressed on its window).</summary>
        private static void Press(Widget widget)
        {
            Gdk.Event press = Gdk.EventHelper.New(Gdk.EventType.ButtonPress);
            Marshal.WriteIntPtr(press.Handle, IntPtr.Size, widget.GdkWindow.Handle); // GdkEventAny.window
            widget.ProcessEvent(press);
            while (Application.EventsPending())
                Application.RunIteration();
        }

        private static List<Widget> Widgets(Widget widget)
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
