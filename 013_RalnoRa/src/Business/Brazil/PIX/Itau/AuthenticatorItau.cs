/*
 * Supplies the authentication header for calls to the bank's Pix API from an OAuth
 * client-credentials token that is reused until it expires. GetAuthenticationParameter is the
 * entry point. It refreshes the cached TokenItau through GetToken when there is none or IsValid
 * fails, then builds the header from it. GetToken posts the client id, secret and grant type to
 * the configured token URL, presenting the client certificate when one is configured.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Authenticators;
using RalnoRa.Entities.Brazil.Pix;

namespace RalnoRa.Business.Brazil.Pix.Itau
{
    public class AuthenticatorItau : AuthenticatorBase
    {
        private readonly string _tokenUrl;
        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly string _grantType;
        private readonly System.Security.Cryptography.X509Certificates.X509Certificate2 _certificate;
        /// <summary>
        /// Kept between calls and replaced only when it is missing or no longer valid, so one token
        /// serves many requests.
        /// </summary>
        private TokenItau _token;

        public AuthenticatorItau(PixConfig config) : base("")
        {
            _tokenUrl = config.AuthUrl;
            _clientId = config.ClientId;
            _clientSecret = config.ClientSecret;
            _grantType = "client_credentials";
            _certificate = config.Certificate;
        }
        
        protected override async ValueTask<Parameter> GetAuthenticationParameter(string accessToken)
        {
            if (_token == null || !_token.IsValid())
            {
                _token = await GetToken();
            }
            
            // While a debugger is attached, the token is sent in an x-sandbox-token header instead
            // of Authorization.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                return new HeaderParameter("x-sandbox-token", _token.AccessToken);
            }
            
            return new HeaderParameter("Authorization", $"{_token.TokenType} {_token.AccessToken}");
        }

        private async Task<TokenItau> GetToken()
        {
            var httpClientHandler = new HttpClientHandler();
            if (_certificate != null)
            {
                httpClientHandler.ClientCertificates.Add(_certificate);    
            }
            
            var client = new RestClient(new HttpClient(httpClientHandler)
            {
                BaseAddress = new Uri(_tokenUrl),
            });
            
            // On a POST these plain parameters go out as a form-encoded body, and the request has
            // no resource, so it targets the token URL itself.
            var request = new RestRequest()
                .AddParameter("client_id", _clientId)
                .AddParameter("client_secret", _clientSecret)
                .AddParameter("grant_type", _grantType);
            
            var response = client.PostAsync<TokenItau>(request).Result;
            return response;
        }
    }
}
