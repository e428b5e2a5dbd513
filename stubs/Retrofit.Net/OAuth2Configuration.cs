// Stand-in for the Retrofit.Net library (not served anywhere): the OAuth2 password-grant settings a
// RestAdapter service is called with.
namespace Retrofit.Net.OAuth
{
    public class OAuth2Configuration
    {
        public OAuth2Configuration(string username, string password, string tokenResource, string clientId, string clientSecret)
        {
            Username = username;
            Password = password;
            TokenResource = tokenResource;
            ClientId = clientId;
            ClientSecret = clientSecret;
        }

        public string Username { get; private set; }

        public string Password { get; private set; }

        /// <summary>
        /// Route of the token endpoint under the adapter's base address.
        /// </summary>
        public string TokenResource { get; private set; }

        public string ClientId { get; private set; }

        public string ClientSecret { get; private set; }
    }
}
