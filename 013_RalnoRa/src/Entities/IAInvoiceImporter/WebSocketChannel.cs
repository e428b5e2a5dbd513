/*
 * Holds the single "channelId" string that identifies a channel.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.IAInvoiceImporter
{
    public class WebSocketChannel
    {
        [JsonProperty("channelId")]
        public string ChannelId { get; set; }
    }
}
