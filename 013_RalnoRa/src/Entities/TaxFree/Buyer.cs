namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// The traveller a tax free sale is made to.
    /// </summary>
    public class Buyer
    {
        public string Name { get; set; }

        public IdentityDoc IdentityDoc { get; set; }

        public string ResidenceCountryCode { get; set; }

        public string TaxRegistrationNumber { get; set; }

        /// <summary>yyyy-MM-dd.</summary>
        public string BirthDate { get; set; }
    }
}
