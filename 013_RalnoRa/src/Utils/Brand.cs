namespace RalnoRa.Utils
{
    /// <summary>
    /// The names a branded edition shows instead of the defaults: company, product prefix,
    /// default password and the orders product.
    /// </summary>
    public class Brand
    {
        public string FullLegalCompanyName { get; set; }
        public string ShortCompanyName { get; set; }
        public string ProductPrefix { get; set; }
        public string DefaultPassword { get; set; }
        public string OrdersProductName { get; set; }
    }
}
