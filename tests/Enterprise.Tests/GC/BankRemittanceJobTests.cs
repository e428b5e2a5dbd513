using System;
using System.IO;
using System.Linq;
using System.Threading;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The bank remittance screen (ribbon BankRemittance, SEPA direct debits): customer C1's bank
    /// receipt of 30.00, due today on the company's remittance account, is found, saved on a
    /// remittance (the receipt is then remitted) and exported as the bank's pain.008 file, with the
    /// creditor's identifier and the customer's account and mandate; opened again by its number,
    /// the remittance shows its receipt and the receipts' due dates as its date range.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BankRemittanceJobTests
    {
        [Fact]
        public void ADueReceiptIsRemittedAndExportedAsSepaDirectDebits()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralnora-sepa-" + Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                using (var database = new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    DbUniversal db = database.Context;
                    new BusinessAccountProvider().Save(new BusinessAccount { Id = 1, Name = "Shop Lda", Description = "Bank", Type = (int)BusinessAccountType.Bank, CreditorSchemeId = "PT12ZZZ123456" }, true);
                    GlobalVars.LoadListBusinessAccount();
                    var banks = new BankAccountProvider();
                    banks.Save(new BankAccount { Id = 1, BankAccountType = BankAccountType.Account, EntityKeyId = "1", IBAN = "PT50000201231234567890154", SwiftCode = "CGDIPTPL", RemittanceAccount = true }, true);
                    banks.Save(new BankAccount { Id = 2, BankAccountType = BankAccountType.Entity, EntityKeyId = "C1", IBAN = "PT50003506510000000000033", SwiftCode = "CGDIPTPL" }, true);
                    GlobalVars.LoadListEntities();
                    var types = new DocumentTypeProvider(db);
                    types.Save(new XConfigDocumentsTypesBE { Id = 91, KeyId = "RBC", InvoiceType = "RBC", Description = "Remittance", DocumentType = 4 }, true);
                    GlobalVars.GlobalListXConfigDocumentsTypes.Add(types.Get("RBC"));

                    var sale = new DocumentHeaderBE
                    {
                        Guid = Guid.NewGuid(), DocumentTypeId = 1, InvoiceType = "FT", DocumentKeyId = "FT", SerieId = 1, Number = 1, EntityKeyId = "C1", EntityDescription = "Customer", Total = 30m, DueValue = 30m,
                        CreationDate = DateTime.Today, CloseDate = DateTime.Today, OsDate = DateTime.Now, DueDate = DateTime.Today, CurrencyId = 1, CurrencyRate = 1, ATCUD = "0"
                    };
                    new SalesDocumentProvider(db).DocumentHeaderInsert(sale, "DocumentsHeaders");
                    new BankReceiptProvider(EDocumentType.Invoice, db).Save(new BankReceipt { Document = { Guid = sale.Guid }, Status = BankReceiptStatus.Issued, BankAccount = 1, EntityBankAccount = banks.Get("C1", BankAccountType.Entity), DirectDebitId = "MANDATE-1" }, true);

                    var screen = new BankRemittanceViewModel();
                    Assert.NotNull(screen.Menu);
                    Assert.Equal(1, screen.BankId);
                    CommandBroker.Command("Verify", screen.ViewId).Execute(new CommandParameter("Verify"));
                    BankReceipt receipt = Assert.Single(screen.ListBankReceipt);
                    Assert.Equal(30m, receipt.Document.TotalAmount);

                    // The export's completion marks the remittance exported and saves it again (off the test's thread);
                    // that save ends by replacing the receipts it was saved with, so the test waits for that.
                    object saved = null;
                    screen.ShowExportDialogRequest += (s, e) => { saved = screen.BankRemittance.OriginalListBankReceipt; screen.ExportPath = folder; screen.Export = true; };
                    CommandBroker.Command("export", screen.ViewId).Execute(new CommandParameter("export"));
                    Assert.True(SpinWait.SpinUntil(() => Directory.GetFiles(folder).Length > 0 && screen.BankRemittance.Exported && !ReferenceEquals(saved, screen.BankRemittance.OriginalListBankReceipt), 10000), string.Join("\n", dispatcher.Messages));

                    Assert.Equal(BankReceiptStatus.Remitted, new BankReceiptProvider(EDocumentType.Invoice, db).Get(sale.Guid).Status);
                    var reopened = new BankRemittanceViewModel();
                    reopened.Number = screen.BankRemittance.Number;
                    Assert.Equal(sale.Guid, Assert.Single(reopened.ListBankReceipt).Document.Guid);
                    Assert.Equal(DateTime.Today, reopened.InitialDate);
                    string xml = File.ReadAllText(Directory.GetFiles(folder).Single());
                    foreach (string part in new[] { "pain.008.001.02", "<CtrlSum>30", "PT12ZZZ123456", "PT50003506510000000000033", "<MndtId>MANDATE-1</MndtId>", "<SeqTp>" })
                        Assert.Contains(part, xml);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
                Directory.Delete(folder, true);
            }
        }

        /// <summary>A customer's mandate asked for by its end-to-end id alone is filled with its stored values.</summary>
        [Fact]
        public void AMandateIsFilledFromItsEndToEndId()
        {
            using (var database = new SalesDatabase())
            {
                var mandates = new CustomerDirectDebitProvider(database.Context);
                var mandate = new CustomerDirectDebit { MandateId = "MANDATE-1", EntityKeyId = "C1", EntityBankAccountId = 2, Status = DirectDebitStatus.Active };
                mandates.Save(mandate, true);
                var asked = new CustomerDirectDebit { EndToEndId = mandate.EndToEndId };
                mandates.Fill(asked);
                Assert.Equal(new object[] { "MANDATE-1", "C1", 2, DirectDebitStatus.Active }, new object[] { asked.MandateId, asked.EntityKeyId, asked.EntityBankAccountId, asked.Status });
            }
        }
    }
}
