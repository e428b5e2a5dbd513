using System;
using System.Linq;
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
    /// Back office ribbon screens that keep settings of the treasury and of the customers, each
    /// through its view model as the ribbon opens it, stored and read back on a new database.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class BackOfficeRibbonJobTests
    {
        private static void OnNewDatabase(Action<PlainMessageDispatcher> job)
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    job(dispatcher);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        [Fact]
        public void ACurrencyIsStoredAndTheReferenceCurrencyKept()
        {
            OnNewDatabase(dispatcher =>
            {
                var screen = new CurrencyViewModel();
                screen.Currency.KeyId = "USD";
                screen.Currency.Description = "Dollar";
                screen.Currency.EuroConvertionRate = 1.1m;
                screen.SaveEntity(null);
                Assert.Contains(GlobalVars.GlobalCurrencyList, x => x.KeyId == "USD" && x.EuroConvertionRate == 1.1m);

                int reference = GlobalVars.GlobalCurrency.Id;
                new CurrencyViewModel { Currency = GlobalVars.GlobalCurrency }.DeleteEntity(null);
                Assert.Contains(new CurrencyProvider().GetAll(), x => x.Id == reference);
            });
        }

        [Fact]
        public void AnAccountTypeIsStoredAndKeptWhileAnAccountHasIt()
        {
            OnNewDatabase(dispatcher =>
            {
                var screen = new AccountTypeViewModel();
                screen.AccountType.Description = "Savings";
                screen.SaveEntity(null);
                int id = screen.AccountType.Id;
                Assert.Contains(GlobalVars.GlobalListAccountType, x => x.Id == id && x.Description == "Savings");

                new BusinessAccountProvider().Save(new BusinessAccount { Id = 1, Name = "Bank", Description = "Bank", CreditorSchemeId = "", Type = id }, true);
                screen.DeleteEntity(null);
                Assert.NotNull(new AccountTypeProvider().Get(id));
            });
        }

        [Fact]
        public void ACustomerGroupGivesItsValuesToItsCustomers()
        {
            OnNewDatabase(dispatcher =>
            {
                var screen = new EntityGroupsViewModel();
                screen.EntityGroup.Description = "Wholesale";
                screen.EntityGroup.Discount = 5m;
                screen.EntityGroup.PriceLine = 2;
                screen.SaveEntity(null);
                Db.CurrentDatabase.ExecuteCommand("UPDATE Entities SET EntityGroupId = @p_id WHERE KeyId = 'C1';", Db.CurrentDatabase.CreateParameter("@p_id", screen.EntityGroup.Id));

                screen.ApplySettingsToCustomers();
                Entity customer = new EntityProvider().Get("C1");
                Assert.Equal(5m, customer.Discount);
                Assert.Equal(2, customer.PriceLine);
            });
        }

        [Fact]
        public void ACustomersContactIsStoredWithTheCustomer()
        {
            OnNewDatabase(dispatcher =>
            {
                var screen = new EntityContactsViewModel("C1", true);
                screen.Contact.Name = "Ana";
                screen.Contact.Email1 = "ana@example.com";
                screen.SaveEntity(null);
                Assert.False(screen.IsNew, string.Join("\n", dispatcher.Messages));
                Assert.Contains(new EntityContactsProvider().GetEntityContactsByEntityKeyId("C1"), x => x.Name == "Ana" && x.Email1 == "ana@example.com");
            });
        }

        [Fact]
        public void AFixedExpenseIsStoredWithItsRecurrence()
        {
            OnNewDatabase(dispatcher =>
            {
                var screen = new FixedExpensesAndRevenuesViewModel();
                screen.Movement.Name = "Rent";
                screen.Movement.BusinessAccountId = 1;
                screen.SaveEntity(null);
                Assert.True(screen.IsNew);

                screen.Movement.Amount = 800m;
                screen.Movement.RecurrenceType = 1;
                screen.AddWeekdaysSelected((int)DailyType.Monday);
                screen.AddWeekdaysSelected((int)DailyType.Monday);
                screen.AddWeekdaysSelected((int)DailyType.Friday);
                screen.SaveEntity(null);
                Assert.False(screen.IsNew);

                FixedExpensesAndRevenues stored = new FixedExpensesAndRevenuesProvider().Get(screen.Movement.Id);
                Assert.Equal(800m, stored.Amount);
                Assert.Equal((int)(DailyType.Monday | DailyType.Friday), stored.DailyValue);
                Assert.Contains(GlobalVars.GlobalListFixedExpensesAndRevenues, x => x.Id == stored.Id);
            });
        }

        /// <summary>A new fixed expense reports no change until its amount is set.</summary>
        [Fact]
        public void AFixedExpenseReportsOnlyTheChangeMadeToIt()
        {
            var movement = new FixedExpensesAndRevenues();
            Assert.False(movement.HasChanges());
            movement.Amount = 800m;
            Assert.True(movement.HasChanges());
        }

        /// <summary>A new entity type reports no change until its prefix is set.</summary>
        [Fact]
        public void AnEntityTypeReportsOnlyTheChangeMadeToIt()
        {
            var type = new EntityTypes();
            Assert.False(type.HasChanges());
            type.Prefix = "VIP";
            Assert.True(type.HasChanges());
        }

        [Fact]
        public void APointsPlanIsStoredInItsPlaceWithItsItem()
        {
            OnNewDatabase(dispatcher =>
            {
                var first = new PointsViewModel();
                first.PointConfig.Description = "Every sale";
                first.PointsBase = 1;
                first.SaveEntity(null);

                var screen = new PointsViewModel();
                screen.PointConfig.Description = "Coffee";
                screen.PointConfig.Order = 1;
                screen.PointConfig.CriteriaType = PointsConfigCriteriaType.DetailItem;
                screen.SelectedSearchType = (int)SearchTypeEnum.SingleSelect;
                screen.PointsBase = 2;
                screen.SaveEntity(null);
                Assert.True(screen.IsNew);
                Assert.True(screen.SetItemByKeyId("a"));
                screen.SaveEntity(null);
                Assert.False(screen.IsNew, string.Join("\n", dispatcher.Messages));

                GlobalVars.LoadPointConfigs();
                var plans = GlobalVars.GlobalPointSystemSettings.ConfigList.OrderBy(x => x.Order).ToList();
                Assert.Equal(new[] { "Coffee", "Every sale" }, plans.Select(x => x.Description));
                Assert.Equal("A", ((DefaultDetailsWithItemSearchCriteria)plans[0].Criteria).SearchPool.Single().KeyId);
            });
        }

        [Fact]
        public void ACancellationReasonIsStored()
        {
            OnNewDatabase(dispatcher =>
            {
                var screen = new CancelReasonsViewModel();
                screen.ReasonCancellation.Description = "Customer changed his mind";
                screen.SaveEntity(null);
                Assert.False(screen.IsNew);
                Assert.Contains(GlobalVars.GlobalListReasonsCancellation, x => x.Id == screen.ReasonCancellation.Id && x.Description == "Customer changed his mind");
            });
        }

        [Fact]
        public void TheCashMachinesSettingsAreStoredForTheProgram()
        {
            OnNewDatabase(dispatcher =>
            {
                var cashDro = new RalnoRa.ViewModel.CashDroConfigViewModel();
                cashDro.Config.Active = true;
                cashDro.Config.CashDroRequestsFolder = "/srv/cashdro/in";
                cashDro.Save();
                var cashlogy = new RalnoRa.ViewModel.CashlogyConfigViewModel();
                cashlogy.Config.IP = "192.0.2.10";
                cashlogy.Save();

                Assert.Equal("/srv/cashdro/in", new RalnoRa.ViewModel.CashDroConfigViewModel().Config.CashDroRequestsFolder);
                Assert.True(GlobalVars.GlobalCashDroConfig.Active);
                Assert.Equal("192.0.2.10", new RalnoRa.ViewModel.CashlogyConfigViewModel().Config.IP);
            });
        }

        [Fact]
        public void ACustomersCrmEntryIsStored()
        {
            OnNewDatabase(dispatcher =>
            {
                var screen = new CrmHistoryViewModel();
                ((ICRMView)screen).CurrentEntity = new EntityProvider().Get("C1");
                // The screen reads the customer's history in the background and, finding none, opens a new entry itself; the window waits for it (IsLoadingCrm).
                Assert.True(System.Threading.SpinWait.SpinUntil(() => !screen.IsLoadingCrm, 10000));
                screen.NewEntity(null);
                screen.Record.Obs = "Called about the order";
                screen.Record.StateId = 1;
                screen.SaveEntity(null);
                Assert.Contains(new RalnoRa.GC.Core.Presenter.CrmPresenter().GetAllForCustomer("C1"), x => x.Obs == "Called about the order");
            });
        }
    }
}
