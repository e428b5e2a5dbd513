/*
 * JSON reply of an image upload, whose only field is the data string.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.Keeta
{
    public class KeetaImageUploadResponse
    {
        [JsonProperty(PropertyName = "data")]
        public string Data { get; set; }
    }
}
