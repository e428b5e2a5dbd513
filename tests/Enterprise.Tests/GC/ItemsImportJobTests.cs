using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Data;
using RalnoRa.Entities;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The filters of the items import wizard (a document's "import items"): the items the chosen
    /// suppliers sell, and the variants of an item limited to the attribute values chosen.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class ItemsImportJobTests
    {
        [Fact]
        public void TheChosenSuppliersGiveTheItemsTheySell()
        {
            using (var db = new SalesDatabase())
            {
                var suppliers = new ItemSupplierProvider(db.Context);
                Assert.True(suppliers.Save(new ItemSupplier { ItemId = "A", SupplierId = "F1", SupplierItemId = "A-1" }));
                Assert.True(suppliers.Save(new ItemSupplier { ItemId = "B", SupplierId = "F2", SupplierItemId = "B-2" }));
                Assert.True(suppliers.Save(new ItemSupplier { ItemId = "C", SupplierId = "F1", SupplierItemId = "C-1" }));
                Assert.True(suppliers.Save(new ItemSupplier { ItemId = "C", SupplierId = "F2", SupplierItemId = "C-2" }));

                Assert.Equal(new[] { "A", "C" }, suppliers.GetItemsIdsFromSuppliersIds(new[] { "F1" }).OrderBy(x => x).ToArray());
                Assert.Equal(new[] { "A", "B", "C" }, suppliers.GetItemsIdsFromSuppliersIds(new[] { "F1", "F2" }).OrderBy(x => x).ToArray());
                Assert.Empty(suppliers.GetItemsIdsFromSuppliersIds(new string[0]));
            }
        }

        /// <summary>Sizes S/M/L by colours red/blue, only S and M chosen: the four variants of those sizes.</summary>
        [Fact]
        public void TheChosenAttributeValuesLimitTheVariants()
        {
            var item = new ItemBE { KeyId = "T" };
            var info = new ItemAttributeInfo(item);
            info.Attributes.Add(new ItemAttribute { Id = 1, Name = "Size", StockControl = true, Values = new ObservableCollection<ItemAttributeValue>
                { new ItemAttributeValue { Id = 11, Value = "S" }, new ItemAttributeValue { Id = 12, Value = "M" }, new ItemAttributeValue { Id = 13, Value = "L" } } });
            info.Attributes.Add(new ItemAttribute { Id = 2, Name = "Colour", StockControl = true, Values = new ObservableCollection<ItemAttributeValue>
                { new ItemAttributeValue { Id = 21, Value = "Red" }, new ItemAttributeValue { Id = 22, Value = "Blue" } } });

            List<List<ItemAttributeElement>> variants = info.GenerateAllCombinationsWithSpecificValues(new Dictionary<int, HashSet<int>> { { 1, new HashSet<int> { 11, 12 } } });

            Assert.Equal(new[] { "11-21", "11-22", "12-21", "12-22" },
                variants.Select(v => v.Single(x => x.ItemAttributeId == 1).ItemAttributeValueId + "-" + v.Single(x => x.ItemAttributeId == 2).ItemAttributeValueId).OrderBy(x => x).ToArray());
            Assert.Equal(6, info.GenerateAllCombinationsWithSpecificValues(null).Count);
        }
    }
}
