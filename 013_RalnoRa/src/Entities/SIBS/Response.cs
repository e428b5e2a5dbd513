using System.Collections.Generic;

namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// Envelope of the payment service's replies.
    /// </summary>
    public class Response<T>
    {
        private List<string> _report = new List<string>();

        public T Data { get; set; }

        public bool Success { get; set; }

        public string Message { get; set; }

        public int StatusCode { get; set; }

        /// <summary>
        /// The service's messages about the request (errors first). When the service sent none but
        /// a Message, the list holds that message, so callers can show Report[0].
        /// </summary>
        public List<string> Report
        {
            get
            {
                if (_report.Count == 0 && !string.IsNullOrEmpty(Message))
                {
                    return new List<string> { Message };
                }
                return _report;
            }
            set { _report = value ?? new List<string>(); }
        }
    }
}
