using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// What the signing service is: its name and version.
    /// </summary>
    public class InfoResponseDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
