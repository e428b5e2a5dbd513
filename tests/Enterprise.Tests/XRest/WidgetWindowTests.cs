using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using Gtk;
using RalnoRa.Utils;
using XRest;
using XRest.UI_Forms.TorleDor;
using XRest.ViewModel;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The POS's bindable windows (XDWindowBuilder over XDBindableWindow), with TorleDorPaymentsView,
    /// the card payments query dialog: the builder lays out the card entry, the two dates, the grid
    /// of payments and the Exit / Query / Clear buttons, and binds them to the view model by name.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class WidgetWindowTests
    {
        /// <summary>
        /// The dialog opens with the view model's card (1) in its integer entry and the six payment
        /// columns in its grid. A card set on the view model reaches the entry, a card typed in the
        /// entry reaches the view model, and the Clear button runs ResetCommand, which puts card 1
        /// back on both sides.
        /// </summary>
        [Fact]
        public void BuilderWindowBindsEntryGridAndCommandsToItsViewModel()
        {
            if (Localization.Language == null)
                Localization.Language = new Languages("EN");
            Application.Init();
            string previousImages = Constant.PathImage;
            string images = Path.Combine(Path.GetTempPath(), "xrest-images-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            try
            {
                Constant.PathImage = images;
                // The skin's button images (the program's images/skins/Base folder), blank here.
                WriteBlankImages(Constant.PathImageControls, "edit", "airmenu", "ok", "find", "keyboard", "cancel", "wt_question",
                    "white_remove", "white_add", "save", "print", "new", "exit", "delete", "configbutton", "calendar");
                WriteBlankImages(Constant.PathImageCommonControls, "calculator", "button_ok");
                WriteBlankImages(Constant.PathImageTables, "arrow_up", "arrow_down");
                OpenPaymentsQuery();
            }
            finally
            {
                Constant.PathImage = previousImages;
                if (Directory.Exists(images))
                    Directory.Delete(images, true);
            }
        }

        /// <summary>
        /// The active window the POS's dialogs open over: the last window activated that is still
        /// shown. A window hidden on top gives the place back to the one under it; the tables dialog
        /// is never stacked; a destroyed window on top leaves the stack.
        /// </summary>
        [Fact]
        public void ActiveWindowIsTheLastShownOfTheStack()
        {
            Application.Init();
            WidgetUtil.SetUIThread(System.Threading.Thread.CurrentThread);
            var first = new Window("first");
            var second = new Window("second");
            var tables = new Window("tables") { Name = "TablesDGDialog" };
            try
            {
                first.Show();
                second.Show();
                tables.Show();
                WidgetUtil.SetActiveWindow(first);
                WidgetUtil.SetActiveWindow(second);
                WidgetUtil.SetActiveWindow(second);
                WidgetUtil.SetActiveWindow(tables);
                Assert.Same(second, WidgetUtil.GetActiveWindow());

                second.Hide();
                Assert.Same(first, WidgetUtil.GetActiveWindow());

                // Below them, the main window (none here).
                WidgetUtil.PopWindowStack(first);
                Window below = WidgetUtil.GetActiveWindow();
                Assert.NotSame(first, below);
                Assert.NotSame(second, below);
                Assert.NotSame(tables, below);
            }
            finally
            {
                first.Destroy();
                second.Destroy();
                tables.Destroy();
            }
        }

        /// <summary>
        /// The first run's database dialog, as Main opens it after the language dialog (English chosen), with the
        /// program's own cfg/ (languages.json and the xd.lng that ships) and images: its keyboard, test, cancel and
        /// OK buttons show their captions and lie inside the dialog's width.
        /// </summary>
        [Fact]
        public void FirstRunDatabaseDialogShowsItsButtonsInItsWidth()
        {
            string program = SalesDatabase.PartFolder("036_XRest");
            string[] paths = { Constant.PathConfig, Constant.PathImage, IniFile.Lang };
            Languages language = Localization.Language;
            SkinBE skin = SkinUtilsUI.LoadedSkin;
            Application.Init();
            WidgetUtil.SetUIThread(System.Threading.Thread.CurrentThread);
            InitializeDatabaseConfiguration dialog = null;
            try
            {
                Constant.PathConfig = Path.Combine(program, "cfg") + Path.DirectorySeparatorChar;
                Constant.PathImage = Path.Combine(program, "images") + Path.DirectorySeparatorChar;
                LanguageSetup.LoadPackage();
                SkinBO.GetInstance().LoadSkin();
                SkinUtilsUI.LoadedSkin = SkinBO.GetInstance().SkinBE;
                IniFile.Lang = "EN";
                Localization.Language = new Languages(IniFile.Lang);
                dialog = new InitializeDatabaseConfiguration(true);
                Flush();
                List<XDctrButtonWT> buttons = Widgets(dialog).OfType<XDctrButtonWT>().ToList();
                Assert.Equal(4, buttons.Count);
                foreach (XDctrButtonWT button in buttons)
                {
                    button.TranslateCoordinates(dialog, 0, 0, out int x, out int y);
                    Assert.True(Widgets(button).OfType<Label>().Any(l => l.LabelProp.Trim() != "") && x + button.Allocation.Width <= dialog.Allocation.Width, button.ButtonType + " " + button.Text + " ends at " + (x + button.Allocation.Width));
                }
            }
            finally
            {
                dialog?.Destroy();
                Constant.PathConfig = paths[0];
                Constant.PathImage = paths[1];
                IniFile.Lang = paths[2];
                Localization.Language = language;
                LanguageSetup.CurrentPackage = null;
                SkinUtilsUI.LoadedSkin = SkinBO.GetInstance().SkinBE = skin;
            }
        }

        private static void WriteBlankImages(string folder, params string[] names)
        {
            Directory.CreateDirectory(folder);
            using (var blank = new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, 4, 4))
            {
                blank.Fill(0);
                foreach (string name in names)
                    blank.Save(Path.Combine(folder, name + ".png"), "png");
            }
        }

        private static void OpenPaymentsQuery()
        {
            // The POS loads its skin (skin.cfg) when it starts; the window takes the default one.
            if (SkinUtilsUI.LoadedSkin == null)
                SkinUtilsUI.LoadedSkin = SkinBO.GetInstance().SkinBE = new SkinBE();
            // As the POS's start does, the Gtk thread is made known, so the bindings update the
            // widgets at once on it.
            WidgetUtil.SetUIThread(System.Threading.Thread.CurrentThread);
            var viewModel = new TorleDorPaymentsViewModel();

            string openedWith = null, afterModelChange = null, afterReset = null;
            int modelAfterTyping = 0, modelAfterReset = 0;
            string[] columns = null;
            string[] buttons = null;
            Exception failure = null;

            // The builder's Dialog() runs the dialog modally, so it is looked at from the main loop.
            GLib.Timeout.Add(100, () =>
            {
                TorleDorPaymentsView view = Window.ListToplevels().OfType<TorleDorPaymentsView>().SingleOrDefault();
                if (view == null || !view.Visible)
                    return true;
                try
                {
                    EntryXD<int> card = Widgets(view).OfType<EntryXD<int>>().Single();
                    openedWith = card.Text;

                    viewModel.CardId = 42;
                    viewModel.RaisePropertyChanged("CardId");
                    Flush();
                    afterModelChange = card.Text;

                    card.Text = "7";
                    Flush();
                    modelAfterTyping = viewModel.CardId;

                    columns = Widgets(view).OfType<XDctrGridView>().Single().Columns.Select(column => column.Field).ToArray();
                    List<XDctrButtonWT> all = Widgets(view).OfType<XDctrButtonWT>().ToList();
                    buttons = all.Select(button => button.ButtonType.ToString()).ToArray();
                    all.Single(button => button.ButtonType == ButtonType.ClearForm).Click();
                    Flush();
                    modelAfterReset = viewModel.CardId;
                    afterReset = card.Text;
                }
                catch (Exception e)
                {
                    failure = e;
                }
                view.Respond(ResponseType.Close);
                return false;
            });

            TorleDorPaymentsView shown = new TorleDorPaymentsView(viewModel);
            shown.Destroy();

            Assert.Null(failure);
            Assert.Equal("1", openedWith);
            Assert.Equal("42", afterModelChange);
            Assert.Equal(7, modelAfterTyping);
            Assert.Equal(1, modelAfterReset);
            Assert.Equal("1", afterReset);
            Assert.Equal(new[] { "UpdateDate", "CardId", "PaymentStatus", "Value", "PaymentMethod", "TorleDorTransactionId" }, columns);
            Assert.Contains(ButtonType.Query.ToString(), buttons);
        }

        /// <summary>
        /// The delivery orders grid (DeliveryUI's XDctrGridView of DeliveryStatusBE) with multiple selection on, as the
        /// delivery settings' AllowMultiSelection make it, and a sum chosen for its value column: the totals the grid
        /// gives for its export add up the orders' values (12.50 and 7.50 to 20.00).
        /// </summary>
        [Fact]
        public void MultiSelectionGridSumsTheColumnTheSumIsChosenFor()
        {
            Application.Init();
            // The shipped images (the selection column's check boxes).
            string images = Constant.PathImage, style = Constant.PathStyle;
            Constant.PathImage = Path.Combine(SalesDatabase.PartFolder("036_XRest"), "images") + Path.DirectorySeparatorChar;
            Constant.PathStyle = Path.Combine(SalesDatabase.PartFolder("036_XRest"), "images", "common", "style") + Path.DirectorySeparatorChar;
            // The POS's settings and texts, as it starts.
            var db = new SalesDatabase();
            try
            {
                // Run once the settings are there (the grid's columns read the texts as they load).
                new System.Action(() =>
                {
                    var columns = new List<XDctrGridViewColumn.Settings>
                    {
                        new XDctrGridViewColumn.Settings("TotalValue") { Caption = "Value", Format = "0.00", Summaries = XDctrGridViewColumn.Summary.sum },
                        new XDctrGridViewColumn.Settings("DocOrderNumber") { Caption = "Order" }
                    };
                    var orders = new List<RalnoRa.Entities.DeliveryStatusBE>
                    {
                        new RalnoRa.Entities.DeliveryStatusBE { DocOrderNumber = 1, TotalValue = 12.5m },
                        new RalnoRa.Entities.DeliveryStatusBE { DocOrderNumber = 2, TotalValue = 7.5m }
                    };
                    var grid = new XDctrGridView<RalnoRa.Entities.DeliveryStatusBE>(orders, null, columns, false, true);
                    var totals = grid.GetSummariesFromColumns(columns);
                    Assert.True(totals != null && totals.ContainsKey("Value"), "no totals");
                    Assert.Equal(20m.ToString("0.00"), totals["Value"][XDctrGridViewColumn.SummaryLabels[XDctrGridViewColumn.Summary.sum]]);
                })();
            }
            finally
            {
                db.Dispose();
                Constant.PathImage = images;
                Constant.PathStyle = style;
            }
        }

        private static void Flush()
        {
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
