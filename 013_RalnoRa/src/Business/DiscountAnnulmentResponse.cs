namespace RalnoRa.Business
{
    /// <summary>
    /// Casino answer to a discount annulment: Result "OK" or an error message.
    /// </summary>
    public class DiscountAnnulmentResponse
    {
        public string Result { get; set; }

        public string ErrorMessage { get; set; }
    }
}
