namespace RalnoRa.Business
{
    /// <summary>
    /// Casino answer to a discount confirmation (WS002): Result "OK" or an error message.
    /// </summary>
    public class DiscountConfirmationResponse
    {
        public string Result { get; set; }

        public string ErrorMessage { get; set; }
    }
}
