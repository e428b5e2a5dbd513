/*
 * Describes one stock movement for an item issue: source and destination warehouses, the document
 * and detail line it comes from, plain and consignment quantities, flow and behaviour, the tax
 * point date, and flags for transfer, undo and inventory.
 */
using System;

namespace RalnoRa.Entities.Items
{
    public class ItemIssueStockOrders
    {
        public Guid ItemIssueGuid { get; set; }
        public string ItemIssueId { get; set; }
        public string ItemKeyId { get; set; }
        public int WarehouseId { get; set; }
        public int DestinationWarehouseId { get; set; }
        public Guid DocumentGuid { get; set; }
        public Guid DetailGuid { get; set; }
        public decimal Quantity { get; set; }
        public decimal CustomerConsignmentQuantity { get; set; }
        public decimal SupplierConsignmentQuantity { get; set; }
        public StockFlow StockFlow { get; set; }
        public StockBehaviour StockBehaviour { get; set; }
        public int EntityType { get; set; }
        public DateTime TaxPointDate { get; set; }
        public bool IsTransfer { get; set; }
        public bool IsUndoOperation { get; set; }
        public bool IsInventory { get; set; }

        /// <summary>
        /// MemberwiseClone makes a shallow copy of every field. Quantities, warehouse ids, Guids,
        /// flags and the date are value types, so changing them on the clone leaves the original
        /// untouched.
        /// </summary>
        public ItemIssueStockOrders Clone()
        {
            return (ItemIssueStockOrders)MemberwiseClone();
        }
    }
}
