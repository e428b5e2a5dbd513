namespace RalnoRa.Entities
{
    public partial class AdvancedDiscountSettings
    {
        /// <summary>
        /// Line discount the setting applies, in percent.
        /// </summary>
        public decimal DiscountPercentage { get; set; }

        /// <summary>
        /// Item given away by the setting, if any.
        /// </summary>
        public string OfferedItemKeyId { get; set; }
    }
}
