/*
 * Adds an OAuth bearer token to outgoing RestSharp requests and caches it on the instance. Before
 * each request, GetAuthenticationParameter checks the cached token and calls GetTokenAsync only
 * when no token is held or the cached one reports itself invalid. The new token replaces the
 * cached one and is reused by later requests.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using RalnoRa.Entities.Brazil.Keeta;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.Keeta
{
    public class AuthenticatorKeeta : AuthenticatorBase
    {
        private readonly string _tokenUrl;
        private readonly string _clientId;
        private readonly string _clientSecret;
        /// <summary>
        /// Null until the first authenticated request.
        /// </summary>
        private KeetaToken _token;

        public AuthenticatorKeeta(
            KeetaConfig config,
            string clientId,
            string clientSecret) : base(string.Empty)
        {
            _tokenUrl = "https://open.mykeeta.com/api/open/opendelivery/oauth/token";
            _clientId = clientId;
            _clientSecret = clientSecret;
        }

        /// <summary>
        /// The accessToken argument is ignored; the header always uses the cached token.
        /// </summary>
        protected override async ValueTask<Parameter> GetAuthenticationParameter(string accessToken)
        {
            // Reutiliza token válido
            if (_token == null || !_token.IsValid())
            {
                _token = await GetTokenAsync();
            }

            return new HeaderParameter("Authorization", $"Bearer {_token.AccessToken}");
        }

        private async Task<KeetaToken> GetTokenAsync()
        {
            try
            {
                var client = new RestClient(_tokenUrl);
                var request = new RestRequest(string.Empty, Method.Post);
                request.AddHeader("Content-Type", "application/x-www-form-urlencoded");
                // Client-credentials grant fields, sent as the form-encoded request body.
                request.AddParameter("grant_type", "client_credentials");
                request.AddParameter("client_id", _clientId);
                request.AddParameter("client_secret", _clientSecret);

                var response = await client.ExecuteAsync(request);

                if (!response.IsSuccessful)
                {
                    Log.Write($"[AuthenticatorKeeta] Erro ao obter token: {response.StatusCode} - {response.Content}");
                    throw new HttpRequestException($"Erro ao obter token do Keeta. StatusCode: {response.StatusCode}");
                }

                var token = JsonConvert.DeserializeObject<KeetaToken>(response.Content);
                // Records the time of receipt, because the response gives only a relative lifetime
                // in seconds.
                token.CreatedDate = DateTime.UtcNow;

                Log.Write($"[AuthenticatorKeeta] Token obtido com sucesso (expira em {token.ExpiresIn} seg).");
                return token;
            }
            catch (Exception ex)
            {
                Log.Write($"[AuthenticatorKeeta.GetTokenAsync] {ex.Message}");
                // Rethrows after logging, so the request fails and the cached token keeps its
                // previous value.
                throw;
            }
        }
    }
}
