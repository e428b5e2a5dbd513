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
    }
}
