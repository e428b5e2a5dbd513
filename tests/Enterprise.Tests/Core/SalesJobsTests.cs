using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The sale jobs of the core, on a database the program creates: a sale built, validated and
    /// saved through SalesDocumentManager and SalesDocumentDetailManager as the POS builds a
    /// document from a table's lines (036 DivAccountUI, CashierDocumentGenerator), its stock
    /// moved as the POS moves it, and an open invoice settled by a bank receipt.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SalesJobsTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        /// <summary>A sale of the given document type to customer C1 as the POS makes it (also used by the report tests).</summary>
        internal static SalesDocumentManager NewSale(DbUniversal context, int type = 1)
        {
            var manager = new SalesDocumentManager(context, EDocumentType.Sales);
            new SalesDocumentDetailManager(manager, true, context) { CanDisplayMessages = false, ValidateSalesBelowCostPrice = false };
            manager.UsePosMode = true;
            manager.Init(type, 1);
            manager.DefaultWarehouseId = 1;
            manager.SetEntity(new EntityProvider(context).Get("C1"), true);
            return manager;
        }

        internal static void AddLine(SalesDocumentManager manager, string item, decimal quantity, decimal discount)
        {
            SalesDocumentDetailManager lines = manager.DetailManager;
            lines.Init(false, true);
            lines.SetItem(GlobalVars.GlobalDictionaryItems[item], null, ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.noValidateItemType);
            lines.SetQuantity(quantity, true, true);
            lines.CurrentDetail.DiscountPercent = new CommonStructures.DiscountPercentage { Percentage1 = discount };
            lines.Commit(false, true, false);
        }

        /// <summary>
        /// Two of A (10.00) with a 10% line discount and one of B (5.00), then a 5% discount on the
        /// whole document, on the customer's account: each line carries its share of the header
        /// discount, the net and the 23% tax of what is left, and the invoice stays open for its total.
        /// </summary>
        [Fact]
        public void SaleGetsItsLinesTaxesDiscountsAndTotals()
        {
            SalesDocumentManager manager = NewSale(_db.Context);
            AddLine(manager, "A", 2, 10m);
            AddLine(manager, "B", 1, 0m);
            manager.SetHeaderDiscountPercentage(5m);
            manager.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
            manager.Calculate();
            Assert.True(manager.Validate(false, false, true, false, false, false, false, true, false));
            Assert.True(manager.Save());

            var sale = new SalesDocumentProvider(_db.Context).Get<SalesDocument>(manager.CurrentDocument.Guid);
            SalesDocumentDetail a = sale.Details.Single(x => x.ItemKeyId == "A");
            Assert.Equal(new[] { 2m, 18m, 0.9m, 17.1m, 13.9m, 3.2m }, new[] { a.DiscountAmount, a.Total, a.HeaderDiscountAmount, a.TotalAmount, a.TotalNetAmount, a.TotalTaxAmount });
            Assert.Equal(4.75m, sale.Details.Single(x => x.ItemKeyId == "B").TotalAmount);
            Assert.Equal(new[] { 2m, 1.15m, 21.85m, 17.76m, 4.09m, 21.85m }, new[] { sale.LineDiscountAmount, sale.HeaderDiscountAmount, sale.TotalAmount, sale.TotalNetAmount, sale.TotalTaxAmount, sale.DueValue });
        }

        /// <summary>
        /// On a sale with net prices, a line marked as returned takes no share of a 5% document
        /// discount: its net stays at the price of A (8.13).
        /// </summary>
        [Fact]
        public void NetPriceSaleLeavesTheHeaderDiscountOffAReturnedLine()
        {
            SalesDocumentManager manager = NewSale(_db.Context);
            manager.UseTaxIncludedPrices(false);
            manager.SetHeaderDiscountPercentage(5m);
            SalesDocumentDetailManager lines = manager.DetailManager;
            lines.Init(false, true);
            lines.SetItem(GlobalVars.GlobalDictionaryItems["A"], null, ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.noValidateItemType);
            lines.CurrentDetail.IsReturn = true;
            lines.Commit(false, true, false);
            manager.Calculate();

            SalesDocumentDetail a = manager.CurrentDocument.Details.Single(x => x.ItemKeyId == "A");
            Assert.Equal(new[] { 0m, 8.13m }, new[] { a.HeaderDiscountAmount, a.TotalNetAmount });
        }

        /// <summary>
        /// A document discount given as an amount on a sale with no lines has no base to share: it
        /// is refused.
        /// </summary>
        [Fact]
        public void CompoundDiscountAmountOnAnEmptySaleIsRefused()
        {
            Assert.False(NewSale(_db.Context).SetHeaderDiscountAmountCompound(5m));
        }

        /// <summary>
        /// An invoice-receipt (FR) is paid when issued: sending it to the customer's account is refused.
        /// </summary>
        [Fact]
        public void InvoiceReceiptOnTheCustomersAccountIsRefused()
        {
            SalesDocumentManager manager = NewSale(_db.Context, type: 3);
            AddLine(manager, "A", 1, 0m);
            manager.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
            manager.Calculate();
            var refusal = Assert.Throws<DocumentValidationException>(() => manager.Validate(false, false, true, false, false, false, false, true, false));
            Assert.Equal(Localization.Language.Translate(34141), refusal.Message);
        }

        /// <summary>
        /// The POS moves the stock of a closed sale (036 UpdateStock): the lines of an invoice
        /// (outgoing) become stock orders that ItemStockProvider applies; a line with a negative
        /// quantity (a return) moves the other way. Selling 3 and taking 1 back leaves -2 in warehouse 1.
        /// </summary>
        [Fact]
        public void SaleMovesTheStockOfItsItems()
        {
            // Stock control is a licensed module (the item list loads it off without a licence):
            // the item is taken as the licensed program holds it.
            GlobalVars.GlobalDictionaryItems["S"] = new ItemBE { KeyId = "S", Description = "Stocked", StockControl = true };
            var invoice = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId == "FT");
            var lines = new List<DocumentBodyBE>
            {
                new DocumentBodyBE { Guid = Guid.NewGuid(), ItemKeyId = "S", Quantity = 3, OriginWarehouse = 1, TaxPointDate = DateTime.Now },
                new DocumentBodyBE { Guid = Guid.NewGuid(), ItemKeyId = "S", Quantity = -1, OriginWarehouse = 1, TaxPointDate = DateTime.Now }
            };

            var stock = new ItemStockProvider(_db.Context);
            stock.ApplyStockOrders(stock.GenerateStockOrders(Guid.NewGuid(), lines, false, invoice), false, false);

            Assert.Equal(-2m, new ItemStockProvider(_db.Context).Get("S", 1).AvailableQuantity);
        }

        /// <summary>
        /// A kit ordered from a handheld (036 MobileOperationsCommon) gets a line per component, a
        /// new body filled from the kit's line (FillFromBodyComponent): 2 per kit on an order of 3
        /// kits is a line of 6 that keeps the 2 per kit, and selling it leaves -6 in warehouse 1.
        /// </summary>
        [Fact]
        public void AComponentOfAnOrderedKitMovesItsUnitsTimesTheKits()
        {
            GlobalVars.GlobalDictionaryItems["S"] = new ItemBE { KeyId = "S", Description = "Stocked", StockControl = true };
            var invoice = GlobalVars.GlobalListXConfigDocumentsTypes.Find(x => x.KeyId == "FT");
            var kit = new DocumentBodyBE { Guid = Guid.NewGuid(), ItemKeyId = "K", Quantity = 3, OriginWarehouse = 1, TaxPointDate = DateTime.Now };
            var component = new SalesDocumentDetailComponent { Guid = Guid.NewGuid(), ItemKeyId = "S", Item = GlobalVars.GlobalDictionaryItems["S"], Quantity = 2, ComponentUnits = 2, VolumeCount = 2 };

            var line = new DocumentBodyBE();
            line.FillFromBodyComponent(component, kit, false);

            Assert.Equal(new[] { 6m, 2m }, new[] { line.Quantity, line.VolumeCount });
            var stock = new ItemStockProvider(_db.Context);
            stock.ApplyStockOrders(stock.GenerateStockOrders(Guid.NewGuid(), new List<DocumentBodyBE> { line }, false, invoice), false, false);
            Assert.Equal(-6m, new ItemStockProvider(_db.Context).Get("S", 1).AvailableQuantity);
        }

        /// <summary>
        /// The stock rebuilt from a date (ItemStockProvider.RebuildItemStockOrders, on SQLite) starts
        /// each item from its own movements before that date: 3 of A and 1 of B sold the day before
        /// and 1 of A sold on the day leave A at -4 and B at -1 in warehouse 1.
        /// </summary>
        [Fact]
        public void StockRebuiltFromADateStartsEachItemFromItsOwnEarlierMovements()
        {
            _db.Context.ExecuteCommand("UPDATE Items SET StockControl = 1;");
            GlobalVars.GlobalDictionaryItems["A"].StockControl = GlobalVars.GlobalDictionaryItems["B"].StockControl = true;
            SalesDocumentManager manager = NewSale(_db.Context);
            AddLine(manager, "A", 3, 0m);
            AddLine(manager, "B", 1, 0m);
            manager.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
            manager.Calculate();
            Assert.True(manager.Validate(false, false, true, false, false, false, false, true, false));
            Assert.True(manager.Save());
            // That sale was made the day before.
            _db.Context.ExecuteCommand("UPDATE DocumentsBodys SET TaxPointDate = @p_date; UPDATE ItemStockOrders SET TaxPointDate = @p_date;",
                _db.Context.CreateParameter("@p_date", DateTime.Today.AddDays(-1)));
            manager = NewSale(_db.Context);
            AddLine(manager, "A", 1, 0m);
            manager.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
            manager.Calculate();
            Assert.True(manager.Validate(false, false, true, false, false, false, false, true, false));
            Assert.True(manager.Save());

            var stock = new ItemStockProvider(_db.Context);
            stock.RebuildItemStockOrders(DateTime.Today, null);
            Assert.Equal(new[] { -4m, -1m }, new[] { stock.Get("A", 1).AvailableQuantity, stock.Get("B", 1).AvailableQuantity });
        }

        /// <summary>
        /// A bank receipt settles an open invoice of the customer (BankReceiptProvider, as the back
        /// office marks it): marked paid, the invoice owes nothing and the customer's account,
        /// debited by the invoice, is back to nothing; taken back, both are open again.
        /// </summary>
        [Fact]
        public void PaidBankReceiptSettlesTheOpenInvoice()
        {
            SalesDocumentManager manager = NewSale(_db.Context);
            AddLine(manager, "A", 1, 0m);
            manager.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
            manager.Calculate();
            Assert.True(manager.Validate(false, false, true, false, false, false, false, true, false));
            Assert.True(manager.Save());
            Guid invoice = manager.CurrentDocument.Guid;
            var sales = new SalesDocumentProvider(_db.Context);
            var accounts = new CheckingAccountCustomerProvider(_db.Context);
            Assert.Equal(-10m, accounts.GetCustomerBalance("C1"));

            var receipts = new BankReceiptProvider(EDocumentType.Sales, _db.Context);
            Assert.True(receipts.Save(new BankReceipt { Status = BankReceiptStatus.Issued, Document = sales.Get<SalesDocument>(invoice) }, true, ""));
            BankReceipt receipt = receipts.Get(invoice);
            receipt.NewStatus = BankReceiptStatus.Paid;
            Assert.True(receipts.Save(receipt, false, ""));
            Assert.Equal(BankReceiptStatus.Paid, receipts.Get(invoice).Status);
            Assert.Equal(0m, sales.Get<SalesDocument>(invoice).DueValue);
            Assert.Equal(0m, accounts.GetCustomerBalance("C1"));

            receipt = receipts.Get(invoice);
            receipt.NewStatus = BankReceiptStatus.Issued;
            Assert.True(receipts.Save(receipt, false, ""));
            Assert.Equal(10m, sales.Get<SalesDocument>(invoice).DueValue);
            Assert.Equal(-10m, accounts.GetCustomerBalance("C1"));
        }

        /// <summary>
        /// An order's line of 1.4 of which 1 was converted into an invoice: 0.4 of it is still to convert, as the
        /// conversions read the order's open lines (MariaDB, where their query runs).
        /// </summary>
        [Fact]
        public void FractionOfAConvertedLineIsStillToConvert()
        {
            _db.CheckAlsoOnMariaDb(database =>
            {
                if (database != "MariaDB")
                    return;
                Guid order = Guid.NewGuid(), line = Guid.NewGuid();
                var sales = new SalesDocumentProvider(Db.CurrentDatabase);
                sales.DocumentBodyInsert(new DocumentBodyBE
                {
                    Guid = line, DocumentGuid = order, ItemKeyId = "A", Quantity = 1.4m, RetailPrice = 10, TotalAmount = 14, EntityKeyId = "C1",
                    SortLevel = 1, CurrencyId = 1, CurrencyRate = 1, SessionDate = DateTime.Today
                }, "DocumentsBodys");
                new DocumentReferenceProvider(Db.CurrentDatabase).Save(new DocumentReferenceBE(order, line, 1m, Guid.NewGuid(), Guid.NewGuid(), DocumentRelationType.Conversion), true);

                SalesDocumentProvider.PendingConversionDetail pending = sales.GetPendingConversions(order, DocumentRelationType.Conversion)[line];
                Assert.Equal(1.4m, pending.Quantity);
                Assert.Equal(0.4m, pending.Available);
            });
        }

        /// <summary>
        /// The day's documents asked for by customer (the POS's document copy, 036 CopyDocUI): of a
        /// document of C1's and one of another customer's, only C1's is given.
        /// </summary>
        [Fact]
        public void DaysHeadersAskedForByCustomerAreOnlyThatCustomers()
        {
            foreach (string customer in new[] { "C1", "C2" })
                new SalesDocumentProvider(_db.Context).DocumentHeaderInsert(new DocumentHeaderBE { Guid = Guid.NewGuid(), DocumentTypeId = 1, InvoiceType = "FT", DocumentKeyId = "FT", SerieId = 1, Number = customer == "C1" ? 1 : 2,
                    EntityKeyId = customer, EntityDescription = customer, CreationDate = DateTime.Now, CloseDate = DateTime.Now, OsDate = DateTime.Now, CurrencyId = 1, CurrencyRate = 1, ATCUD = "0" }, "DocumentsHeaders");
            Assert.Equal(new[] { "C1" }, new RalnoRa.Data.Providers.DocumentHeaderProvider(_db.Context).GetAllHeaders(DateTime.Today, DateTime.Today, 0, 0, "C1").Select(h => h.EntityKeyId));
        }

        /// <summary>
        /// A stored document given another of its customer's addresses and a note keeps them when its header is
        /// written again, as an edited or suspended document is (SQLite and MariaDB).
        /// </summary>
        [Fact]
        public void HeaderWrittenAgainKeepsTheAddressAndNoteItWasGiven()
        {
            _db.CheckAlsoOnMariaDb(database =>
            {
                var headers = new RalnoRa.Data.Providers.DocumentHeaderProvider(Db.CurrentDatabase);
                var header = new DocumentHeaderBE { Guid = Guid.NewGuid(), DocumentTypeId = 2, InvoiceType = "FS", DocumentKeyId = "FS", SerieId = 1, Number = 1, Terminal = 1,
                    CloseUserId = 1, CreationUserId = 1, CreationDate = DateTime.Today, CloseDate = DateTime.Today, EntityKeyId = "C1", CurrencyId = 1, CurrencyRate = 1, EntityAddressId = 1 };
                headers.Insert(header, "DocumentsHeaders");
                header.EntityAddressId = 2;
                header.Obs = "Entregar de manhã";
                Assert.Equal(1, headers.Update(header, "DocumentsHeaders"));
                DocumentHeaderBE stored = headers.Get(header.Guid, "DocumentsHeaders");
                Assert.Equal(new object[] { 2, "Entregar de manhã" }, new object[] { stored.EntityAddressId, stored.Obs });
            });
        }

        /// <summary>
        /// On SQLite, a part of a save that is undone (a nested rollback) and the save's own commit
        /// after it leave the next save able to be undone: a change made in the next transaction and
        /// rolled back is gone.
        /// </summary>
        [Fact]
        public void AfterANestedRollbackAndItsOuterCommitTheNextTransactionCanBeUndone()
        {
            DbUniversal db = _db.Context;
            db.StartTransaction();
            db.StartTransaction();
            db.RollbackTransaction();
            db.CommitTransaction();

            db.StartTransaction();
            db.ExecuteCommand("UPDATE Items SET Description = 'Changed' WHERE KeyId = 'A';");
            db.RollbackTransaction();
            Assert.Equal("Item A", Convert.ToString(db.ExecuteScalarCommand("SELECT Description FROM Items WHERE KeyId = 'A';")));
        }
    }
}
