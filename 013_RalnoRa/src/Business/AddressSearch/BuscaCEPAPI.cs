/*
 * Calls the BuscaCEP web service for one postal code and reads its JSON answer into
 * BuscaCEPResponse. The constructor fixes the request URL and builds a RestSharp client with JSON
 * headers and Newtonsoft serialization that skips nulls. GetCEP sends one GET and returns the
 * parsed data only on HTTP 200; every other status gives null.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using System.Collections.Generic;
using System.Net;

namespace RalnoRa.Business.AddressSearch
{
    public class BuscaCEPAPI
    {
        private readonly string _url;
        private readonly IRestClient _restClient;

        public BuscaCEPAPI(string postalCode)
        {
            // The postal code is placed in the path exactly as passed; BrazilAddressSearch passes
            // only the eight validated digits.
            _url = $"https://apps.widenet.com.br/busca-cep/api/cep/{postalCode}.json";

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

        public BuscaCEPResponse GetCEP()
        {
            var request = new RestRequest(_url, Method.Get);
            var response = _restClient.Execute<BuscaCEPResponse>(request);

            // Any status other than 200, including a failed transport, yields null instead of an
            // exception.
            return response.StatusCode.Equals(HttpStatusCode.OK) ? response.Data : null;
        }
    }

    /// <summary>
    /// JsonProperty attributes map the service's field names onto address fields; "district"
    /// becomes Neighborhood.
    /// </summary>
    public class BuscaCEPResponse
    {
        [JsonProperty(PropertyName = "code")]
        public string PostalCode { get; set; }

        [JsonProperty(PropertyName = "state")]
        public string State { get; set; }

        [JsonProperty(PropertyName = "city")]
        public string City { get; set; }

        [JsonProperty(PropertyName = "district")]
        public string Neighborhood { get; set; }

        [JsonProperty(PropertyName = "address")]
        public string Address { get; set; }
    }
}
