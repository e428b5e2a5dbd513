/*
 * Sends one REST request to the payment API with RestSharp and turns the reply into the caller's
 * type. Headers and a JSON body are attached first. For "/transactions", a Location header yields
 * a LocationResponse holding the last path segment, and a failed status becomes a
 * GuitaTransactionException whose message comes from the error code lookup. Any other
 * "/transactions" reply is parsed as TransactionData. Other endpoints return the body as
 * TransactionData on success and RestSharp's own Data otherwise.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Entities.Guita;
using RalnoRa.Utils;

namespace RalnoRa.Business.Guita
{
    public class GuitaPaymentAPI
    {
        private readonly string _baseUrl = "https://external.api.guita.co.ao/v1";

        /// <summary>
        /// The (T)(object) casts succeed only when T can hold the LocationResponse or
        /// TransactionData built below, so the caller's T must match the endpoint.
        /// </summary>
        public async Task<T> ExecuteRequestAsync<T>(RequestOptions options, Dictionary<string, string> headers = null)
        {
            var request = new RestRequest(new Uri(_baseUrl + options.EndPoint), options.Method);
            // Null properties are left out of the JSON body.
            var configSerializer = new ConfigureSerialization(config =>
                    config.UseNewtonsoftJson(new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    }));

            var client = new RestClient(_baseUrl + options.EndPoint, configureSerialization: configSerializer);

            var responseDictionary = new DictionaryResponseTransaction();

            PrepareRequestHeaders(request, headers);

            PrepareRequestData(request, options.Data);

            if (options.EndPoint == "/transactions")
            {
                // This first send happens only for "/transactions". Without a Location header and
                // with a successful status, the body of this same response is returned.
                var responseNewtonSoft = await client.ExecuteAsync<T>(request);

                var location = responseNewtonSoft.Headers.FirstOrDefault(h => h.Name == "Location")?.Value?.ToString();
                if (!string.IsNullOrEmpty(location))
                {
                    // For example, a Location ending in "/transactions/abc123" gives the id
                    // "abc123". A value with no slash falls through to the checks below.
                    int lastSlashIndex = location.LastIndexOf('/');
                    if (lastSlashIndex >= 0)
                    {
                        string id = location.Substring(lastSlashIndex + 1);

                        return (T)(object)new LocationResponse
                        {
                            Location = id
                        };
                    }
                }

                if (!(responseNewtonSoft).IsSuccessful)
                {
                    if (!string.IsNullOrEmpty(responseNewtonSoft.Content))
                    {
                        // Content that is not valid JSON becomes a GuitaTransactionException
                        // carrying the raw text.
                        var errorResponse = HandleErrorResponse(responseNewtonSoft.Content);
                        string description;
                        string message;

                        // Only the message from the code lookup is used; the description is
                        // discarded.
                        responseDictionary.GetResponseForStatus(errorResponse.Code, out description, out message);
                        throw new GuitaTransactionException(message);
                    }
                    else if (!string.IsNullOrEmpty(responseNewtonSoft.ErrorMessage))
                    {
                        throw new GuitaTransactionException(responseNewtonSoft.ErrorMessage);
                    }
                    else
                    {
                        throw new GuitaTransactionException("Error executing request");
                    }
                }

                return (T)(object)JsonConvert.DeserializeObject<TransactionData>(responseNewtonSoft.Content);
            }

            var response = await client.ExecuteAsync<T>(request);

            if (response.IsSuccessful)
            {
                return (T)(object)JsonConvert.DeserializeObject<TransactionData>(response.Content);
            }
            else
            {
                // On failure RestSharp's own deserialized Data is returned, which can be the
                // type's default.
                return response.Data;
            }
        }

        private void PrepareRequestHeaders(RestRequest request, Dictionary<string, string> headers)
        {
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    request.AddHeader(header.Key, header.Value);
                }
            }
        }

        /// <summary>
        /// Null data sends no body. Callers that want an empty object pass new { }, which is
        /// written as {}.
        /// </summary>
        private void PrepareRequestData(RestRequest request, object data)
        {
            if (data != null)
            {
                request.AddJsonBody(data);
            }
        }

        private ErrorReport HandleErrorResponse(string content)
        {
            try
            {
                return JsonConvert.DeserializeObject<ErrorReport>(content);
            }
            catch (JsonException)
            {
                throw new GuitaTransactionException(content);
            }
        }
    }

}
