/*
 * Newtonsoft.Json data class for the takeout details of an order, holding the takeout mode and its
 * date-time.
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    public class OpenDeliveryTakeout
    {       

        [JsonProperty(PropertyName = "mode")]
            public string Mode { get; set; }

        [JsonProperty(PropertyName = "takeoutDateTime")]
            public DateTime TakeoutDateTime { get; set; } // ISO‑8601 date‑time
        }
}
