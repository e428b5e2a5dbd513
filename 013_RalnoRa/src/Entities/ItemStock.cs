using System.Linq;
using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Stock of an item (variant) in a warehouse: the available quantity, the quantities held by
    /// customer and supplier orders and consignments, the cost prices and the last movements.
    /// </summary>
    public class ItemStock : ItemAttributesHolder
    {
        public string ItemKeyId { get; set; }

        private string _itemDescription;

        /// <summary>
        /// The item's description: the one read with the stock, or the item's in the loaded item
        /// list.
        /// </summary>
        public string ItemDescription
        {
            get => _itemDescription ?? RalnoRa.Utils.GlobalVars.GlobalListItemBE?.FirstOrDefault(x => string.Equals(x.KeyId, ItemKeyId, System.StringComparison.OrdinalIgnoreCase))?.Description;
            set => _itemDescription = value;
        }

        /// <summary>The row is not stored yet (its warehouse settings are inserted on save).</summary>
        public bool IsNew { get; set; }

        /// <summary>The value of the stock on hand (quantity times average cost), summed over warehouses.</summary>
        public decimal PcmValueExisting { get; set; }

        public int WarehouseId { get; set; }

        public string WarehouseDescription { get; set; }

        public string WarehouseLocation { get; set; }

        public decimal AvailableQuantity { get; set; }

        public decimal CustomerOrderQuantity { get; set; }

        public decimal CustomerConsignmentQuantity { get; set; }

        public decimal SupplierOrderQuantity { get; set; }

        public decimal SupplierConsignmentQuantity { get; set; }

        /// <summary>
        /// Quantity on hand in the warehouse, the one sales take from.
        /// </summary>
        public decimal WarehouseExistentQuantity => AvailableQuantity;

        /// <summary>
        /// Below this quantity the item is to be restocked (by RestockQuantity).
        /// </summary>
        public decimal MinimumQuantity { get; set; }

        public decimal RestockQuantity { get; set; }

        public decimal LastCostPrice { get; set; }

        public decimal AverageCostPrice { get; set; }

        public DateTime LastEntrance { get; set; }

        public DateTime LastExit { get; set; }

        /// <summary>
        /// "item|attribute code", with "|warehouse" when asked: the key stock rows are matched by.
        /// </summary>
        public string GetUniqueKey(bool includeWarehouse = false)
        {
            var key = ItemKeyId + "|" + (AttributeCode ?? string.Empty);
            return includeWarehouse ? key + "|" + WarehouseId : key;
        }
    }
}
