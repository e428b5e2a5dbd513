using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// Cancels the citizen account a credential belongs to.
    /// </summary>
    public class CancelCitizenAccountRequestDto
    {
        public CancelCitizenAccountRequestDto()
        {
        }

        public CancelCitizenAccountRequestDto(ClientDataRequestBaseDto clientData, string credentialId)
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
