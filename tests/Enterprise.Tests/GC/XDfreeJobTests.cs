using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The user's extra tables (ribbon Tables, XDfree): a record of table 01 typed in and saved on
    /// its screen (XDfreeViewModel) is stored under its key.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class XDfreeJobTests
    {
        [Fact]
        public void ARecordOfAnExtraTableIsSavedOnItsScreen()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    var screen = new XDfreeViewModel(false, "XDfree01");
                    screen.XDfreeKeyId = "V1";
                    screen.XDfree.Name = "Carrinha";
                    screen.SaveEntity(new CommandParameter("save"));
                    Assert.Equal("Carrinha", new XDfreePresenter("XDfree01").GetEntity("V1").Name);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
