using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Views.POS;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The point of sale's buttons (PointOfSaleViewModel.AddCommands, as PointOfSaleView shows the
    /// screen): in the order the retail commands configuration keeps, the first ones the quick
    /// buttons of the main menu.
    /// </summary>
    [Collection(Core.CoreSettingsCollection.Name)]
    public class PointOfSaleCommandsJobTests
    {
        [Fact]
        public void TheButtonsFollowTheConfiguredOrder()
        {
            UserBE previous = SystemSettings.CurrentUser;
            try
            {
                using var database = new Core.SalesDatabase();
                SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                new ConfigProvider().Save(new XDRetailCommandsConfig
                {
                    ListCommands = new ObservableCollection<XDRetailCommands> { XDRetailCommands.ShowDocInfoCommand, XDRetailCommands.SaveCommand, XDRetailCommands.NewCommand, XDRetailCommands.QuantityRequestCommand }
                });

                var pos = new PointOfSaleViewModel(null);
                pos.AddCommands();

                Assert.Equal(new[] { "documentInfo", "save", "new", "numericQuantityValue" }, pos.OtherOptions2.Select(x => x.Id));
                Assert.Equal(pos.OtherOptions2, pos.OtherOptions);
            }
            finally
            {
                SystemSettings.CurrentUser = previous;
            }
        }
    }
}
