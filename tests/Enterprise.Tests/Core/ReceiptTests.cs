using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// Receipts as the POS's receipt screen (036 DocumentUI) makes them through ReceiptDocumentProvider:
    /// the customer's open invoices listed, one paid in two receipts, a receipt cancelled; and as the
    /// back office's receipt screen makes them.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ReceiptTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();
        private readonly XConfigDocumentsTypesBE _receiptType;

        public ReceiptTests()
        {
            // A receipt type: it credits the customer's account (flow 2), as receipts do.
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

        /// <summary>An invoice of one A (10.00) on the customer's account.</summary>
        private Guid SellOnAccount()
        {
            var manager = new SalesDocumentManager(_db.Context, EDocumentType.Sales);
            new SalesDocumentDetailManager(manager, true, _db.Context) { CanDisplayMessages = false, ValidateSalesBelowCostPrice = false };
            manager.UsePosMode = true;
            manager.Init(1, 1);
            manager.DefaultWarehouseId = 1;
            manager.SetEntity(new EntityProvider(_db.Context).Get("C1"), true);
            SalesDocumentDetailManager lines = manager.DetailManager;
            lines.Init(false, true);
            lines.SetItem(GlobalVars.GlobalDictionaryItems["A"], null, ItemDetailAdditionFlags.validate | ItemDetailAdditionFlags.validateStock | ItemDetailAdditionFlags.noValidateItemType);
            lines.SetQuantity(1, true, true);
            lines.Commit(false, true, false);
            manager.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
            manager.Calculate();
            Assert.True(manager.Validate(false, false, true, false, false, false, false, true, false));
            Assert.True(manager.Save());
            return manager.CurrentDocument.Guid;
        }

        /// <summary>
        /// A receipt numbered as the receipt screen numbers it, paying "amount" of the pending
        /// document in cash, its tax split from the document's open tax lines.
        /// </summary>
        private ReceiptHeaderBE NewReceipt(ReceiptDocumentProvider receipts, ReceiptBodyBE pending, int number, decimal amount)
        {
            var receipt = new ReceiptHeaderBE
            {
                DocumentTypeId = _receiptType.Id,
                SerieId = 1,
                Number = number,
                CreationDate = DateTime.Now,
                EntityKeyId = "C1",
                EntityDescription = "Customer",
                Terminal = 1
            };
            pending.SignedToPayHolder = true;
            pending.ToPayValueHolder = amount;
            pending.Guid = Guid.NewGuid();
            foreach (ReceiptTaxDetailBE open in new ReceiptTaxDetailProvider(_db.Context).GetDocumentTaxPreviousDetailsList(pending.Number, pending.SerieId, pending.DocumentTypeId, _receiptType.CheckingAccountFlow))
            {
                pending.ReceiptTaxDetailList.Add(new ReceiptTaxDetailBE
                {
                    TaxId = open.TaxId,
                    TaxValue = open.TaxValue,
                    Total = open.Total,
                    NetAmount = amount,
                    DueValue = open.DueValue - amount,
                    TotalIncome = Math.Round(amount / (1 + open.TaxValue / 100), 2),
                    TotalTaxes = amount - Math.Round(amount / (1 + open.TaxValue / 100), 2)
                });
            }
            pending.NetAmount = pending.ToPayValueHolder;
            receipt.ReceiptBodyList.Add(pending);
            receipt.Total = amount;
            receipt.ReceiptPaymentDetailList = receipts.BuilFromInvoicePaymentDetails(
                new List<InvoicePaymentDetailsBE> { new InvoicePaymentDetailsBE { PaymentTypeId = 1, CurrencyId = 1, CurrencyRate = 1, Total = amount, PaymentMechanism = "NU" } },
                receipt.Guid);
            return receipt;
        }

        /// <summary>
        /// The open invoice is listed for the customer; 4.00 then 6.00 paid in two receipts leave
        /// it owing 6.00 then nothing, the customer's account following (-10, -6, 0); the first
        /// receipt cancelled leaves 4.00 owed and listed again, and is kept marked deleted.
        /// </summary>
        [Fact]
        public void ReceiptsSettleTheOpenInvoiceAndACancellationReopensIt()
        {
            Guid invoice = SellOnAccount();
            var receipts = new ReceiptDocumentProvider(_db.Context);
            var accounts = new CheckingAccountCustomerProvider(_db.Context);
            var sales = new SalesDocumentProvider(_db.Context);
            Assert.Equal(-10m, accounts.GetCustomerBalance("C1"));

            ReceiptBodyBE pending = Assert.Single(receipts.GetAllPendingDocuments("C1", _receiptType));
            Assert.Equal(new[] { 10m, 10m }, new[] { pending.Total, pending.DueValue });
            Assert.Equal(invoice, pending.InvoiceGuid);

            ReceiptHeaderBE first = NewReceipt(receipts, pending, 1, 4m);
            Assert.True(receipts.Save(first, true));
            Assert.Equal(6m, sales.Get<SalesDocument>(invoice).DueValue);
            Assert.Equal(-6m, accounts.GetCustomerBalance("C1"));
            Assert.Equal(6m, Assert.Single(receipts.GetAllPendingDocuments("C1", _receiptType)).DueValue);
            Assert.True(receipts.ReceiptContainsDocument(pending.DocumentTypeId, pending.SerieId, pending.Number));

            ReceiptHeaderBE stored = receipts.ReceiptHeaderSelect(1, 1, _receiptType.Id);
            Assert.Equal(4m, stored.Total);
            Assert.Equal("RC 1/1", stored.DocumentIdentifier);
            Assert.Equal(4m, Assert.Single(stored.ReceiptBodyList).NetAmount);
            Assert.Equal("NU", Assert.Single(stored.ReceiptPaymentDetailList).PaymentMechanism);
            Assert.Equal(stored.Guid, receipts.ReceiptHeaderSelect(stored.Id).Guid);

            ReceiptHeaderBE second = NewReceipt(receipts, Assert.Single(receipts.GetAllPendingDocuments("C1", _receiptType)), 2, 6m);
            Assert.True(receipts.Save(second, true));
            Assert.Equal(0m, sales.Get<SalesDocument>(invoice).DueValue);
            Assert.Equal(0m, accounts.GetCustomerBalance("C1"));
            Assert.Empty(receipts.GetAllPendingDocuments("C1", _receiptType));
            Assert.Equal(new[] { 2, 1 }, receipts.GetAll(new DocumentSelectionCriteria(), false).Select(x => x.Number).OrderByDescending(x => x).ToArray());

            Assert.True(receipts.Delete(first));
            Assert.True(receipts.ReceiptHeaderSelect(first.Guid).Deleted);
            Assert.Equal(4m, sales.Get<SalesDocument>(invoice).DueValue);
            Assert.Equal(-4m, accounts.GetCustomerBalance("C1"));
            Assert.Equal(4m, Assert.Single(receipts.GetAllPendingDocuments("C1", _receiptType)).DueValue);
        }

        /// <summary>
        /// The back office's receipt screen (ReceiptDocumentViewModel, as the ribbon opens it with
        /// the receipts' nature): the customer's open invoice is its line; with nothing marked it is
        /// not stored; marked whole and paid in cash it is stored numbered, reads back through the
        /// presenter and leaves the invoice owing nothing.
        /// </summary>
        [Fact]
        public void TheReceiptScreenPaysTheOpenInvoice()
        {
            Guid invoice = SellOnAccount();
            var screen = new ReceiptDocumentViewModel("RC");
            screen.AccountId = "C1";
            Assert.Equal(10m, Assert.Single(screen.Model.Details).DueValue);
            screen.ReceiptPresenter.DocumentPaymentDetailsRequest += (sender, e) =>
            {
                e.PaymentDetails = new List<InvoicePaymentDetailsBE> { new InvoicePaymentDetailsBE { PaymentTypeId = 1, PaymentMechanism = "NU", CurrencyId = 1, CurrencyRate = 1, Total = 10m } };
                e.Handled = true;
            };
            screen.SaveDocument(null);
            Assert.True(screen.CanEditDocument);

            screen.MarkedForPaymentHeader = true;
            screen.SaveDocument(null);
            Assert.False(screen.CanEditDocument);
            ReceiptDocument stored = new ReceiptDocumentPresenter("RC").GetEntity(screen.Model.Guid.ToString());
            Assert.Equal(10m, stored.PaidAmount);
            Assert.Equal(invoice, Assert.Single(stored.Details).InvoiceGuid);
            Assert.Equal(0m, new SalesDocumentProvider(_db.Context).Get<SalesDocument>(invoice).DueValue);
        }

        /// <summary>
        /// A payment line paid by MB Way, written and then saved again as an existing line, keeps its
        /// one MB Way detail (MariaDB, where the details are kept).
        /// </summary>
        [Fact]
        public void PaymentLineSavedAgainKeepsItsOneMBWayDetail()
        {
            _db.CheckAlsoOnMariaDb(database =>
            {
                if (database != "MariaDB")
                    return;
                var payment = new ReceiptPaymentDetailBE
                {
                    Guid = Guid.NewGuid(),
                    DocumentGuid = Guid.NewGuid(),
                    PaymentTypeId = 1,
                    CurrencyId = 1,
                    CurrencyRate = 1,
                    NetAmount = 10m,
                    PaymentMechanism = "MB",
                    PaymentMBWayDetail = new PaymentMBWayDetail { Guid = Guid.NewGuid(), PhoneNumber = "912345678", TransactionId = "T1", Amount = 10m }
                };
                var payments = new ReceiptPaymentDetailProvider(Db.CurrentDatabase);
                Assert.True(payments.Save(payment, true));
                Assert.True(payments.Save(payment, false));
                Assert.Equal(1, Convert.ToInt32(Db.CurrentDatabase.ExecuteScalarCommand("SELECT COUNT(*) FROM MbwayPaymentDetails;")));
            });
        }

        /// <summary>
        /// A payment line paid by cheque, read back with its details, keeps the cheque's payment
        /// type (SQLite and MariaDB).
        /// </summary>
        [Fact]
        public void PaymentLinePaidByChequeKeepsTheChequesPaymentType()
        {
            _db.CheckAlsoOnMariaDb(database =>
            {
                var cheque = new PaymentBankDetail { Guid = Guid.NewGuid(), PaymenTypeId = 2, PaymentMechanism = "CH", DeferredDate = DateTime.Today, AccountNumber = "", CheckSequenceNumber = "123", Amount = 10m, Observation = "", BankKeyId = "", BankDescription = "" };
                var payment = new ReceiptPaymentDetailBE
                {
                    Guid = Guid.NewGuid(),
                    DocumentGuid = Guid.NewGuid(),
                    PaymentTypeId = 2,
                    CurrencyId = 1,
                    CurrencyRate = 1,
                    NetAmount = 10m,
                    PaymentMechanism = "CH",
                    ChildGuid = cheque.Guid,
                    PaymentBankDetail = cheque
                };
                var payments = new ReceiptPaymentDetailProvider(Db.CurrentDatabase);
                Assert.True(payments.Save(payment, true));
                Assert.Equal(2, payments.Get(payment.Guid, true).PaymentBankDetail.PaymenTypeId);
            });
        }

        /// <summary>
        /// A receipt without lines or type is not written; cancelling one that was never stored
        /// says so.
        /// </summary>
        [Fact]
        public void ReceiptWithoutLinesIsNotSaved()
        {
            var receipts = new ReceiptDocumentProvider(_db.Context);
            Assert.False(receipts.Save(new ReceiptHeaderBE { DocumentTypeId = _receiptType.Id, Number = 1, SerieId = 1, EntityKeyId = "C1" }, true));
            Assert.False(receipts.Save(new ReceiptHeaderBE { Number = 1, SerieId = 1, EntityKeyId = "C1", ReceiptBodyList = { new ReceiptBodyBE() } }, true));
            Assert.Empty(receipts.GetAll(new DocumentSelectionCriteria(), false));
            Assert.False(receipts.Delete(new ReceiptHeaderBE()));
        }

        /// <summary>On MariaDB, receipts picked by their customer's sales zone are the receipts of that zone's customers.</summary>
        [Fact]
        public void ReceiptsArePickedByTheirCustomersSalesZone()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            DbUniversal sqlite = _db.Context;
            try
            {
                using (var maria = new SalesDatabase(DatabaseType.MySql))
                {
                    maria.Context.ExecuteCommand("UPDATE Entities SET SalesZoneId = 3 WHERE KeyId = 'C1'; INSERT INTO ReceiptsHeaders (DocumentTypeId, SerieId, Number, CreationDate, CreationUserId, EntityKeyId) VALUES (1, 1, 1, NOW(), 1, 'C1');");
                    Assert.Single(maria.Context.GetAllHeaderIds(new DocumentSelectionCriteria { IsReceipt = true, InitialSalesZone = 3, FinalSalesZone = 3 }));
                }
            }
            finally
            {
                Db.CurrentDatabase = sqlite;
            }
        }
    }
}
