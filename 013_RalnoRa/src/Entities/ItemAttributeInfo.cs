using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The attributes of an item and the prices of its variants.
    /// </summary>
    public class ItemAttributeInfo
    {
        public ItemAttributeInfo(ItemBE item)
        {
            Item = item;
            Attributes = new List<ItemAttribute>();
            AttributePriceInfo = new AttributePriceInfo(this);
        }

        /// <summary>The owner, left out when the item is written as JSON (it would write the item again).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public ItemBE Item { get; }

        public List<ItemAttribute> Attributes { get; set; }

        public ItemAttributePriceMode PriceMode { get; set; }

        public AttributePriceInfo AttributePriceInfo { get; }

        public bool HasAttributes => Attributes != null && Attributes.Count > 0;

        /// <summary>The item has exactly these attributes (by id, in any order).</summary>
        public bool AttributesAreTheSame(List<ItemAttribute> attributes)
        {
            var mine = (Attributes ?? new List<ItemAttribute>()).Select(a => a.Id).OrderBy(x => x).ToList();
            var theirs = (attributes ?? new List<ItemAttribute>()).Select(a => a.Id).OrderBy(x => x).ToList();
            return mine.SequenceEqual(theirs);
        }

        /// <summary>
        /// The attributes that split the stock of the item.
        /// </summary>
        public List<ItemAttribute> GetStockAttributes()
        {
            return Attributes.Where(x => x.StockControl).ToList();
        }

        /// <summary>
        /// The attributes the variant prices depend on: all of them, as prices are kept per
        /// variant.
        /// </summary>
        public List<ItemAttribute> GetPriceAttributes()
        {
            return Attributes.ToList();
        }

        /// <summary>
        /// Every combination of one value of each attribute (the item's variants: size S/M with colour
        /// red/blue gives four), over the stock attributes, or over the price attributes when asked.
        /// </summary>
        public List<List<ItemAttributeElement>> GenerateAllCombinations(bool priceAttributes)
        {
            var combinations = new List<List<ItemAttributeElement>> { new List<ItemAttributeElement>() };
            foreach (ItemAttribute attribute in priceAttributes ? GetPriceAttributes() : GetStockAttributes())
            {
                combinations = combinations.SelectMany(combination => (attribute.Values ?? new System.Collections.ObjectModel.ObservableCollection<ItemAttributeValue>())
                    .Select(value => new List<ItemAttributeElement>(combination) { new ItemAttributeElement(attribute.Id, value.Id) })).ToList();
            }
            return combinations;
        }

        /// <summary>
        /// As GenerateAllCombinations over the stock attributes, with the attributes named in
        /// values (attribute id: value ids) taking only those values; the others take all theirs.
        /// </summary>
        public List<List<ItemAttributeElement>> GenerateAllCombinationsWithSpecificValues(Dictionary<int, HashSet<int>> values)
        {
            return GenerateAllCombinations(false)
                .Where(combination => combination.All(x => values == null || !values.ContainsKey(x.ItemAttributeId) || values[x.ItemAttributeId].Contains(x.ItemAttributeValueId)))
                .ToList();
        }
    }
}
