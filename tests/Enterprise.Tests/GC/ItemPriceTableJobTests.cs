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

        /// <summary>A table's line stored with a percentage reference of 5 is read back with it, as the screen loads the table's lines.</summary>
        [Fact]
        public void ALinesPercentageReferenceIsReadBack()
        {
            using (var database = new SalesDatabase())
            {
                new RalnoRa.Data.PriceTableItemProvider(database.Context).Save(new PriceTableItem { PriceLineId = 6, ItemKeyId = "A", PercentageReference = 5m }, true);
                var table = new PriceTable { Id = 6 };
                new PriceTableManager(database.Context).LoadPriceTableItems(table);
                Assert.Equal(5m, Assert.Single(table.Items.Values).PercentageReference);
            }
        }
    }
}
