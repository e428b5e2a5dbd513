namespace RalnoRa.Entities
{
    /// <summary>
    /// A supplier's price of an item (and variant) as the mobile devices receive it; the cost
    /// price date in seconds since 1970-01-01.
    /// </summary>
    public class MobileItemSupplier
    {
        public string ItemId { get; set; }
        public string ItemAttributes { get; set; }
        public string SupplierId { get; set; }
        public string SupplierItemId { get; set; }
        public double NetPrice { get; set; }
        public double RetailPrice { get; set; }
        public long CostPriceDate { get; set; }
    }
}
