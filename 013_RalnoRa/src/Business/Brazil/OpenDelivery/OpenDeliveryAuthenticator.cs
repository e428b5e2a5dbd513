/*
 * Adds an OAuth client-credentials bearer header to outgoing RestSharp requests.
 * GetAuthenticationParameter reuses the token cached in _token and calls GetTokenAsync only when
 * none is held or IsValid rejects it. GetTokenAsync posts form-encoded credentials to the token
 * URL, deserializes the JSON reply and stamps its receipt time before it is cached.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using RalnoRa.Entities.Brazil.OpenDelivery;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.OpenDelivery
{
    public class OpenDeliveryAuthenticator : AuthenticatorBase
    {
        private readonly string _tokenUrl;
        private readonly string _clientId;
        private readonly string _clientSecret;

        /// <summary>
        /// Shared by every request this instance authenticates; it starts null, so the first
        /// request triggers a fetch.
        /// </summary>
        private OpenDeliveryToken _token;

        /// <summary>
        /// The base gets an empty token because the header is built from _token instead.
        /// </summary>
        public OpenDeliveryAuthenticator(string tokenUrl, string clientId, string clientSecret)
            : base(string.Empty)
        {
            _tokenUrl = tokenUrl;
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        /// <summary>
        /// The accessToken argument is ignored; the header always comes from _token.
        /// </summary>
        protected override async ValueTask<Parameter> GetAuthenticationParameter(string accessToken)
        {
            if (_token == null || !_token.IsValid())
            {
                _token = await GetTokenAsync();
            }

            return new HeaderParameter("Authorization", $"Bearer {_token.AccessToken}");
        }

        private async Task<OpenDeliveryToken> GetTokenAsync()
        {
            try
            {
                var client = new RestClient(_tokenUrl);
                var request = new RestRequest(string.Empty, Method.Post);

                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                request.AddParameter("grant_type", "client_credentials", ParameterType.GetOrPost);
                request.AddParameter("client_id", _clientId, ParameterType.GetOrPost);
                request.AddParameter("client_secret", _clientSecret, ParameterType.GetOrPost);

                var response = await client.ExecuteAsync(request);
                if (!response.IsSuccessful)
                {
                    Log.Write($"[AuthenticatorOpenDelivery] Erro ao obter token: {response.StatusCode} - {response.Content}");
                    throw new HttpRequestException($"Erro ao obter token do OpenDelivery. StatusCode: {response.StatusCode}");
                }

                var token = JsonConvert.DeserializeObject<OpenDeliveryToken>(response.Content);
                // CreatedDate is not part of the reply; it records when this token arrived, in
                // UTC.
                token.CreatedDate = DateTime.UtcNow;

                return token;
            }
            catch (Exception ex)
            {
                // Failures, including the status error thrown above, are logged here again and
                // rethrown unchanged.
                Log.Write("[AuthenticatorOpenDelivery.GetTokenAsync] " + ex.Message);
                throw;
            }
        }
    }
}
