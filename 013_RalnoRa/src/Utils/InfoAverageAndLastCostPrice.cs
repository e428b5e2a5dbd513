using System;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The stock of an item in one warehouse as the inventory adds up its movements: the quantity
    /// so far and the cost prices of the latest movement (by tax point date, then line id).
    /// </summary>
    public class InfoAverageAndLastCostPrice
    {
        public InfoAverageAndLastCostPrice(int bodyId, DateTime maxTaxPointDate, decimal currentQuantity, decimal averageCostPrice, decimal lastCostPrice)
        {
            BodyId = bodyId;
            MaxTaxPointDate = maxTaxPointDate;
            CurrentQuantity = currentQuantity;
            AverageCostPrice = averageCostPrice;
            LastCostPrice = lastCostPrice;
        }

        public int BodyId { get; set; }
        public DateTime MaxTaxPointDate { get; set; }
        public decimal CurrentQuantity { get; set; }
        public decimal AverageCostPrice { get; set; }
        public decimal LastCostPrice { get; set; }
    }
}
