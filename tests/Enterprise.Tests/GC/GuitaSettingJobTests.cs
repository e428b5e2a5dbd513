using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Guita;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The Guita payments settings screen (GuitaSettingViewModel): with nothing stored it shows an
    /// empty account; an account without its secret key is refused before any call to the service,
    /// and nothing is stored.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class GuitaSettingJobTests
    {
        [Fact]
        public void AnIncompleteAccountIsRefused()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    var screen = new GuitaSettingViewModel();
                    Assert.Null(screen.GetGuitaConfig().ClientId);
                    screen.Model.ClientId = "shop-1";
                    screen.Model.Token = "token";
                    screen.Save();
                    Assert.Contains(dispatcher.Messages, x => x.Contains("46341"));
                    Assert.False(new ConfigProvider().Get(new GuitaPaymentConfig()));
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
