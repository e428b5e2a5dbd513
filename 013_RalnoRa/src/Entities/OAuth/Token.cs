/*
 * OAuth token response, mapped from snake_case JSON fields (access_token, token_type, expires_in,
 * scope) onto PascalCase properties backed by private fields. The JsonProperty attributes sit on
 * the properties, which are the members actually serialized.
 */
namespace RalnoRa.Entities.OAuth
{
    public class Token
    {
        private string access_token;
        private string token_type;
        private int expires_in;
        private string scope;
        [Newtonsoft.Json.JsonProperty(PropertyName = "access_token")]
        public string AccessToken { get { return access_token; } set { access_token = value; } }
        [Newtonsoft.Json.JsonProperty(PropertyName = "token_type")]
        public string TokenType { get { return token_type; } set { token_type = value; } }
        /// <summary>
        /// An int, which under OAuth 2.0 holds a lifetime in seconds. It stays 0 when expires_in is
        /// absent.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "expires_in")]
        public int ExpiresIn { get { return expires_in; } set { expires_in = value; } }
        [Newtonsoft.Json.JsonProperty(PropertyName = "scope")]
        public string Scope { get { return scope; } set { scope = value; } }
    }
}
