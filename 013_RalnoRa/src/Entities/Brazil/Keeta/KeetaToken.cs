/*
 * Holds an access token from a Keeta token response and judges whether it is still usable,
 * counting from when the object was created.
 */
using Newtonsoft.Json;
using System;

namespace RalnoRa.Entities.Brazil.Keeta
{
    public class KeetaToken
    {
        [JsonProperty(PropertyName = "access_token")]
        
        public string AccessToken { get; set; }

        [JsonProperty(PropertyName = "token_type")]
        
        public string TokenType { get; set; }

        [JsonProperty(PropertyName = "expires_in")]
        
        public int ExpiresIn { get; set; }

        [JsonProperty(PropertyName = "scope")]
        
        public string Scope { get; set; }
        public DateTime CreatedDate { get; set; } = DateTime.UtcNow;

        public bool IsValid()
        {
            if (string.IsNullOrEmpty(AccessToken)) return false;
            
            // Created at 12:00 with ExpiresIn 3600, the token is valid until 12:55, and an
            // ExpiresIn of 300 or less is never valid.
            var expirationTime = CreatedDate.AddSeconds(ExpiresIn);
            return DateTime.UtcNow < expirationTime.AddMinutes(-5); // 5 minutos de margem de segurança
        }
    }
}
