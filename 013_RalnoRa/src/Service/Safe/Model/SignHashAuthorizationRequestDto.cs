using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// Asks authorisation (a SAD) to sign NumSignatures hashes with a credential.
    /// </summary>
    public class SignHashAuthorizationRequestDto
    {
        public SignHashAuthorizationRequestDto()
        {
        }

        public SignHashAuthorizationRequestDto(int numSignatures, List<string> hashes, SignHashAuthorizationClientDataRequestDto clientData, string credentialId)
        {
            NumSignatures = numSignatures;
            Hashes = hashes;
            ClientData = clientData;
            CredentialId = credentialId;
        }

        [JsonProperty("numSignatures")]
        public int NumSignatures { get; set; }

        [JsonProperty("hashes")]
        public List<string> Hashes { get; set; }

        [JsonProperty("clientData")]
        public SignHashAuthorizationClientDataRequestDto ClientData { get; set; }

        [JsonProperty("credentialID")]
        public string CredentialId { get; set; }
    }
}
