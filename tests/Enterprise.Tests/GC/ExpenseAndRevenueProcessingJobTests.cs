using System;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The processing of expenses and revenues (ExpenseAndRevenueProcessingViewModel): a pending
    /// movement is listed, processed, and then counts in its account's balance.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ExpenseAndRevenueProcessingJobTests
    {
        [Fact]
        public void APendingRevenueIsProcessedIntoTheAccount()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, Name = "admin", IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    new BusinessAccountProvider().Save(new BusinessAccount { Id = 1, Name = "Bank", Description = "Bank", AccountOwner = 1, CreditorSchemeId = "" }, true);
                    GlobalVars.LoadListBusinessAccount();
                    var ledgers = new BusinessAccountLedgerPresenter();
                    Assert.True(ledgers.Save(new BusinessAccountLedgerBE
                    {
                        BusinessAccountId = 1, Amount = 30m, BalanceType = BalanceTypes.credit, Comments = "Monthly rent received", IsPending = true,
                        CreationDate = DateTime.Today, PaymentDate = DateTime.Today, PaymentTypeId = 2, EntityKeyId = string.Empty, DocReferences = string.Empty
                    }, true));
                    Assert.Equal(0m, ledgers.GetBusinessAccountBalance(1));

                    var screen = new ExpenseAndRevenueProcessingViewModel();
                    Assert.Single(screen.MovementList);
                    Assert.True(screen.ProcessMovements());

                    Assert.Empty(screen.MovementList);
                    Assert.Equal(30m, ledgers.GetBusinessAccountBalance(1));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// A user left out of the user list of the only account, a password protected one, opens
        /// the screen without that account's movements.
        /// </summary>
        [Fact]
        public void AUserLeftOutOfAProtectedAccountDoesNotSeeItsMovements()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, Name = "admin", IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    new BusinessAccountProvider().Save(new BusinessAccount { Id = 1, Name = "Safe", Description = "Safe", AccountOwner = 2, Password = Hash.GetHash("secret"), UserPermissions = "[\"2\"]", CreditorSchemeId = "" }, true);
                    GlobalVars.LoadListBusinessAccount();
                    Assert.True(new BusinessAccountLedgerPresenter().Save(new BusinessAccountLedgerBE
                    {
                        BusinessAccountId = 1, Amount = 30m, BalanceType = BalanceTypes.credit, Comments = "Cash in", IsPending = true,
                        CreationDate = DateTime.Today, PaymentDate = DateTime.Today, PaymentTypeId = 2, EntityKeyId = string.Empty, DocReferences = string.Empty
                    }, true));

                    Assert.Empty(new ExpenseAndRevenueProcessingViewModel().MovementList);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
