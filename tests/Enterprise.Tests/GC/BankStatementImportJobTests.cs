using System;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The bank statement import of the treasury movements screen: the statement layout set up on
    /// the settings window (a row pasted, its columns chosen, a heading pattern), then a statement
    /// copied from the bank read by the import window: the row matching the account's open
    /// movement (within its heading's date tolerance) reconciles it, the fee row becomes a new
    /// movement of the pattern's heading, the header row is passed over.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BankStatementImportJobTests
    {
        [Fact]
        public void AStatementReconcilesTheMatchingMovementAndAddsTheRest()
        {
            using (new SalesDatabase())
            {
                new BusinessAccountProvider().Save(new BusinessAccount { Id = 1, Name = "Bank", Description = "Bank", CreditorSchemeId = "" }, true);
                GlobalVars.LoadListBusinessAccount();
                var ledger = new BusinessAccountLedgerProvider();
                Assert.True(ledger.Save(new BusinessAccountLedgerBE
                {
                    BusinessAccountId = 1, Amount = 120.50m, BalanceType = BalanceTypes.credit, CreationDate = new DateTime(2024, 3, 4), PaymentDate = new DateTime(2024, 3, 4),
                    Comments = "Invoice 7", DocReferences = "", EntityKeyId = "", IsManual = true, CurrencyId = 1, CurrencyRate = 1
                }, true));

                var settings = new BusinessAccountExtractImportConfigViewModel(1);
                settings.initConfigView();
                settings.PasteAction_Click(settings.ClipboardParserRow("05/03/2024\tTRANSF CLIENTE\t\t120,50\r\n"));
                Assert.Equal(5, settings.Columns.Count);
                settings.CreationDateColumn = 1;
                settings.DescriptionColumn = 2;
                settings.DebtColumn = 3;
                settings.CreditColumn = 4;
                settings.DefaultHeadingId = 3;
                settings.Model.DateToleranceByHeading[3] = 2;
                settings.Model.HeadingDictionary[5] = "^COMISS";
                Assert.True(settings.SaveModelConfig());

                var import = new BusinessAccountExtractImportViewModel(1);
                import.PasteAction("Data\tDescrição\tDébito\tCrédito\r\n05/03/2024\tTRANSF CLIENTE\t\t120,50\r\n06/03/2024\tCOMISSAO MANUTENCAO\t2,50\t\r\n");
                Assert.Equal("Invoice 7", Assert.Single(import.OldMovements).Comments);
                BusinessAccountLedgerWithWindowParameters fee = Assert.Single(import.NewMovements);
                Assert.Equal(new object[] { 2.50m, BalanceTypes.debit, 5 }, new object[] { fee.Amount, fee.BalanceType, fee.Ledger.AccountHeadingId });

                import.Ok_Click();
                var stored = ledger.GetBusinessAccountLedgerByAccount(1);
                Assert.Equal(2, stored.Count);
                Assert.All(stored, x => Assert.True(x.IsReconciled));
                Assert.Equal(new DateTime(2024, 3, 5), stored.Single(x => x.Comments == "Invoice 7").PaymentDate);
                Assert.Equal(118.00m, ledger.GetTotalBalanceOfAccount(1));
            }
        }
    }
}
