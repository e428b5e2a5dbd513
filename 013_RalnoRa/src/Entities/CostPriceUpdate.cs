/*
 * Groups an item's key, warehouse, quantity, type, components and last and average cost prices
 * under a body GUID.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public struct CostPriceUpdate
    {
        public Guid BodyGuid { get; set; }
        public string ItemKeyId { get; set; }
        public int WarehouseId { get; set; }
        public decimal Quantity { get; set; }
        public ItemType ItemType { get; set; }
        /// <summary>
        /// Copies of this struct share one list, since assigning a struct copies only the list
        /// reference.
        /// </summary>
        public List<SalesDocumentDetailComponent> Components { get; set; }
        public decimal LastCostPrice { get; set; }
        public decimal AverageCostPrice { get; set; }
    }
}
