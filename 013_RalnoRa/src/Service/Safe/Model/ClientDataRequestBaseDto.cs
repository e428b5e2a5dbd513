using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// Who asks: the request (process) id and the client application name.
    /// </summary>
    public class ClientDataRequestBaseDto
    {
        public ClientDataRequestBaseDto()
        {
        }

        public ClientDataRequestBaseDto(string processId, string clientName)
        {
            ProcessId = processId;
            ClientName = clientName;
        }

        [JsonProperty("processId")]
        public string ProcessId { get; set; }

        [JsonProperty("clientName")]
        public string ClientName { get; set; }
    }
}
