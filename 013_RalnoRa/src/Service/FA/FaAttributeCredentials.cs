namespace RalnoRa.Service.FA
{
    /// <summary>The attribute manager's answer to an attribute request: the token and context to fetch them with.</summary>
    public class FaAttributeCredentials
    {
        [Newtonsoft.Json.JsonProperty("token")]
        public string Token { get; set; }

        [Newtonsoft.Json.JsonProperty("authenticationContextId")]
        public string AuthenticationContext { get; set; }
    }
}
