using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A purchase price (cost) typed in by hand on an item or one of its variants: the price before
    /// and after, who changed it, where and when (table ManualItemPriceChanges). The manual cost
    /// of an item on a date is the last one changed before it.
    /// </summary>
    public class ManualItemPriceChanges
    {
        public ManualItemPriceChanges()
        {
        }

        public ManualItemPriceChanges(string itemKeyId, string attributeCode, decimal oldPurchaseNetPrice, decimal oldPurchasePrice,
            decimal purchaseNetPrice, decimal purchasePrice, int priceLine, int userId, int terminal, DateTime changeDate)
        {
            ItemKeyId = itemKeyId;
            AttributeCode = attributeCode ?? string.Empty;
            OldPurchaseNetPrice = oldPurchaseNetPrice;
            OldPurchasePrice = oldPurchasePrice;
            PurchaseNetPrice = purchaseNetPrice;
            PurchasePrice = purchasePrice;
            PriceLine = priceLine;
            UserId = userId;
            Terminal = terminal;
            ChangeDate = changeDate;
        }

        public string ItemKeyId { get; set; }

        /// <summary>The variant (attribute values) whose cost changed; empty for the item itself.</summary>
        public string AttributeCode { get; set; } = string.Empty;

        public decimal OldPurchaseNetPrice { get; set; }

        public decimal OldPurchasePrice { get; set; }

        public decimal PurchaseNetPrice { get; set; }

        public decimal PurchasePrice { get; set; }

        /// <summary>The price line (0: the purchase price).</summary>
        public int PriceLine { get; set; }

        public int UserId { get; set; }

        public int Terminal { get; set; }

        public DateTime ChangeDate { get; set; }
    }
}
