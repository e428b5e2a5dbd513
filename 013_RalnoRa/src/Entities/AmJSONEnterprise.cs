namespace RalnoRa.Entities
{
    /// <summary>
    /// The enterprise (restaurant) registered on AirMenu; findLocation asks the server to resolve its
    /// coordinates from the address.
    /// </summary>
    public class AmJSONEnterprise
    {
        public string enterpriseId { get; set; }
        public string name { get; set; }
        public string address { get; set; }
        public string postalCode { get; set; }
        public string city { get; set; }
        public bool findLocation { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }

        /// <summary>The enterprise's business model on AirMenu ("delivery" labels orders by place, not table).</summary>
        public string enterpriseType { get; set; }

        /// <summary>
        /// The point of sale AirMenu notifies about orders when an order names none.
        /// </summary>
        public string PosID { get; set; }
    }
}
