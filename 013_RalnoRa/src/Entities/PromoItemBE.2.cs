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
        public int PriceLine { get; set; }
    }
}
