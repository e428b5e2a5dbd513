namespace RalnoRa.Entities
{
    public partial class PromoItemBE
    {
        /// <summary>
        /// How the campaign changes the price of its lines.
        /// </summary>
        public CampaignsDiscountType DiscountType { get; set; }

        /// <summary>
        /// Price line the campaign sells at.
        /// </summary>
        public RalnoRa.Utils.PriceLines PriceLine { get; set; }

        /// <summary>
        /// The price (tax included) a FixedPrice campaign sells its lines at; when zero, the price
        /// set through NewPriceHolder (the retail price less Percentage) is used.
        /// </summary>
        public decimal FixedPrice { get; set; }

        /// <summary>
        /// The price a FixedPrice campaign's lines get.
        /// </summary>
        public decimal CampaignFixedPrice
        {
            get { return FixedPrice > 0m ? FixedPrice : NewPriceHolder; }
        }
    }
}
