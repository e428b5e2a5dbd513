/*
 * Represents an AnotaAi order as an IDeliveryOrder. Id, status, sales channel and schedule bind to
 * explicit JSON keys, while Detail binds by its own property name. OrderDate and DeliveryDate
 * convert the detail's creation time and time_max to local time, and fall back to DateTime's
 * default when Detail is null.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Business;
using RalnoRa.Business.Brazil.AnotaAi;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiOrder : IDeliveryOrder
    {
        [JsonProperty(PropertyName = "_id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "check")]
        public AnotaAiOrderStatus Status { get; set; }
        [JsonProperty(PropertyName = "salesChannel")]
        public string SalesChannel { get; set; }
        [JsonProperty(PropertyName = "schedule_order")]
        public AnotaAiScheduleOrder ScheduleOrder { get; set; }
        public AnotaAiOrderDetails Detail { get; set; }
        public DateTime OrderDate => Detail?.OrderDate.ToLocalTime() ?? new DateTime();
        public DateTime DeliveryDate => Detail?.TimeMax.ToLocalTime() ?? new DateTime();
        public string DeliveryType => "AnotaAi";
        /// <summary>
        /// The extender id is the same constant text as the delivery type.
        /// </summary>
        public string DeliveryExtenderId => DeliveryType;
    }
}
