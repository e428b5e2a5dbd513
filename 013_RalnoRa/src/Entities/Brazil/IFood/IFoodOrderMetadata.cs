/*
 * Maps the upper-case handshake keys of iFood order metadata JSON onto a numeric code, a status
 * string and a validation-type string.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.IFood
{
    public class IFoodOrderMetadata
    {
        [JsonProperty(PropertyName = "HANDSHAKE_CODE")]
        public int HandshakeCode { get; set; }

        [JsonProperty(PropertyName = "HANDSHAKE_STATUS")]
        public string HandshakeStatus { get; set; }

        [JsonProperty(PropertyName = "HANDSHAKE_VALIDATION_TYPE")]
        public string HandshakeValidationType { get; set; }
    }
}
