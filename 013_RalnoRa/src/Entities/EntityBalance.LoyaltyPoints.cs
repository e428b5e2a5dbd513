namespace RalnoRa.Entities
{
    public partial class EntityBalance
    {
        /// <summary>
        /// Loyalty points the customer has available.
        /// </summary>
        public decimal LoyaltyPointsBalance { get; set; }
    }
}
