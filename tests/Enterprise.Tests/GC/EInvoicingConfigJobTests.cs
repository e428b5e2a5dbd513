using System;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The e-invoicing notices settings (EInvoicingConfigViewModel, as the settings screen opens
    /// them): an invoice sent by SMS with a chosen layout and no e-mail is stored, and read back as
    /// the program loads it at start.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class EInvoicingConfigJobTests
    {
        [Fact]
        public void TheNoticesChosenAreStoredAndReadAtStart()
        {
            EInvoicingConfig previous = GlobalVars.GlobalEInvoicingConfig;
            try
            {
                using (new SalesDatabase())
                {
                    Guid sms = Guid.NewGuid();
                    var screen = new EInvoicingConfigViewModel();
                    screen.Config.SendEmail = false;
                    screen.Config.SendSMS = true;
                    screen.Config.LayoutSMS = sms;
                    Assert.True(screen.Save());

                    var stored = new EInvoicingConfig();
                    Assert.True(new ConfigProvider().Get(stored));
                    Assert.False(stored.SendEmail);
                    Assert.True(stored.SendSMS);
                    Assert.Equal(sms, stored.LayoutSMS);
                    Assert.Equal(sms, GlobalVars.GlobalEInvoicingConfig.LayoutSMS);
                }
            }
            finally
            {
                GlobalVars.GlobalEInvoicingConfig = previous;
            }
        }
    }
}
