/*
 * Sends requests to a remote delivery API with HTTP Basic credentials and fills GlovoJson objects
 * with the replies. The internal HttpRequest(GlovoJson, out error) checks credentials and input,
 * looks up the HTTP method and path template for the object's EndpointType in _endpoints, formats
 * an id or paging values into the path, and serializes a body only for the estimate and create
 * endpoints. It then calls the private overload, which makes the blocking web call and returns the
 * raw reply text, and on success it passes that text to the object's Deserialize. Failures come
 * back as a message in the out parameter, not as exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace RalnoRa.Business.Glovo
{
    class GlovoComunication
    {
        const string _url = "https://api.glovoapp.com";
        private bool _hasAccount;
        private string? _apiKey;
        private string? _apiSecret;
        /// <summary>
        /// Base64 of "key:secret", built on the first send and reused for the rest of the
        /// instance's life.
        /// </summary>
        private string? _apiAuthorization;
        /// <summary>
        /// Method and path for each Endpoint. Paths with {0} and {1} are string.Format templates
        /// filled from the post's Id, or from its Limit and Offset. The four create variants share
        /// one path, so only the body tells them apart.
        /// </summary>
        private Dictionary<Endpoint, Tuple<HttpMethod, string>> _endpoints = new Dictionary<Endpoint, Tuple<HttpMethod, string>>
        {
            { Endpoint.EstimatePrice, new Tuple<HttpMethod, string>(HttpMethod.POST, "/b2b/orders/estimate") },
            { Endpoint.CreateOrder, new Tuple<HttpMethod, string>(HttpMethod.POST, "/b2b/orders") },
            { Endpoint.CreateOrderReturn, new Tuple<HttpMethod, string>(HttpMethod.POST, "/b2b/orders") },
            { Endpoint.CreateMultiplePickUpOrder, new Tuple<HttpMethod, string>(HttpMethod.POST, "/b2b/orders") },
            { Endpoint.CreateMultipleDropOffOrder, new Tuple<HttpMethod, string>(HttpMethod.POST, "/b2b/orders") },
            { Endpoint.GetOrder, new Tuple<HttpMethod, string>(HttpMethod.GET, "/b2b/orders/{0}") },
            { Endpoint.GetOrderTracking, new Tuple<HttpMethod, string>(HttpMethod.GET, "/b2b/orders/{0}/tracking") },
            { Endpoint.GetOrderCourierContact, new Tuple<HttpMethod, string>(HttpMethod.GET, "/b2b/orders/{0}/courier-contact") },
            { Endpoint.GetOrders, new Tuple<HttpMethod, string>(HttpMethod.GET, "/b2b/orders?limit={0}&offset={1}") },
            { Endpoint.CancelOrder, new Tuple<HttpMethod, string>(HttpMethod.POST, "/b2b/orders/{0}/cancel") }
        };

        /// <summary>
        /// Both values must be non-empty. Otherwise the instance still constructs, but every
        /// request fails with "No api credentials".
        /// </summary>
        public GlovoComunication(string apiKey, string apiSecret)
        {
            if(!String.IsNullOrEmpty(apiKey) && !string.IsNullOrEmpty(apiSecret))
            {
                _apiKey = apiKey;
                _apiSecret = apiSecret;
                _hasAccount = true;
            }
        }

        internal bool HttpRequest(GlovoJson? data, out String? error)
        {
            error = null;
            if(_hasAccount == false)
            {
                error = "No api credentials";
                return false;
            }
            if(data == null)
            {
                error = "No data defined";
                return false;
            }
            string? json = null;
            string? endpoint = null;
            HttpMethod method = HttpMethod.None;
            var endpointType = data.EndpointType;
            switch (endpointType)
            {
                case Endpoint.EstimatePrice:
                case Endpoint.CreateOrder:
                case Endpoint.CreateOrderReturn:
                case Endpoint.CreateMultiplePickUpOrder:
                case Endpoint.CreateMultipleDropOffOrder:
                    // Only these endpoints send a body. For the others json stays null, so the
                    // private overload writes none.
                    json = data.Serialize();
                    method = _endpoints[data.EndpointType].Item1;
                    endpoint = _url + _endpoints[data.EndpointType].Item2.ToString();
                    break;
                case Endpoint.GetOrder:
                case Endpoint.GetOrderTracking:
                case Endpoint.GetOrderCourierContact:
                case Endpoint.CancelOrder:
                    if(!string.IsNullOrEmpty(data.Post.Id))
                    {
                        method = _endpoints[data.EndpointType].Item1;
                        // For example, Id "123" with GetOrderTracking yields the base address plus
                        // "/b2b/orders/123/tracking".
                        endpoint = _url + string.Format(_endpoints[data.EndpointType].Item2.ToString(), data.Post.Id);
                    }
                    else
                    {
                        error = "No id defined";
                    }
                    break;
                case Endpoint.GetOrders:
                    // Limit must be positive, while Offset is taken as is: Limit 20 and Offset 40
                    // give "/b2b/orders?limit=20&offset=40".
                    if(data.Post.Limit > 0)
                    {
                        method = _endpoints[data.EndpointType].Item1;
                        endpoint = _url + string.Format(_endpoints[data.EndpointType].Item2.ToString(), data.Post.Limit, data.Post.Offset);
                    }
                    else
                    {
                        error = "No limit defined";
                    }
                    break;
            }
            // Any case that built no path ends here with this message. That includes a failed id
            // or limit check and an endpoint type with no case.
            if (string.IsNullOrEmpty(endpoint))
            {
                error = "No endpoint defined";
                return false;
            }
            string? json_result;
            if(HttpRequest(method, endpoint, json, out json_result))
            {
                data.Deserialize(json_result);
                return true;
            }
            // On failure the private overload puts the exception message into json_result, so it
            // is passed on as the error.
            error = json_result;
            return false;

        }
        bool HttpRequest(HttpMethod method, string endpoint, string? json, out string result)
        {
            try
            {
                // The header value is built lazily from the key and secret stored by the
                // constructor.
                if (string.IsNullOrEmpty(_apiAuthorization))
                {
                    var plainTextBytes = Encoding.ASCII.GetBytes($"{_apiKey}:{_apiSecret}");
                    _apiAuthorization = Convert.ToBase64String(plainTextBytes);
                }
                var request = (HttpWebRequest)WebRequest.Create(endpoint);
                // Five-second timeout. A slower reply raises a WebException, which is caught
                // below.
                request.Timeout = 5000;
                request.ContentType = "application/json;charset=UTF-8";
                request.Accept = "application/json";
                request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                // The enum name becomes the method string, so HttpMethod.POST sends "POST".
                request.Method = method.ToString();
                request.Headers.Add("Authorization", "Basic " + _apiAuthorization);

                // GET paths pass null and send no body. A create or estimate with a null Request
                // still sends an empty body, because Serialize then returns an empty string.
                if (json != null)
                {
                    var data = Encoding.UTF8.GetBytes(json);
                    request.ContentLength = data.Length;

                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }
                }

                // GetResponse also throws WebException on error statuses, so error bodies are
                // never read here.
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                using (var reader = new StreamReader(stream))
                {
                    result = reader.ReadToEnd();
                }
                return true;
            }
            catch (System.Net.WebException ex)
            {
                result = ex.Message;
                return false;
            }
            catch (System.Exception ex)
            {
                result = ex.Message;
                return false;
            }
        }
    }
}
