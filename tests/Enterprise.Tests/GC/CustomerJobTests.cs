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
    /// A customer made, changed and read back through the back office's customer screen
    /// (CustomerViewModel on EntityPresenter), its messages going to a plain dispatcher handed in
    /// where the back office hands its UI one: the new customer takes the next free code, is saved,
    /// shown again by code in another screen, renamed and saved again.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class CustomerJobTests
    {
        [Fact]
        public void ACustomerIsMadeSavedAndReadBackThroughItsScreen()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true, AskUpdateConfirmation = true } };
                    var screen = new CustomerViewModel();
                    screen.NewEntity(null);
                    Assert.True(screen.IsNew);
                    string keyId = screen.KeyId;
                    Assert.False(string.IsNullOrEmpty(keyId));
                    Assert.NotEqual("C1", keyId);

                    screen.Customer.Name = "Maria Silva";
                    screen.Customer.Vat = "501964843";
                    screen.Customer.Country = "PT";
                    screen.Customer.Address = "Rua Direita 10";
                    screen.Customer.PostalCode = "4000-001";
                    screen.Customer.City = "Porto";
                    Assert.True(screen.Save(), string.Join("\n", dispatcher.Messages));
                    Assert.False(screen.IsNew);
                    Assert.Equal(keyId, screen.SavedEntity.KeyId);

                    Entity stored = new EntityProvider().Get(keyId);
                    Assert.Equal("Maria Silva", stored.Name);
                    Assert.Equal("501964843", stored.Vat);
                    Assert.Equal("Porto", stored.City);

                    var other = new CustomerViewModel { KeyId = keyId };
                    Assert.False(other.IsNew);
                    Assert.Equal("Maria Silva", other.Customer.Name);
                    other.Customer.Name = "Maria Silva Lda";
                    Assert.True(other.Save(), string.Join("\n", dispatcher.Messages));

                    Assert.Equal("Maria Silva Lda", new EntityProvider().Get(keyId).Name);
                    Assert.Equal("Maria Silva Lda", GlobalVars.GlobalListEntity.Single(x => x.KeyId == keyId).Name);
                    Assert.Contains(dispatcher.Messages, m => m.Contains("Maria Silva Lda"));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
