using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// The certificates of a credential, base64 encoded, the signing one first.
    /// </summary>
    public class CredentialsInfoCertificateDto
    {
        [JsonProperty("certificates")]
        public List<string> Certificates { get; set; }
    }
}
