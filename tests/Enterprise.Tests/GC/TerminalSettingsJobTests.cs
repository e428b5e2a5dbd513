using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The terminals' settings (TerminalViewModel, as the terminal screen opens one): a terminal
    /// without a description is not saved; one saved with a print setting and the defaults of a
    /// document type is read back with them by its id.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class TerminalSettingsJobTests
    {
        [Fact]
        public void ATerminalIsSavedWithItsPrintSettingsAndDocumentDefaults()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var terminals = new TerminalViewModel();
                    int id = terminals.CurrentId;
                    terminals.SaveEntity(null);
                    Assert.True(terminals.IsNew);

                    terminals.Terminal.Description = "Caixa 2";
                    terminals.NewDocPrintConfig();
                    terminals.CurrentDocPrintConfig.DocId = 1;
                    terminals.CurrentDocPrintConfig.NumCopies = 2;
                    terminals.AddDocPrintConfig();
                    terminals.NewDocDefaultsConfig();
                    terminals.CurrentDocDefaultsConfig.DocId = 1;
                    terminals.CurrentDocDefaultsConfig.PriceLine = 3;
                    terminals.AddDocDefaultsConfig();
                    terminals.SaveEntity(null);
                    Assert.False(terminals.IsNew);

                    var reopened = new TerminalViewModel { CurrentId = id };
                    Assert.False(reopened.IsNew);
                    Assert.Equal("Caixa 2", reopened.Terminal.Description);
                    Assert.Equal(2, Assert.Single(reopened.DocPrintConfigs).NumCopies);
                    Assert.Equal(3, Assert.Single(reopened.DocDefaultsConfigs).PriceLine);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
