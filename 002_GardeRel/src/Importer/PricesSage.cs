namespace GardeRel.Importer
{
    /// <summary>
    /// The selling prices of one Sage item and size (its ITEMSELLINGPRICES lines): line 0 is the purchase
    /// price, lines 1 to 5 the five retail prices, each with and without tax. Kept by item and size under
    /// the key ItemID + DICSEPARATOR + SizeId.
    /// </summary>
    public class PricesSage
    {
        public const string DICSEPARATOR = "|";

        public string ItemID { get; set; }
        public int SizeId { get; set; }
        public decimal PurchasePrice { get; set; }
        public decimal PurchaseNetPrice { get; set; }
        public decimal RetailPrice1 { get; set; }
        public decimal NetPrice1 { get; set; }
        public decimal RetailPrice2 { get; set; }
        public decimal NetPrice2 { get; set; }
        public decimal RetailPrice3 { get; set; }
        public decimal NetPrice3 { get; set; }
        public decimal RetailPrice4 { get; set; }
        public decimal NetPrice4 { get; set; }
        public decimal RetailPrice5 { get; set; }
        public decimal NetPrice5 { get; set; }
    }
}
