using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// The signatures of the hashes, base64 encoded, in the order of the hashes.
    /// </summary>
    public class SignHashResponseDto
    {
        [JsonProperty("signatures")]
        public List<string> Signatures { get; set; }
    }
}
