/*
 * Holds three string values for an account: a secret key, a client id and a token.
 */
namespace RalnoRa.Entities.Guita
{
    public class AccessAccount
    {
        public string SecretKey { get; set; }

        public string ClientId { get; set; }

        public string Token { get; set; }
    }
}
