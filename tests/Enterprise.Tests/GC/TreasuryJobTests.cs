using System;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The treasury ledger as the back office keeps it through BusinessAccountLedgerPresenter: a
    /// deposit entered by hand on the bank account (a credit to it), then transferred to the safe on
    /// another date.
    /// The bank account keeps the deposit and its reversal (balance back to nothing), the safe
    /// gets the amount, due as many days after the new date as the deposit was.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class TreasuryJobTests
    {
        [Fact]
        public void AMovementEnteredOnAnAccountIsTransferredToAnother()
        {
            using (new SalesDatabase())
            {
                new BusinessAccountProvider().Save(new BusinessAccount { Id = 1, Name = "Bank", Description = "Bank", CreditorSchemeId = "" }, true);
                new BusinessAccountProvider().Save(new BusinessAccount { Id = 2, Name = "Safe", Description = "Safe", CreditorSchemeId = "" }, true);
                GlobalVars.LoadListBusinessAccount();
                var presenter = new BusinessAccountLedgerPresenter();
                var created = new DateTime(2026, 3, 2);
                var deposit = new BusinessAccountLedgerBE
                {
                    BusinessAccountId = 1, Amount = 100m, BalanceType = BalanceTypes.credit, Comments = "Deposit",
                    CreationDate = created, PaymentDate = created.AddDays(3), IsManual = true, PaymentTypeId = 2, EntityKeyId = string.Empty, DocReferences = string.Empty
                };
                Assert.True(presenter.Save(deposit, true));
                Assert.Equal(100m, presenter.GetBusinessAccountBalance(1));

                int depositId = deposit.Id;
                var moved = new DateTime(2026, 3, 10);
                Assert.True(presenter.AccountTransfer(presenter.GetBusinessAccountLedger(depositId), 2, moved));

                Assert.Equal(0m, presenter.GetBusinessAccountBalance(1));
                Assert.Equal(100m, presenter.GetBusinessAccountBalance(2));
                BusinessAccountLedgerBE received = presenter.GetBusinessAccountLedgerByAccount(2).Single();
                Assert.Equal(depositId, received.OriginalTransferId);
                Assert.Equal(moved.AddDays(3), received.PaymentDate);
                Assert.Contains("Bank", received.Comments);
            }
        }
    }
}
