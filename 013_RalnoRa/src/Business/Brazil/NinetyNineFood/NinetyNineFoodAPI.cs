/*
 * Adapts the shared OpenDelivery client to a configuration object. The token URL, base URL, client
 * credentials and merchant id are passed to the base, and authentication uses
 * OpenDeliveryAuthenticator built from those base fields.
 */
using RestSharp.Authenticators;
using RestSharp;
using System;
using RalnoRa.Business.Brazil.OpenDelivery;
using RalnoRa.Entities.Brazil.NinetyNineFood;

namespace RalnoRa.Business.Brazil.NinetyNineFood
{
    public class NinetyNineFoodAPI : OpenDeliveryAPI
    {
        private readonly NinetyNineFoodConfig _config;
        public NinetyNineFoodAPI(NinetyNineFoodConfig config) :
            base(config.TokenUrl, config.BaseUrl, config.ClientId, config.ClientSecret, config.MerchantId)
        {
            _config = config;
        }

        protected override IAuthenticator CreateAuthenticator() =>
            new OpenDeliveryAuthenticator(_tokenUrl, _clientId, _clientSecret);

        /// <summary>
        /// Adds no headers of its own, so requests carry only what the base sets.
        /// </summary>
        protected override void AddCustomHeaders(RestRequest request, Uri uri, string bodyJson = null)
        {
        }
    }
}
