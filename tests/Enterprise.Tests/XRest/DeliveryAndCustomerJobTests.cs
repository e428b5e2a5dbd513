using System;
using System.IO;
using System.Reflection;
using Enterprise.Tests.Core;
using RalnoRa;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// Customer and delivery jobs as the POS runs them, on a SQLite sales database, behind the
    /// licence check: a customer saved from the customer screen (CustomerUI) and applied to the
    /// sale as the customer chooser applies it (MainWindow.SetCustomer): the order sent to the open
    /// table (ENVIA) carries it on the lines the bill is made of; a delivery order taken as the
    /// delivery screen (DeliveryUI) takes it; the customers' liquidation warning and statement.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class DeliveryAndCustomerJobTests : IDisposable
    {
        private readonly SalesDatabase _database = new SalesDatabase();
        private readonly string _images = Constant.PathImage;
        private readonly Entity _customer = GlobalVars.GlobalCustomer;
        private readonly int _board = GlobalVars.GlobalBoardNumber;
        private readonly System.Collections.Generic.List<XConfigDocumentsPrintersBE> _printers = GlobalVars.GlobalListPrintersENVIA;

        public DeliveryAndCustomerJobTests()
        {
            // The POS's own images (its screens load their button pictures when built).
            Constant.PathImage = Path.Combine(SalesDatabase.PartFolder("036_XRest"), "images") + Path.DirectorySeparatorChar;
            Gtk.Application.Init();
            SkinBO.GetInstance().LoadSkin();
            IniFile.TerminalConfiguration = IniFile.TerminalConfiguration ?? new TerminalBE();
            // The regions the main window loads (a new database has its delivery configuration).
            GlobalVars.GlobalListDeliveryRegion = new DeliveryRegionProvider().GetAll();
        }

        public void Dispose()
        {
            GlobalVars.GlobalCustomer = _customer;
            GlobalVars.GlobalBoardNumber = _board;
            GlobalVars.GlobalListPrintersENVIA = _printers;
            DbContexts.PrinterOrder = null;
            DeliveryHelper.Get().ClearVariables();
            Constant.PathImage = _images;
            _database.Dispose();
        }

        private static void Type(object screen, string entry, string text) =>
            ((Gtk.Entry)screen.GetType().GetField(entry, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen)).Text = text;

        [Fact]
        public void CustomerSavedOnTheCustomerScreenIsCarriedByTheSale()
        {
            var parent = new Gtk.Window("POS");
            var screen = new CustomerUI(parent);
            Type(screen, "entryNumber", "C77");
            Type(screen, "entryName", "Ana Lima");
            Type(screen, "entryNif", "501964843");
            Type(screen, "entryAddress", "Rua Nova 5");
            Type(screen, "entryPostalCode", "4000-001");
            Type(screen, "entryCity", "Porto");
            typeof(CustomerUI).GetMethod("OnBtSaveClicked", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(screen, new object[] { null });
            screen.Destroy();

            Entity saved = new EntityProvider(_database.Context).Get("C77");
            Assert.Equal("Ana Lima", saved.Name);
            // The customers the POS's screens list and look up (the customer chooser, the delivery phone search).
            Assert.Contains(GlobalVars.GlobalListEntity, e => e.KeyId == "C77");

            // Table 5 is open on the screen and the customer applied to it.
            GlobalVars.GlobalBoardNumber = 5;
            global::XRest.MainWindow.SetCustomer("C77");
            DbContexts.PrinterOrder = _database.Context;
            GlobalVars.GlobalListPrintersENVIA = new System.Collections.Generic.List<XConfigDocumentsPrintersBE>();
            ItemBE item = new ItemProvider(_database.Context).Get("A");
            new SalesDocumentProvider(_database.Context).DocumentBodyInsert(new DocumentBodyBO(_database.Context).GetDocumentBody(5, item, 1m, 10m, GlobalVars.GlobalEmployeeNumber), "TmpDocumentsBodys" + IniFile.Terminal);
            ItemsSelectionWT.GetInstance().ENVIA(_database.Context, 5, GlobalVars.GlobalEmployeeNumber);

            var header = new DocumentHeaderBE();
            new DocumentBodyBO(_database.Context).GetHeaderAndBodysFromTable(5, 1, 1, ref header, out var lines);
            Assert.Equal("C77", Assert.Single(lines).EntityKeyId);
            Assert.Equal(10m, header.Total);
        }

        /// <summary>
        /// As DeliveryUI takes an order: the customer and the delivery address (saved as the
        /// customer screen saves addresses) are the helper's current ones, CreateNewOrder gives the
        /// order its id, number and delivery table, the order is stored with them and its lines are
        /// sent to that table (ENVIA with the board set, as SendOrderToTable does).
        /// </summary>
        [Fact]
        public void DeliveryOrderKeepsCustomerAddressAndItsLinesOnTheDeliveryTable()
        {
            var address = new EntityAddress { EntityKeyId = "C1", EntityType = AddressEntityType.Customer, AddressLine1 = "Rua Nova 5", City = "Porto", PostalCode = "4000-001", Country = "PT" };
            Assert.True(new EntityAddressProvider(_database.Context).Save(address, true));
            DeliveryHelper helper = DeliveryHelper.Get();
            helper.CurrentCustomer = new EntityProvider(_database.Context).Get("C1");
            helper.CurrentAddress = new EntityAddressProvider(_database.Context).GetAll().Find(a => a.EntityKeyId == "C1");

            var deliveries = new DeliveryProvider(_database.Context);
            deliveries.CreateNewOrder(out int id, out int number, out int board);
            var order = new DeliveryStatusBE
            {
                Id = id, BoardNumber = board, DocOrderNumber = number, OrderDate = DateTime.Now, SessionDate = DateTime.Today, IsDelivery = 1,
                CustomerKeyId = helper.CurrentCustomer.KeyId, CustomerName = helper.CurrentCustomer.Name, CustomerAddressId = helper.CurrentAddress.Id,
                CustomerAddress = helper.CurrentAddress.ToString(), TotalValue = 20m, TerminalId = IniFile.Terminal,
                DeliveryStatus = Convert.ToInt32(DeliveryOrderStatus.CREATED), PaymentTypeId = "1", PaymentTypeValue = "20", PaymentObs = "",
                CustomerPhone = "", CustomerObs = "", CustomerVat = "", EmployeeName = "Admin", DeliveryEmployeeName = ""
            };
            ItemBE item = new ItemProvider(_database.Context).Get("A");
            new SalesDocumentProvider(_database.Context).DocumentBodyInsert(new DocumentBodyBO(_database.Context).GetDocumentBody(board, item, 2m, 10m, GlobalVars.GlobalEmployeeNumber), "TmpDocumentsBodys" + IniFile.Terminal);
            GlobalVars.GlobalBoardNumber = board;
            deliveries.Update(order);
            ItemsSelectionWT.GetInstance().ENVIA(_database.Context, board, GlobalVars.GlobalEmployeeNumber, false, true, IniFile.Terminal);

            DeliveryStatusBE stored = deliveries.GetByBoardNumber(board);
            Assert.Equal(id, stored.Id);
            Assert.Equal("C1", stored.CustomerKeyId);
            Assert.Equal(helper.CurrentAddress.Id, stored.CustomerAddressId);
            Assert.True(board > GlobalVars.GlobalDeliveryBoard);
            var header = new DocumentHeaderBE();
            new DocumentBodyBO(_database.Context).GetHeaderAndBodysFromTable(board, 1, 1, ref header, out var lines);
            Assert.Equal(2m, Assert.Single(lines).Quantity);
            Assert.Equal(20m, header.Total);
        }

        /// <summary>
        /// A delivery order whose customer this POS's customer list does not hold (C9, saved by another terminal after this
        /// one loaded its list) opens in its view as the orders tab opens it (DeliveryViewOrderUI), without the address.
        /// </summary>
        [Fact]
        public void DeliveryOrderOfACustomerNotListedOpensInItsView()
        {
            var deliveries = new DeliveryProvider(_database.Context);
            deliveries.CreateNewOrder(out int id, out int number, out int board);
            deliveries.Update(new DeliveryStatusBE
            {
                Id = id, BoardNumber = board, DocOrderNumber = number, OrderDate = DateTime.Now, SessionDate = DateTime.Today, IsDelivery = 1,
                CustomerKeyId = "C9", CustomerName = "Rui Sousa", CustomerAddressId = 1, CustomerAddress = "Rua Velha 3", TotalValue = 10m,
                TerminalId = IniFile.Terminal, DeliveryStatus = Convert.ToInt32(DeliveryOrderStatus.CREATED), PaymentTypeId = "1", PaymentTypeValue = "10",
                PaymentObs = "", CustomerPhone = "", CustomerObs = "", CustomerVat = "", EmployeeName = "Admin", DeliveryEmployeeName = ""
            });
            Assert.DoesNotContain(GlobalVars.GlobalListEntity, e => e.KeyId == "C9");

            var parent = new Gtk.Window("POS");
            var view = new DeliveryViewOrderUI(new System.Collections.Generic.List<DeliveryStatusBE> { deliveries.GetByBoardNumber(board) }, "", parent, Gtk.DialogFlags.DestroyWithParent);
            Assert.True(view.Visible);
            parent.Destroy();
        }

        /// <summary>
        /// The liquidation warning (LIQWARN) over customers 0 to 5, the last one chosen and no first customer looked up
        /// (the key 0 it opens with): its total is what the range owes, the 12.30 of customer 5's invoice due five days ago.
        /// </summary>
        [Fact]
        public void LiquidationWarningTotalCoversTheRangeWithNoFirstCustomerLookedUp()
        {
            new EntityProvider(_database.Context).Save(new Entity { KeyId = "5", Name = "Ana Lima" }, true);
            _database.Context.ExecuteCommand("INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, DocumentType, CashierFlow, CheckingAccountFlow, InvoiceType) VALUES (901, 'TS', 'Sale', 0, 1, 1, 'FT');");
            _database.Context.ExecuteCommand("INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, DueDate, Total, DueValue, EntityKeyId, EntityDescription) " +
                "VALUES (@guid, 901, 1, 1, @date, @date, @due, 12.30, 12.30, '5', 'Ana Lima');",
                _database.Context.CreateParameter("@guid", Guid.NewGuid().ToString()), _database.Context.CreateParameter("@date", DateTime.Today.AddDays(-20)),
                _database.Context.CreateParameter("@due", DateTime.Today.AddDays(-5)));

            var warning = new LiquidationWarningDG(new Gtk.Window("POS"), true);
            ((XDctrDateCalendarWT)typeof(LiquidationWarningDG).GetField("_DCBInitialDate", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(warning)).Value = DateTime.Today.AddDays(-30);
            Type(warning, "customerEntryFin", "5");

            Assert.Equal(12.30m, decimal.Parse(((Gtk.Label)typeof(LiquidationWarningDG).GetField("lbTotalValue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(warning)).Text));
            warning.Destroy();
        }

        /// <summary>
        /// Customer C1's statement for April (ManualCACustomerUI, the movements it prints), after an invoice of 100.00 and
        /// a payment of 40.00 in March and an invoice of 30.00 in April: March is carried forward as owing 60.00, and the
        /// period's totals are April's, 30.00 debited and nothing credited.
        /// </summary>
        [Fact]
        public void CustomerStatementOfAMonthTotalsOnlyThatMonthsMovements()
        {
            var account = new CheckingAccountCustomerProvider(_database.Context);
            account.Save(new CheckingAccountCustomersBE { CustomerKeyId = "C1", CustomerName = "Customer", RegisterDate = new DateTime(2024, 3, 10), ExpirationDate = new DateTime(2024, 3, 10), SerieId = 1, DocNumber = 1, DocumentTypeId = 1, Description = "FT 1", Total = 100m, Type = "D", CurrencyId = 1, CurrencyRate = 1 }, true);
            account.Save(new CheckingAccountCustomersBE { CustomerKeyId = "C1", CustomerName = "Customer", RegisterDate = new DateTime(2024, 3, 20), ExpirationDate = new DateTime(2024, 3, 20), SerieId = 1, DocNumber = 1, DocumentTypeId = 2, Description = "RE 1", Total = 40m, Type = "C", CurrencyId = 1, CurrencyRate = 1 }, true);
            account.Save(new CheckingAccountCustomersBE { CustomerKeyId = "C1", CustomerName = "Customer", RegisterDate = new DateTime(2024, 4, 10), ExpirationDate = new DateTime(2024, 4, 10), SerieId = 1, DocNumber = 2, DocumentTypeId = 1, Description = "FT 2", Total = 30m, Type = "D", CurrencyId = 1, CurrencyRate = 1 }, true);

            var statement = (System.Collections.Generic.List<CheckingAccountCustomersBE>)typeof(ManualCACustomerUI)
                .GetMethod("GetCustomerCCList", BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(string), typeof(int), typeof(DateTime), typeof(DateTime) }, null)
                .Invoke(null, new object[] { "C1", 0, new DateTime(2024, 4, 1), new DateTime(2024, 4, 30) });

            Assert.Equal(2, statement.Count);
            Assert.Equal(60m, statement[0].BalanceDebt);
            Assert.Equal(30m, statement[1].TotalMovementDebt);
            Assert.Equal(0m, statement[1].TotalMovementCredit);
        }
    }
}
