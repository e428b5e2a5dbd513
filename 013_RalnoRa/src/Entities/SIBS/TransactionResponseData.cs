namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// Reply of a payment call: the transaction, and whether the call went through.
    /// </summary>
    public class TransactionResponseData
    {
        public TransactionData Data { get; set; }

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public int StatusCode { get; set; }
    }
}
