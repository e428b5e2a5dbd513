using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// Client data of a signature authorisation: besides the process and client, the names of
    /// the documents to sign.
    /// </summary>
    public class SignHashAuthorizationClientDataRequestDto
    {
        public SignHashAuthorizationClientDataRequestDto()
        {
        }

        public SignHashAuthorizationClientDataRequestDto(string processId, List<string> documentNames, string clientName)
        {
            ProcessId = processId;
            DocumentNames = documentNames;
            ClientName = clientName;
        }

        [JsonProperty("processId")]
        public string ProcessId { get; set; }

        [JsonProperty("documentNames")]
        public List<string> DocumentNames { get; set; }

        [JsonProperty("clientName")]
        public string ClientName { get; set; }
    }
}
