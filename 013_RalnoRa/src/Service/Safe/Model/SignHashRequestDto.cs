using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// Signs the hashes with a credential, under the authorisation (Sad) given before.
    /// </summary>
    public class SignHashRequestDto
    {
        public SignHashRequestDto()
        {
        }

        public SignHashRequestDto(string sad, List<string> hashes, string signAlgo, ClientDataRequestBaseDto clientData, string credentialId)
        {
            Sad = sad;
            Hashes = hashes;
            SignAlgo = signAlgo;
            ClientData = clientData;
            CredentialId = credentialId;
        }

        [JsonProperty("sad")]
        public string Sad { get; set; }

        [JsonProperty("hashes")]
        public List<string> Hashes { get; set; }

        [JsonProperty("signAlgo")]
        public string SignAlgo { get; set; }

        [JsonProperty("clientData")]
        public ClientDataRequestBaseDto ClientData { get; set; }

        [JsonProperty("credentialID")]
        public string CredentialId { get; set; }
    }
}
