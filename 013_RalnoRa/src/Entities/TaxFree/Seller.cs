namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// The seller of a tax free sale (the company).
    /// </summary>
    public class Seller
    {
        public string TaxRegistrationNumber { get; set; }

        public string BusinessName { get; set; }
    }
}
