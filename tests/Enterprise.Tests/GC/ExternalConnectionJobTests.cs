using System.Collections.Generic;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The external connections screen (ExternalConnectionManagerViewModel): a new MySQL connection
    /// is stored, listed again and known to the program's connection list; one without a name is
    /// refused; a deleted one is gone.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ExternalConnectionJobTests
    {
        [Fact]
        public void AConnectionIsStoredListedAndDeleted()
        {
            using (new SalesDatabase())
            {
                GlobalVars.GlobalDictionaryExtConn = new Dictionary<string, ExternalConnectionConfig>();
                var screen = new ExternalConnectionManagerViewModel();
                screen.New();
                screen.SelectedExtConnType = ExtConnType.MySQL;
                screen.SelectedExtConnDBName = "stock";
                Assert.False(screen.Save());
                screen.SelectedExtConn.Name = "Warehouse";
                Assert.True(screen.Save());

                var reopened = new ExternalConnectionManagerViewModel();
                reopened.SelectedExtConn = reopened.ExtConnList.Single();
                Assert.Equal("stock", reopened.SelectedExtConnDBName);
                Assert.Equal(ExtConnType.MySQL, reopened.SelectedExtConnType);
                Assert.True(GlobalVars.GlobalDictionaryExtConn.ContainsKey("Warehouse"));

                reopened.Delete();
                Assert.Empty(reopened.ExtConnList);
                Assert.Empty(new ExternalConnectionManagerViewModel().ExtConnList);
            }
        }
    }
}
