namespace RalnoRa.Entities
{
    /// <summary>
    /// The order in which a terminal applies price tables.
    /// </summary>
    public class PriceTablePriorities
    {
        /// <summary>The price table (1 to 5: the item's own price lines).</summary>
        public int PriceTableId { get; set; }

        public PriceTablePriorities Clone()
        {
            return (PriceTablePriorities)MemberwiseClone();
        }
    }
}
