using System;
using Newtonsoft.Json;
using RestSharp;
using System.Configuration;
using RalnoRa.Entities;
using Method = RestSharp.Method;

namespace RalnoRa.Business
{
    /// <summary>
    /// A new RestClient is built on every call. The API key comes from app settings and is null if
    /// the setting is missing.
    /// </summary>
    public class IAQueryGeneratorManager
    {
        private readonly string _apyKey;
        private readonly string _baseUrl = "https://query-generator.example/api/v1";
        public IAQueryGeneratorManager()
        {
            _apyKey = ConfigurationManager.AppSettings["IAQueryGenerator-APIKey"];
        }

        public QueryResponse ExecutePrompt(string jsonString)
        {
            var client = new RestClient(_baseUrl + "/");
            var request = new RestRequest("generate-query", Method.Post);
            request.AddHeader("api-key", _apyKey);                        
            // AddJsonBody serializes the argument, so this string is sent as a JSON string
            // literal, not as the raw object it contains.
            request.AddJsonBody(jsonString);
            var response = client.Execute(request);
            // Any body is parsed, as a refused call answers with success false and its
            // errorMessage. A non-JSON body throws, and no body throws an exception that
            // describes the failed call.
            if (string.IsNullOrEmpty(response.Content))
                throw new InvalidOperationException($"Query generation failed: {(int)response.StatusCode} {response.ErrorMessage ?? response.StatusDescription}", response.ErrorException);
            return JsonConvert.DeserializeObject<QueryResponse>(response.Content);
        }
    }

}
