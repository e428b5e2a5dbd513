using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// The new tokens of a credential.
    /// </summary>
    public class UpdateTokenResponseDto
    {
        [JsonProperty("newAccessToken")]
        public string NewAccessToken { get; set; }

        [JsonProperty("newRefreshToken")]
        public string NewRefreshToken { get; set; }
    }
}
