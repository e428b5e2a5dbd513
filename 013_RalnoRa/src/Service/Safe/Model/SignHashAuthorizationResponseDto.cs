using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// The signature activation data that authorises the signing of the hashes.
    /// </summary>
    public class SignHashAuthorizationResponseDto
    {
        [JsonProperty("sad")]
        public string Sad { get; set; }
    }
}
