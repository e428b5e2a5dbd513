/*
 * OAuth token stored as an IConfig entry. The JsonProperty names match the token response fields,
 * such as access_token and expires_in, while Id and SecondaryId are kept out of the JSON.
 */
using System;

using Newtonsoft.Json;

using RalnoRa.Entities;

namespace RalnoRa.Cloudware
{
    public class CloudwareToken: IConfig
    {
        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Has no JsonProperty name, so it is written and read under "ExpiresAt".
        /// </summary>
        public DateTime ExpiresAt { get; set; }

        [JsonIgnore]
        public string Id
        {
            get
            {
                return "CloudwareToken";
            }
        }

        [JsonIgnore]
        public string SecondaryId
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Copies TokenType, AccessToken, RefreshToken and ExpiresIn into this instance. Text that
        /// is invalid or parses to null ends in the catch and returns false.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                CloudwareToken serialized = JsonConvert.DeserializeObject<CloudwareToken>(objectString);

                TokenType = serialized.TokenType;
                AccessToken = serialized.AccessToken;
                RefreshToken = serialized.RefreshToken;
                ExpiresIn = serialized.ExpiresIn;

                return true;
            }

            catch
            {
                return false;
            }
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
