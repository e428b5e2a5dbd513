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
    /// The document counters screen (XConfigDocumentsCountersViewModel on its presenter): a
    /// counter of the back office's MariaDB database edited and saved; its series validation code
    /// stays open while the counter has issued no document, and is locked once one is issued.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class DocumentCountersJobTests
    {
        [Fact]
        public void ACounterIsEditedAndItsCodeLockedOnceUsed()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences { ShowInfoMessages = true } };
                    var provider = new DocumentCounterProvider();
                    int documentId = GlobalVars.GlobalListXConfigDocumentsTypes.First().Id;
                    provider.Save(new XConfigDocumentsCountersBE { DocumentId = documentId, SerieId = 1 }, true);
                    XConfigDocumentsCountersBE stored = provider.Get(documentId, 1);

                    var screen = new XConfigDocumentsCountersViewModel { Counter = stored };
                    Assert.False(screen.IsInUse);
                    screen.Counter.HasTaxIncludedPrices = true;
                    screen.SaveEntity(new CommandParameter("save"));
                    Assert.True(provider.Get(stored.DocumentId, stored.SerieId).HasTaxIncludedPrices, string.Join("\n", dispatcher.Messages));

                    XConfigDocumentsCountersBE used = provider.Get(stored.DocumentId, stored.SerieId);
                    used.Counter = 1;
                    provider.Save(used, false);
                    Assert.True(new XConfigDocumentsCountersViewModel { Counter = used }.IsInUse);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
