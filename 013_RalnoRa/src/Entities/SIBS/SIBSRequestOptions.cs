using RestSharp;

namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// One call to the payment service: the route under its base address, the verb and the body.
    /// </summary>
    public class SIBSRequestOptions
    {
        public string EndPoint { get; set; }

        public Method Method { get; set; }

        /// <summary>
        /// Sent as the JSON body when set.
        /// </summary>
        public object Data { get; set; }
    }
}
