using Newtonsoft.Json;

namespace RalnoRa.Entities.IAInvoiceImporter
{
    /// <summary>
    /// Request that changes the password of a user of the import service.
    /// </summary>
    public class ChangePasswordRequest
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("newPassword")]
        public string NewPassword { get; set; }
    }
}
