using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using RalnoRa.Entities.TorleDor;
using RalnoRa.Entities.TorleDor.DataTypes;
using RalnoRa.Entities.TorleDor.Request;
using RestSharp;

namespace RalnoRa.Service.TorleDor
{
    /// <summary>
    /// Plain requests to the card payment service (TorleDorService.BaseUrl) beside its live
    /// connection: sign in for a token, and read a card's payments in a period or its present state.
    /// </summary>
    public class TorleDorDirectRequestService
    {
        /// <summary>
        /// Signs in with the business's credentials and returns the bearer token.
        /// </summary>
        public async Task<string> AuthenticateGetToken(TorleDorLoginRequest loginRequest)
        {
            var request = new RestRequest("api/auth/login", Method.Post).AddJsonBody(loginRequest);
            using (var client = new RestClient(TorleDorService.BaseUrl))
            {
                RestResponse response = await client.ExecuteAsync(request);
                if (!response.IsSuccessful)
                    throw new InvalidOperationException($"TorleDor login failed: {(int)response.StatusCode} {response.ErrorMessage}");
                return JObject.Parse(response.Content).Value<string>("token");
            }
        }

        /// <summary>
        /// The payments made with a card of the business between two times (UTC).
        /// </summary>
        public async Task<List<TorleDorPaymentsViewData>> RequestPaymentsFromTorleDor(string token, string businessId, int cardId, DateTime startDate, DateTime endDate)
        {
            var filter = new TorleDorGetPayments { BusinessRowKey = businessId, CardId = cardId, StartDate = startDate, EndDate = endDate };
            var request = new RestRequest("api/payments", Method.Post).AddJsonBody(filter);
            request.AddHeader("Authorization", "Bearer " + token);
            using (var client = new RestClient(TorleDorService.BaseUrl))
            {
                RestResponse<List<TorleDorPaymentsViewData>> response = await client.ExecuteAsync<List<TorleDorPaymentsViewData>>(request);
                if (!response.IsSuccessful)
                    throw new InvalidOperationException($"TorleDor payments request failed: {(int)response.StatusCode} {response.ErrorMessage}");
                return response.Data ?? new List<TorleDorPaymentsViewData>();
            }
        }

        /// <summary>
        /// The billing and payment state the service holds for the business's card, waiting at
        /// most timeoutSeconds for the answer.
        /// </summary>
        public async Task<CardInMemoryState> GetCardInMemoryState(string token, string businessId, int cardId, int timeoutSeconds)
        {
            var request = new RestRequest("api/business/" + businessId + "/cards/" + cardId + "/state") { Timeout = TimeSpan.FromSeconds(timeoutSeconds) };
            request.AddHeader("Authorization", "Bearer " + token);
            using (var client = new RestClient(TorleDorService.BaseUrl))
            {
                RestResponse<CardInMemoryState> response = await client.ExecuteAsync<CardInMemoryState>(request);
                if (!response.IsSuccessful)
                    throw new InvalidOperationException($"TorleDor card state request failed: {(int)response.StatusCode} {response.ErrorMessage}");
                return response.Data;
            }
        }
    }
}
