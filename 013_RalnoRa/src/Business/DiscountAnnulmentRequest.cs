namespace RalnoRa.Business
{
    /// <summary>
    /// Request to annul the discount a casino card got on a document (WS005).
    /// </summary>
    public class DiscountAnnulmentRequest
    {
        public string CardNo { get; set; }

        public string DocumentNo { get; set; }

        public string RequestNo { get; set; }
    }
}
