using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// An RMA (RMAViewModel, as the S.A.T. ribbon opens it) on the test database: it takes the next
    /// free id, a new return type typed on it is kept, and typing its id reads the saved RMA back.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class RMAJobTests
    {
        [Fact]
        public void AnRmaIsSavedAndReadBackByItsId()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            MessageDispatcher.Dispatcher = new PlainMessageDispatcher();
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var rma = new RMAViewModel();
                    rma.NewEntity(null);
                    Assert.Equal("1", rma.RmaId);
                    rma.CurrentRMA.EquipmentId = 7;
                    rma.RmaQtd = 2;
                    rma.SelectedRmaStatus = rma.RmaStatusList[0];
                    rma.SupplierKey = "F1";
                    rma.NewReturnType("Broken screen");
                    rma.RmaObs = "Sent back";
                    rma.SaveEntity(null);
                    Assert.False(rma.IsNew);

                    var reopened = new RMAViewModel();
                    reopened.NewEntity(null);
                    Assert.Equal("2", reopened.RmaId);
                    reopened.RmaId = "1";
                    Assert.False(reopened.IsNew);
                    Assert.Equal(2, reopened.RmaQtd);
                    Assert.Equal(7, reopened.CurrentRMA.EquipmentId);
                    Assert.Equal("Broken screen", reopened.ReturnType);
                    Assert.Equal("Sent back", reopened.RmaObs);
                    Assert.Contains(reopened.ReturnTypes, x => x.Type == "Broken screen");
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
