using Enterprise.Tests.Core;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// An item's other barcodes (ItemBarcodeManagerViewModel, the item screen's barcodes): a pack
    /// barcode of 6 added to item A is saved through the barcode presenter and listed when the
    /// screen is opened again.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ItemBarcodeJobTests
    {
        [Fact]
        public void ABarcodeAddedToAnItemIsListedAgain()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var screen = new ItemBarcodeManagerViewModel(GlobalVars.GlobalDictionaryItems["A"]);
                    screen.New();
                    screen.ItemBarcodeCode = "5601234567891";
                    screen.ItemBarcodeQuantity = 6m;
                    screen.ItemBarcodeDescription = "Pack of 6";
                    Assert.True(screen.Save(), string.Join("\n", dispatcher.Messages));

                    var reopened = new ItemBarcodeManagerViewModel(GlobalVars.GlobalDictionaryItems["A"]);
                    ItemBarcodeBE barcode = Assert.Single(reopened.ItemBarcodes);
                    Assert.Equal(new object[] { "5601234567891", 6m, "Pack of 6" }, new object[] { barcode.Barcode, barcode.Quantity, barcode.Description });
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
