using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The price tables screen (ribbon ItemPriceTable): a new table (number 6, the first after the
    /// item's own five price lines) with item A at 9.00 (tax included) is saved, opened again on another screen with
    /// its line, and prices A on that line.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ItemPriceTableJobTests
    {
        [Fact]
        public void ATableSavedOnTheScreenPricesItsItems()
        {
            IMessageDispatcher previous = MessageDispatcher.Dispatcher;
            var dispatcher = new PlainMessageDispatcher();
            MessageDispatcher.Dispatcher = dispatcher;
            try
            {
                using (new SalesDatabase())
                {
                    SystemSettings.CurrentUser = new UserBE { Id = 1, IsAdmin = true, Preferences = new Preferences() };
                    var screen = new ItemPriceTableViewModel();
                    Assert.Equal(6, screen.PriceTableId);
                    screen.PriceTableDescription = "Summer";
                    screen.IsTaxIncludedPrice = true;
                    screen.AddItem(GlobalVars.GlobalDictionaryItems["A"], 9m, screen.IsTaxIncludedPrice, 0m, 0m, 0m);
                    screen.SaveEntity(new CommandParameter("save"));

                    var reopened = new ItemPriceTableViewModel();
                    reopened.SetPriceTableId(6, false);
                    Assert.Equal("Summer", reopened.PriceTableDescription);
                    PriceTableItem line = Assert.Single(reopened.PriceTableItemList);
                    Assert.Equal(new object[] { "A", 9m }, new object[] { line.ItemKeyId, line.Price });
                    Assert.Equal(9m, new PriceTableManager().GetPriceAndDiscounts(6, "A").Prices.TaxIncludedPrice);
                }
            }
            finally
            {
                MessageDispatcher.Dispatcher = previous;
            }
        }
    }
}
