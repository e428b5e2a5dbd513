namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// The traveller's identity document (Type 0: passport).
    /// </summary>
    public class IdentityDoc
    {
        public int Type { get; set; }

        public string Number { get; set; }

        public string CountryCode { get; set; }
    }
}
