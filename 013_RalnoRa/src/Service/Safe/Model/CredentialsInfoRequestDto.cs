using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// Asks the certificates (Certificates: "none", "single" or "chain") of a signing credential.
    /// </summary>
    public class CredentialsInfoRequestDto
    {
        public CredentialsInfoRequestDto()
        {
        }

        public CredentialsInfoRequestDto(string credentialId, string certificates, ClientDataRequestBaseDto clientData)
        {
            CredentialId = credentialId;
            Certificates = certificates;
            ClientData = clientData;
        }

        [JsonProperty("credentialID")]
        public string CredentialId { get; set; }

        [JsonProperty("certificates")]
        public string Certificates { get; set; }

        [JsonProperty("clientData")]
        public ClientDataRequestBaseDto ClientData { get; set; }
    }
}
