using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryMenu
{
    /// <summary>
    /// An image by its address, with the CRC-32 of its bytes.
    /// </summary>
    public class OpenDeliveryImage
    {
        [JsonProperty(PropertyName = "URL")]
        public string Url { get; set; }

        [JsonProperty(PropertyName = "CRC-32")]
        public string Crc32 { get; set; }
    }
}
