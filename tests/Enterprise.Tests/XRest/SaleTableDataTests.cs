using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// The data the POS's order entry and bill rest on, on a SQLite sales database: a table's own
    /// "print the order when the account is closed" setting kept with the table, the table's header
    /// discount and service tax as the waiter handhelds read them, the cancelled lines' record and
    /// the counter ENVIA checks against the licence before it writes (the last one numbered, signed as
    /// the counters' update signs the stored number).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SaleTableDataTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        [Fact]
        public void TablePrintsItsOrderOnCloseWhenSetAndTheFlagIsKept()
        {
            var tables = new SaleZoneAreaObjectBO(_db.Context);
            Assert.False(tables.Exists(41));

            Assert.Equal(0, tables.DbInsert(new SaleZoneAreaObjectBE { Id = 41, Description = "Mesa 41", PrintOrderOnCloseAccount = true, CustomerKeyId = "0" }));
            Assert.True(tables.Exists(41));
            Assert.True(tables.DbSelect(41).PrintOrderOnCloseAccount);

            SaleZoneAreaObjectBE table = tables.DbSelect(41);
            table.PrintOrderOnCloseAccount = false;
            Assert.Equal(0, tables.DbUpdate(table));
            Assert.False(tables.DbSelect(41).PrintOrderOnCloseAccount);
        }

        [Fact]
        public void HeaderDiscountAmountAndServiceTaxOfATable()
        {
            var lines = new SalesDocumentProvider(_db.Context);
            foreach (decimal discount in new[] { 1.50m, 0.50m })
            {
                lines.DocumentBodyInsert(new DocumentBodyBE
                {
                    Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 12, ItemKeyId = "A", Quantity = 1, RetailPrice = 10, TotalAmount = 10 - discount,
                    HeaderDiscountAmount = discount, EntityKeyId = "0", SortLevel = 1, CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today
                }, "TmpDocumentsTables");
            }

            var bodies = new DocumentBodyBO(_db.Context);
            Assert.Equal(2.00m, bodies.GetTableHeaderDiscountAmount(12));
            Assert.Equal(0m, bodies.GetTableHeaderDiscountAmount(13));

            decimal serviceTax = GlobalVars.GlobalServiceTax;
            bool usingServiceTax = GlobalVars.GlobalXConfigBE.UsingServiceTax;
            try
            {
                GlobalVars.GlobalServiceTax = 10;
                GlobalVars.GlobalXConfigBE.UsingServiceTax = true;
                Assert.Equal(10m, bodies.GetServiceTaxRatio(new SaleZoneAreaObjectBE { Id = 12 }, true));
                Assert.Equal(0m, bodies.GetServiceTaxRatio(new SaleZoneAreaObjectBE { Id = 12, ServiceTxCanceled = true }, true));
                GlobalVars.GlobalXConfigBE.UsingServiceTax = false;
                Assert.Equal(0m, bodies.GetServiceTaxRatio(new SaleZoneAreaObjectBE { Id = 12 }, true));
            }
            finally
            {
                GlobalVars.GlobalServiceTax = serviceTax;
                GlobalVars.GlobalXConfigBE.UsingServiceTax = usingServiceTax;
            }
        }

        /// <summary>
        /// A bill's rounding difference of its tax (0.02 of the total, 0.01 of the net) is taken by its line of 10.00 (8.13
        /// net): the line's tax, discounts and header discount follow its adjusted totals, on SQLite as on MariaDB.
        /// </summary>
        [Fact]
        public void RoundingDifferenceOfATaxIsTakenByALineWithItsTaxAndDiscounts()
        {
            _db.CheckAlsoOnMariaDb(database =>
            {
                new SalesDocumentProvider(Db.CurrentDatabase).DocumentBodyInsert(new DocumentBodyBE
                {
                    Guid = Guid.NewGuid(), DocumentTypeId = 1, SerieId = 1, Number = 7, TaxId = 1, ItemKeyId = "A", Quantity = 1, RetailPrice = 10, Total = 10,
                    TotalAmount = 10, TotalNetAmount = 8.13m, TotalTaxAmount = 1.87m, TaxAmount = 1.87m, EntityKeyId = "0", SortLevel = 1, CurrencyId = 1,
                    CurrencyRate = 1, SessionDate = DateTime.Today
                }, "DocumentsBodys");

                new DocumentBodyProvider(Db.CurrentDatabase).AdjustMatchDocumentBody(new DocumentHeaderBE { DocumentTypeId = 1, SerieId = 1, Number = 7 },
                    new List<TaxValue> { new TaxValue { Id = 1, NetRoundValue = 0.01m, TotalRoundValue = 0.02m } }, "DocumentsBodys");

                var line = Db.CurrentDatabase.GetDataTable("SELECT TotalAmount, TotalNetAmount, TotalTaxAmount, TaxAmount, TotalDiscounts, HeaderDiscountAmount FROM DocumentsBodys WHERE Number = 7;").Rows[0];
                Assert.Equal(new[] { 9.98m, 8.12m, 1.86m, 1.86m, 0.02m, 0.02m }, line.ItemArray.Select(v => Math.Round(Convert.ToDecimal(v), 2)));
            });
        }

        /// <summary>
        /// A handheld opens a table holding item A with a free-text note on it (a composition line
        /// "_..." that is no item, 036 MobileEntitiesProvider.GetBoardInfo): both lines come, the
        /// note under A and without an item.
        /// </summary>
        [Fact]
        public void HandheldGetsATableWhoseLineHasAFreeTextNote()
        {
            var lines = new SalesDocumentProvider(_db.Context);
            foreach (var (item, type) in new[] { ("A", ItemType.Normal), ("_No salt", ItemType.OldComposition) })
            {
                lines.DocumentBodyInsert(new DocumentBodyBE
                {
                    Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 14, ItemKeyId = item, ItemDescription = item.TrimStart('_'), ItemType = (int)type,
                    Quantity = 1, RetailPrice = 10, TotalAmount = 10, EntityKeyId = "0", SortLevel = 1, SortKey = 1, CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today
                }, "TmpDocumentsTables");
            }

            BoardInfo board = global::XRest.MobileEntitiesProvider.GetBoardInfo(14, RequestType.TableContent, 0);

            Assert.Equal(2, board.Content.Count);
            Assert.Equal(new[] { -1, 0 }, board.Content.Select(x => x.ParentPosition));
            Assert.Equal("No salt", board.Content[1].AdditionalInfo);
        }

        /// <summary>
        /// A handheld gives a table of item A (10.00) and a returnable package (2.00) a 10% discount
        /// (036 MobileOperations.Discount): the package takes none and stays in the table's total.
        /// </summary>
        [Fact]
        public void HandheldDiscountOnATableKeepsTheLinesThatTakeNoneInItsTotal()
        {
            new SaleZoneAreaObjectBO(_db.Context).DbInsert(new SaleZoneAreaObjectBE { Id = 15, Description = "Mesa 15", Status = 1, CustomerKeyId = "0" });
            var lines = new SalesDocumentProvider(_db.Context);
            foreach (var (item, type, price) in new[] { ("A", ItemType.Normal, 10m), ("B", ItemType.ReturnablePackage, 2m) })
            {
                lines.DocumentBodyInsert(new DocumentBodyBE
                {
                    Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 15, ItemKeyId = item, ItemType = (int)type, Quantity = 1, RetailPrice = price, TotalAmount = price, Total = price,
                    EntityKeyId = "0", SortLevel = 1, CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today
                }, "TmpDocumentsTables");
            }

            var action = new MobileAction { Action = MobileAction.ActionType.Discount, Table = 15, EmployeeId = 1, AdditionalInfo = "10", Guid = Guid.NewGuid().ToString() };
            List<BoardZoneBE> zones = GlobalVars.GlobalListBoardZone;
            try
            {
                GlobalVars.GlobalListBoardZone = new List<BoardZoneBE>();
                typeof(global::XRest.MobileEntitiesProvider).Assembly.GetType("XRest.MobileOperations").GetMethod("Discount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { action });
            }
            finally
            {
                GlobalVars.GlobalListBoardZone = zones;
            }

            Assert.Equal(11.00m, new SaleZoneAreaObjectBO(_db.Context).DbSelect(15).Total);
        }

        /// <summary>
        /// A handheld closes a bill for the tax number 501234567 (036 MobileOperationsCommon.LoadEntity)
        /// while customer 1 holds 5012345678 and customer 2 holds 501234567: the bill goes to customer 2.
        /// </summary>
        [Fact]
        public void HandheldBillGoesToTheCustomerOfThatTaxNumberNotOneThatContainsIt()
        {
            var action = new MobileAction { Table = 16, EmployeeId = 1, CustomerData = new MobileCustomerData { VATNumber = "501234567", Name = "Handheld" } };
            List<Entity> customers = GlobalVars.GlobalListEntity;
            Entity customer;
            try
            {
                GlobalVars.GlobalListEntity = new List<Entity> { new Entity { KeyId = "1", Name = "One", Vat = "5012345678" }, new Entity { KeyId = "2", Name = "Two", Vat = "501234567" } };
                customer = (Entity)typeof(global::XRest.MobileEntitiesProvider).Assembly.GetType("XRest.Util.MobileOrders.MobileOperationsCommon")
                    .GetMethod("LoadEntity", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, new object[] { action });
            }
            finally
            {
                GlobalVars.GlobalListEntity = customers;
            }

            Assert.Equal("2", customer.KeyId);
        }

        [Fact]
        public void CancelledLineGrowsItsRecordedQuantity()
        {
            var line = new DocumentBodyBE
            {
                Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 5, ItemKeyId = "B", Quantity = 1, RetailPrice = 5, TotalAmount = 5, Deleted = true,
                EntityKeyId = "0", SortLevel = 1, CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today
            };
            new SalesDocumentProvider(_db.Context).DocumentBodyInsert(line, "DocumentsBodysDeleted");

            line.Quantity = 3;
            line.TotalAmount = 15;
            new DocumentBodyBO(_db.Context).UpdateDocumentsBodysDeleted(line);

            object quantity = _db.Context.ExecuteScalarCommand("SELECT Quantity FROM DocumentsBodysDeleted WHERE Guid = @p_guid",
                _db.Context.CreateParameter("@p_guid", line.Guid.ToString()));
            Assert.Equal(3m, Convert.ToDecimal(quantity));
        }

        [Fact]
        public void FunctionsUsedAreLoggedWithTheUserAndTerminalAndOldOnesCanBeRemoved()
        {
            ApplicationLogger.Log("FCONTA_N (2)", null, _db.Context);
            var provider = new CommandExecutionLogProvider(_db.Context);
            provider.Insert(new CommandExecutionLog { UserId = 1, CommandId = "MESA", ViewId = "XRest", Terminal = 1, OSDate = DateTime.Now.AddDays(-10) });

            var logs = provider.GetAll();
            Assert.Equal(2, logs.Count);
            Assert.Equal("FCONTA_N (2)", logs[0].CommandId);
            Assert.Equal(GlobalVars.GlobalEmployeeNumber, logs[0].UserId);
            Assert.Equal(IniFile.Terminal, logs[0].Terminal);

            Assert.Equal(1, provider.DeleteAll(DateTime.Today.AddDays(-1)));
            Assert.Single(provider.GetAll());
        }

        [Fact]
        public void DayCloseWithOpenCardsLocksTheCardsAndTheirCustomers()
        {
            // The terminal keeps the customer of a table (SaveCustomerOnTables), so the card keeps C1.
            bool saveCustomer = IniFile.TerminalConfiguration.SaveCustomerOnTables;
            IniFile.TerminalConfiguration.SaveCustomerOnTables = true;
            try
            {
                new SaleZoneAreaObjectBO(_db.Context).DbInsert(new SaleZoneAreaObjectBE { Id = 7, Description = "7", CustomerKeyId = "C1" });
            }
            finally
            {
                IniFile.TerminalConfiguration.SaveCustomerOnTables = saveCustomer;
            }
            new SalesDocumentProvider(_db.Context).DocumentBodyInsert(new DocumentBodyBE
            {
                Guid = Guid.NewGuid(), SaleZoneAreaObjectId = 7, ItemKeyId = "A", Quantity = 1, RetailPrice = 10, TotalAmount = 10,
                EntityKeyId = "0", SortLevel = 1, CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today
            }, "TmpDocumentsTables");

            var locks = new LockedCardsProvider(_db.Context);
            Assert.Equal(1, locks.LockOpenCards());
            Assert.Equal(0, locks.LockOpenCards());
            Assert.Equal(1, locks.LockOpenCardsCustomers("Cliente com cartão em aberto"));
            Assert.NotNull(locks.VerifyCardIsLocked("7"));
            Assert.Equal("Cliente com cartão em aberto", locks.VerifyCardIsLocked("C1").Description);
        }

        [Fact]
        public void CurrentSeriesIsTheActiveOneWithinItsDates()
        {
            Assert.True(new XConfigDocumentsSeriesBE().IsCurrentDocumentSerie);
            Assert.False(new XConfigDocumentsSeriesBE { Inactive = true }.IsCurrentDocumentSerie);
            Assert.False(new XConfigDocumentsSeriesBE { FinalDate = DateTime.Today.AddDays(-1) }.IsCurrentDocumentSerie);
            Assert.True(new XConfigDocumentsSeriesBE { InitialDate = DateTime.Today, FinalDate = DateTime.Today }.IsCurrentDocumentSerie);
        }

        /// <summary>A series left as it was made reports no change; one whose description is then changed reports it.</summary>
        [Fact]
        public void ASeriesReportsTheChangeMadeToIt()
        {
            var series = new XConfigDocumentsSeriesBE();
            Assert.False(series.HasChanges());
            series.Description = "Nova";
            Assert.True(series.HasChanges());
        }

        [Fact]
        public void TheLastNumberedCounterIsCheckedAgainstTheLicenceAsEnviaChecksIt()
        {
            var counters = new DocumentCounterProvider(_db.Context);
            Assert.Null(counters.GetForLicenseValidation());

            // A counter numbered twice, as a sale stores it: the update signs the stored number.
            var numbered = new XConfigDocumentsCountersBE { DocumentId = 2, SerieId = 1, Counter = 1, LastOsDate = DateTime.Now.AddMinutes(-5), LastIncrementDate = DateTime.Today };
            Assert.True(counters.Save(numbered, true));
            numbered.Counter = 2;
            numbered.LastOsDate = DateTime.Now;
            Assert.True(counters.Save(numbered, false));

            XConfigDocumentsCountersBE counter = counters.GetForLicenseValidation();

            Assert.NotNull(counter);
            Assert.Equal(2, counter.DocumentId);
            Assert.Equal(2, counter.Counter);
            Assert.True(Hash.CheckHash(counter.DocumentId.ToString() + counter.Counter + counter.SerieId + SolroMex.ClientVat, counter.CheckSum,
                Hash.HashType.SHA1, Encoding.UTF8));
            Assert.Empty(counters.GetAllSerieCommunicated());
        }
    }
}
