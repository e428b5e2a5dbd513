namespace RalnoRa.Entities
{
    public class MobileBoardZone
    {
        public MobileBoardZone()
        {
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public string AuthorizedEmployees { get; set; }
        /// <summary>The price line (1 to 5) of the zone's tables.</summary>
        public int PriceRange { get; set; }
        /// <summary>The first and last table numbers of the zone.</summary>
        public int InitialValue { get; set; }
        public int FinalValue { get; set; }
    }
}
