using System;
using Newtonsoft.Json;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.IFood;
using RalnoRa.Entities.Brazil.IFood;

namespace RalnoRa.Entities.IFood
{
    /// <summary>
    /// An iFood order as its events report it (polling): the event's code, the order it is about
    /// (CorrelationId) and when; Detail holds the order itself once fetched.
    /// </summary>
    public class IFoodOrder : IDeliveryOrder
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Id of the order the event is about.
        /// </summary>
        [JsonProperty("orderId")]
        public string CorrelationId { get; set; }

        /// <summary>
        /// The event's short code as the platform sends it (PLC, CAN...); the delivery screen marks
        /// a cancellation it asked for with CRQ.
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonIgnore]
        public IFoodOrderFullCode FullCode { get; set; }

        /// <summary>
        /// Event codes this program does not know are read as INVALID instead of failing the whole
        /// poll.
        /// </summary>
        [JsonProperty("fullCode")]
        private string ApiFullCode
        {
            get => FullCode.ToString();
            set => FullCode = Enum.TryParse(value, out IFoodOrderFullCode code) ? code : IFoodOrderFullCode.INVALID;
        }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("metadata")]
        public IFoodOrderMetadata Metadata { get; set; }

        [JsonProperty("detail")]
        public IFoodOrderDetail Detail { get; set; }

        [JsonIgnore]
        public string DeliveryType => "IFood";

        [JsonIgnore]
        public string DeliveryExtenderId => "IFood";

        [JsonIgnore]
        public DateTime OrderDate => CreatedAt;

        [JsonIgnore]
        public DateTime DeliveryDate => Detail?.DeliveryDateTime ?? CreatedAt;
    }
}
