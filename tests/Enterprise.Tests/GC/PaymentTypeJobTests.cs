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
    /// The payment types screen (ribbon PaymentType): a direct debit type (mechanism RB, issuing
    /// direct debits) goes to the customer's current account with that box locked, and is saved
    /// from the screen into the program's payment types.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PaymentTypeJobTests
    {
        [Fact]
        public void ADirectDebitTypeIsSavedSentToTheCurrentAccount()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var screen = new PaymentTypeViewModel();
                    screen.NewEntity(null);
                    int id = screen.PaymentType.Id;
                    screen.PaymentType.Description = "Direct debit";
                    screen.PaymentMechanism = "RB";
                    screen.IssueDirectDebit = true;
                    Assert.False(screen.SendToCheckingAccountEnabled);
                    screen.SaveEntity(new CommandParameter("save"));

                    PaymentTypeBE stored = new PaymentTypeProvider().Get(id);
                    Assert.Equal(new object[] { "Direct debit", "RB", true, true }, new object[] { stored.Description, stored.PaymentMechanism, stored.IssueDirectDebit, stored.SendToCheckingAccount });
                    Assert.Contains(GlobalVars.GlobalListPaymentType, x => x.Id == id);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }

        /// <summary>
        /// The payment modes screen (PaymentModeViewModel): the only mode without days, reached from a new record by
        /// the navigation buttons, is known as the only one and is not deleted.
        /// </summary>
        [Fact]
        public void TheOnlyModeWithoutDaysIsKeptWhenReachedFromANewRecord()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var modes = new PaymentModeProvider();
                    foreach (PaymentModeBE mode in modes.GetAll())
                        modes.Delete(mode);
                    Assert.True(modes.Save(new PaymentModeBE { Id = 1, Description = "Cash", IncrementDays = 0 }, true));
                    GlobalVars.LoadListPaymentModes();

                    var screen = new PaymentModeViewModel(false);
                    Assert.NotNull(screen.Menu);
                    screen.NewEntity(null);
                    CommandBroker.Command("first", screen.ViewId).Execute(new CommandParameter("first"));
                    Assert.Equal("Cash", screen.PaymentMode.Description);
                    Assert.False(screen.MoreThanOneZeroDaysIncrement);
                    screen.DeleteEntity(null);
                    Assert.NotNull(modes.Get(1));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
