using System;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The budget of the account headings (ribbon "BusinessAccountBudgetHeading",
    /// AccountHeadingBudgetViewModel on AccountHeadingBudgetPresenter): the year's budget generated
    /// from last year's movements (mode 1), saved, and read back by the screen opened again.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BudgetJobTests
    {
        [Fact]
        public void AHeadingsBudgetIsGeneratedFromTheMovementsSavedAndReadBack()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, Name = "admin", IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    new AccountHeadingProvider().Save(new AccountHeadingBE { Id = 7, Name = "Rent", Description = "Office rent" }, true);
                    GlobalVars.LoadListAccountHeading();
                    new BusinessAccountProvider().Save(new BusinessAccount { Id = 1, Name = "Bank", Description = "Bank", AccountOwner = 1, CreditorSchemeId = "" }, true);
                    GlobalVars.LoadListBusinessAccount();
                    Assert.True(new BusinessAccountLedgerPresenter().Save(new BusinessAccountLedgerBE
                    {
                        BusinessAccountId = 1, AccountHeadingId = 7, Amount = 50m, BalanceType = BalanceTypes.debit, Comments = "March rent",
                        CreationDate = new DateTime(2025, 3, 1), PaymentDate = new DateTime(2025, 3, 1), IsManual = true, PaymentTypeId = 2, EntityKeyId = string.Empty, DocReferences = string.Empty
                    }, true));

                    var screen = new AccountHeadingBudgetViewModel();
                    Assert.Contains(screen.BudgetEntriesList, e => e.EntityId == 7);
                    Assert.Contains(screen.BudgetEntriesList, e => e.EntityId == -1);
                    screen.SelectedMode = 1;
                    ((ReportParameterList<int>)screen.ParameterGroups[0].Parameters[0]).Value = 2025;
                    ((ReportParameter<decimal>)screen.ParameterGroups[1].Parameters[0]).Value = 10m;
                    screen.CreateNewBudget(new CommandParameter("save"));

                    var reopened = new AccountHeadingBudgetViewModel();
                    Assert.Equal(new[] { DateTime.Today.Year }, reopened.Budgets);
                    BusinessAccountBudget rent = reopened.BudgetEntriesList.Single(e => e.EntityId == 7);
                    Assert.True(rent.Id > 0, string.Join("\n", dispatcher.Messages));
                    Assert.Equal(55m, rent.M3);
                    Assert.Equal(1, rent.T3);
                    Assert.Equal(0m, rent.M4);
                    Assert.Equal(-55m, new AccountHeadingBudgetPresenter().getValueByMonth(rent, new DateTime(2026, 3, 1)));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// A password protected account shared with the user (not its owner) is budgeted from the
        /// user's own movements only: the ones whose CreatedBy is the user's hashed name.
        /// </summary>
        [Fact]
        public void ASharedAccountIsBudgetedFromTheUsersOwnMovements()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, Name = "admin", IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    new BusinessAccountProvider().Save(new BusinessAccount { Id = 1, Name = "Safe", Description = "Safe", AccountOwner = 2, Password = Hash.GetHash("secret"), UserPermissions = "[\"1\"]", CreditorSchemeId = "" }, true);
                    GlobalVars.LoadListBusinessAccount();
                    var ledgers = new BusinessAccountLedgerPresenter();
                    foreach (var movement in new[] { Tuple.Create("admin", 40m), Tuple.Create("owner", 100m) })
                        Assert.True(ledgers.Save(new BusinessAccountLedgerBE
                        {
                            BusinessAccountId = 1, Amount = movement.Item2, BalanceType = BalanceTypes.credit, Comments = "Cash in", CreatedBy = Hash.GetHash(movement.Item1, Hash.HashType.SHA1),
                            CreationDate = new DateTime(2025, 3, 2), PaymentDate = new DateTime(2025, 3, 2), IsManual = true, PaymentTypeId = 2, EntityKeyId = string.Empty, DocReferences = string.Empty
                        }, true));

                    var screen = new BusinessAccountBudgetViewModel();
                    screen.SelectedMode = 1;
                    ((ReportParameterList<int>)screen.ParameterGroups[0].Parameters[0]).Value = 2025;
                    screen.CreateNewBudget(new CommandParameter("save"));

                    BusinessAccountBudget safe = new BusinessAccountBudgetViewModel().BudgetEntriesList.Single(e => e.EntityId == 1);
                    Assert.Equal(40m, safe.M3);
                    Assert.Equal(2, safe.T3);

                    // Without access (EntityAccessResult.None) the presenter takes the same own-movements path.
                    var presenter = new BusinessAccountBudgetPresenter();
                    var none = new BusinessAccountBudget { EntityId = 1 };
                    var partial = new BusinessAccountBudget { EntityId = 1 };
                    presenter.UpdateValuesFromLedger(none, 2025, EntityAccessResult.None);
                    Assert.Equal(40m, none.M3);
                    presenter.GetAverageMonthAmount(none, 1, EntityAccessResult.None);
                    presenter.GetAverageMonthAmount(partial, 1, EntityAccessResult.Partial);
                    Assert.Equal(partial.M3, none.M3);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>Mode 0 copies another year's budget, grown by the rate given.</summary>
        [Fact]
        public void ABudgetIsCopiedFromAnotherYearWithGrowth()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, Name = "admin", IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    new AccountHeadingProvider().Save(new AccountHeadingBE { Id = 7, Name = "Rent", Description = "Office rent" }, true);
                    GlobalVars.LoadListAccountHeading();
                    GlobalVars.LoadListBusinessAccount();

                    var screen = new AccountHeadingBudgetViewModel();
                    screen.BudgetEntriesList.Single(e => e.EntityId == 7).M5 = 200m;
                    Assert.True(screen.SaveBudget());

                    screen.NextBudget();
                    Assert.Equal(0m, screen.BudgetEntriesList.Single(e => e.EntityId == 7).M5);
                    screen.SelectedMode = 0;
                    ((ReportParameterList<int>)screen.ParameterGroups[0].Parameters[0]).Value = DateTime.Today.Year;
                    ((ReportParameter<decimal>)screen.ParameterGroups[0].Parameters[1]).Value = 5m;
                    screen.CreateNewBudget(new CommandParameter("save"));

                    Assert.Equal(new[] { DateTime.Today.Year, DateTime.Today.Year + 1 }, screen.Budgets);
                    Assert.Equal(210m, screen.BudgetEntriesList.Single(e => e.EntityId == 7).M5);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
