using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The treasury movements screen (ribbon BusinessAccountLedger): a deposit entered by hand on
    /// the account and saved from the ribbon is listed when the screen is opened again, with the
    /// account's balance; marked reconciled from the grid, it stays so.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BusinessAccountLedgerJobTests
    {
        [Fact]
        public void AMovementEnteredOnTheScreenIsListedWithTheBalance()
        {
            using (new SalesDatabase())
            {
                new BusinessAccountProvider().Save(new BusinessAccount { Id = 1, Name = "Bank", Description = "Bank", CreditorSchemeId = "" }, true);
                GlobalVars.LoadListBusinessAccount();
                var screen = new BusinessAccountLedgerViewModel();
                screen.NewEntityRequest();
                screen.SelectedDocument.Amount = 75m;
                screen.SelectedDocument.PaymentTypeId = 2;
                screen.SelectedDocument.Comments = "Deposit";
                Assert.True(screen.Save());
                screen.SaveIsPending(true, 'R');

                var reopened = new BusinessAccountLedgerViewModel();
                BusinessAccountLedgerBE movement = Assert.Single(reopened.LedgerDocuments);
                Assert.Equal(new object[] { 75m, "Deposit", true }, new object[] { movement.Amount, movement.Comments, movement.IsReconciled });
                Assert.Equal(75m, reopened.Balance);
            }
        }
    }
}
