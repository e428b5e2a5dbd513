namespace RalnoRa.Business
{
    /// <summary>
    /// Outcome of an <see cref="HttpRequestClient"/> call: the HTTP status code (900 when the call
    /// failed before a status was read), the body read, and the error text of a failure.
    /// </summary>
    public class RequestResponse
    {
        public int ResponseCode { get; set; }

        public string Response { get; set; }

        public string ErrorDescription { get; set; }

        /// <summary>A 2xx status.</summary>
        public bool IsSuccess => ResponseCode >= 200 && ResponseCode < 300;
    }
}
