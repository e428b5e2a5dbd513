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
    /// A terminal's card-terminal settings (TPAIngenicoConfigurationViewModel, opened from TerminalView): switched on
    /// without a successful connection test they are refused; switched off they are saved with the terminal's settings.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class TpaTerminalConfigJobTests
    {
        [Fact]
        public void TheDeviceIsSavedOnlyOnceItsConnectionWasTested()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var misc = new TerminalMisc();
                    misc.SetSecundaryId("7");
                    var terminal = new TerminalBE { Id = 7, TerminalMisc = misc };
                    var screen = new TPAIngenicoConfigurationViewModel(terminal);
                    screen.Config.UseTPAConfiguration = true;
                    screen.Config.PaymentTypeId = 3;
                    screen.Config.PrintMode = TPAPrintOption.TPA;
                    Assert.False(screen.SaveConfigurations());
                    Assert.Null(terminal.TerminalMisc.TPAIngenicoConfig);

                    screen.Config.UseTPAConfiguration = false;
                    screen.Config.Port = "COM9";
                    Assert.True(screen.SaveConfigurations(), string.Join("\n", dispatcher.Messages));
                    var stored = new TerminalMisc();
                    stored.SetSecundaryId("7");
                    Assert.True(new ConfigProvider().Get(stored));
                    Assert.Equal("COM9", stored.TPAIngenicoConfig.Port);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
