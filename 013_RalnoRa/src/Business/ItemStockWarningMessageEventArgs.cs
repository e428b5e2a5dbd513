using System;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Tells the screen an item's stock in a warehouse is short: below zero after the sale, or (a
    /// restock warning) below the item's minimum.
    /// </summary>
    public class ItemStockWarningMessageEventArgs : EventArgs
    {
        public ItemBE Item { get; }

        public WarehouseBE Warehouse { get; }

        public ItemStock CurrentStock { get; }

        /// <summary>The stock is only below the restock (minimum) quantity.</summary>
        public bool IsRestockWarning { get; }

        /// <summary>Which stock the document moves (available, ordered, consigned).</summary>
        public StockBehaviour StockBehaviour { get; }

        public ItemStockWarningMessageEventArgs(ItemBE item, WarehouseBE warehouse, ItemStock currentStock, bool isRestockWarning, StockBehaviour stockBehaviour)
        {
            Item = item;
            Warehouse = warehouse;
            CurrentStock = currentStock;
            IsRestockWarning = isRestockWarning;
            StockBehaviour = stockBehaviour;
        }
    }
}
