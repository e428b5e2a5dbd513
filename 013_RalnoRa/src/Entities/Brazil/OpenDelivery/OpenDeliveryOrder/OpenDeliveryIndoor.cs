/*
 * Newtonsoft.Json data class for the indoor details of an order, giving the mode, the time and the
 * place, tab, seat and waiter code as plain strings under the JSON keys in its attributes.
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    public class OpenDeliveryIndoor
    {      


        [JsonProperty(PropertyName = "mode")]
        public string Mode { get; set; }

        /// <summary>
        /// Non-nullable, so if the "indoorDateTime" key is missing the property keeps the DateTime
        /// default.
        /// </summary>
        [JsonProperty(PropertyName = "indoorDateTime")]
        public DateTime IndoorDateTime { get; set; } // ISO‑8601 date‑time

        [JsonProperty(PropertyName = "place")]
        public string Place { get; set; }

        [JsonProperty(PropertyName = "tab")]
        public string Tab { get; set; }

        [JsonProperty(PropertyName = "seat")]
        public string Seat { get; set; }

        [JsonProperty(PropertyName = "waiterCode")]
        public string WaiterCode { get; set; }        
    }
}
