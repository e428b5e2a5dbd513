using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using Gtk;
using RalnoRa.Utils;
using XRest;
using Xunit;
using PosWindow = global::XRest.MainWindow;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// Sale jobs through the POS's own windows as MainWindow joins them, on a new SQLite sales
    /// database, from where MainWindow.Start goes on after the licence check (no licence is made):
    /// a table opened from the table map, two items added as the item buttons add them, and the
    /// bill taken on the payment screen (PaymentWT) that MULTIPAYMENT opens. The amount is typed on
    /// the screen's keypad and given in cash; the messages the POS shows are read and closed. An
    /// order sent to the kitchen through the print queue; the day's documents exported to a file; the labels of a range of
    /// items printed from the item form.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public partial class PosSaleJobTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "xrest-pos-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        private readonly string[] _paths = { Constant.PathImage, Constant.PathSkinConfigFile, Constant.PathXml, Constant.PathServerDatabase, Constant.PathDocLayout, Constant.PathStyle };
        private readonly List<RalnoRa.Entities.XConfigDocumentsPrintersBE> _printers = GlobalVars.GlobalListPrintersFCONTA;
        private readonly List<string> _messages = new List<string>();
        private readonly List<string> _unreadable = new List<string>();
        private readonly HashSet<Window> _answered = new HashSet<Window>();
        private uint _answering;
        private string[] _amounts;
        private string _exportTo;
        private Func<Window, System.Action> _answer;

        public PosSaleJobTests()
        {
            // A copy of the program's images and button pages (036_XRest/images, dbconf); the skin writes its skin.cfg there.
            string program = SalesDatabase.PartFolder("036_XRest");
            CopyFolder(Path.Combine(program, "images"), _folder + "images");
            CopyFolder(Path.Combine(program, "dbconf"), _folder + "dbconf");
            Constant.PathImage = _folder + "images" + Path.DirectorySeparatorChar;
            Constant.PathXml = _folder + "dbconf" + Path.DirectorySeparatorChar;
            Constant.PathStyle = Path.Combine(_folder + "images", "common", "style") + Path.DirectorySeparatorChar;
            Constant.PathSkinConfigFile = Directory.CreateDirectory(Constant.PathCurrentSkin).FullName + "/skin.cfg";
            // The cashier that takes the sale's money, opened by the first sale.
            new RalnoRa.Data.BusinessAccountProvider().Save(new RalnoRa.Entities.BusinessAccount
            {
                Id = 1, Name = "Cashier 1", Description = "Cashier 1", CreditorSchemeId = "", Type = (int)RalnoRa.Entities.BusinessAccountType.Cashier,
                CashierControl = (int)CashierControl.AutomaticOpening
            }, true);
            // The terminal's bills are invoice-receipts (type 3, FR, of a new database).
            _db.Context.ExecuteCommand("UPDATE XConfigTerminals SET DefaultDocumentTypeId = 3;");
        }

        public void Dispose()
        {
            GLib.Source.Remove(_answering);
            PosSessionJobTests.StopStartTimers();
            // A table's order left unsent (a line changed): the next POS starts with none waiting.
            GlobalVars.GlobalStartRequest = false;
            foreach (Window window in Window.ListToplevels().Where(w => w.Visible))
                window.Destroy();
            Constant.PathImage = _paths[0];
            Constant.PathSkinConfigFile = _paths[1];
            Constant.PathXml = _paths[2];
            Constant.PathServerDatabase = _paths[3];
            Constant.PathDocLayout = _paths[4];
            Constant.PathStyle = _paths[5];
            GlobalVars.GlobalListPrintersFCONTA = _printers;
            Directory.Delete(_folder, true);
            _db.Dispose();
        }

        /// <summary>The captions that ship with the program (036's cfg/languages.json and cfg/xd.lng), read as its start reads them.</summary>
        private static void UseShippedCaptions()
        {
            foreach (string file in new[] { LanguageSetup.PackageFile, "xd.lng" })
                File.Copy(Path.Combine(SalesDatabase.PartFolder("036_XRest"), "cfg", file), Path.Combine(Constant.PathConfig, file));
            LanguageSetup.CurrentPackage = null;
            Localization.Language = new Languages(IniFile.Lang);
        }

        /// <summary>
        /// The POS as MainWindow.Start leaves it without a licence, then what the start goes on
        /// with behind the check: the button pages and table map, the sale panel on page 1, table 1 opened
        /// (MESA_N) and items A (10.00) and B (5.00) added as an item button adds them.
        /// </summary>
        private PosWindow TableWithTwoItems()
        {
            Application.Init();
            WidgetUtil.SetUIThread(System.Threading.Thread.CurrentThread);
            SkinBO.GetInstance().LoadSkin();
            SkinUtilsUI.LoadedSkin = SkinBO.GetInstance().SkinBE;
            _answering = GLib.Timeout.Add(50, AnswerDialogs);
            PosWindow main = PosSessionJobTests.StartPos();
            OpenTableWithTwoItems(main);
            return main;
        }

        /// <summary>On the sale panel, table 1 opened (MESA_N) and items A (10.00) and B (5.00) added as an item button adds them.</summary>
        internal static void OpenTableWithTwoItems(PosWindow main)
        {
            ItemsSelectionWT sale = main.itemsSelectionWT;
            sale.MESA_N("1");
            Assert.Equal(1, GlobalVars.GlobalBoardNumber);
            foreach (string item in new[] { "A", "B" })
                sale.ITEM_N(main.GetCurrentBoardNumber(), main.GetCurrentEmployeeNumber(), item, main);
            Assert.Equal(new[] { "A", "B" }, sale.documentController.GetList().Select(b => b.ItemKeyId));
            Assert.Equal(15m, sale.documentController.VirtualTotal);
        }

        /// <summary>
        /// 20.00 given in cash for the 15.00 bill: the invoice-receipt is written with its total,
        /// the 23% tax included in it, and the payment lines of the cash given and the 5.00 change.
        /// </summary>
        [Fact]
        public void BillIsPaidCashWithChange()
        {
            PosWindow main = TableWithTwoItems();
            _amounts = new[] { "20" };
            main.itemsSelectionWT.MULTIPAYMENT();

            Assert.False(Window.ListToplevels().OfType<PaymentWT>().Any(w => w.Visible), string.Join("|", _messages));
            System.Data.DataRow header = _db.Context.GetDataTable("SELECT InvoiceType, Number, SerieId, DocumentTypeId, Total, TotalTaxes FROM DocumentsHeaders;").Rows.Cast<System.Data.DataRow>().Single();
            Assert.Equal("FR", header["InvoiceType"]);
            Assert.Equal(15m, Convert.ToDecimal(header["Total"]));
            Assert.Equal(2.80m, Math.Round(Convert.ToDecimal(header["TotalTaxes"]), 2));
            // The payment lines are the document's: the cash given and the change.
            var payments = _db.Context.GetDataTable("SELECT Total, IsChange FROM InvoicePaymentDetails WHERE InvoiceNumber = @p_number AND SerieId = @p_serie AND DocumentTypeId = @p_type ORDER BY Id;",
                _db.Context.CreateParameter("@p_number", header["Number"]), _db.Context.CreateParameter("@p_serie", header["SerieId"]), _db.Context.CreateParameter("@p_type", header["DocumentTypeId"]));
            Assert.Equal(new[] { 20m, -5m }, payments.Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToDecimal(r["Total"])));
        }

        /// <summary>
        /// Where item attributes are defined (the POS loads them at its start), the bill's lines are still moved to the
        /// document when it is paid: their attribute code is built on SQLite too.
        /// </summary>
        [Fact]
        public void BillIsPaidWhereItemAttributesAreDefined()
        {
            var size = new RalnoRa.Entities.ItemAttribute { Id = 1, Name = "Size", BarcodeDigits = 2 };
            size.Values.Add(new RalnoRa.Entities.ItemAttributeValue { Id = 1, ItemAttributeId = 1, Value = "S", Order = 1 });
            new RalnoRa.Data.Providers.ItemAttributeProvider(_db.Context.Clone()).Save(size, true);
            var attributes = GlobalVars.GlobalDicItemAttribute;
            GlobalVars.LoadItemAttributes();
            try
            {
                PosWindow main = TableWithTwoItems();
                _amounts = new[] { "20" };
                main.itemsSelectionWT.MULTIPAYMENT();

                Assert.Equal(1L, Convert.ToInt64(_db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM DocumentsHeaders;")));
                Assert.Equal(2L, Convert.ToInt64(_db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM DocumentsBodys;")));
            }
            finally
            {
                GlobalVars.GlobalDicItemAttribute = attributes;
            }
        }

        /// <summary>
        /// With the print spooler on, the order sent to the kitchen (ENVIA) goes through the print
        /// queue: the ticket of item A is queued for the kitchen printer installed for the terminal
        /// (an ESC/POS printer whose port is a file) and printed there by the print system's timer,
        /// with no question asked.
        /// </summary>
        [Fact]
        public void OrderReachesTheKitchenPrinterThroughThePrintQueue()
        {
            string port = FilePrinter(_folder, "ENVIA", 1, "<<DBVAL=BEGIN>>\n[#ItemDescription,10][#NewQuantity,6]\n<<DBVAL=END>>\n");
            _db.Context.ExecuteCommand("UPDATE Items SET Printer1 = 1 WHERE KeyId = 'A';");
            IniFile.PrintSpooler = true;
            try
            {
                PosWindow main = TableWithTwoItems();
                main.itemsSelectionWT.ENVIA(RalnoRa.Data.Db.CurrentDatabase.Clone(), main.GetCurrentBoardNumber(), main.GetCurrentEmployeeNumber(), false, false, IniFile.Terminal);
                Assert.Contains("Item A", Printed(port));
                Assert.Empty(_messages);
            }
            finally
            {
                IniFile.PrintSpooler = false;
            }
        }

        /// <summary>
        /// The receipt header that the licence screen stored is read by the next start: the bill paid in cash prints
        /// on the terminal's invoice printer with it.
        /// </summary>
        [Fact]
        public void PaidBillPrintsTheStoredHeader()
        {
            string port = FilePrinter(_folder, "FCONTA_N", PrinterUtils.GetPrinterCode(1, "FCONTA_N"), "[$BUSINESS_DATA_GLOBAL]\n[$FISCAL_DATA]\n[$DOCUMENTID]\n[$COPYINFO]\nTOTAL [$TOTAL]\n");
            _db.Context.ExecuteCommand("UPDATE XConfig SET BusinessDataGlobal = 'Casa Ralnora';");
            GlobalVars.BusinessDataGlobal = "";
            PosWindow main = TableWithTwoItems();
            _amounts = new[] { "20" };
            main.itemsSelectionWT.MULTIPAYMENT();

            Assert.Contains("Casa Ralnora", Printed(port));
        }

        /// <summary>
        /// The item form's Labels window prints the labels of items A to B with 2 copies, after its question is answered
        /// Yes, on the terminal's label printer (ITEMSBARCODES, its port a file): each item's label twice, in item order.
        /// </summary>
        [Fact]
        public void ItemRangeLabelsArePrintedInCopies()
        {
            string port = FilePrinter(_folder, "ITEMSBARCODES", PrinterUtils.GetPrinterCode(1, "ITEMSBARCODES"), "<<DBVAL=BEGIN>>\nLABEL [#KeyId,2]\n<<DBVAL=END>>\n");
            PosWindow main = TableWithTwoItems();
            var form = new ItemUI(main);
            form.ShowAll();
            Widgets(form).OfType<XDctrButtonWT>().Single(b => b.Text == Localization.Language.Translate(40533)).Click();
            List<Widget> labels = Widgets(Window.ListToplevels().OfType<ItemBarcodePrintUI>().Single(w => w.Visible));
            labels.OfType<Entry>().Single(e => e.Name == "txtItemIni").Text = "A";
            labels.OfType<Entry>().Single(e => e.Name == "txtItemEnd").Text = "B";
            labels.OfType<SpinButton>().Single().Value = 2;
            labels.OfType<XDctrButtonWT>().Single(b => b.ButtonType == ButtonType.Print).Click();

            Assert.Equal(new[] { "A", "A", "B", "B" }, System.Text.RegularExpressions.Regex.Matches(Printed(port, "LABEL", 4), @"LABEL (\w)")
                .Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups[1].Value));
        }

        /// <summary>
        /// 10.00 given for the 15.00 bill: the payment screen refuses it with message 14004 and no
        /// document is written; the screen is left with its exit button.
        /// </summary>
        [Fact]
        public void PayingLessThanDueIsRefused()
        {
            PosWindow main = TableWithTwoItems();
            _amounts = new[] { "10" };
            main.itemsSelectionWT.MULTIPAYMENT();

            Assert.Equal(Localization.Language.Translate(14004) + ".", _messages.Last());
            Assert.Equal(0L, Convert.ToInt64(_db.Context.ExecuteScalarCommand("SELECT COUNT(*) FROM DocumentsHeaders;")));
        }

        /// <summary>
        /// The information of a locked card (ShowPaidCardInfoDG, as the sale panel opens it) totals the card's open lines as
        /// they are: two of 2.50 make 5.00.
        /// </summary>
        [Fact]
        public void LockedCardInformationTotalsItsLinesWithTheirCents()
        {
            foreach (int line in new[] { 1, 2 })
                new RalnoRa.Data.SalesDocumentProvider(_db.Context).DocumentBodyInsert(new RalnoRa.Entities.DocumentBodyBE
                {
                    Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 8, ItemKeyId = "B", Quantity = 1, RetailPrice = 2.50m, Total = 2.50m, TotalAmount = 2.50m,
                    EntityKeyId = "0", SortLevel = line, CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today
                }, "TmpDocumentsTables");
            Application.Init();
            SkinBO.GetInstance().LoadSkin();
            SkinUtilsUI.LoadedSkin = SkinBO.GetInstance().SkinBE;
            _answering = GLib.Timeout.Add(50, AnswerDialogs);

            var info = new ShowPaidCardInfoDG(new Window("POS"), new RalnoRa.Entities.SaleZoneAreaObjectBE { Id = 8 }, true);
            Assert.Equal(5.00m, (decimal)typeof(ShowPaidCardInfoDG).GetField("_cardTotal", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(info));
        }

        /// <summary>
        /// On a new database the first administrator sells item A to a customer given a price table at 10 % (9.00 beside the
        /// table's 15.00) and is paid: the discount is within what the user may give.
        /// </summary>
        [Fact]
        public void PriceTableDiscountIsPaidByTheFirstAdministrator()
        {
            PosWindow main = TableWithTwoItems();
            var prices = new RalnoRa.Business.PriceTableManager();
            RalnoRa.Entities.PriceTable table = prices.GetNewPriceTable();
            table.Description = "Ten";
            prices.AddItemToPriceTable(table, new[] { GlobalVars.GlobalDictionaryItems["A"] }, 10m, 0m, 0m, 1);
            prices.Save(table);
            GlobalVars.GlobalCustomer = new RalnoRa.Entities.Entity { KeyId = "C1", PriceLine = table.Id };
            try
            {
                main.itemsSelectionWT.ITEM_N(main.GetCurrentBoardNumber(), main.GetCurrentEmployeeNumber(), "A", main);
                Assert.Equal(24m, main.itemsSelectionWT.documentController.VirtualTotal);
                _amounts = new[] { "30" };
                main.itemsSelectionWT.MULTIPAYMENT();
            }
            finally
            {
                GlobalVars.GlobalCustomer = null;
            }

            Assert.False(Window.ListToplevels().OfType<PaymentWT>().Any(w => w.Visible), string.Join("|", _messages));
            Assert.True(24m == Convert.ToDecimal(_db.Context.ExecuteScalarCommand("SELECT Total FROM DocumentsHeaders;")), string.Join("|", _messages));
        }

        /// <summary>
        /// Item A (8.13 before tax) sold to a customer of region 2 (the terminal's is 1), whose tax for A's tax code is
        /// 16 %: the line is 8.13 and that region's tax, 9.43, beside the table's 15.00.
        /// </summary>
        [Fact]
        public void CustomerOfAnotherRegionPaysThatRegionsTax()
        {
            PosWindow main = TableWithTwoItems();
            List<RalnoRa.Entities.XConfigTaxesBE> taxes = GlobalVars.GlobalListTaxes;
            List<RalnoRa.Entities.XConfigTaxGroupBE> groups = GlobalVars.GlobalListTaxesGroups;
            GlobalVars.GlobalListTaxes = new List<RalnoRa.Entities.XConfigTaxesBE>(taxes) { new RalnoRa.Entities.XConfigTaxesBE { Id = 99, Tax = 16m } };
            GlobalVars.GlobalListTaxesGroups = new List<RalnoRa.Entities.XConfigTaxGroupBE>(groups) { new RalnoRa.Entities.XConfigTaxGroupBE { TaxCodeId = 1, RegionId = 2, TaxId = 99 } };
            GlobalVars.GlobalCustomer = new RalnoRa.Entities.Entity { KeyId = "C1", RegionId = 2 };
            try
            {
                Assert.Equal(1, GlobalVars.GlobalXConfigBE.RegionId);
                main.itemsSelectionWT.ITEM_N(main.GetCurrentBoardNumber(), main.GetCurrentEmployeeNumber(), "A", main);
                Assert.Equal(24.43m, main.itemsSelectionWT.documentController.VirtualTotal);
            }
            finally
            {
                GlobalVars.GlobalCustomer = null;
                GlobalVars.GlobalListTaxes = taxes;
                GlobalVars.GlobalListTaxesGroups = groups;
            }
        }

        /// <summary>
        /// Where the licence is not Brazil's, a new database's service tax (10 %) is not charged (the first commit charges it in
        /// Brazil only): item A ticked for it x2 and B x3 on table 1 are 35.00 on the panel (with no service row), asked and paid
        /// in cash (40.00 given), on the invoice-receipt and in the cashier's ledger; so is a second sale after CANCEL_SERVICE_TAX
        /// pressed twice.
        /// </summary>
        [Fact]
        public void ServiceTaxIsNotChargedOutsideBrazil()
        {
            _db.Context.ExecuteCommand("UPDATE Items SET ServiceTxAuto = 1 WHERE KeyId = 'A';");
            PosWindow main = TableWithTwoItems();
            ItemsSelectionWT sale = main.itemsSelectionWT;
            Assert.True(!GlobalVars.GlobalIsBrazil && GlobalVars.GlobalXConfigBE.UsingServiceTax && GlobalVars.GlobalServiceTax == 10m);
            _amounts = new[] { "40" };
            for (int bill = 1; bill <= 2; bill++)
            {
                if (bill == 2)
                    OpenTableWithTwoItems(main);
                foreach (string item in new[] { "A", "B", "B" })
                    sale.ITEM_N(main.GetCurrentBoardNumber(), main.GetCurrentEmployeeNumber(), item, main);
                if (bill == 2)
                    for (int press = 0; press < 2; press++)
                        Press(main, "CANCEL_SERVICE_TAX");
                Assert.Equal(bill == 2 ? Localization.Language.Translate(12120) : null, _messages.LastOrDefault());
                Assert.Equal(35m.ToString(GlobalVars.GlobalActualCurrency.MaskCurrency(false, true)), sale.labelTotalPrice.Text);
                Assert.Equal(35m, sale.documentController.VirtualTotal);
                Assert.Empty(sale.labelA8.Text);
                sale.MULTIPAYMENT();
                List<decimal> amounts = _db.Context.GetDataTable("SELECT Total FROM DocumentsHeaders WHERE Number = @p_bill UNION ALL SELECT PaidAmount FROM DocumentsHeaders WHERE Number = @p_bill"
                    + " UNION ALL SELECT Total FROM InvoicePaymentDetails WHERE InvoiceNumber = @p_bill UNION ALL SELECT SUM(Amount) FROM BusinessAccountLedger WHERE DocumentNumber = @p_bill;",
                    _db.Context.CreateParameter("@p_bill", bill)).Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToDecimal(r[0])).ToList();
                Assert.True(amounts.SequenceEqual(new[] { 35m, 35m, 40m, -5m, 35m }), string.Join(" ", amounts) + "|" + string.Join("|", _messages));
            }
        }

        /// <summary>
        /// Table 1's 15.00 with an advance of 5.00 in cash taken on it (ADIANTAMENTO, its keypad and payment methods dialog),
        /// paid with MULTIPAYMENT: the payment window holds the advance on its cash button, and 20.00 is typed there as the
        /// bill's cash. The invoice-receipt's total is its lines' 15.00 (the advance is a payment, not a line), its payments
        /// the 20.00 cash and the 5.00 change, and the cashier's ledger counts the 15.00 once.
        /// </summary>
        [Fact]
        public void TableAdvanceIsCountedOnceInTheBill()
        {
            PosWindow main = TableWithTwoItems();
            _answer = window => window is KeyboardDG keyboard ? (System.Action)(() =>
                {
                    foreach (string key in new[] { "5", "Enter" })
                        Widgets(keyboard).OfType<KeyBoardButton>().First(b => b.Caracter == key).Click();
                })
                : window is PaymentMethodsUI methods ? () =>
                {
                    PosSessionJobTests.Field<ComboBoxXD>(methods, "_destinationCashierComboBox").Active = 1;
                    PosSessionJobTests.Field<global::DalnoTo.DataGridList<RalnoRa.Entities.PaymentTypeBE>>(methods, "DataGrid").TreeView.SetCursor(new TreePath("0"), null, false);
                    PosSessionJobTests.Field<XDctrButtonWT>(methods, "buttonOk").Click();
                }
                : (System.Action)null;
            main.itemsSelectionWT.ButtonClicked(new KeyboardFunctionStruct { Function = "ADIANTAMENTO", Parameter = "" }, EventArgs.Empty);
            // The advance sends the table: it is opened again to be paid.
            main.itemsSelectionWT.MESA_N("1");
            _amounts = new[] { "20" };
            main.itemsSelectionWT.MULTIPAYMENT();

            List<decimal> amounts = _db.Context.GetDataTable("SELECT Total FROM DocumentsHeaders UNION ALL SELECT Total FROM InvoicePaymentDetails"
                + " UNION ALL SELECT COALESCE(SUM(Amount), 0) FROM BusinessAccountLedger;").Rows.Cast<System.Data.DataRow>().Select(r => Convert.ToDecimal(r[0])).ToList();
            Assert.True(amounts.SequenceEqual(new[] { 15m, 20m, -5m, 15m }), string.Join(" ", amounts) + "|" + string.Join("|", _messages));
        }

        /// <summary>
        /// With the captions that ship (036's cfg/xd.lng), a 10 % bill discount (DESCONTO pressed with 10) on table 1 sent to
        /// the kitchen and opened again: the information rows' subtotal, tax and discount amounts lie inside the sale panel.
        /// </summary>
        [Fact]
        public void BillDiscountAmountsLieInsideTheSalePanel()
        {
            UseShippedCaptions();
            PosWindow main = TableWithTwoItems();
            ItemsSelectionWT sale = main.itemsSelectionWT;
            sale.ENVIA(RalnoRa.Data.Db.CurrentDatabase.Clone(), main.GetCurrentBoardNumber(), main.GetCurrentEmployeeNumber(), false, false, IniFile.Terminal);
            sale.MESA_N("1");
            sale.ButtonClicked(new KeyboardFunctionStruct { Function = "DESCONTO", Parameter = "10" }, EventArgs.Empty);
            while (Application.EventsPending())
                Application.RunIteration();

            foreach (Label amount in new[] { sale.labelA2, sale.labelA4, sale.labelA6 })
            {
                amount.TranslateCoordinates(main.fixedController, 0, 0, out int x, out _);
                Assert.True(amount.Text != "" && x + amount.Allocation.Width <= main.fixedController.Allocation.Width,
                    amount.Text + " ends at " + (x + amount.Allocation.Width) + " of " + main.fixedController.Allocation.Width);
            }
        }

        /// <summary>
        /// A 10 % discount given with DESCONTO_P on table 1 sent to the kitchen (15.00): the table's stored total becomes
        /// 13.50, and the table stays in its zone.
        /// </summary>
        [Fact]
        public void PercentDiscountIsStoredAsTheTablesTotal()
        {
            PosWindow main = TableWithTwoItems();
            ItemsSelectionWT sale = main.itemsSelectionWT;
            sale.ENVIA(RalnoRa.Data.Db.CurrentDatabase.Clone(), main.GetCurrentBoardNumber(), main.GetCurrentEmployeeNumber(), false, false, IniFile.Terminal);
            sale.MESA_N("1");
            sale.ButtonClicked(new KeyboardFunctionStruct { Function = "DESCONTO_P", Parameter = "10" }, EventArgs.Empty);

            System.Data.DataRow table = _db.Context.GetDataTable("SELECT SaleZoneAreaId, Total FROM XConfigSaleZonesAreaObjects WHERE Id = 1;").Rows[0];
            Assert.Equal(13.50m, Convert.ToDecimal(table["Total"]));
            Assert.Equal(1L, Convert.ToInt64(table["SaleZoneAreaId"]));
        }

        /// <summary>
        /// With the captions that ship (036's cfg/xd.lng), the payment window for table 1's 15.00 as MULTIPAYMENT makes it, 20 typed
        /// and given in cash: its total and the amount given show their words, whole inside their boxes and the window.
        /// </summary>
        [Fact]
        public void PaymentAmountsLieWholeInsideThePaymentWindow()
        {
            UseShippedCaptions();
            PosWindow main = TableWithTwoItems();
            ItemsSelectionWT sale = main.itemsSelectionWT;
            var payment = new PaymentWT(main, main.GetCurrentBoardNumber(), sale.documentController.VirtualTotal, false, sale.documentController.InvoicePaymentDetailsList);
            _answered.Add(payment);
            payment.ShowAll();
            List<Widget> widgets = Widgets(payment);
            foreach (char digit in "20")
                widgets.OfType<KeyBoardButton>().First(b => b.Caracter == digit.ToString()).Click();
            Release(widgets.OfType<XDButton>().First(b => b.PaymentType?.Id == 1));
            while (Application.EventsPending())
                Application.RunIteration();

            foreach (Label amount in new[] { PosSessionJobTests.Field<XDButton>(payment, "totalButton").LabelText, PosSessionJobTests.Field<Label>(payment, "_deliveredLabel") })
            {
                amount.TranslateCoordinates(payment, 0, 0, out int x, out _);
                amount.Layout.GetPixelSize(out int width, out _);
                Assert.True(!amount.Text.Contains(":TRANSLATE") && width <= amount.Allocation.Width && x + amount.Allocation.Width <= payment.Allocation.Width,
                    amount.Text + " is " + width + " wide in " + amount.Allocation.Width + ", ending at " + (x + amount.Allocation.Width) + " of " + payment.Allocation.Width);
            }
        }

        /// <summary>
        /// Under a culture whose decimal separator is a comma (pt-PT), 12.5 typed on the payment screen's keypad for table
        /// 1's 15.00, the dot pressed again and then 3: the amount given is 12.53, the second dot left out.
        /// </summary>
        [Fact]
        public void KeypadAmountKeepsOneDecimalSeparatorUnderACommaCulture()
        {
            PosWindow main = TableWithTwoItems();
            ItemsSelectionWT sale = main.itemsSelectionWT;
            var payment = new PaymentWT(main, main.GetCurrentBoardNumber(), sale.documentController.VirtualTotal, false, sale.documentController.InvoicePaymentDetailsList);
            _answered.Add(payment);
            System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("pt-PT");
            try
            {
                foreach (char key in "12.5.3")
                    Widgets(payment).OfType<KeyBoardButton>().First(b => b.Caracter == key.ToString()).Click();
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
            Assert.Equal(12.53m, PosSessionJobTests.Field<decimal>(payment, "_currentDelivered"));
        }

        /// <summary>
        /// On a terminal that reads codes directly, codes typed on the sale panel as the keyboard reader hands them on
        /// (its CommandReceiver): item A's code adds A to the table (25.00), an unknown code is refused with message 44528.
        /// </summary>
        [Fact]
        public void CodeTypedOnTheSalePanelAddsItsItem()
        {
            _db.Context.ExecuteCommand("UPDATE XConfigTerminals SET DirectBarcode = 1;");
            PosWindow main = TableWithTwoItems();
            main.commandReceiver.ProcessStringCode("A");
            main.commandReceiver.ProcessStringCode("ZZ9");

            for (int wait = 0; wait < 50 && _messages.Count == 0; wait++, System.Threading.Thread.Sleep(100))
                while (Application.EventsPending())
                    Application.RunIteration();
            Assert.Equal(25m, main.itemsSelectionWT.documentController.VirtualTotal);
            Assert.Equal(new[] { Localization.Language.Translate(44528) }, _messages);
        }

        /// <summary>
        /// A scale's ticket read at the sale panel (its Dibal barcode handed to the CommandReceiver) whose line is of a PLU
        /// that no item has: item A sold next is charged at its own price and quantity (10.00), not at the ticket's weight
        /// and price.
        /// </summary>
        [Fact]
        public void ScaleTicketOfAnUnknownPluLeavesTheNextSaleAtItsPrice()
        {
            PosWindow main = TableWithTwoItems();
            var drivers = RalnoRa.Scales.GenericScaleManager.AvailableDrivers;
            var loaded = RalnoRa.Scales.GenericScaleManager.LoadedDrivers;
            try
            {
                var scale = new RalnoRa.Scales.ScaleDriverConfig { IdDriver = "Dibal", ScaleGuid = Guid.NewGuid(), ScaleName = "Counter" };
                var ticket = new RalnoRa.Scales.ScaleTicket
                {
                    Guid = Guid.NewGuid(),
                    Id = new RalnoRa.Scales.ScaleTicketId { ScaleGuid = scale.ScaleGuid, IdShop = IniFile.TerminalConfiguration.IdShop, TicketNumber = 42 },
                    IssueDate = DateTime.Now,
                    Total = 3.5m
                };
                ticket.Details.Add(new RalnoRa.Scales.ScaleTicketDetail { Guid = Guid.NewGuid(), Plu = 999, Weight = 0.5m, Price = 7m });
                new RalnoRa.Data.Providers.ScaleTicketProvider(_db.Context).Save(ticket);
                RalnoRa.Scales.GenericScaleManager.AvailableDrivers = new System.ComponentModel.Composition.Hosting.CompositionContainer(
                    new System.ComponentModel.Composition.Hosting.AssemblyCatalog(typeof(RalnoRa.Scales.Dibal).Assembly))
                    .GetExports<RalnoRa.Scales.IScaleDriver, Dictionary<string, object>>().ToList();
                RalnoRa.Scales.GenericScaleManager.LoadedDrivers = null;
                new RalnoRa.Scales.GenericScaleManager(_db.Context).SetScales(new List<RalnoRa.Scales.ScaleDriverConfig> { scale });

                main.commandReceiver.SearchItem("2500042012501");
                main.itemsSelectionWT.ITEM_N(main.GetCurrentBoardNumber(), main.GetCurrentEmployeeNumber(), "A", main);

                Assert.Equal(25m, main.itemsSelectionWT.documentController.VirtualTotal);
            }
            finally
            {
                RalnoRa.Scales.GenericScaleManager.AvailableDrivers = drivers;
                RalnoRa.Scales.GenericScaleManager.LoadedDrivers = loaded;
                new RalnoRa.Scales.GenericScaleManager(_db.Context).SetScales(null);
            }
        }

        /// <summary>
        /// A scale's ticket of one line (0.5 kg at 7.00) printed, as the scales' reset prints it, on the two day-close
        /// printers (FDIA, their ports files): each prints the ticket's total, 3.50.
        /// </summary>
        [Fact]
        public void ScaleTicketsPrintTheirTotalOnEachDayClosePrinter()
        {
            TableWithTwoItems();
            List<RalnoRa.Entities.XConfigDocumentsPrintersBE> printers = GlobalVars.GlobalListPrintersFDIA;
            var scale = new RalnoRa.Scales.ScaleDriverConfig { IdDriver = "Dibal", ScaleGuid = Guid.NewGuid(), ScaleName = "Counter" };
            var ticket = new RalnoRa.Scales.ScaleTicket { Guid = Guid.NewGuid(), Id = new RalnoRa.Scales.ScaleTicketId { ScaleGuid = scale.ScaleGuid, TicketNumber = 42 }, IssueDate = DateTime.Now };
            ticket.Details.Add(new RalnoRa.Scales.ScaleTicketDetail { Guid = Guid.NewGuid(), Plu = 1, Weight = 0.5m, Price = 7m });
            File.WriteAllText(_folder + "scale_tickets.dok", "TOTAL [$TOTAL]\n");
            Constant.PathDocLayout = _folder;
            string[] ports = { _folder + "FDIA1", _folder + "FDIA2" };
            try
            {
                new RalnoRa.Scales.GenericScaleManager(_db.Context).SetScales(new List<RalnoRa.Scales.ScaleDriverConfig> { scale });
                GlobalVars.GlobalListPrintersFDIA = ports.Select((port, i) =>
                {
                    File.WriteAllBytes(port, new byte[0]);
                    return new RalnoRa.Entities.XConfigDocumentsPrintersBE { PrinterId = i + 1, TerminalId = 0, PrinterDriver = "EPSONTM", PrinterPort = port };
                }).ToList();

                XCPrintSystem.PrintFunctionScaleTickets(new List<RalnoRa.Scales.ScaleTicket> { ticket });
                RalnoRa.PosDevices.PrintJobQueueService.Instance.EnqueueTask(() => { }).Wait();

                Assert.Equal(new[] { 3.5m.ToString("0.00"), 3.5m.ToString("0.00") },
                    ports.Select(port => System.Text.RegularExpressions.Regex.Match(Printed(port), @"TOTAL (\S+)").Groups[1].Value));
            }
            finally
            {
                GlobalVars.GlobalListPrintersFDIA = printers;
                new RalnoRa.Scales.GenericScaleManager(_db.Context).SetScales(null);
            }
        }

        /// <summary>
        /// Table 1's bill paid, then its lines copied on table 2 from the document (COPYDOC's CopyDocUI, the number typed and
        /// OK pressed): table 2 is the one marked occupied with the order's total (15.00); table 1 stays free.
        /// </summary>
        [Fact]
        public void LinesCopiedFromAnotherTablesDocumentOccupyTheCurrentTable()
        {
            PosWindow main = TableWithTwoItems();
            _amounts = new[] { "15" };
            main.itemsSelectionWT.MULTIPAYMENT();
            new RalnoRa.Business.SaleZoneAreaObjectBO(_db.Context).DbInsert(new RalnoRa.Entities.SaleZoneAreaObjectBE { Id = 2, Description = "2", CustomerKeyId = "0" });
            object number = _db.Context.ExecuteScalarCommand("SELECT Number FROM DocumentsHeaders;");
            main.itemsSelectionWT.MESA_N("2");

            main.itemsSelectionWT.COPYDOC();
            CopyDocUI copy = Window.ListToplevels().OfType<CopyDocUI>().Single(w => w.Visible);
            PosSessionJobTests.Field<Entry>(copy, "_numEntry").Text = number.ToString();
            typeof(CopyDocUI).GetMethod("LoadDocument", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(copy, null);
            PosSessionJobTests.Field<XDctrButtonWT>(copy, "okButton").Click();

            Assert.Equal(new[] { "A", "B" }, main.itemsSelectionWT.documentController.GetList().Select(b => b.ItemKeyId));
            System.Data.DataRow table2 = _db.Context.GetDataTable("SELECT Status, Total FROM XConfigSaleZonesAreaObjects WHERE Id = 2;").Rows[0];
            Assert.Equal((1, 15m), (Convert.ToInt32(table2["Status"]), Convert.ToDecimal(table2["Total"])));
            Assert.Equal(0, Convert.ToInt32(_db.Context.ExecuteScalarCommand("SELECT Status FROM XConfigSaleZonesAreaObjects WHERE Id = 1;")));
        }

        /// <summary>
        /// The day's documents (TOTDIA, pressed on the sale panel) after the bill is paid, exported from their list as
        /// its Export button and the chooser's PDF button export them: the file chosen in the save dialog is written, and
        /// the POS says so.
        /// </summary>
        [Fact]
        public void DaysDocumentsAreExportedToPdf()
        {
            PosWindow main = TableWithTwoItems();
            _amounts = new[] { "15" };
            main.itemsSelectionWT.MULTIPAYMENT();
            _exportTo = _folder + "day.pdf";
            Press(main, "TOTDIA");
            TotalInvoicesDG list = Window.ListToplevels().OfType<TotalInvoicesDG>().Single(w => w.Visible);
            Widgets(list).OfType<XDctrButtonWT>().Single(b => b.ButtonType == ButtonType.Export).Click();
            Window chooser = Window.ListToplevels().Single(w => w.Visible && w.TransientFor == list);
            Widgets(chooser).OfType<Button>().Single(b => (b.Child as Label)?.Text == "PDF").Click();

            for (int wait = 0; wait < 100 && !_messages.Contains(Localization.Language.Translate(14390)); wait++, System.Threading.Thread.Sleep(100))
                while (Application.EventsPending())
                    Application.RunIteration();
            Assert.True(File.Exists(_exportTo), string.Join("|", _messages));
            Assert.Contains(Localization.Language.Translate(14390), _messages);
        }

        /// <summary>
        /// The terminal's printer for the function (with the Id that the terminal's function reads): an ESC/POS printer
        /// whose port is an empty file (returned), printing the layout given.
        /// </summary>
        internal static string FilePrinter(string folder, string function, int id, string layout)
        {
            string port = folder + function;
            File.WriteAllBytes(port, new byte[0]);
            File.WriteAllText(folder + function.ToLower() + ".dok", layout);
            Constant.PathDocLayout = folder;
            RalnoRa.Data.DbUniversal db = RalnoRa.Data.Db.CurrentDatabase;
            db.ExecuteCommand("INSERT INTO XConfigPrinters (Id, ConfigId, Driver, Port, ReportConfiguration, UsePrinter, InvertPrinting, Terminal, DriverId) VALUES (@p_id, 1, 'EPSONTM', @p_port, '', 1, 0, 1, 1);",
                db.CreateParameter("@p_id", id), db.CreateParameter("@p_port", port));
            new RalnoRa.Data.Providers.DocumentsPrintersProvider(db).Insert(new RalnoRa.Entities.XConfigDocumentsPrintersBE { FunctionName = function, PrinterId = id, TerminalId = 1, Report = function.ToLower() + ".dok" });
            return port;
        }

        /// <summary>What the printer whose port is this file printed, within ten seconds (it prints off the main loop).</summary>
        internal static string Printed(string port)
        {
            for (int wait = 0; wait < 100 && new FileInfo(port).Length == 0; wait++, System.Threading.Thread.Sleep(100))
                while (Application.EventsPending())
                    Application.RunIteration();
            return System.Text.Encoding.GetEncoding(850).GetString(File.ReadAllBytes(port));
        }

        /// <summary>
        /// Each dialog the POS runs is answered once, from an idle call of its own: the payment
        /// screen is paid in cash with the next amount; a file is saved where the test exports to; a
        /// window the test answers itself (_answer) is answered so; a message is read and closed with
        /// its button.
        /// </summary>
        private bool AnswerDialogs()
        {
            foreach (Window window in Window.ListToplevels().Where(w => w.Visible && !_answered.Contains(w)))
            {
                _answered.Add(window);
                if (window is PaymentWT payment)
                    Later(() =>
                    {
                        _unreadable.AddRange(Unreadable(payment));
                        PayInCash(payment, _amounts[0]);
                    });
                else if (window is FileChooserDialog save)
                    Later(() =>
                    {
                        save.SetCurrentFolder(Path.GetDirectoryName(_exportTo));
                        save.CurrentName = Path.GetFileName(_exportTo);
                        // Its save button is taken once the folder is read (the chooser refuses it before).
                        GLib.Timeout.Add(1000, () =>
                        {
                            save.Respond(ResponseType.Ok);
                            return false;
                        });
                    });
                else if (_answer?.Invoke(window) is System.Action answer)
                    Later(answer);
                else if (window.GetType() == typeof(Dialog))
                    Later(() =>
                    {
                        List<Widget> widgets = Widgets(window);
                        _messages.Add(widgets.OfType<Label>().Select(l => l.Text).Last(t => !string.IsNullOrEmpty(t)));
                        _unreadable.AddRange(Unreadable(window));
                        widgets.OfType<XDctrButtonWT>().First().Click();
                    });
            }
            return true;
        }

        /// <summary>
        /// On the payment screen the cashier is chosen, the amount typed and given in cash, and the pay button pressed
        /// (the screen is left with its exit button when it stays open).
        /// </summary>
        internal static void PayInCash(PaymentWT payment, string amount)
        {
            List<Widget> widgets = Widgets(payment);
            widgets.OfType<ComboBoxXD>().Last().Active = 1;
            foreach (char digit in amount)
                widgets.OfType<KeyBoardButton>().First(b => b.Caracter == digit.ToString()).Click();
            Release(widgets.OfType<XDButton>().First(b => b.PaymentType?.Id == 1));
            VBox middle = widgets.OfType<VBox>().First(v => v.Children.Count(c => c is XDctrButtonWT) == 5);
            Release(middle.Children.Last());
            if (payment.Visible)
                Release(middle.Children.First());
        }

        private void Later(System.Action answer)
        {
            GLib.Idle.Add(() =>
            {
                try
                {
                    answer();
                }
                catch (Exception e)
                {
                    _messages.Add(e.ToString());
                }
                return false;
            });
        }

        /// <summary>The button let go on the widget, as at the end of a touch.</summary>
        internal static void Release(Widget widget)
        {
            widget.ProcessEvent(Gdk.EventHelper.New(Gdk.EventType.ButtonRelease));
        }

        internal static List<Widget> Widgets(Widget widget)
        {
            var found = new List<Widget> { widget };
            if (widget is Container container)
                foreach (Widget child in container.AllChildren)
                    found.AddRange(Widgets(child));
            return found;
        }

        internal static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from))
                File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (string folder in Directory.GetDirectories(from))
                CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }
    }
}
