/*
 * Models the request and reply pairs for the delivery API. The non-generic GlovoJson carries only
 * the target Endpoint and the post data, so the sender can route any request without knowing its
 * concrete types. GlovoJson<T,K> writes the T request with Newtonsoft.Json and reads the reply
 * into K. The concrete classes fix the endpoint in their constructors and each sets a Request.
 * Property names are lowercase because Newtonsoft.Json uses them unchanged as JSON field names.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Business.Glovo
{
    abstract class GlovoJson
    {
        private Endpoint _endpoint;
        internal abstract GlovoPost? Post { get; }

        internal abstract String Serialize();
        internal abstract bool Deserialize(String json);

        internal GlovoJson(Endpoint endpoint)
        {
            _endpoint = endpoint;
        }

        internal Endpoint EndpointType { get => _endpoint;}
    }

    abstract class GlovoJson<T,K> : GlovoJson where T: GlovoPost
    {
        internal GlovoJson(Endpoint endpoint) : base(endpoint) { }
        internal override GlovoPost? Post{ get => Request; }
        public T? Request{ get; protected set; }
        public K? Response{ get; protected set; }

        /// <summary>
        /// An empty string, not "null", is returned when there is no request.
        /// </summary>
        internal override string Serialize()
        {
            if(Request != null)
                return Newtonsoft.Json.JsonConvert.SerializeObject(Request);
            return "";
        }

        /// <summary>
        /// A parse error is swallowed and reported only as false, and Response then keeps its
        /// previous value. The JSON text "null" succeeds and sets Response to null.
        /// </summary>
        internal override bool Deserialize(string json)
        {
            try
            {
                Response = Newtonsoft.Json.JsonConvert.DeserializeObject<K>(json);
                return true;
            }
            catch { }
            return false;
        }
    }

    /// <summary>
    /// Id, Limit and Offset are JsonIgnore: they only shape the request path and never appear in a
    /// body.
    /// </summary>
    class GlovoPost
    {
        [Newtonsoft.Json.JsonIgnore]
        public string? Id{ get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public int Limit{ get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public int Offset{ get; set; }
    }

    class Total
    {
        public string? amount{ get; set; }
        public string? currency{ get; set; }
    }

    class Address
    {
        public string? type{ get; set; }
        public string? lat{ get; set; }
        public string? lon{ get; set; }
        public string? label{ get; set; }
    }

    /// <summary>
    /// Adds the contact fields used when creating an order.
    /// </summary>
    class FullAddress : Address
    {
        public string? details{ get; set; }
        public string? contactPhone{ get; set; }
        public string? contactPerson	{ get; set; }
        public string? instructions{ get; set; }
    }

    class Reference
    {
        public string? id{ get; set; }
    }

    class Order
    {
        public string? id{ get; set; }
        public string? code{ get; set; }
        public string? description{ get; set; }
        public string? scheduleTime{ get; set; }
        public List<FullAddress>? addresses{ get; set; }
        public string? state{ get; set; }
        public Reference? reference{ get; set; }
    }

    class EstimateRequest : GlovoPost
    {
        public string? scheduleTime{ get; set; }
        public string? description{ get; set; }
        public List<Address>? addresses{ get; set; }
    }

    class EstimateResponse
    {
        public Total? total{ get; set; }
    }
    class Estimate : GlovoJson<EstimateRequest, EstimateResponse>
    {
        /// <summary>
        /// A null argument is replaced by an empty request, which serializes with every field null.
        /// </summary>
        public Estimate(EstimateRequest? request = null) : base(Endpoint.EstimatePrice)
        {
            Request = request == null? new EstimateRequest() : request;
        }
    }

    class CreateOrderRequest : GlovoPost
    {
        public string? scheduleTime{ get; set; }
        public string? description{ get; set; }
        public Reference? reference{ get; set; }
        public List<FullAddress>? addresses{ get; set; }
    }

    class CreateOrderResponse
    {
        public string? id{ get; set; }
        public string? code{ get; set; }
        public string? state{ get; set; }
        public string? scheduleTime{ get; set; }
        public string? description{ get; set; }
        public Reference? reference{ get; set; }
        public List<Address>? addresses{ get; set; }
    }

    class CreateOrder : GlovoJson<CreateOrderRequest, CreateOrderResponse>
    {
        public CreateOrder(CreateOrderRequest? request = null) : base(Endpoint.CreateOrder)
        {
            Request = request == null ? new CreateOrderRequest() : request;
        }
    }

    /// <summary>
    /// No body is sent. The id goes into the path, and the reply is read as a single Order.
    /// </summary>
    class GetOrder : GlovoJson<GlovoPost,Order>
    {
        public GetOrder(string id) : base(Endpoint.GetOrder)
        {
            Request = new GlovoPost { Id = id};
        }
    }
    /// <summary>
    /// The reply must be a JSON array to fill List&lt;Order&gt;. A limit of zero or less is
    /// rejected before sending.
    /// </summary>
    class GetOrders : GlovoJson<GlovoPost,List<Order>>
    {
        public GetOrders(int limit, int offset) : base(Endpoint.GetOrders)
        {
            Request = new GlovoPost { Limit = limit, Offset = offset};
        }
    }
}
