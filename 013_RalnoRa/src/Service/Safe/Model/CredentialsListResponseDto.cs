using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// The signing credentials of the account.
    /// </summary>
    public class CredentialsListResponseDto
    {
        [JsonProperty("credentialIDs")]
        public List<string> CredentialIDs { get; set; }
    }
}
