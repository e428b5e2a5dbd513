using System;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The back office's cashier opening (OpenCashierViewModel, as the main window and the cashier
    /// management screen open it): the cashier asked for is offered with its working capital and
    /// is opened with the amount given; with no cashier chosen (none of that id) the opening is refused.
    /// The closing (CloseCashierViewModel) closes the open session with the cash counted; a
    /// cashier with no open session isn't closed.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class OpenCashierJobTests
    {
        [Fact]
        public void ACashierIsOpenedWithTheAmountGiven()
        {
            using (var db = new SalesDatabase())
            {
                new BusinessAccountProvider().Save(new BusinessAccount
                {
                    Id = 1, Name = "Cashier 1", Description = "Cashier 1", CreditorSchemeId = "", Type = (int)BusinessAccountType.Cashier, WorkingCapital = 50m
                }, true);
                Assert.False(new OpenCashierViewModel(99).OpenCashier().Success);

                var screen = new OpenCashierViewModel(1);
                Assert.Equal(50m, screen.Amount);
                screen.Amount = 60m;
                FunctionResponse response = screen.OpenCashier();
                Assert.True(response.Success, response.GetErrorMessage());
                Assert.True(new CashierAccountSessionProvider().IsOpenCashier(1));
                Assert.Equal(60m, Convert.ToDecimal(db.Context.ExecuteScalarCommand("SELECT SUM(Amount) FROM BusinessAccountLedger WHERE BusinessAccountId = 1;")));
            }
        }

        [Fact]
        public void AnOpenCashierIsClosedWithTheCashCounted()
        {
            using (new SalesDatabase())
            {
                new BusinessAccountProvider().Save(new BusinessAccount
                {
                    Id = 1, Name = "Cashier 1", Description = "Cashier 1", CreditorSchemeId = "", Type = (int)BusinessAccountType.Cashier, WorkingCapital = 50m
                }, true);
                Assert.True(new OpenCashierViewModel(1).OpenCashier().Success);

                var screen = new CloseCashierViewModel(false, new BusinessAccountProvider().Get(1), null) { DeclaredAmount = 50m };
                FunctionResponse response = screen.CloseCashier();
                Assert.True(response.Success, response.GetErrorMessage());
                Assert.False(new CashierAccountSessionProvider().IsOpenCashier(1));
                Assert.False(screen.CloseCashier().Success);
            }
        }
    }
}
