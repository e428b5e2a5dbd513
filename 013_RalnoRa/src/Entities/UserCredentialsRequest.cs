/*
 * Credentials payload with username, email and password under lowercase JSON keys;
 * IADocumentImporter keeps one in UserCredentials.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities
{
    public class UserCredentialsRequest
    {
        [JsonProperty("username")]
        public string Username { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
