/*
 * Sends requests to a payment REST service whose base address is chosen from the global test-mode
 * setting. Both methods build a request from the options' endpoint and method, add any given
 * headers, and attach a JSON body only when data is present. They then parse the raw response
 * content with Newtonsoft.Json instead of using RestSharp's typed result. The first method returns
 * the caller's type without checking the status, while the second always parses a TransactionList
 * and throws when the call is unsuccessful.
 */
using RestSharp;
using System.Collections.Generic;
using System.Threading.Tasks;
using RalnoRa.Utils;
using RalnoRa.Entities.SIBS;
using System;

namespace RalnoRa.Business.SIBS
{
    public class SIBSPaymentAPI
    {
        /// <summary>
        /// The setting is read once, when the object is created, so changing it later does not
        /// affect an existing instance.
        /// </summary>
        private readonly string baseUrl = GlobalVars.SpecialSettings.SIBSTestMode ? "https://payments-test.example/api" : "https://payments.example/api";
        public async Task<T> ExecuteRequestAsync<T>(SIBSRequestOptions options, Dictionary<string, string> headers = null)
        {
            RestRequest request = new RestRequest(options.EndPoint, options.Method);

            RestClient client = new RestClient(new Uri(baseUrl));

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.AddHeader(header.Key, header.Value);
                }
            }
            if(options.Data != null)
            {
                request.AddJsonBody(options.Data);
            }

            var response = await client.ExecuteAsync<T>(request);
            
            // The status is not checked here, so an error response body is parsed into T just like
            // a successful one.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(response.Content);
        }
        public async Task<TransactionList> ExecuteRequestContentAsync<T>(SIBSRequestOptions options, Dictionary<string, string> headers = null)
        {
            RestRequest request = new RestRequest(options.EndPoint, options.Method);

            RestClient client = new RestClient(new Uri(baseUrl));

            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.AddHeader(header.Key, header.Value);
                }
            }
            if (options.Data != null)
            {
                request.AddJsonBody(options.Data);
            }
            
            // T only drives RestSharp's own typed parse, which is not used; the returned value is
            // always parsed as a TransactionList.
            var response = await client.ExecuteAsync<T>(request);

            
            // IsSuccessful is false both for transport errors and for non-success status codes,
            // and both cases raise an exception that carries RestSharp's error message.
            if (!response.IsSuccessful)
            {
                throw new Exception($"Transaction request failed ({(int)response.StatusCode}): {response.ErrorMessage}", response.ErrorException);
            }

            return Newtonsoft.Json.JsonConvert.DeserializeObject<TransactionList>(response.Content);
        }
    }
}
