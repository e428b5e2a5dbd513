/*
 * Wraps the AnotaAi partner REST endpoints in one RestSharp client that is built once per instance
 * and shared by every call. The constructor resolves the configuration, picks the access token and
 * fixes the base URL, default headers and JSON settings. Order listing, order details and the
 * order-state actions (accept, ready, cancel, finalize) each send one request through that client.
 * Results are judged only by HTTP 200: any other status yields an empty list, null or false.
 */
using Newtonsoft.Json;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using System;
using System.Collections.Generic;
using System.Net;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil.AnotaAi;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.AnotaAi
{
    public class AnotaAiAPI
    {
        /// <summary>
        /// Token sent in the Authorization header; it comes from the configuration unless the
        /// AnotaAi test setting replaces it.
        /// </summary>
        private string _accessToken;
        private AnotaAiConfig _anotaAiConfig;
        private IRestClient _restClient;

        private readonly string _accessTokenDebug = "YOUR_ANOTAAI_DEBUG_TOKEN";

        public AnotaAiAPI(AnotaAiConfig anotaAiConfig = null)
        {
            // With no configuration passed in, one keyed by this terminal's number is created and
            // filled by ConfigProvider.Get, which populates the object it is given.
            if (anotaAiConfig == null)
            {
                anotaAiConfig = new AnotaAiConfig() { SecondaryId = IniFile.Terminal.ToString() };
                new Data.ConfigProvider().Get(anotaAiConfig);
            }

            _anotaAiConfig = anotaAiConfig;
            _accessToken = _anotaAiConfig.Token;

            // Test mode overrides whatever token the configuration holds, so requests go out with
            // the debug token even when a real one is configured.
            if (GlobalVars.SpecialSettings.AnotaAiTest)
            {
                _accessToken = _accessTokenDebug;
            }

            // The token goes into the Authorization header as-is, with no scheme prefix, and these
            // headers are attached to every request the client sends.
            var headers = new Dictionary<string, string>
            {
                    { "Content_Type", "application/json;charset=UTF-8" },
                    { "Accept", "application/json" },
                    { "Authorization", _accessToken }
            };

            // Null properties are left out of serialized request bodies and tolerated in
            // responses.
            var serializeOptions = new ConfigureSerialization(config => config.UseNewtonsoftJson(new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            }));

            // BaseUrl must be an absolute URI string, otherwise the Uri constructor throws and the
            // instance is never created.
            _restClient = new RestClient(new Uri(_anotaAiConfig.BaseUrl), configureSerialization: serializeOptions).AddDefaultHeaders(headers);
        }

        /// <summary>
        /// Each flag in the set becomes a query parameter with the value "true", and the page
        /// number goes out as currentpage. When a page comes back full, the next page is fetched
        /// recursively and appended.
        /// </summary>
        public List<AnotaAiOrder> GetOrders(HashSet<AnotaAiOrdersParameter> parameters = null, int page = 1)
        {
            var request = new RestRequest("partnerauth/ping/list", Method.Get);
            request.AddParameter("currentpage", page.ToString());

            if (parameters != null)
            {
                foreach (var p in parameters)
                {
                    request.AddQueryParameter(p.ToString(), "true");
                }
            }

            var response = _restClient.Execute<AnotaAiOrderResponse<AnotaAiInfo>>(request);

            if (response.StatusCode.Equals(HttpStatusCode.OK))
            {
                var apiResponse = response.Data;

                // A page whose order count equals Limit is treated as full. For example, with
                // Limit 50, page 1 returns 50 orders, so page 2 is requested; it returns 12, so
                // the method returns 62 orders. A failed later page contributes an empty list, and
                // the pages already fetched are kept.
                if (apiResponse?.Info.Orders?.Count == apiResponse.Info.Limit)
                {
                    page++;
                    var newOrders = GetOrders(parameters, page);
                    apiResponse.Info.Orders.AddRange(newOrders);
                }

                // A null or empty order list falls through to the new empty list, so callers never
                // receive null from this method.
                if (apiResponse?.Info.Orders?.Count > 0)
                {
                    return apiResponse.Info.Orders;
                }
            }

            return new List<AnotaAiOrder>();
        }

        /// <summary>
        /// A non-200 status or a missing Info gives null. The manager uses that null as its "order
        /// unknown" check before any state change.
        /// </summary>
        public AnotaAiOrderDetails GetOrderDetails(string id)
        {
            var request = new RestRequest("partnerauth/ping/get/{id}", Method.Get);
            request.AddUrlSegment("id", id);
            var response = _restClient.Execute<AnotaAiOrderResponse<AnotaAiOrderDetails>>(request);

            if (response.StatusCode.Equals(HttpStatusCode.OK))
            {
                var apiResponse = response.Data;
                if (apiResponse?.Info != null)
                {
                    return apiResponse.Info;
                }
            }

            return null;
        }

        /// <summary>
        /// Posts with no body; success means exactly HTTP 200, so other 2xx codes count as failure.
        /// </summary>
        public bool OrderAccept(string id)
        {
            var request = new RestRequest("partnerauth/order/accept/{id}", Method.Post);
            request.AddUrlSegment("id", id.ToString());
            var response = _restClient.Execute(request);

            return response.StatusCode.Equals(HttpStatusCode.OK);
        }

        public bool OrderReady(string id)
        {
            var request = new RestRequest("partnerauth/order/ready/{id}", Method.Post);
            request.AddUrlSegment("id", id.ToString());
            var response = _restClient.Execute(request);

            return response.StatusCode.Equals(HttpStatusCode.OK);
        }

        /// <summary>
        /// The anonymous object is serialized as a JSON body with a single reason property.
        /// </summary>
        public bool CancelOrder(string id, string reason)
        {
            var body = new { reason };
            var request = new RestRequest("partnerauth/order/cancel/{id}", Method.Post);
            request.AddUrlSegment("id", id.ToString());
            request.AddJsonBody(body);
            var response = _restClient.Execute(request);

            return response.StatusCode.Equals(HttpStatusCode.OK);
        }

        public bool FinalizeOrder(string id)
        {
            var request = new RestRequest("partnerauth/order/finalize/{id}", Method.Post);
            request.AddUrlSegment("id", id.ToString());
            var response = _restClient.Execute(request);

            return response.StatusCode.Equals(HttpStatusCode.OK);
        }

        /// <summary>
        /// Probes the list endpoint without paging or filters; any non-200 reply, such as rejected
        /// credentials, reports the connection as unusable.
        /// </summary>
        public bool TestConection()
        {
            var request = new RestRequest("partnerauth/ping/list", Method.Get);
            var response = _restClient.Execute(request);
            return response.StatusCode.Equals(HttpStatusCode.OK);
        }
    }
}
