using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RalnoRa.Entities.TorleDor.DataTypes;
using RalnoRa.Entities.TorleDor.Request;

namespace RalnoRa.Service.TorleDor
{
    /// <summary>
    /// Plain requests to the payment hub's web API, beside the hub connection of TorleDorService:
    /// a sign-in that gives a token, then queries made with it.
    /// </summary>
    public class TorleDorDirectRequestService
    {
        /// <summary>Address of the hub's web API.</summary>
        public static string BaseUrl { get; set; } = "http://localhost:8452/torledor";

        /// <summary>The token the hub gives for the credentials; a refused sign-in throws.</summary>
        public async Task<string> AuthenticateGetToken(TorleDorLoginRequest loginRequest)
        {
            using (var client = new HttpClient())
            using (var content = new StringContent(JsonConvert.SerializeObject(loginRequest), Encoding.UTF8, "application/json"))
            {
                HttpResponseMessage response = await client.PostAsync(BaseUrl + "/api/login", content).ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                string token = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return token.StartsWith("\"") ? JsonConvert.DeserializeObject<string>(token) : token;
            }
        }

        /// <summary>
        /// The billing and payment state the hub holds for the business's card, waiting at most
        /// timeoutSeconds for the answer.
        /// </summary>
        public async Task<CardInMemoryState> GetCardInMemoryState(string token, string businessId, int cardId, int timeoutSeconds)
        {
            using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(timeoutSeconds) })
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
                HttpResponseMessage response = await client.GetAsync(BaseUrl + "/api/business/" + Uri.EscapeDataString(businessId ?? "") + "/cards/" + cardId + "/state").ConfigureAwait(false);
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<CardInMemoryState>(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }
        }
    }
}
