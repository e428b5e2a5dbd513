/*
 * Plain data shapes for responses. Each pairs an integer status code and an untyped report array
 * with a different payload: a map from int keys to strings, a list of payment view rows, or a set
 * of tokens.
 */
using System.Collections.Generic;
using RalnoRa.Entities.TorleDor;

namespace RalnoRa.Service.TorleDor
{
    public class TorleDorResponse            
    {
        public int StatusCode { get; set; }
        public object[] Report { get; set; }
        public Dictionary<int, string> Data { get; set; }
    }

    public class TorleDorPaymentResponse
    {
        public int StatusCode { get; set; }
        public object[] Report { get; set; }
        public List<TorleDorPaymentsViewData> Data { get; set; }
    }

    public class TorleDorLoginResponse
    {
        public int StatusCode { get; set; }
        public object[] Report { get; set; }
        public TorleDorTokens Data { get; set; }
    }

    public class TorleDorTokens
    {
        public string TorleDorAccessToken { get; set; }
        public string TorleDorRefreshToken { get; set; }
        /// <summary>
        /// Nullable, so a token set can carry no expiration time.
        /// </summary>
        public System.DateTime? TorleDorAccessExpiration { get; set; }
    }
}
