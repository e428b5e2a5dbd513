namespace RalnoRa.Entities
{
    /// <summary>
    /// The order in which a terminal applies price tables.
    /// </summary>
    public class PriceTablePriorities
    {
        /// <summary>The price table (1 to 5: the item's own price lines).</summary>
        public int PriceTableId { get; set; }

        /// <summary>The table's description and validity as the priorities screen lists them (not saved).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public string DescriptionHolder { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string StartDateHolder { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string EndDateHolder { get; set; }

        public PriceTablePriorities Clone()
        {
            return (PriceTablePriorities)MemberwiseClone();
        }
    }
}
