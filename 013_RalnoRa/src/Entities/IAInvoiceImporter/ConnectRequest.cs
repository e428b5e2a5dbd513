namespace RalnoRa.Entities.IAInvoiceImporter
{
    /// <summary>
    /// Body of the import service's connect call: the customer under the name "customer".
    /// </summary>
    public class ConnectRequest<T>
    {
        public ConnectRequest(T customer)
        {
            Customer = customer;
        }

        [Newtonsoft.Json.JsonProperty("customer")]
        public T Customer { get; }
    }
}
