using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The service order states table (ServiceOrderStateViewModel, as the S.A.T. settings open it):
    /// a state without a description is not saved; one saved with its flags is read back by its code.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ServiceOrderStateJobTests
    {
        [Fact]
        public void AStateIsSavedAndReadBackByItsCode()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { AskUpdateConfirmation = true } };
                    var states = new ServiceOrderStateViewModel();
                    states.KeyId = "RP";
                    states.SaveEntity(null);
                    Assert.True(states.IsNew);

                    states.Description = "Repaired";
                    states.Model.CloseServiceOrder = true;
                    states.SaveEntity(null);
                    Assert.False(states.IsNew);

                    var reopened = new ServiceOrderStateViewModel();
                    reopened.KeyId = "RP";
                    Assert.False(reopened.IsNew);
                    Assert.Equal("Repaired", reopened.Description);
                    Assert.True(reopened.Model.CloseServiceOrder);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
