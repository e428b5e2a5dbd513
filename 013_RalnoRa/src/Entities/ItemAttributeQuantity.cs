using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A quantity of one attribute combination of an item (the item screen's attribute quantity
    /// dialog fills a list of them).
    /// </summary>
    public class ItemAttributeQuantity
    {
        public List<ItemAttributeElement> Attributes { get; set; }

        public string AttributesKey => ItemAttributeElement.GetKey(Attributes);

        public decimal Quantity { get; set; }
    }
}
