/*
 * Holds an iFood access token read from the JSON fields accessToken, type and expiresIn, plus a
 * locally set creation time from which IsValid judges expiry.
 */
using System;
using Newtonsoft.Json;

namespace RalnoRa.Business.Brazil.IFood
{
    public class IFoodToken
    {
        private string _accessToken;
        private string _type;
        private int _expiresIn;
        private DateTime _createdDate;
        [JsonProperty(PropertyName = "accessToken")]
        public string AccessToken
        {
            get { return _accessToken; }
            set { _accessToken = value; }
        }
        [JsonProperty(PropertyName = "type")]
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }
        [JsonProperty(PropertyName = "expiresIn")]
        public int ExpiresIn
        {
            get { return _expiresIn; }
            set { _expiresIn = value; }
        }
        /// <summary>
        /// The creation time is not read from JSON, so the caller must set it; the default value
        /// makes the token look expired.
        /// </summary>
        [JsonIgnore]
        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set { _createdDate = value; }
        }
        [JsonIgnore]
        public bool IsValid
        {
            // The token counts as expired 60 seconds early against the local clock, so expiresIn
            // 3600 created at 10:00 stays valid until 10:59.
            get { return _createdDate.AddSeconds(_expiresIn - 60) > DateTime.Now; }
        }
    }
}
