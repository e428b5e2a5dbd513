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
            // The body is parsed without checking the status code, so an empty body returns null
            // and a non-JSON body throws.
            return JsonConvert.DeserializeObject<QueryResponse>(response.Content);
        }
    }

}
