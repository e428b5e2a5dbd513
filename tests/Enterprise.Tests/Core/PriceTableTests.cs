using System;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;
using static RalnoRa.Entities.CommonStructures;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// Prices chosen for a sale line (ItemPriceSelector): the board zone's line, overridden by the
    /// customer's, priced by PriceTableManager from the loaded items and active tables.
    /// </summary>
    public class PriceTableTests : IDisposable
    {
        public PriceTableTests()
        {
            var item = new ItemBE { KeyId = "A", GroupId = 3, RetailPrice1 = 10m, NetPrice1 = 8m, RetailPrice2 = 9m, NetPrice2 = 7m };
            GlobalVars.GlobalDictionaryItems = new Dictionary<string, ItemBE>(StringComparer.InvariantCultureIgnoreCase) { { "A", item } };
            GlobalVars.GlobalListActivePriceTables = new List<PriceTable>
            {
                new PriceTable { Id = 7, PriceTableType = PriceTableType.Relative, PercentageReference = 10, Items = new Dictionary<string, PriceTableItem>() },
                new PriceTable
                {
                    Id = 8, PriceTableType = PriceTableType.Absolute, AbsolutePriceLineId = 2,
                    Items = new Dictionary<string, PriceTableItem> { { "IA", new PriceTableItem { ItemKeyId = "A", Prices = new Price { TaxIncludedPrice = 12m, NetPrice = 9.6m } } } }
                },
                new PriceTable { Id = 9, PriceTableType = PriceTableType.Absolute, EndDate = DateTime.Today.AddDays(-1), Items = new Dictionary<string, PriceTableItem>() }
            };
        }

        public void Dispose()
        {
            GlobalVars.GlobalDictionaryItems = null;
            GlobalVars.GlobalListActivePriceTables = null;
        }

        private static ItemBE Item => GlobalVars.GlobalDictionaryItems["A"];

        [Fact]
        public void CustomersRelativeTableMovesTheBasePriceAndOverridesTheBoardZoneLine()
        {
            Assert.Equal(9m, ItemPriceSelector.Select(Item, boardZone: new BoardZoneBE { ItemPrice = 2 }).TaxIncludedPrice);

            Price price = ItemPriceSelector.Select(Item, new Entity { PriceLine = 7 }, new BoardZoneBE { ItemPrice = 2 });
            Assert.Equal(11m, price.TaxIncludedPrice);
            Assert.Equal(8.8m, price.NetPrice);
        }

        [Fact]
        public void AbsoluteTableTakesItsItemLineAndATableOutOfDateFallsBackToLineOne()
        {
            Assert.Equal(12m, ItemPriceSelector.Select(Item, new Entity { PriceLine = 8 }).TaxIncludedPrice);
            Assert.Equal(10m, ItemPriceSelector.Select(Item, new Entity { PriceLine = 9 }).TaxIncludedPrice);
        }
    }
}
