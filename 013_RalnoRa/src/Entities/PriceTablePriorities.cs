namespace RalnoRa.Entities
{
    /// <summary>
    /// The order in which a terminal applies price tables.
    /// </summary>
    public class PriceTablePriorities
    {
        public PriceTablePriorities Clone()
        {
            return (PriceTablePriorities)MemberwiseClone();
        }
    }
}
