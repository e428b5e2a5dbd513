namespace RalnoRa.Business
{
    /// <summary>
    /// Casino answer to a credit limit (plafond) check (WS003): the value still available.
    /// </summary>
    public class PlafondVerificationResponse
    {
        public string Result { get; set; }

        public decimal Value { get; set; }

        public string ErrorMessage { get; set; }
    }
}
