/*
 * Supplies a bearer token for RestSharp requests by logging in with the configured username and
 * password, then caching the returned JWT until its exp time passes. GetAuthenticationParameter
 * logs in again only when no token is cached or the cached one has expired. UpdateConfig clears
 * the cache so the next request logs in with the new credentials. Token requests use a separate
 * RestClient that throws on any error, so a failed login is logged and then propagates to the
 * caller.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Authenticators;
using RalnoRa.Entities.B2B;
using RalnoRa.Utils;

namespace RalnoRa.Business.B2B
{
	public sealed class AuthenticatorB2BApi : AuthenticatorBase
	{
		private readonly RestClient _restClient;
		private readonly JwtSecurityTokenHandler tokenHandler;

		private B2BConfig _config;
		private string _token;
		private DateTimeOffset? _expirationDate;

		public AuthenticatorB2BApi(B2BConfig config, string baseUrl) : base("")
		{
			_config = config;
			_restClient = new RestClient(new RestClientOptions
			{
				BaseUrl = new Uri(baseUrl),
				Timeout = TimeSpan.FromSeconds(30),
				ThrowOnAnyError = true
			});
			tokenHandler = new JwtSecurityTokenHandler();
		}

		public void UpdateConfig(B2BConfig config)
		{
			_config = config;
			_token = null;
			_expirationDate = null;
		}

		protected override async ValueTask<Parameter> GetAuthenticationParameter(string accessToken)
		{
			// A null expiry makes this comparison false, so after UpdateConfig it is the
			// null-token check that forces a fresh login.
			if (_token == null || _expirationDate <= DateTime.UtcNow)
			{
				(_token, _expirationDate) = await GetToken();
			}
            return new HeaderParameter("Authorization", "Bearer " + _token);
		}

		private async Task<(string, DateTimeOffset)> GetToken()
		{
			try
			{
				var request = new RestRequest("JWT/token", Method.Post);
				request.AddBody(new
				{
					username = _config.Username,
					password = _config.Password
				});
				var response = await _restClient.PostAsync<string>(request);

				// The token is read without signature validation, and exp is taken as Unix
				// seconds; a token without exp throws here, and the catch below logs that error
				// like any other.
				var expirationDate = DateTimeOffset.FromUnixTimeSeconds(Convert.ToInt64((tokenHandler.ReadJwtToken(response).Claims.FirstOrDefault(c => c.Type == "exp") ?? throw new InvalidOperationException("JWT does not contain 'exp' claim.")).Value));
				return (response, expirationDate);
			}
			catch (Exception ex)
			{
				Log.Write("ZENSALIA - Fail to get token", ex);
				throw;
			}
		}
	}
}
