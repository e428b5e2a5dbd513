using System;

namespace RalnoRa.Data
{
    /// <summary>
    /// What one rebuild of an item's last and average cost price works on: the item, and for a
    /// single stock operation its date, warehouse, attribute, quantity and prices.
    /// </summary>
    public class RebuildLastAndAverageCostPriceParams
    {
        public string ItemKeyId { get; set; }

        /// <summary>
        /// Also write the rebuilt prices to the item.
        /// </summary>
        public bool UpdateItemPrice { get; set; }

        public DateTime TaxPointDate { get; set; }

        public int WarehouseId { get; set; }

        public string AttributeCode { get; set; }

        public decimal CurrentQuantity { get; set; }

        public decimal AverageCostPrice { get; set; }

        public decimal LastCostPrice { get; set; }
    }
}
