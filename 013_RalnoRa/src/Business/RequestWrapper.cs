namespace RalnoRa.Business
{
    /// <summary>
    /// The casino card service (a WCF service with wrapped bodies) expects every request inside a
    /// "request" member: { "request": { ... } }.
    /// </summary>
    public class RequestWrapper
    {
        [Newtonsoft.Json.JsonProperty("request")]
        public object request { get; set; }

        public RequestWrapper(object request)
        {
            this.request = request;
        }
    }
}
