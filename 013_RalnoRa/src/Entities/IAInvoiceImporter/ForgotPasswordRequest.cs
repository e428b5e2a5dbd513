/*
 * JSON body of a forgot-password request, sent as "userName" and "email".
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.IAInvoiceImporter
{
    public class ForgotPasswordRequest
    {
        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }
    }
}
