using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One movement of stock written by a document line: quantity of an item (variant) into or
    /// out of a warehouse at a date, with the cost prices it carries. Transfers also name the
    /// destination warehouse.
    /// </summary>
    public class StockOperation
    {
        public Guid DocumentGuid { get; set; }

        public Guid DetailGuid { get; set; }

        public string ItemKeyId { get; set; }

        public string AttributeCode { get; set; }

        public int WarehouseId { get; set; }

        public int DestinationWarehouseId { get; set; }

        public decimal Quantity { get; set; }

        public decimal LastCostPrice { get; set; }

        public decimal AverageCostPrice { get; set; }

        public DateTime OperationDate { get; set; }

        public DateTime OriginalOperationDate { get; set; }

        /// <summary>
        /// EntityTypes value of the document's entity (customer or supplier).
        /// </summary>
        public int EntityType { get; set; }

        public StockFlow StockFlow { get; set; }

        public StockBehaviour StockBehaviour { get; set; }

        public bool IsTransfer { get; set; }

        public bool IsUndoOperation { get; set; }

        /// <summary>
        /// Writes the row even when its quantity is zero.
        /// </summary>
        public bool ForceSaveZero { get; set; }

        public StockOperation Clone()
        {
            return (StockOperation)MemberwiseClone();
        }
    }
}
