namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// Reply of a back-office payment operation (capture, refund, cancellation).
    /// </summary>
    public class TransactionBackOfficeResponse
    {
        public TransactionData Data { get; set; }

        public bool Success { get; set; }

        public string ErrorMessage { get; set; }
    }
}
