namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// Envelope of the payment service's replies.
    /// </summary>
    public class Response<T>
    {
        public T Data { get; set; }

        public bool Success { get; set; }

        public string Message { get; set; }

        public int StatusCode { get; set; }
    }
}
