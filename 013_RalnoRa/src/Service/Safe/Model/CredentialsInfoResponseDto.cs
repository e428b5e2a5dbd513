using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Service.Safe.Model
{
    /// <summary>
    /// A credential and its certificates.
    /// </summary>
    public class CredentialsInfoResponseDto
    {
        [JsonProperty("cert")]
        public CredentialsInfoCertificateDto Cert { get; set; }
    }
}
