namespace RalnoRa.Business
{
    /// <summary>
    /// Casino answer to a discount request: Result "OK" and the discount granted, or an error message.
    /// </summary>
    public class DiscountRequestResponse
    {
        public string Result { get; set; }

        public decimal DiscountValue { get; set; }

        public string ErrorMessage { get; set; }
    }
}
