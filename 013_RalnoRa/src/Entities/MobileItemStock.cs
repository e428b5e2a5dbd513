using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Stock of an item variant in a warehouse, as sent to mobile clients; LastEntrance is in
    /// seconds since 1970-01-01.
    /// </summary>
    public class MobileItemStock
    {
        public string ItemId { get; set; }

        public int WarehouseId { get; set; }

        public double AvailableQuantity { get; set; }

        public long LastEntrance { get; set; }

        public List<ItemAttributeElement> Attributes { get; set; }
    }
}
