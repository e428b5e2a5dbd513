using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The receipts the back office's wizards make from pending documents: the client/supplier
    /// matching-accounts wizard (its receipt of an entity's pending documents for the matched
    /// amount, made as its matchAccount does) and the MB references receipts wizard (which makes a
    /// receipt only while every referenced document still owes something).
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class MatchingAccountsJobTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();
        private readonly XConfigDocumentsTypesBE _receiptType;

        public MatchingAccountsJobTests()
        {
            _db.Context.ExecuteCommand("INSERT INTO XConfigDocumentsTypes (Id, KeyId, InvoiceType, Description, DocumentType, CheckingAccountFlow, StockFlow, CashierFlow, EntityType) " +
                                       "VALUES (10, 'RC', 'RC', 'Recibo', " + (int)EDocumentType.Sales + ", 2, 0, 1, 0);");
            _receiptType = new XConfigDocumentsTypesBE { Id = 10, KeyId = "RC", InvoiceType = "RC", Description = "Recibo", CheckingAccountFlow = 2 };
            GlobalVars.GlobalListXConfigDocumentsTypes.Add(_receiptType);
        }

        public void Dispose()
        {
            GlobalVars.GlobalListXConfigDocumentsTypes.Remove(_receiptType);
            _db.Dispose();
        }

        /// <summary>An invoice of one A (10.00) on customer C1's account.</summary>
        private Guid SellOnAccount()
        {
            var manager = new SalesDocumentManager(_db.Context, EDocumentType.Sales);
            new SalesDocumentDetailManager(manager, true, _db.Context) { CanDisplayMessages = false, ValidateSalesBelowCostPrice = false };
            manager.UsePosMode = true;
            manager.Init(1, 1);
            manager.DefaultWarehouseId = 1;
            manager.SetEntity(new EntityProvider(_db.Context).Get("C1"), true);
            manager.DetailManager.Init(false, true);
            manager.DetailManager.SetItem(GlobalVars.GlobalDictionaryItems["A"], null, ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.noValidateItemType);
            manager.DetailManager.SetQuantity(1, true, true);
            manager.DetailManager.Commit(false, true, false);
            manager.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
            manager.Calculate();
            Assert.True(manager.Validate(false, false, true, false, false, false, false, true, false));
            Assert.True(manager.Save());
            return manager.CurrentDocument.Guid;
        }

        /// <summary>
        /// C1 owes two invoices of 10.00; the matched amount 15.00 pays the older whole and 5.00 of
        /// the other; the receipt is stored and leaves the second owing 5.00, the only one of the
        /// two still pending (the MB wizard's check).
        /// </summary>
        [Fact]
        public void TheMatchedAmountPaysThePendingDocumentsInOrder()
        {
            Guid first = SellOnAccount();
            Guid second = SellOnAccount();
            var provider = new ReceiptDocumentProvider(_db.Context);

            Dictionary<string, List<ReceiptBodyBE>> pending = provider.GetAllPendingDocumentsForAllEntities(new List<string> { "C1", "NOBODY" });
            Assert.Equal(new[] { "C1" }, pending.Keys.ToArray());
            Assert.Equal(new[] { first, second }, pending["C1"].Select(x => x.InvoiceGuid).ToArray());
            Assert.All(pending["C1"], x => Assert.Equal(10m, x.TotalToPay));

            var presenter = new ReceiptDocumentPresenter("RC");
            presenter.InitializeNewDocument();
            presenter.SetType(_receiptType.Id);
            presenter.SetSeries(1);
            presenter.ReceiptManager.SetCustomer(new EntityProvider(_db.Context).Get("C1"), false, false);
            presenter.ReceiptManager.SetDocumentDetails(pending["C1"].Select(x => provider.BuildDetailFromBody(x, new List<TaxValue>())).ToList());
            presenter.ReceiptManager.SetTotalAmountToPay(15m);
            presenter.ReceiptManager.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 1));

            Assert.Equal(new[] { 10m, 5m }, presenter.CurrentDocument.Details.Select(x => x.PaidAmount).ToArray());
            Assert.Equal(15m, presenter.CurrentDocument.TotalAmount);
            Assert.True(presenter.ReceiptManager.Validate());
            Assert.True(presenter.ReceiptManager.Save());

            var sales = new SalesDocumentProvider(_db.Context);
            Assert.Equal(new[] { 0m, 5m }, new[] { sales.Get<SalesDocument>(first).DueValue, sales.Get<SalesDocument>(second).DueValue });
            ReceiptBodyBE left = Assert.Single(provider.GetPendingDocuments(new[] { first, second }));
            Assert.Equal(new object[] { second, 5m }, new object[] { left.InvoiceGuid, left.DueValue });
        }
    }
}
