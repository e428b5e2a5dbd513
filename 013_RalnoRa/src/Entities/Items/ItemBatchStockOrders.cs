using System;

namespace RalnoRa.Entities.Items
{
    /// <summary>
    /// One stock movement of an item batch in a warehouse, made by a document line (table
    /// ItemBatchStockOrders); ItemBatchStock holds the sums.
    /// </summary>
    public class ItemBatchStockOrders
    {
        public Guid BatchGuid { get; set; }
        public string BatchKeyId { get; set; }
        public string ItemKeyId { get; set; }
        public string AttributeCode { get; set; }
        public int WarehouseId { get; set; }
        public Guid DocumentGuid { get; set; }
        public Guid DetailGuid { get; set; }
        public decimal Quantity { get; set; }
        public StockFlow StockFlow { get; set; }
        public StockBehaviour StockBehaviour { get; set; }
        public DateTime TaxPointDate { get; set; }
        public bool IsUndoOperation { get; set; }

        public ItemBatchStockOrders Clone()
        {
            return (ItemBatchStockOrders)MemberwiseClone();
        }
    }
}
