using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// Asks the signing credentials of the account.
    /// </summary>
    public class CredentialsListRequestDto
    {
        public CredentialsListRequestDto()
        {
        }

        public CredentialsListRequestDto(ClientDataRequestBaseDto clientData)
        {
            ClientData = clientData;
        }

        [JsonProperty("clientData")]
        public ClientDataRequestBaseDto ClientData { get; set; }
    }
}
