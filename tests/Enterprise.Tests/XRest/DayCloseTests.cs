using System;
using System.Data;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The figures of the POS's closes (036 ItemsSelectionWT.FDIA and CDIA, RFdiaDG, the automatic
    /// close) on a SQLite sales database, with the documents written as the invoicing engine writes
    /// them (header through DocumentHeaderBO, lines into DocumentsBodys with their session date,
    /// shift and terminal, payment lines): a simplified invoice of 25.00 paid 30.00 in cash with
    /// 5.00 change in shift 1, one of 10.00 sent to the customer's account in shift 2, a credit
    /// note of 5.00 given back in cash in shift 1, and a sale of the day before.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class DayCloseTests : IDisposable
    {
        private readonly SalesDatabase _db;
        private readonly DateTime _session = new DateTime(2026, 3, 10);

        public DayCloseTests() : this(DatabaseType.SQLite)
        {
        }

        protected DayCloseTests(int databaseType)
        {
            _db = new SalesDatabase(databaseType);
            GlobalVars.LoadInitialConfigurations();
            Sale(2, 1, shift: 1, paymentType: 1, day: _session, ("A", 2m, 10m), ("B", 1m, 5m));
            Payment(2, 1, 1, 30m, false);
            Payment(2, 1, 1, -5m, true);
            Sale(2, 2, shift: 2, paymentType: 2, day: _session, ("A", 1m, 10m));
            Sale(4, 1, shift: 1, paymentType: 1, day: _session, ("B", 1m, 5m));
            Sale(2, 3, shift: 1, paymentType: 1, day: _session.AddDays(-1), ("A", 5m, 10m));
        }

        public void Dispose() => _db.Dispose();

        private void Sale(int type, int number, int shift, int paymentType, DateTime day, params (string item, decimal quantity, decimal price)[] lines)
        {
            var header = new DocumentHeaderBE
            {
                Guid = Guid.NewGuid(),
                DocumentTypeId = type,
                InvoiceType = type == 4 ? "NC" : "FS",
                DocumentKeyId = type == 4 ? "NC" : "FS",
                CashierFlow = type == 4 ? 2 : 1,
                SerieId = 1,
                Number = number,
                Terminal = 1,
                Shift = shift,
                CloseUserId = 1,
                CreationUserId = 1,
                CreationDate = day.AddHours(12 + number),
                CloseDate = day.AddHours(12 + number),
                EntityKeyId = "0",
                PaymentType = paymentType,
                CurrencyId = 1,
                CurrencyRate = 1,
                NumberPersons = 2,
                Total = lines.Sum(l => l.quantity * l.price),
                PaidAmount = lines.Sum(l => l.quantity * l.price)
            };
            Assert.Equal(0, new DocumentHeaderBO(_db.Context).DbInsert(header, "DocumentsHeaders"));

            foreach (var line in lines)
            {
                decimal total = line.quantity * line.price;
                new SalesDocumentProvider(_db.Context).DocumentBodyInsert(new DocumentBodyBE
                {
                    Guid = Guid.NewGuid(),
                    DocumentGuid = header.Guid,
                    DocumentTypeId = type,
                    SerieId = 1,
                    Number = number,
                    SessionDate = day.AddHours(12 + number),
                    CreationDate = day.AddHours(12 + number),
                    ClosedDate = day.AddHours(12 + number),
                    Shift = shift,
                    Terminal = 1,
                    CloseUserId = 1,
                    CreationUserId = 1,
                    SortLevel = 1,
                    ItemKeyId = line.item,
                    ItemDescription = "Item " + line.item,
                    ItemGroupId = 1,
                    Quantity = line.quantity,
                    RetailPrice = line.price,
                    TaxId = 1,
                    TaxValue = 23,
                    TotalAmount = total,
                    TotalNetAmount = Math.Round(total / 1.23m, 2),
                    TotalTaxAmount = total - Math.Round(total / 1.23m, 2),
                    TaxAmount = total - Math.Round(total / 1.23m, 2),
                    Total = total,
                    EntityKeyId = "0",
                    PaymentType = paymentType,
                    CurrencyId = 1,
                    CurrencyRate = 1
                }, "DocumentsBodys");
            }
        }

        private void Payment(int type, int number, int paymentType, decimal total, bool isChange)
        {
            Assert.True(new InvoicePaymentDetailProvider(_db.Context).Save(
                new InvoicePaymentDetailsBE(number, 1, type, 1, 1, paymentType, total, "NU", isChange, false), true));
        }

        [Fact]
        public void DayCloseAddsUpTheSalesOfTheSessionDayAndTheCreditNoteTakesItsPartOff()
        {
            var manager = new DayCloseManager(_db.Context);
            manager.GetDailyTotals(_session, _session, TipoFecho.FDIA, 1, out decimal sales, out decimal services, out decimal withoutServices,
                out decimal deliverySales, out decimal deliveryTaxes);

            Assert.Equal(30m, withoutServices);
            Assert.Equal(0m, services);
            Assert.Equal(30m, sales);
            Assert.Equal(0m, deliverySales);
            Assert.Equal(0m, manager.TotalSalesCashierDocuments);

            DataRow documents = new FDiaBO(_db.Context).GetFirstAndLastDocument(_session, _session, TipoFecho.FDIA, 1);
            Assert.Equal(3, (int)documents["TotalDocuments"]);
            Assert.Equal("FS 1/1", documents["FirstNumber"]);
            Assert.Equal("FS 1/2", documents["LastNumber"]);

            DataTable items = manager.GetDailyTotalPLU(_session, _session, TipoFecho.FDIA, 1);
            Assert.Equal(3m, items.AsEnumerable().Single(r => (string)r["PLU"] == "A").Field<decimal>("QNT"));
            Assert.Equal(30m, items.AsEnumerable().Single(r => (string)r["PLU"] == "A").Field<decimal>("Total"));
            Assert.Equal(0m, items.AsEnumerable().Single(r => (string)r["PLU"] == "B").Field<decimal>("Total"));

            new FDiaBO(_db.Context).GetDailyTotalPersons(_session, _session, TipoFecho.FDIA, 1, out int persons);
            Assert.Equal(4, persons);
            Assert.True(new FDiaBO(_db.Context).HasDocumentsInSession(_session));
            Assert.False(new FDiaBO(_db.Context).HasDocumentsInSession(_session.AddDays(1)));
        }

        [Fact]
        public void ShiftCloseTakesOnlyItsShift()
        {
            var manager = new DayCloseManager(_db.Context);
            manager.GetDailyTotals(_session, _session, TipoFecho.Shift, 1, out decimal sales, out _, out _, out _, out _);
            Assert.Equal(20m, sales);

            manager.GetDailyTotals(_session, _session, TipoFecho.Shift, 2, out sales, out _, out _, out _, out _);
            Assert.Equal(10m, sales);
        }

        [Fact]
        public void PaymentsAreTheCashNetOfChangeAndTheAccountSaleStaysOutOfTheCashier()
        {
            var manager = new DayCloseManager(_db.Context);
            DataTable payments = manager.GetPaymentResume(_session, _session, TipoFecho.FDIA, 1);
            Assert.Equal(20m, payments.AsEnumerable().Single(r => (int)r["PaymentTypeId"] == 1).Field<decimal>("Total"));
            Assert.Equal(10m, payments.AsEnumerable().Single(r => (int)r["PaymentTypeId"] == 2).Field<decimal>("Total"));
            Assert.Equal("Terminal 1", payments.Rows[0]["TDescription"]);

            DataTable sums = new FDiaBO(_db.Context).GetDataTableSumatory(payments);
            Assert.Equal(30m, (decimal)sums.Rows[0]["Total"]);
            Assert.Equal(string.Empty, sums.Rows[0]["PaymentTypeId"]);

            new FDiaBO(_db.Context).GetTotalSalesNoCC(_session, _session, TipoFecho.FDIA, 1, out decimal cash, out decimal receipts, out decimal cards, out decimal others);
            Assert.Equal(20m, cash);
            Assert.Equal(0m, receipts + cards + others);

            DataTable flow = manager.GetPaymentResumeDistinctFlow(_session, _session, TipoFecho.FDIA, 1);
            DataRow cashFlow = flow.AsEnumerable().Single(r => (int)r["PaymentTypeId"] == 1);
            Assert.Equal(25m, cashFlow["Inflow"]);
            Assert.Equal(5m, cashFlow["Outflow"]);
        }

        [Fact]
        public void EmployeeTaxAndSeriesTablesOfTheClose()
        {
            var manager = new DayCloseManager(_db.Context);
            DataTable employees = manager.GetDailyEmployeeTotal(_session, _session, TipoFecho.CDIAEMPR, 1);
            Assert.Equal(30m, employees.Rows[0]["Total"]);
            Assert.Equal("Administrador", employees.Rows[0]["Nome"]);
            Assert.Equal(30m, manager.TotalEmployeeCloseSales);
            Assert.Empty(manager.GetDailyEmployeeTotal(_session, _session, TipoFecho.CDIAEMPR, 2).Rows.Cast<DataRow>());

            DataTable taxes = manager.GetDailyInvoiceTaxResume(_session, _session, TipoFecho.FDIA, 1);
            Assert.Equal(30m, taxes.Rows[0]["Total"]);
            Assert.Equal("NOR", taxes.Rows[0]["TaxCode"]);

            DataTable series = manager.GetDailyTotalDocumentsBySeries(_session, _session, TipoFecho.FDIA, 1);
            Assert.Equal(2, series.AsEnumerable().Single(r => (string)r["KeyId"] == "FS").Field<int>("QNT"));
            Assert.Equal(-5m, series.AsEnumerable().Single(r => (string)r["KeyId"] == "NC").Field<decimal>("Total"));

            var caption = manager.GetDailyPrintConfirmationMessage(TipoFecho.Shift, 20m, 0, 20m, 0, 0, 0, 1, 0);
            Assert.EndsWith(" 1", caption.Item1);
            Assert.Contains("20", caption.Item2);
        }

        [Fact]
        public void CashierMovementsOfTheDayAreListedByKindAndTheOutgoingOnesApart()
        {
            new BusinessAccountProvider(_db.Context).Save(new BusinessAccount { Id = 7, Name = "Caixa 1", Description = "Caixa 1", Type = (int)BusinessAccountType.Cashier, CreditorSchemeId = string.Empty }, true);
            var ledger = new BusinessAccountLedgerProvider(_db.Context);
            ledger.Save(new BusinessAccountLedgerBE { BusinessAccountId = 7, Amount = 100m, BalanceType = BalanceTypes.debit, MovementType = CashierMovementType.Opening,
                PaymentTypeId = 1, CreationUserId = 1, Terminal = 1, Shift = 1, CreationDate = _session.AddHours(9), ApplicationSessionDate = _session, Comments = "Fundo", EntityKeyId = string.Empty, DocReferences = string.Empty, CreatedBy = "1" }, true);
            ledger.Save(new BusinessAccountLedgerBE { BusinessAccountId = 7, Amount = 20m, BalanceType = BalanceTypes.credit, MovementType = CashierMovementType.Outlet,
                PaymentTypeId = 1, CreationUserId = 1, Terminal = 1, Shift = 1, CreationDate = _session.AddHours(15), ApplicationSessionDate = _session, Comments = "Fornecedor", EntityKeyId = string.Empty, DocReferences = string.Empty, CreatedBy = "1" }, true);

            var manager = new DayCloseManager(_db.Context);
            Assert.Equal(2, manager.GetDailyCxMovements(_session, _session, TipoFecho.FDIA, 1).Rows.Count);
            DataTable outgoing = manager.GetDailyCxOutingMovements(_session, _session, TipoFecho.FDIA, 1);
            Assert.Equal(20m, outgoing.Rows[0]["total"]);
            Assert.Equal("Fornecedor", outgoing.Rows[0]["comments"]);
            Assert.Equal(80m, manager.GetDailyCxMoneyMovements(_session, _session, TipoFecho.FDIA, 1).AsEnumerable().Sum(r => r.Field<decimal>("total")));
            Assert.Empty(manager.GetDailyCxMovements(_session, _session, TipoFecho.Shift, 2).Rows.Cast<DataRow>());
        }

        [Fact]
        public void DrawerOpeningsAreRecordedAndCountedPerUser()
        {
            var drawer = new DrawerControlProvider(_db.Context);
            Assert.True(drawer.PerformDrawerOpen(1, 1, _session.AddHours(10)));
            Assert.True(drawer.PerformDrawerOpen(1, 1, _session.AddHours(11)));
            Assert.True(drawer.PerformDrawerOpen(2, 1, _session.AddDays(1)));

            Assert.Equal(2, drawer.GetBySessionDate(_session).Count);
            DataTable accesses = new DayCloseManager(_db.Context).GetDrawerAccesses(_session, TipoFecho.FDIA, 0);
            Assert.Equal(2, accesses.Rows[0]["Accesses"]);
            Assert.Equal("Administrador", accesses.Rows[0]["UserName"]);
            Assert.Empty(new DayCloseManager(_db.Context).GetDrawerAccesses(_session, TipoFecho.CDIATERMINAL, 2).Rows.Cast<DataRow>());
        }

        /// <summary>
        /// Drawer 5 of terminal 1 opened with 100.00 and given 20.00, drawer 5 of terminal 2 opened with
        /// 50.00: the 20.00 changed to 30.00 in currency 2 (which it keeps) and then deleted leaves both openings as they were.
        /// </summary>
        [Fact]
        public void DrawerMovementChangedOrDeletedLeavesTheOtherMovementsOfItsNumber()
        {
            CashRegAddBE Movement(int terminal, int type, double value) => new CashRegAddBE { MovNDOCCX = 5, MovTerminal = terminal, MovType = type, MovValue = value,
                Date = _session, Time = "2026-03-10 10:00:00", MovUser = 1, MovObs = string.Empty, PaymentId = 1, Shift = 1, CurrencyId = 1, CurrencyRate = 1 };
            _db.Context.CashRegAddInsert(Movement(1, 1, 100));
            _db.Context.CashRegAddInsert(Movement(1, 2, 20));
            _db.Context.CashRegAddInsert(Movement(2, 1, 50));

            CashRegAddBE changed = Movement(1, 2, 30);
            changed.CurrencyId = 2;
            Assert.Equal(1, _db.Context.CashRegAddUpdate(changed));
            Assert.Equal(new[] { 130d, 50d }, new[] { _db.Context.GetCXMovements(1, 5), _db.Context.GetCXMovements(2, 5) });
            Assert.Equal(2, Convert.ToInt32(_db.Context.ExecuteScalarCommand("SELECT CurrencyId FROM CXMov WHERE CXMovTypeID = 2;")));
            Assert.Equal(1, _db.Context.CashRegAddDelete(Movement(1, 2, 30)));
            Assert.Equal(new[] { 100d, 50d }, new[] { _db.Context.GetCXMovements(1, 5), _db.Context.GetCXMovements(2, 5) });
        }

        [Fact]
        public void SumsTableCarriesTheCloseTotals()
        {
            DataTable sums = FDiaBO.CreateSumsTable(20m, 30m, 30m, 0m, 0m, 0m, 0m);
            Assert.Equal(5, sums.Rows.Count);
            Assert.Equal("30", sums.Rows[2]["Total"]);
            Assert.Equal("20", sums.Rows[3]["Total"]);
        }
    }

    /// <summary>
    /// The same closes on the MariaDB server of the tests (the SQL of the closes is the same for
    /// both databases).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class DayCloseMySqlTests : DayCloseTests
    {
        public DayCloseMySqlTests() : base(SalesDatabase.MySqlConfigured() ? DatabaseType.MySql : DatabaseType.SQLite)
        {
        }
    }
}
