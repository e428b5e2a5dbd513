namespace RalnoRa.Utils
{
    /// <summary>
    /// The names a branded edition shows instead of the defaults: company, product prefix,
    /// default password and the orders product; the demo it installs (folder and business model) and its
    /// database's default name; the features it includes.
    /// </summary>
    public class Brand
    {
        public string DefaultDemoFolder { get; set; }
        public BusinessModel DefaultBusinessModel { get; set; } = BusinessModel.POCenterNotBound;
        public string DefaultBusinessModelDescription { get; set; }
        public string DefaultDbName { get; set; }
        public System.Collections.Generic.List<Feature> Features { get; set; }

        public bool IncludesFeature(Feature feature)
        {
            return Features != null && Features.Contains(feature);
        }

        public string FullLegalCompanyName { get; set; }
        public string ShortCompanyName { get; set; }
        public string ProductPrefix { get; set; }
        public string DefaultPassword { get; set; }
        public string OrdersProductName { get; set; }
    }

    /// <summary>What a brand may include beyond the product's defaults.</summary>
    public enum Feature
    {
        /// <summary>The first run installs the brand's demo data (folder and business model) without asking.</summary>
        DataMigration
    }
}
