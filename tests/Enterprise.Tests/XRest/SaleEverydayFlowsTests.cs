using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using Xunit;
using PosWindow = global::XRest.MainWindow;
using SplitWindow = global::XRest.DivAccount.DivAccountUI;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The sale panel's everyday functions pressed as buttons (ItemsSelectionWT.ButtonClicked) on table 1 with items A
    /// (10.00) and B (5.00): a line's quantity and price typed on the keypad, the bill split in two (equally, by quantity
    /// paid in cash, by quantity on the customer's account) and an invoice printed again; the buttons of the screens it opens.
    /// </summary>
    public partial class PosSaleJobTests
    {
        [Fact]
        public void LineQuantityAndPriceAreTypedOnTheKeypad()
        {
            PosWindow main = TableWithTwoItems();
            string typed = null;
            _answer = w => w is KeyboardDG keypad ? () => Type(keypad, typed) : (System.Action)null;
            ItemsSelectionWT sale = main.itemsSelectionWT;

            typed = "3";
            sale.dataGridListView.SelectedRow = 0;
            Press(main, "TROCA_QNT");
            Assert.Equal(3m, sale.documentController.GetList().Single(b => b.ItemKeyId == "A").Quantity);

            typed = "2";
            sale.dataGridListView.SelectedRow = sale.documentController.GetList().FindIndex(b => b.ItemKeyId == "B");
            Press(main, "TROCA_PRECO");
            Assert.Equal(2m, sale.documentController.GetList().Single(b => b.ItemKeyId == "B").RetailPrice);
        }

        /// <summary>B's price typed 2 on the keypad (TROCA_PRECO): table 1 is stored occupied with its total of 12.00.</summary>
        [Fact]
        public void LinePriceChangedLeavesTheTableOccupiedWithItsTotal()
        {
            PosWindow main = TableWithTwoItems();
            _answer = w => w is KeyboardDG keypad ? () => Type(keypad, "2") : (System.Action)null;
            ItemsSelectionWT sale = main.itemsSelectionWT;
            sale.dataGridListView.SelectedRow = sale.documentController.GetList().FindIndex(b => b.ItemKeyId == "B");
            Press(main, "TROCA_PRECO");

            System.Data.DataRow table = _db.Context.GetDataTable("SELECT Status, Total FROM XConfigSaleZonesAreaObjects WHERE Id = 1;").Rows[0];
            Assert.Equal(((int)BoardStatus.WithSales, 12m), (Convert.ToInt32(table["Status"]), Convert.ToDecimal(table["Total"])));
        }

        /// <summary>DIVCONTA in two equal parts, each paid in cash with 10.00 on the change dialog: two invoice-receipts of 7.50.</summary>
        [Fact]
        public void BillSplitEquallyIsPaid()
        {
            PosWindow main = TableWithTwoItems();
            _answer = Split;
            Press(main, "DIVCONTA");
            Pay(Window.ListToplevels().OfType<SplitWindow>().Single(w => w.Visible));

            Assert.Equal(new[] { 7.5m, 7.5m }, Column("SELECT Total FROM DocumentsHeaders ORDER BY Number;"));
            Assert.Equal(0L, Convert.ToInt64(_db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM TmpDocumentsTables;")));
        }

        /// <summary>
        /// DIVCONTA_N by quantity in two parts paid in cash: 10.00 typed on each part's change dialog gives two invoice-receipts of
        /// 7.50 paid in cash with 2.50 change, printed, and the table emptied.
        /// </summary>
        [Fact]
        public void BillSplitByQuantityIsPaidInCash()
        {
            string port = ReceiptPrinter();
            PosWindow main = TableWithTwoItems();
            _answer = Split;
            Press(main, "DIVCONTA_N");
            Pay(Window.ListToplevels().OfType<SplitWindow>().Single(w => w.Visible));

            Assert.Equal(new[] { 1m, 1m }, Column("SELECT PaymentType FROM DocumentsHeaders ORDER BY Number;"));
            Assert.Equal(new[] { 10m, -2.5m, 10m, -2.5m }, Column("SELECT Total FROM InvoicePaymentDetails ORDER BY InvoiceNumber, Id;"));
            Assert.Equal(0L, Convert.ToInt64(_db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM TmpDocumentsTables;")));
            Printed(port, "FR 1/2", 1);
        }

        /// <summary>
        /// On a new database's invoices (FT, sold from warehouse 1), DIVCONTA_N by quantity in two parts on customer C1's
        /// account at 30 days: each invoice of 7.50 goes to the account as a sale on account does (C, the balance 15.00) and
        /// prints with its payment mode.
        /// </summary>
        [Fact]
        public void BillSplitByQuantityOnAccountGoesToTheCustomersAccount()
        {
            string port = ReceiptPrinter();
            _db.Context.ExecuteCommand("UPDATE XConfigTerminals SET DefaultDocumentTypeId = 1;");
            new RalnoRa.Data.PaymentModeProvider().Save(new PaymentModeBE { Id = 2, PaymentKey = 30, Description = "30 dias", IncrementDays = 30 }, true);
            GlobalVars.GlobalListPaymentMode = new RalnoRa.Data.PaymentModeProvider().GetAll();
            PosWindow main = TableWithTwoItems();
            _answer = Split;
            Press(main, "DIVCONTA_N");
            Pay(Window.ListToplevels().OfType<SplitWindow>().Single(w => w.Visible), "C1");

            Assert.Equal(new[] { "C", "C" }, _db.Context.GetDataTable("SELECT Type FROM CheckingAccountCustomers ORDER BY DocNumber;").Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
            // Each part closed today, and its account entry registered on that day.
            Assert.Equal(new[] { DateTime.Today, DateTime.Today, DateTime.Today, DateTime.Today }, _db.Context.GetDataTable("SELECT h.CloseDate, c.RegisterDate FROM DocumentsHeaders h JOIN CheckingAccountCustomers c ON c.DocNumber = h.Number AND c.SerieId = h.SerieId;")
                .Rows.Cast<System.Data.DataRow>().SelectMany(r => new[] { Convert.ToDateTime(r[0]).Date, Convert.ToDateTime(r[1]).Date }));
            Assert.Equal(15m, new RalnoRa.Data.CheckingAccountCustomerProvider().GetCustomerBalance("C1"));
            Assert.Equal(0L, Convert.ToInt64(_db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM TmpDocumentsTables;")));
            Printed(port, "MODE 30 dias", 2);
        }

        /// <summary>SEGVIA prints the last invoice-receipt again on the invoice printer and counts the copy.</summary>
        [Fact]
        public void InvoiceIsPrintedAgain()
        {
            string port = ReceiptPrinter();
            PosWindow main = TableWithTwoItems();
            _amounts = new[] { "20" };
            main.itemsSelectionWT.MULTIPAYMENT();
            Printed(port, "MODE Pronto pagamento", 1);
            long copies = Copies(1);
            Press(main, "SEGVIA");
            Widgets(Window.ListToplevels().OfType<SecondInvoicePrintDG>().Single(w => w.Visible)).OfType<XDctrButtonWT>().Single(b => b.ButtonType == ButtonType.Print).Click();

            Printed(port, "MODE Pronto pagamento", 2);
            Assert.Equal(copies + 1, Copies(copies + 1));
        }

        /// <summary>The invoice's printed copies once they reach the count given (the printer saves it just after printing), or after 10 s.</summary>
        private long Copies(long atLeast)
        {
            long copies = 0;
            for (int wait = 0; wait < 100 && (copies = Convert.ToInt64(_db.Context.ExecuteScalarCommand("SELECT NumberCopies FROM DocumentsHeaders;"))) < atLeast; wait++, System.Threading.Thread.Sleep(100))
                while (Application.EventsPending())
                    Application.RunIteration();
            return copies;
        }

        /// <summary>The terminal's invoice printer (its port a file), printing the document, its payment mode and total.</summary>
        private string ReceiptPrinter()
        {
            _db.Context.ExecuteCommand("UPDATE XConfig SET BusinessDataGlobal = 'Casa Ralnora';");
            GlobalVars.BusinessDataGlobal = "";
            return FilePrinter(_folder, "FCONTA_N", PrinterUtils.GetPrinterCode(1, "FCONTA_N"), "[$BUSINESS_DATA_GLOBAL]\n[$FISCAL_DATA]\n[$DOCUMENTID]\n[$COPYINFO]\nMODE [$PAYMENTMODE]\nTOTAL [$TOTAL]\n");
        }

        /// <summary>
        /// The split's dialogs answered: by quantity, in two parts, a part paid in cash with 10.00 on the change dialog (given
        /// up if the dialog refuses it), a part on the account at the second payment mode.
        /// </summary>
        private System.Action Split(Window window)
        {
            if (window is DivAccountOptionsUI options)
                return () => Widgets(options).OfType<XDctrButtonWT>().Single(b => b.Text == Localization.Language.Translate(10302)).Click();
            if (window is PaymentModeDG mode)
                return () =>
                {
                    Widgets(mode).OfType<ComboBoxXD>().Single().Active = 1;
                    Widgets(mode).OfType<XDctrButtonWT>().Single(b => b.ButtonType == ButtonType.Confirm).Click();
                };
            if (window.GetType() == typeof(Dialog) && window.Title == Localization.Language.Translate(5061))
                return () =>
                {
                    foreach (char digit in "10")
                        Widgets(window).OfType<KeyBoardButton>().First(b => b.Caracter == digit.ToString()).Click();
                    Widgets(window).OfType<XDctrButtonWT>().Single(b => b.ButtonType == ButtonType.Right).Click();
                    // An amount the dialog refuses leaves it open: it is closed, the payment given up.
                    if (window.Visible)
                        window.Destroy();
                };
            if (window.GetType() != typeof(Dialog) && Widgets(window).OfType<KeyBoardButton>().Any(b => b.Caracter == "Enter"))
                return () => Type(window, "2");
            return null;
        }

        /// <summary>The split's parts paid to cashier 1, in cash or on the account of the customer typed in each part.</summary>
        private static void Pay(SplitWindow split, string customer = null)
        {
            List<Widget> widgets = Widgets(split);
            if (customer != null)
            {
                var paymentTypes = (List<PaymentTypeBE>)typeof(SplitWindow).GetField("paymentTypes", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(split);
                foreach (ComboBox payment in widgets.OfType<ComboBox>().Where(c => c.Name.StartsWith("combo")))
                    payment.Active = paymentTypes.FindIndex(p => p.SendToCheckingAccount);
                foreach (Entry key in widgets.OfType<Entry>().Where(e => e.Name.StartsWith("entryKeyId")))
                    key.Text = customer;
            }
            widgets.OfType<ComboBoxXD>().Single().Active = 1;
            widgets.OfType<XDctrButtonWT>().Single(b => b.ButtonType == ButtonType.Cash).Click();
        }

        /// <summary>What the printer whose port is this file printed, once it holds the text the times given (it prints off the main loop).</summary>
        private static string Printed(string port, string text, int times)
        {
            string printed = Printed(port);
            for (int wait = 0; wait < 100 && printed.Split(new[] { text }, StringSplitOptions.None).Length - 1 < times; wait++, System.Threading.Thread.Sleep(100))
            {
                while (Application.EventsPending())
                    Application.RunIteration();
                printed = Printed(port);
            }
            Assert.Equal(times, printed.Split(new[] { text }, StringSplitOptions.None).Length - 1);
            return printed;
        }

        /// <summary>The digits typed on a keypad (KeyboardDG, the numeric keyboard), then Enter.</summary>
        private static void Type(Window keypad, string digits)
        {
            List<Widget> widgets = Widgets(keypad);
            foreach (char digit in digits)
                widgets.OfType<KeyBoardButton>().First(b => b.Caracter == digit.ToString()).Click();
            widgets.OfType<KeyBoardButton>().First(b => b.Caracter == "Enter").Click();
        }

        /// <summary>
        /// The buttons of the screens the sale panel opens show what they are: a question's Yes and No, the
        /// delivery screen's (its client tab's, its back and edit buttons), TOTDIA's grid columns, the cancel screen's OK,
        /// the customers screen's image buttons and the adds of its pages, the payment window's tiles; the item form's on
        /// every tab. None is left an empty box or squeezed, and a Yes/No/Cancel question's three read apart.
        /// With the captions that ship (036's cfg/xd.lng), the item form's footer, the barcode masks screen, the price table form,
        /// the function passwords, the customers' task window, the user groups screen and its edit window and RESTORE's path
        /// chooser leave each of their buttons and entries a click; so does the item form's Labels window.
        /// </summary>
        [Fact]
        public void SalePanelScreensDrawTheirButtons()
        {
            UseShippedCaptions();
            PosWindow main = TableWithTwoItems();
            foreach (string function in new[] { "DELIVERY_NOVO", "TOTDIA", "ANULADOC" })
                Press(main, function);
            List<Window> open = Window.ListToplevels().Where(w => w.Visible && w.TransientFor == main).ToList();
            var screens = new List<Widget> { new CustomerUI(main), open.OfType<TotalInvoicesDG>().Single(), open.OfType<CancelDocumentsUI>().Single(),
                open.OfType<DeliveryUI>().Single(), new ItemUI(main) };
            screens.Last().ShowAll();
            // The customers screen's task window and the user groups' edit window, as their buttons open them.
            Widgets(screens[0]).OfType<NotebookXD>().SelectMany(n => n.Tabs).SelectMany(t => Widgets(t.TabContent)).OfType<XDctrButtonWT>()
                .Single(b => b.Text == Localization.Language.Translate(14083)).Click();
            var groups = new UserGroupUI(main);
            groups.ShowAll();
            Widgets(groups).OfType<XDctrButtonWT>().Single(b => b.ButtonType == ButtonType.Edit).Click();
            Widgets(screens.Last()).OfType<XDctrButtonWT>().Single(b => b.Text == Localization.Language.Translate(40533)).Click();
            MessageDG.ShowQuestionYesNo(main, "", "?");
            string[] answers = null;
            _answer = w => w.GetType() == typeof(Dialog) ? () =>
            {
                answers = Widgets(w).OfType<XDctrButtonWT>().Select(b => b.Text.Trim()).ToArray();
                Widgets(w).OfType<XDctrButtonWT>().Last().Click();
            } : (System.Action)null;
            MessageDG.ShowQuestionYesNoCancel(main, "", "?");
            _answer = null;
            _amounts = new[] { "20" };
            main.itemsSelectionWT.MULTIPAYMENT();
            var shown = new List<Window> { new XConfigFunctionPasswordDG(main), new RestorePathChooserDG("", main), new ItemPriceTableConfigUI(main, null) };
            shown.ForEach(w => w.ShowAll());
            var forms = new List<Window> { (Window)screens.Last(), new BarcodeMaskConfigUI(main), groups }.Concat(shown)
                .Concat(Window.ListToplevels().Where(w => w.Visible && (w.TransientFor == screens[0] || w is UserGroupEditUI || w is ItemBarcodePrintUI))).ToList();
            while (Application.EventsPending())
                Application.RunIteration();
            List<string> unreadable = screens.SelectMany(Unreadable).Concat(_unreadable).Concat(forms.SelectMany(Unreachable)).ToList();
            // Closed before its groups screen, as its modal keeps it: its close refreshes that screen.
            forms.OfType<UserGroupEditUI>().Single().Destroy();
            Assert.True(unreadable.Count == 0, string.Join("\n", unreadable));
            Assert.Equal(3, answers.Distinct().Count());
        }

        /// <summary>
        /// The buttons of the screen (on every page of its notebooks, each opened) that show nothing: an XDctrButtonWT with neither a
        /// caption nor an image in it, a payment tile whose image leaves its texts no room.
        /// </summary>
        private static IEnumerable<string> Unreadable(Widget screen)
        {
            List<Widget> widgets = Widgets(screen);
            for (int i = 0; i < widgets.Count; i++)
                if (widgets[i] is NotebookXD notebook)
                    for (int tab = 0; tab < notebook.Tabs.Count; tab++)
                    {
                        notebook.CurrentTab = tab;
                        widgets.AddRange(Widgets(notebook.Tabs[tab].TabContent));
                    }
            return widgets.OfType<XDctrButtonWT>().Where(b => b.Visible && !Widgets(b).Any(w => w is Label l && l.Text.Trim() != "" || w is Image i && i.Pixbuf != null))
                .Select(b => screen.GetType().Name + " " + b.Name + " " + b.ButtonType)
                .Concat(widgets.OfType<XDButton>().Where(t => t.PaymentType != null && t.Child.SizeRequest().Height > t.HeightRequest).Select(t => screen.GetType().Name + " " + t.LabelText.Text))
                .Distinct();
        }

        /// <summary>
        /// The buttons and entries drawn on the window, outside a part that scrolls, that a click can't reach: out of it, under
        /// another, or less than 24 px.
        /// </summary>
        private static IEnumerable<string> Unreachable(Window window)
        {
            var places = new List<(Widget Widget, Gdk.Rectangle Place)>();
            foreach (Widget widget in Widgets(window).Where(w => (w is XDctrButtonWT || w is Entry) && w.IsDrawable && w.GetAncestor(Viewport.GType) == null))
            {
                widget.TranslateCoordinates(window, 0, 0, out int x, out int y);
                places.Add((widget, new Gdk.Rectangle(x, y, widget.Allocation.Width, widget.Allocation.Height)));
            }
            return places.Where(p => p.Place.Width < 24 || p.Place.Height < 24 || !new Gdk.Rectangle(0, 0, window.Allocation.Width, window.Allocation.Height).Contains(p.Place)
                    || places.Any(o => o.Widget != p.Widget && o.Place.IntersectsWith(p.Place)))
                .Select(p => window.GetType().Name + " " + ((p.Widget as XDctrButtonWT)?.Text ?? "entry") + " at " + p.Place);
        }

        private static void Press(PosWindow main, string function)
        {
            main.itemsSelectionWT.ButtonClicked(new KeyboardFunctionStruct { Function = function, Parameter = "" }, EventArgs.Empty);
        }

        private IEnumerable<decimal> Column(string query)
        {
            return _db.Context.GetDataTable(query).Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToDecimal(r[0]));
        }
    }
}
