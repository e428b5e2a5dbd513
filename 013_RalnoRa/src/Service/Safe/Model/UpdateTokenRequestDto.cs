using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// Asks new access and refresh tokens for a credential.
    /// </summary>
    public class UpdateTokenRequestDto
    {
        public UpdateTokenRequestDto()
        {
        }

        public UpdateTokenRequestDto(ClientDataRequestBaseDto clientData, string credentialId)
        {
            ClientData = clientData;
            CredentialId = credentialId;
        }

        [JsonProperty("clientData")]
        public ClientDataRequestBaseDto ClientData { get; set; }

        [JsonProperty("credentialID")]
        public string CredentialId { get; set; }
    }
}
