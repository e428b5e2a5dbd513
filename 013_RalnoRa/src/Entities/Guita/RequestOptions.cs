using RestSharp;

namespace RalnoRa.Entities.Guita
{
    /// <summary>
    /// One call to the wallet service: the route, the verb and the JSON body.
    /// </summary>
    public class RequestOptions
    {
        public string EndPoint { get; set; }

        public Method Method { get; set; }

        public object Data { get; set; }
    }
}
