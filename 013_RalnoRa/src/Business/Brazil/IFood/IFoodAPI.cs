using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RalnoRa.Entities.Brazil.IFood;
using RalnoRa.Entities.IFood;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.IFood
{
    /// <summary>
    /// Client of the iFood merchant API: OAuth token (client credentials), order events polling and
    /// acknowledgment, order details and status changes, merchant status and the catalog (v2:
    /// catalogs, categories, products, option groups, items, images). The address is the setting
    /// IFoodConfig.ApiUrl. Calls answer null/false when the API refuses or cannot be reached; the
    /// reason is logged.
    /// </summary>
    public class IFoodAPI
    {
        private IFoodConfig _config;
        private IFoodToken _token;
        private RestClient _client;

        private string MerchantPath => "merchants/" + _config.MerchantId;

        /// <summary>
        /// Gets a token with the configuration's credentials; false when iFood refuses them.
        /// </summary>
        public bool Authenticate(IFoodConfig config)
        {
            _config = config;
            _client = new RestClient(new Uri(config.ApiUrl.TrimEnd('/') + "/"));
            _token = null;
            return GetToken() != null;
        }

        private IFoodToken GetToken()
        {
            if (_token != null && _token.IsValid)
            {
                return _token;
            }

            var request = new RestRequest("authentication/v1.0/oauth/token", Method.Post);
            request.AddParameter("grantType", "client_credentials");
            request.AddParameter("clientId", _config.ClientId ?? string.Empty);
            request.AddParameter("clientSecret", _config.ClientSecret ?? string.Empty);
            var response = _client.Execute(request);
            if (!response.IsSuccessful || string.IsNullOrEmpty(response.Content))
            {
                Log.Write("[IFood] Token refused: " + response.StatusCode + " " + response.Content);
                return null;
            }

            _token = JsonConvert.DeserializeObject<IFoodToken>(response.Content);
            if (_token != null)
            {
                _token.CreatedDate = DateTime.Now;
            }
            return _token;
        }

        /// <summary>
        /// Sends a request with the bearer token (and a JSON body when given); null when the call
        /// fails.
        /// </summary>
        private RestResponse Send(string resource, Method method, object body = null)
        {
            if (_client == null || GetToken() == null)
            {
                return null;
            }

            var request = new RestRequest(resource, method);
            request.AddHeader("Authorization", "Bearer " + _token.AccessToken);
            if (body != null)
            {
                request.AddStringBody(JsonConvert.SerializeObject(body, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), DataFormat.Json);
            }

            var response = _client.Execute(request);
            if (!response.IsSuccessful)
            {
                Log.Write("[IFood] " + method + " " + resource + ": " + response.StatusCode + " " + response.Content);
                return null;
            }
            return response;
        }

        private T Get<T>(string resource) where T : class
        {
            var response = Send(resource, Method.Get);
            if (response == null || response.StatusCode == HttpStatusCode.NoContent || string.IsNullOrEmpty(response.Content))
            {
                return null;
            }
            return JsonConvert.DeserializeObject<T>(response.Content);
        }

        #region Orders

        /// <summary>
        /// New order events (empty when there are none; null when the poll fails).
        /// </summary>
        public List<IFoodOrder> GetOrders()
        {
            var response = Send("order/v1.0/events:polling", Method.Get);
            if (response == null)
            {
                return null;
            }
            if (response.StatusCode == HttpStatusCode.NoContent || string.IsNullOrEmpty(response.Content))
            {
                return new List<IFoodOrder>();
            }
            return JsonConvert.DeserializeObject<List<IFoodOrder>>(response.Content) ?? new List<IFoodOrder>();
        }

        /// <summary>
        /// Tells iFood the events were received, so they are not polled again.
        /// </summary>
        public bool AcknowledgedOrder(List<IFoodOrder> orders)
        {
            if (orders == null || orders.Count == 0)
            {
                return true;
            }
            return Send("order/v1.0/events/acknowledgment", Method.Post, orders.Select(x => new { id = x.Id }).ToList()) != null;
        }

        public IFoodOrderDetail GetOrderDetails(string orderId)
        {
            return Get<IFoodOrderDetail>("order/v1.0/orders/" + orderId);
        }

        public bool ConfirmOrder(IFoodOrder order)
        {
            return Send($"order/v1.0/orders/{order.CorrelationId}/confirm", Method.Post) != null;
        }

        public bool ReadyToPickupOrder(IFoodOrder order)
        {
            return Send($"order/v1.0/orders/{order.CorrelationId}/readyToPickup", Method.Post) != null;
        }

        public bool DispatchOrder(IFoodOrder order)
        {
            return Send($"order/v1.0/orders/{order.CorrelationId}/dispatch", Method.Post) != null;
        }

        public bool RequestCancellationOrder(string orderId, string reason, string cancellationCode)
        {
            return Send($"order/v1.0/orders/{orderId}/requestCancellation", Method.Post, new { reason, cancellationCode }) != null;
        }

        #endregion

        #region Merchant

        /// <summary>
        /// Whether the store is open for orders at iFood; null when the status cannot be read.
        /// </summary>
        public bool? GetMerchantStatus()
        {
            var status = Get<JArray>("merchant/v1.0/" + MerchantPath + "/status");
            if (status == null)
            {
                return null;
            }
            return status.Any(x => x.Value<bool?>("available") == true);
        }

        #endregion

        #region Catalog

        public string GetCatalogVersion()
        {
            return Get<JObject>("catalog/v2.0/" + MerchantPath + "/catalog/version")?.Value<string>("catalogVersion");
        }

        public bool UpdateCatalogVersion()
        {
            return Send("catalog/v2.0/" + MerchantPath + "/catalog/version", Method.Put, new { catalogVersion = "v2" }) != null;
        }

        public List<IFoodCatalog> GetCatalogs()
        {
            return Get<List<IFoodCatalog>>("catalog/v2.0/" + MerchantPath + "/catalogs");
        }

        /// <summary>
        /// The categories of a catalog, with their items; false when they cannot be read.
        /// </summary>
        public bool GetCategories(string catalogId, out List<IFoodItemCategory> categories)
        {
            categories = Get<List<IFoodItemCategory>>($"catalog/v2.0/{MerchantPath}/catalogs/{catalogId}/categories?includeItems=true");
            if (categories == null)
            {
                categories = new List<IFoodItemCategory>();
                return false;
            }
            categories.ForEach(x => x.CatalogId = catalogId);
            return true;
        }

        public T InsertCategory<T>(T category, string catalogId) where T : IFoodItemCategory
        {
            var response = Send($"catalog/v2.0/{MerchantPath}/catalogs/{catalogId}/categories", Method.Post, category);
            return Stored(response, category, catalogId);
        }

        public T UpdateCategory<T>(T category, string catalogId) where T : IFoodItemCategory
        {
            var response = Send($"catalog/v2.0/{MerchantPath}/catalogs/{catalogId}/categories/{category.Id}", Method.Patch, category);
            return Stored(response, category, catalogId);
        }

        private static T Stored<T>(RestResponse response, T sent, string catalogId) where T : IFoodItemCategory
        {
            if (response == null)
            {
                return null;
            }
            var stored = string.IsNullOrEmpty(response.Content) ? sent : JsonConvert.DeserializeObject<T>(response.Content) ?? sent;
            stored.CatalogId = catalogId;
            return stored;
        }

        public bool DeleteCategory(IFoodItemCategory category)
        {
            return Send($"catalog/v2.0/{MerchantPath}/catalogs/{category.CatalogId}/categories/{category.Id}", Method.Delete) != null;
        }

        /// <summary>
        /// All products of the merchant, page by page; null when a page cannot be read.
        /// </summary>
        public List<IFoodProduct> GetProducts()
        {
            var products = new List<IFoodProduct>();
            for (int page = 1; ; page++)
            {
                var answer = Get<JObject>($"catalog/v2.0/{MerchantPath}/products?limit=100&page={page}");
                if (answer == null)
                {
                    return page == 1 ? null : products;
                }
                var elements = answer["elements"]?.ToObject<List<IFoodProduct>>() ?? new List<IFoodProduct>();
                products.AddRange(elements);
                if (elements.Count < 100)
                {
                    return products;
                }
            }
        }

        public IFoodProduct InsertProduct(IFoodProduct product)
        {
            var response = Send($"catalog/v2.0/{MerchantPath}/products", Method.Post, product);
            return response == null ? null : JsonConvert.DeserializeObject<IFoodProduct>(response.Content ?? string.Empty) ?? product;
        }

        public IFoodProduct UpdateProduct(IFoodProduct product)
        {
            var response = Send($"catalog/v2.0/{MerchantPath}/products/{product.Id}", Method.Put, product);
            return response == null ? null : JsonConvert.DeserializeObject<IFoodProduct>(response.Content ?? string.Empty) ?? product;
        }

        public bool DeleteProduct(IFoodProduct product)
        {
            return Send($"catalog/v2.0/{MerchantPath}/products/{product.Id}", Method.Delete) != null;
        }

        public List<IFoodOptionGroup> GetOptionGroups()
        {
            return Get<List<IFoodOptionGroup>>($"catalog/v2.0/{MerchantPath}/optionGroups");
        }

        public bool DeleteOptionGroup(IFoodOptionGroup optionGroup)
        {
            return Send($"catalog/v2.0/{MerchantPath}/optionGroups/{optionGroup.Id}", Method.Delete) != null;
        }

        /// <summary>
        /// Creates or replaces an item with its product, option groups and options.
        /// </summary>
        public IFoodCompleteItem InsertItem(IFoodCompleteItem item)
        {
            var response = Send($"catalog/v2.0/{MerchantPath}/items", Method.Put, item);
            return response == null ? null : JsonConvert.DeserializeObject<IFoodCompleteItem>(response.Content ?? string.Empty) ?? item;
        }

        public bool DeleteItem(IFoodItem item, string categoryId)
        {
            return Send($"catalog/v2.0/{MerchantPath}/categories/{categoryId}/products/{item.ProductId}", Method.Delete) != null;
        }

        /// <summary>
        /// Uploads an image (base64, with or without its data-URI prefix); returns the path iFood
        /// gives it, or null.
        /// </summary>
        public string UploadImage(string image)
        {
            if (string.IsNullOrEmpty(image))
            {
                return null;
            }
            var body = new { image = image.StartsWith("data:") ? image : "data:image/png;base64," + image };
            var response = Send($"catalog/v2.0/{MerchantPath}/image/upload", Method.Post, body);
            return response == null ? null : JObject.Parse(response.Content).Value<string>("path");
        }

        #endregion
    }
}
