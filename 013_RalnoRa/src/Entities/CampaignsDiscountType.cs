namespace RalnoRa.Entities
{
    /// <summary>
    /// How a campaign changes the price of its items.
    /// </summary>
    public enum CampaignsDiscountType
    {
        Percentage = 0,
        LineDiscount = 1,
        FixedPrice = 2
    }
}
