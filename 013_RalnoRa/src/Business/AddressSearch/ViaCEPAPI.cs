/*
 * Calls the ViaCEP web service for one postal code. The constructor builds the URL and a RestSharp
 * client with JSON headers and null-skipping Newtonsoft serialization. GetCEP sends one GET and
 * returns a ViaCEPResponse only on HTTP 200.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using System.Collections.Generic;
using System.Net;

namespace RalnoRa.Business.AddressSearch
{
    public class ViaCEPAPI
    {
        private readonly string _url;
        private readonly IRestClient _restClient;

        public ViaCEPAPI(string postalCode)
        {
            // The postal code goes into the path unchanged, so the caller must pass the plain
            // eight digits.
            _url = $"https://viacep.com.br/ws/{postalCode}/json/";

            var defaultHeaders = new Dictionary<string, string>()
            {
                { "Content_Type", "application/json;charset=UTF-8" },
                { "Accept", "application/json" }
            };

            ConfigureSerialization serializer = (config) => config.UseNewtonsoftJson(new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore
            });

            _restClient = new RestClient(configureSerialization: serializer).AddDefaultHeaders(defaultHeaders);
        }

        public ViaCEPResponse GetCEP()
        {
            var request = new RestRequest(_url, Method.Get);
            var response = _restClient.Execute<ViaCEPResponse>(request);

            // Null here is the signal BrazilAddressSearch uses to try BuscaCEP instead.
            return response.StatusCode.Equals(HttpStatusCode.OK) ? response.Data : null;
        }
    }
}
