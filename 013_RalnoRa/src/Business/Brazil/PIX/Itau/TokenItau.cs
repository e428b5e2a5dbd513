/*
 * Holds an OAuth access token as deserialized from the token endpoint and decides whether it is
 * still usable, timing expiry from when the object was constructed.
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Business.Brazil.Pix.Itau
{
    public class TokenItau
    {
        public DateTime CreatedDate { get; private set; }

        public TokenItau()
        {
            CreatedDate = DateTime.Now;
        }
        
        [JsonProperty("token_type")]
        public string TokenType { get; set; }
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }
        public string Scope { get; set; }
        public DateTime ExpiresDate
        {
            // An expires_in of 300 gives an expiry five minutes after CreatedDate.
            get { return CreatedDate.AddSeconds(ExpiresIn); }
        }

        public bool IsValid()
        {
            return !string.IsNullOrEmpty(AccessToken) && ExpiresDate > DateTime.Now;
        }
    }
}
