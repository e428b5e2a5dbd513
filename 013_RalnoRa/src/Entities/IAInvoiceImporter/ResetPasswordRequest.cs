/*
 * Reset-password body. EmailVerificationCode is serialized under the JSON name "token", next to
 * "newPassword".
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.IAInvoiceImporter
{
    public class ResetPasswordRequest
    {
        [JsonProperty("token")]
        public string EmailVerificationCode { get; set; }

        [JsonProperty("newPassword")]
        public string NewPassword { get; set; }
    }
}
