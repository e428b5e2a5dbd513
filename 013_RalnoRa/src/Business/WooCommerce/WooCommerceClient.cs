using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Headers;
using RalnoRa.Entities;
using RalnoRa.Entities.WooCommerce;
using RalnoRa.Data;
using RalnoRa.Utils;
using System.Net;
using RalnoRa.Framework;
using System.Drawing.Imaging;
using RalnoRa.Utils.BackgroundProcess;
using System.Security.Cryptography;
using RalnoRa.Plugins;
using RalnoRa.License;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business.WooCommerce
{
    /// <summary>
    /// Implements IOnlineShopClient for WooCommerce. The three constructors differ only in what
    /// they hand to Init: nothing (saved settings and a new client), settings, or settings plus a
    /// caller-supplied HttpClient.
    /// </summary>
    public class WooCommerceClient : IOnlineShopClient
    {
        private const string _endPointWC = "wp-json/wc/v3";
        /// <summary>
        /// These relative paths are joined after "{Schema}://{WebsiteUrl}/". The media path belongs
        /// to the WordPress API, so requests to it are authorized with GetWPAuthentication instead
        /// of the WooCommerce key.
        /// </summary>
        private const string _endPointMedia = "wp-json/wp/v2/media";
        private const string _endPointOrders = "wp-json/wc/v3/orders";
        private const string _endPointProducts = "wp-json/wc/v3/products";
        private const string _endPointProductsBatch = "wp-json/wc/v3/products/batch";
        private const string _endPointCategories = "wp-json/wc/v3/products/categories";
        private const string _endPointCategoriesBatch = "wp-json/wc/v3/products/categories/batch";
        private const string _endPointAttributes = "wp-json/wc/v3/products/attributes";
        /// <summary>
        /// The same string is returned by Description and is the key in
        /// DigitalArchive.ExternalReferences under which an uploaded image's store media id is
        /// recorded. SyncItems skips any archive that already has a non-blank value under this key.
        /// </summary>
        private const string _woocommerceImageExternalReference = "WooCommerce";

        /// <summary>
        /// A single client is shared by every request of this instance. Each call overwrites
        /// DefaultRequestHeaders.Authorization right before it sends, so the header always belongs
        /// to the most recent request.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Source of the schema, host, credentials and sync switches read by every method. Init()
        /// with no argument replaces it with the settings stored by ConfigProvider, even if the
        /// instance was constructed with different settings.
        /// </summary>
        private WooCommerceSettings _config;
        /// <summary>
        /// Stock lookup used while building variations. It returns the stock for an item key, a
        /// warehouse and a set of stock attribute elements, and Init creates a new one on every
        /// call.
        /// </summary>
        private ItemStockProvider _provider;

        /// <summary>
        /// Loads the saved WooCommerceSettings and creates a new HttpClient with a 60-second
        /// timeout.
        /// </summary>
        public WooCommerceClient()
        {
            Init();
        }

        public WooCommerceClient(WooCommerceSettings config)
        {
            Init(config);
        }

        /// <summary>
        /// Use this constructor to inject an HttpClient, for example one with a custom handler.
        /// Init still adds the JSON Accept header to it.
        /// </summary>
        public WooCommerceClient(WooCommerceSettings config, HttpClient httpClient)
        {
            Init(config, httpClient);
        }
        /// <summary>
        /// Evaluates to the runtime class name, "WooCommerceClient" unless the class is subclassed.
        /// </summary>
        public string ServiceId => GetType().Name;

        public string Description => _woocommerceImageExternalReference;

        public bool NeedsConfiguration => true;

        public bool CanSyncByDate => true;

        public bool CanSyncItems => true;

        # region Authentication
        /// <summary>
        /// Returns the Header/Body of an OAuth-authenticated request
        /// </summary>
        /// <param name="method">HTTP method in string format (GET, PUT, POST, DELETE)</param>
        /// <param name="endPoint">Web address of the call</param>
        /// <param name="query">Query string used in the call, if any (otherwise null)</param>
        /// <returns></returns>
        public AuthenticationHeaderValue GetWooAuthentication(string method, string endPoint, string query)
        {
            // Stays empty when _config is null or Schema matches neither case below. In that
            // situation the fallback at the end returns a Basic header with an empty parameter.
            string credentials = string.Empty;

            if (_config != null)
            {
                // The match is exact and case-sensitive, so a stored value such as "HTTPS" reaches
                // the empty-credentials fallback.
                switch (_config.Schema)
                {
                    case "https":
                        {
                            //Https authentication is performed via an ASCII encoded Base64 String, representing username:password
                            credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(_config.Username + ":" + _config.Password));
                            // The consumer key and secret are kept in Username and Password. For
                            // example, key "ck" and secret "cs" are sent as Base64 of "ck:cs". The
                            // method, endPoint and query arguments are ignored in this branch.
                            return new AuthenticationHeaderValue("Basic", credentials);
                        }
                    // Over plain http the request is signed as OAuth 1.0 with HMAC-SHA256. The
                    // signature covers the method, the bare URL, the oauth_* parameters and the
                    // query pairs, which must therefore be passed separately in query.
                    case "http":
                        {
                            //Http authentication is NOT available in the API. It has to be done via oAuth 1.0
                            long time = DateTime.Now.ToUnix() / 1000;
                            // Timestamp and nonce are sent both in the signed base string and in
                            // the header, so the two must come from these same variables. The
                            // nonce is a decimal integer from 1 to 999999998.
                            string nonce = new Random().Next(1, 999999999).ToString();

                            //Ensure the endpoint does not have "/" on the end of it
                            if (endPoint.EndsWith("/"))
                            {
                                // The signed base URL must not end in "/", so one trailing slash
                                // is removed before signing.
                                endPoint = endPoint.ReplaceLast("/", "");
                            }

                            //Break apart the query and encode individual query pairs to the end point
                            string queryToEncode = string.Empty;
                            // queryToEncode collects every pair except the last, and those pairs
                            // are placed before the oauth_* parameters. originalQuery holds the
                            // last pair, already encoded and prefixed with "%26", and is appended
                            // after oauth_timestamp.
                            string originalQuery = string.Empty;
                            if (!string.IsNullOrEmpty(query))
                            {
                                // Splits the query into name=value pairs. A single pair, or a
                                // query without "&", takes the else branch below.
                                string[] queryArray = query.Split(new char[] { '&' });
                                if (queryArray.Count() > 1)
                                {
                                    for (int i = 0; i < queryArray.Count(); i++)
                                    {
                                        string t = queryArray[i];
                                        if (i != queryArray.Count() - 1)
                                        {
                                            // Joins the earlier pairs with "&". The first pair is
                                            // added without a separator because queryToEncode is
                                            // still empty.
                                            queryToEncode += queryToEncode.Count() == 0 ? t : "&" + t;
                                            // Strips each pair from endPoint so the URL is bare by
                                            // the end. Trace for query "per_page=100&page=2": i=0
                                            // removes "?per_page=100", leaving
                                            // ".../orders&page=2", and i=1 removes "&page=2",
                                            // leaving ".../orders".
                                            endPoint = endPoint.Replace("&" + t, string.Empty);
                                            endPoint = endPoint.Replace("?" + t, string.Empty);
                                        }
                                        else
                                        {
                                            endPoint = endPoint.Replace("&" + t, string.Empty);
                                            // The last pair is percent-encoded once here, and any
                                            // "%3A" (a colon, as in HH:mm:ss times) is encoded
                                            // again as "%253A". For "page=2" this gives
                                            // "%26page%3D2".
                                            originalQuery = "%26" + System.Uri.EscapeDataString(t).Replace("%3A", "%253A");
                                        }

                                    }
                                }
                                else
                                {
                                    // With one pair, for example "per_page=1", the pair is removed
                                    // from the URL together with its "?" and becomes the trailing
                                    // signed parameter "%26per_page%3D1".
                                    endPoint = endPoint.Replace("?" + query, string.Empty);
                                    originalQuery = "%26" + System.Uri.EscapeDataString(query).Replace("%3A", "%253A");
                                }
                            }

                            //Create key for header signature
                            string sigStr = System.Uri.EscapeDataString(endPoint) + (!string.IsNullOrEmpty(queryToEncode) ? "&" + System.Uri.EscapeDataString(queryToEncode + "&").Replace("%3A", "%253A") : "");
                            // Builds METHOD&encoded URL&encoded parameters. With earlier pairs,
                            // sigStr already ends in "&" plus the encoded pairs and a trailing
                            // "%26". Without them, a bare "&" separates the URL from
                            // oauth_consumer_key. Example for "per_page=1":
                            // "GET&http%3A%2F%2F...%2Forders&oauth_consumer_key%3D...%26oauth_timestamp%3D...%26per_page%3D1".
                            string baseRequestString = method + "&" +
                                                    sigStr +
                                                    (string.IsNullOrEmpty(queryToEncode) ? "&" : "") +
                                                    "oauth_consumer_key%3D" + _config.Username +
                                                    "%26oauth_nonce%3D" + nonce +
                                                    "%26oauth_signature_method%3DHMAC-SHA256" +
                                                    "%26oauth_timestamp%3D" + time + originalQuery;

                            string signature = "";
                            // The OAuth 1.0 signing key is the consumer secret, "&", then the
                            // token secret. There is no token here, so the key is the secret
                            // followed by a lone "&".
                            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_config.Password + "&")))
                            {
                                hmac.ComputeHash(Encoding.UTF8.GetBytes(baseRequestString));
                                // ComputeHash fills hmac.Hash, and the 32-byte digest is sent as
                                // Base64 text.
                                signature = Convert.ToBase64String(hmac.Hash);
                            }

                            // The header lists the consumer key, method, timestamp, nonce and
                            // signature as quoted values. Query pairs are not repeated here
                            // because they stay in the request URL.
                            string additionalRequest = "oauth_consumer_key=\"" + _config.Username + "\"" +
                                              ",oauth_signature_method=\"HMAC-SHA256\"" +
                                              ",oauth_timestamp=\"" + time + "\"" +
                                              ",oauth_nonce=\"" + nonce + "\"" +
                                              ",oauth_signature=\"" + signature + "\"";

                            return new AuthenticationHeaderValue("OAuth", additionalRequest);
                        }
                }
            }

            // Reached when _config is null or Schema is unrecognized.
            return new AuthenticationHeaderValue("Basic", credentials);
        }


        /// <summary>
        /// Returns the Header/Body of a request authenticated by Wordpress
        /// </summary>
        /// <returns></returns>
        public AuthenticationHeaderValue GetWPAuthentication()
        {
            // The WordPress user and password (StoreUsername and StorePassword) are separate from
            // the WooCommerce key. They are used for media uploads and for product, variation and
            // media deletions.
            string credentials = "";

            if (_config != null)
            {
                //Https authentication is performed via an ASCII encoded Base64 String, representing username:password
                credentials = Convert.ToBase64String(Encoding.ASCII.GetBytes(_config.StoreUsername + ":" + _config.StorePassword));
            }

            // With no settings the header carries an empty Basic parameter.
            return new AuthenticationHeaderValue("Basic", credentials);
        }
        # endregion

        # region IOnlineShopClient Members
        /// <summary>
        /// Sets order as sent to ERP.
        /// </summary>
        /// <param name="order"></param>
        /// <param name="documentGuid"></param>
        public void AcknowledgeOrder(OnlineShopOrder order, Guid documentGuid)
        {
            // Reloads the saved settings first, so an injected configuration is not used here.
            Init();
            List<KeyValuePair<string, string>> listMetaData = new List<KeyValuePair<string, string>>();
            // Sent as order meta data under the key "sent_to_ERP". GetOrders skips orders whose
            // already_imported flag is set; how that flag relates to this key is decided in
            // WooCommerceOrder.
            listMetaData.Add(new KeyValuePair<string, string>("sent_to_ERP", "true"));
            int id = 0;
            // The numeric store id is recovered by removing the "Online_Shop_Order_" prefix, so
            // "Online_Shop_Order_1234" becomes 1234. Text that does not parse leaves id at 0, and
            // the next check then sends nothing.
            int.TryParse(order.OrderId.Replace("Online_Shop_Order_", ""), out id);
            if (id != 0)
            {
                UpdateWooCommerceOrder(id, listMetaData);
            }
        }

        /// <summary>
        /// Asks for every order from DateTime.MinValue up to the current local time, filtered by
        /// the configured order state.
        /// </summary>
        public List<OnlineShopOrder> GetOrders()
        {
            return GetOrders(DateTime.MinValue, DateTime.Now);
        }

        /// <summary>
        /// Method used to update an Order's information with a complete new WooCommerceOrder object
        /// </summary>
        /// <param name="storeId">Order ID</param>
        /// <param name="order">WooCommerceOrder object containing information (ex. status = "completed")</param>
        public bool UpdateWooCommerceOrder(int storeId, WooCommerceOrder order)
        {
            try
            {
                // Produces "{schema}://{site}/wp-json/wc/v3/orders/{storeId}".
                var _endPoint = new Uri(string.Format("{0}://{1}/{2}/{3}",
                                                  _config.Schema,
                                                  _config.WebsiteUrl,
                                                  _endPointOrders,
                                                  storeId));

                var payload = new HttpRequestMessage(HttpMethod.Put, _endPoint);
                var _content = new StringContent(JsonConvert.SerializeObject(order), Encoding.UTF8, "application/json");
                payload.Content = _content;

                // The signature is computed for POST because the request below is sent with
                // PostAsync, and over http the signed method must match the one sent.
                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("POST", _endPoint.ToString(), null);

                var result = _httpClient.PostAsync(_endPoint, _content).Result;

                // Success needs both a 2xx status and the reason phrase "Created". Any other
                // response, including 2xx with a different phrase, is logged with its body and the
                // method returns false.
                if (result.IsSuccessStatusCode && result.ReasonPhrase == "Created")
                {
                    return true;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, including timeouts surfacing from .Result, are logged with the order
                // id, and the method returns false.
                Log.Write(Language.Translate(45583, order.id.ToString()) + " - " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Method used to update an Order's information with Meta Data to post on the order
        /// </summary>
        /// <param name="storeOrderId">Order ID</param>
        /// <param name="metaData">List of Key/Value pairs to post on the order under the MetaData field</param>
        public bool UpdateWooCommerceOrder(int storeOrderId, List<KeyValuePair<string, string>> metaData)
        {
            try
            {
                var _endPoint = new Uri(string.Format("{0}://{1}/{2}/{3}",
                                                  _config.Schema,
                                                  _config.WebsiteUrl,
                                                  _endPointOrders,
                                                  storeOrderId));

                var payload = new HttpRequestMessage(HttpMethod.Put, _endPoint);
                // KeyValuePair serializes as {"Key":...,"Value":...}, so the property names are
                // lower-cased by text replacement. The list [("sent_to_ERP","true")] becomes
                // {"meta_data":[{"key":"sent_to_ERP","value":"true"}]}.
                var newMeta = "{\"meta_data\":" + JsonConvert.SerializeObject(metaData).Replace("\"Key\"", "\"key\"").Replace("\"Value\"", "\"value\"") + "}";
                var _content = new StringContent(newMeta, Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("POST", _endPoint.ToString(), null);

                var result = _httpClient.PostAsync(_endPoint, _content).Result;

                if (result.IsSuccessStatusCode && result.ReasonPhrase == "Created")
                {
                    return true;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                Log.Write(Language.Translate(45583, storeOrderId.ToString()) + " - " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Method used to get all orders from the store
        /// </summary>
        /// <returns></returns>
        public List<WooCommerceOrder> GetWooCommerceOrders(uint limit = 100)
        {
            // A limit of 0 would never match the page count below, so it is replaced with 10.
            if (limit == 0)
            {
                limit = 10;
            }

            string query = string.Format("per_page={0}", limit);

            // The first request carries only per_page, so follow-up requests start at page 2.
            int page = 2;
            List<WooCommerceOrder> listOrders = GetWooCommerceOrders(query);
            // tempList starts as the same list object as listOrders, so the loop test first looks
            // at the first page.
            List<WooCommerceOrder> tempList = listOrders;

            // Keeps paging while the last page was full. A null page (failed request) makes the
            // comparison false and ends the loop. Example with limit 100 and 250 orders: pages of
            // 100, 100 and 50, so three requests. A failed first request returns null.
            while (tempList?.Count() == limit)
            {
                // Both parameters go into the query so the OAuth branch can sign them.
                query = string.Format("per_page={0}&page={1}", limit, page++);

                tempList = GetWooCommerceOrders(query);
                if (tempList?.Count() > 0)
                {
                    listOrders.AddRange(tempList);
                }
            }

            return listOrders;
        }

        /// <summary>
        /// Method used to get all paid orders between a startDate and endDate
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public List<WooCommerceOrder> GetWooCommerceOrdersBetween(DateTime startDate, DateTime endDate, string status = "", uint limit = 100)
        {
            // A limit of 0 would stop the loop after one request, so it is replaced with 10.
            if (limit == 0)
            {
                limit = 10;
            }

            int page = 1;
            List<WooCommerceOrder> result = new List<WooCommerceOrder>();
            List<WooCommerceOrder> data;

            // Example with limit 100 and exactly 200 matching orders: pages 1 and 2 come back
            // full, page 3 comes back empty, and the loop stops after three requests with 200
            // results. Unlike the overload above, this method never returns null.
            do
            {
                // A blank status omits the filter. The configuration dialog offers "" as a choice
                // for exactly this.
                string strStatus = !string.IsNullOrWhiteSpace(status) ? "&status=" + status : string.Empty;
                // The escaped colons are emitted literally instead of as the culture's time
                // separator. Times are local and carry no offset.
                string query = string.Format("after={0}&before={1}{2}&per_page={3}&page={4}",
                                             startDate.ToString("yyyy-MM-ddTHH\\:mm\\:ss"),
                                             endDate.ToString("yyyy-MM-ddTHH\\:mm\\:ss"),
                                             strStatus,
                                             limit, page++);

                // A failed page yields null, which adds nothing and ends the loop through
                // data?.Count.
                data = GetWooCommerceOrders(query);
                if (data?.Count > 0)
                {
                    result.AddRange(data);
                }
            }
            while (data?.Count == limit);

            return result;
        }

        private List<WooCommerceOrder> GetWooCommerceOrders(string query)
        {
            // Stays null when the request fails or throws, and callers read null as failure.
            List<WooCommerceOrder> listOrders = null;
            try
            {
                // Adds these protocols to the process-wide ServicePointManager setting, which
                // affects every connection the process opens afterwards, not just this client's.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // The query is appended in full here. GetWooAuthentication receives it separately
                // so that, over http, it can strip the pairs back out of the URL before signing.
                var _endPoint = new Uri(_config.Schema + "://" +
                                    _config.WebsiteUrl +
                                    "/wp-json/wc/v3/orders?" + query);

                var payload = new HttpRequestMessage(HttpMethod.Get, _endPoint);
                var _content = new StringContent("", Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("GET", _endPoint.ToString(), query);

                var result = _httpClient.GetAsync(_endPoint).Result;
                if (result != null && result.IsSuccessStatusCode)
                {
                    // The body is expected to be a JSON array of orders.
                    listOrders = JsonConvert.DeserializeObject<List<WooCommerceOrder>>(result.Content.ReadAsStringAsync().Result);
                    return listOrders;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and the method returns null.
                Log.Write(Language.Translate(45584) + " - " + ex.Message);
            }

            return listOrders;
        }

        /// <summary>
        /// Method used to get all paid orders between a startDate and endDate
        /// </summary>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<OnlineShopOrder> GetOrders(DateTime startDate, DateTime endDate)
        {
            // Reloads saved settings so that OrderState and the values passed to ToBasic reflect
            // the last saved configuration.
            Init();
            List<WooCommerceOrder> orders = GetWooCommerceOrdersBetween(startDate, endDate, _config.OrderState, 100);

            List<OnlineShopOrder> retOrders = null;
            if (orders != null)
            {
                retOrders = new List<OnlineShopOrder>();
                foreach (WooCommerceOrder order in orders)
                {
                    // Orders marked already_imported and orders whose status is "canceled" or
                    // "failed" are left out.
                    if (!order.already_imported && order.status != "canceled" && order.status != "failed")
                    {
                        // Each remaining order is converted with the current settings into the
                        // generic order type used by the rest of the program.
                        retOrders.Add(order.ToBasic(_config));
                    }
                }
            }

            return retOrders;
        }
        #endregion

        # region Items
        /// <summary>
        /// Method to Sync Items to the WooCommerce Shop
        /// </summary>
        /// <param name="items">List of Items to Sync</param>
        /// <param name="settings">Settings from Configurations</param>
        public void SyncItems(List<ItemBE> items, OnlineShopIntegrationSettings settings)
        {
            // Remains null in silent mode, so every use below is guarded by the SilentMode flag.
            CancellationTokenSource waitingDialog = null;
            if (!settings.SilentMode)
            {
                waitingDialog = MessageDispatcher.ShowWaitingDialog(Language.Translate(43445), true);
            }

            // Loads the saved settings. The check that follows sends a real request to the store.
            Init();

            // Validate fails when URL, key or secret are empty, or when a one-order request to the
            // store does not succeed.
            if (!Validate(_config))
            {
                if (settings.SilentMode)
                {
                    Log.Write(Language.Translate(43448));
                    return;
                }

                // In interactive mode the waiting dialog is closed before the error message is
                // shown.
                waitingDialog.Cancel();

                MessageDispatcher.Show(Language.Translate(43448));
                return;
            }

            // Pairs an item KeyId with an archive to upload. The list is handed to the background
            // process, which selects each item's images by KeyId.
            List<KeyValuePair<string, DigitalArchive>> listImages = new List<KeyValuePair<string, DigitalArchive>>();

            // Existing Images
            if (_config.SyncImages)
            {
                // The archive work below runs only when SyncImages is on. Otherwise listImages
                // stays empty and no pictures are sent.
                DigitalArchiveProvider provider = new DigitalArchiveProvider();

                foreach (ItemBE item in items)
                {
                    // Reads the item's archived files. The last argument is the same "woocommerce"
                    // text that archives created below receive as HashTag.
                    var digitalArchives = provider.GetAllFilesFromFolderAndSubfolders(typeof(ItemBE), 
                        SystemSettings.CurrentUser.Id, SystemSettings.CurrentUser.GroupId, item.KeyId, "woocommerce"); 

                    // Stored as the archive Description so the next sync can find the main image
                    // again. For an item with KeyId "A100" it is "A100-WoocommerceMainImage".
                    string mainImageIdentifier = item.KeyId + "-WoocommerceMainImage";

                    // Only the item's picture is handled here, and only when the general settings
                    // ask for it. Other archived files are handled by the loop at the end.
                    if (settings.SendItemMainImage && item.Picture != null)
                    {
                        var itemPicture = new DatabaseResourceManager().Get<byte[]>(item.PictureId);

                        // Compare hash from new image with hash from crm image
                        bool identical = false;
                        // identical can become true only when a previous main image exists, both
                        // byte arrays are present and their lengths match. Only then are the
                        // SHA-256 digests compared.
                        DigitalArchive mainImage = digitalArchives.Find(f => f.Description == mainImageIdentifier);
                        if (mainImage != null && mainImage.Content != null && itemPicture != null
                            && mainImage.Content.Length == itemPicture.Length)
                        {
                            var old_hash = new SHA256Managed().ComputeHash(mainImage.Content);
                            var new_hash = new SHA256Managed().ComputeHash(itemPicture);

                            identical = old_hash.SequenceEqual(new_hash);
                        }

                        // If image is different or didn't exist remove image if existing and include new
                        if (mainImage != null && !identical)
                        {
                            // A changed main image is deleted from the archive and dropped from
                            // the local list, so the loop over digitalArchives below does not
                            // queue the old copy.
                            provider.Delete(mainImage);
                            digitalArchives.Remove(mainImage);
                        }

                        // Include new image if necessary
                        if (mainImage == null || !identical)
                        {
                            try
                            {
                                // Create image in archive
                                string extension = string.Empty;
                                // Only a PNG picture keeps ".png". Any other format is named
                                // ".jpg", and SendImage later derives the content type from this
                                // extension.
                                if (item.Picture.RawFormat.Equals(ImageFormat.Png))
                                {
                                    extension = ".png";
                                }
                                else
                                {
                                    extension = ".jpg";
                                }
                                // For KeyId "A100" and a PNG picture the archive is named
                                // "A100.png".
                                string digitalArchiveName = item.KeyId + extension;

                                // Folder
                                DigitalArchiveDirectoryProvider dadirProvider = new DigitalArchiveDirectoryProvider();
                                // A root archive folder per ItemBE display name, with parent 0. It
                                // is created on first use with Path "ItemBE".
                                DigitalArchiveDirectory directory = dadirProvider.Get(Framework.Extensions.GetClassDisplayName(typeof(ItemBE), false), 0, typeof(ItemBE));
                                if (directory == null)
                                {
                                    directory = new DigitalArchiveDirectory
                                    {
                                        Name = Framework.Extensions.GetClassDisplayName(typeof(ItemBE), false),
                                        IdParent = 0,
                                        Caption = Framework.Extensions.GetClassDisplayName(typeof(ItemBE), false),
                                        CreationUserId = SystemSettings.CurrentUser.Id,
                                        Type = typeof(ItemBE),
                                        PermissionType = 0,
                                        Path = "ItemBE"
                                    };
                                    dadirProvider.Save(directory);
                                }

                                // A subfolder named after the item key sits under that root. When
                                // it is new, its Path becomes the root path, a backslash and a
                                // freshly generated GUID.
                                DigitalArchiveDirectory dadir = dadirProvider.Get(item.KeyId, directory.Id, typeof(ItemBE));
                                if (dadir == null)
                                {
                                    Guid id = Guid.NewGuid();
                                    dadir = new DigitalArchiveDirectory
                                    {
                                        Name = item.KeyId,
                                        IdParent = directory.Id,
                                        Caption = item.KeyId,
                                        CreationUserId = SystemSettings.CurrentUser.Id,
                                        Type = typeof(ItemBE),
                                        FolderIdentifier = id,
                                        PermissionType = 0,
                                        Path = directory.Path + "\\" + id.ToString()
                                    };
                                    dadirProvider.Save(dadir);
                                }

                                // Document
                                DigitalArchive da = new DigitalArchive
                                {
                                    Name = digitalArchiveName,
                                    Description = mainImageIdentifier,
                                    CreationDate = DateTime.Now,
                                    CreationUserId = -1,
                                    Extension = Path.GetExtension(digitalArchiveName),
                                    Guid = Guid.NewGuid(),
                                    HashTag = "woocommerce",
                                    InMemory = true,
                                    LastChange = DateTime.Now,
                                    LastUserChange = DateTime.Now,
                                    Path = dadir.Path,
                                    Content = itemPicture,
                                    SystemArchive = true
                                };
                                // The new archive carries the main-image identifier as Description
                                // and the "woocommerce" HashTag. The digitalArchives list was read
                                // before this save, so the loop below does not queue it a second
                                // time.
                                provider.Save(da);

                                // The fresh main image always goes to the upload list, whatever
                                // its external references say.
                                listImages.Add(new KeyValuePair<string, DigitalArchive>(item.KeyId, da));
                            }
                            catch (Exception ex)
                            {
                                // A failure while storing the picture is logged, and the rest of
                                // the item's images are still examined.
                                Log.Write(Language.Translate(43449) + "\n" + ex.Message);
                            }
                        }
                    }

                    // Images that are not sent
                    foreach (DigitalArchive digitalArchive in digitalArchives)
                    {
                        // An archive is queued when it has no non-blank WooCommerce media id.
                        // ProcessProductImages writes that id after a successful upload, so each
                        // file is normally sent once.
                        if (!digitalArchive.ExternalReferences.ContainsKey(_woocommerceImageExternalReference)
                            || string.IsNullOrWhiteSpace(digitalArchive.ExternalReferences[_woocommerceImageExternalReference]))
                        {
                            listImages.Add(new KeyValuePair<string, DigitalArchive>(item.KeyId, digitalArchive));
                        }
                    }
                }
            }

            // The dialog is closed before the background process starts, because SyncItems returns
            // without waiting for the upload.
            if (!settings.SilentMode)
            {
                waitingDialog.Cancel();
            }

            // The products are sent asynchronously by ItemsBackgroundProcess, which receives this
            // client, its settings and the collected images.
            ItemsBackgroundProcess process = new ItemsBackgroundProcess(items, listImages, settings.PriceLine, this, _config, settings);
            process.Start();
        }

        /// <summary>
        /// Method to Sync an Item to the WooCommerce Shop
        /// </summary>
        /// <param name="item">Item to Sync</param>
        /// <param name="imageList">List of Images to send</param>
        /// <param name="priceLine">Line from Sales Price</param>
        /// <param name="_generalConfig">Configs</param>
        /// <param name="categories">Categories of Item. Send them in order to reduce one API call</param>
        /// <param name="attributes">Attributes. Send them in order to reduce one API call</param>
        /// <returns></returns>
        public FunctionResponse SyncItem(ItemBE item, List<KeyValuePair<string, DigitalArchive>> imageList, int priceLine, OnlineShopIntegrationSettings _generalConfig, List<WooCommerceCategory> categories = null, List<WooCommerceAttribute> attributes = null)
        {
            // Converts the item with the given price line and category and attribute lists, then
            // creates it or, if the SKU already exists, updates it.
            WooCommerceProduct product = WooCommerceProduct.From(item, priceLine, _config, _generalConfig, categories: categories, attributes: attributes, imageList: imageList);
            return SendWooCommerceProduct(product, item, _generalConfig);
        }

        /// <summary>
        /// Method to Sync a set of Items to the WooCommerce Shop
        /// </summary>
        /// <param name="items">Items to Sync</param>
        /// <param name="onlineList">List of all the products online</param>
        /// <param name="imageList">List of Images to send</param>
        /// <param name="priceLine">Line from Sales Price</param>
        /// <param name="_generalConfig">Configs</param>
        /// <param name="categories">Categories of Item. Send them in order to reduce one API call</param>
        /// <param name="attributes">Attributes. Send them in order to reduce one API call</param>
        /// <returns></returns>
        public FunctionResponse<WooCommerceProductBatch> SyncItemBatch(List<ItemBE> items, List<WooCommerceProduct> onlineList, List<KeyValuePair<string, DigitalArchive>> imageList, int priceLine,
            OnlineShopIntegrationSettings _generalConfig, List<WooCommerceCategory> categories = null, List<WooCommerceAttribute> attributes = null)
        {
            // Collects products to create and store products to update, so the whole subset goes
            // out in one batch request.
            WooCommerceProductBatch prodBatch = new WooCommerceProductBatch();
            foreach (var item in items)
            {
                // Each item is converted in the same way as SyncItem does.
                var product = WooCommerceProduct.From(item, priceLine, _config, _generalConfig, categories: categories, attributes: attributes, imageList: imageList);
                // Existing products are matched on SKU against the list fetched once per run. An
                // item whose SKU appears in no fetched page is treated as new.
                var onlinePordouct = onlineList.Find(p => p.sku == product.sku);
                if (onlinePordouct == null)
                {
                    prodBatch.Create.Add(product);
                }
                else
                {
                    // The store product is updated in place from the freshly built one and is
                    // added to the batch only when Update returns true.
                    if (onlinePordouct.Update(product, _config, _generalConfig, item, client: this, _provider))
                    {
                        prodBatch.Update.Add(onlinePordouct);
                    }
                }
            }

            // When nothing is new or changed, the method reports success with an empty batch and
            // sends no request.
            if (prodBatch.Create.Count == 0 && prodBatch.Update.Count == 0)
            {
                return new FunctionResponse<WooCommerceProductBatch>()
                {
                    Success = true,
                    ResponseData = new WooCommerceProductBatch()
                };
            }

            return SendWooCommerceProductBatch(prodBatch, items, _generalConfig);
        }
        /// <summary>
        /// Method used to send a batch of products to the WooCommerce Store
        /// </summary>
        /// <param name="productBatch">Products to create and update</param>
        /// <param name="item">Items from which the products were built</param>
        /// <param name="generalConfig">Configs</param>
        /// <returns>FunctionResponse<WooCommerceProductBatch>, where ErrorList has errors</returns>
        private FunctionResponse<WooCommerceProductBatch> SendWooCommerceProductBatch(WooCommerceProductBatch productBatch, List<ItemBE> item, OnlineShopIntegrationSettings generalConfig)
        {
            // ErrorList collects either the failure body or the exception message, and
            // ResponseData is set only on success.
            FunctionResponse<WooCommerceProductBatch> data = new FunctionResponse<WooCommerceProductBatch>() { };

            try
            {
                var _endPoint = new Uri(_config.Schema + "://" +
                        _config.WebsiteUrl +
                                            "/wp-json/wc/v3/products/batch");

                var payload = new HttpRequestMessage(HttpMethod.Post, _endPoint);
                // The batch object carries the create and update lists in the body.
                var _content = new StringContent(JsonConvert.SerializeObject(productBatch), Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("POST", _endPoint.ToString(), null);

                var result = _httpClient.PostAsync(_endPoint, _content).Result;

                // Any 2xx status counts as success here, unlike the single-product call, which
                // also requires the phrase "Created".
                if (result.IsSuccessStatusCode)
                {
                    data.Success = true;
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    // An empty or "[]" body becomes an empty batch, so callers can read Create and
                    // Update without a null check.
                    if (string.IsNullOrWhiteSpace(responseContent) || responseContent == "[]")
                    {
                        data.ResponseData = new WooCommerceProductBatch();
                    }
                    else
                    {
                        data.ResponseData = JsonConvert.DeserializeObject<WooCommerceProductBatch>(responseContent);
                    }
                }
                else
                {
                    // The store's error body is passed to the caller in ErrorList, and the
                    // background process logs it.
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    data.ErrorList.Add(responseContent);
                }
            }
            catch (Exception ex)
            {
                data.ErrorList.Add(ex.Message);
                Log.Write(ex.Message);
            }

            return data;
        }



        /// <summary>
        /// Method used to send an Item to the WooCommerce Store
        /// </summary>
        /// <param name="product">Product to send</param>
        /// <param name="item">Item from which the product was sent</param>
        /// <returns>FunctionResponse<WooCommerceProduct>, where ErrorList has errors</returns>
        public FunctionResponse SendWooCommerceProduct(WooCommerceProduct product, ItemBE item, OnlineShopIntegrationSettings _generalConfig = null)
        {
            FunctionResponse data = new FunctionResponse();
            DigitalArchiveProvider provider = new DigitalArchiveProvider();

            try
            {
                var _endPoint = new Uri(_config.Schema + "://" +
                        _config.WebsiteUrl +
                                            "/wp-json/wc/v3/products");

                var payload = new HttpRequestMessage(HttpMethod.Post, _endPoint);
                var _content = new StringContent(JsonConvert.SerializeObject(product), Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("POST", _endPoint.ToString(), null);

                var result = _httpClient.PostAsync(_endPoint, _content).Result;

                // A created product returns 201 "Created". Any other answer goes to the else
                // branch below.
                if (result.IsSuccessStatusCode && result.ReasonPhrase == "Created")
                {
                    WooCommerceProduct pCreated = JsonConvert.DeserializeObject<WooCommerceProduct>(new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd());
                    // The new store id is copied back so image updates and the variations URL
                    // products/{id}/variations refer to the created product.
                    product.id = pCreated.id;

                    if (_config.SyncImages)
                    {
                        // Uploads the queued archives as media and then attaches them to the
                        // created product.
                        ProcessProductImages(product, data, provider, pCreated);
                    }

                    // Send variations if the item has attributes configured
                    if (product.attributes != null && product.attributes.Count > 0
                        && item.AttributeInfo != null && item.AttributeInfo.Attributes != null && item.AttributeInfo.Attributes.Count > 0)
                    {
                        // Variation SKUs are numbered from 1, so the first is product.sku + "__1".
                        // The counter is passed by reference and keeps counting across the
                        // recursion.
                        int id = 1;
                        SendWooCommerceVariations(product, item, _generalConfig, ref id);
                    }
                    // A successful create returns with whatever image errors ProcessProductImages
                    // added.
                    return data;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    // A "product_invalid_sku" error means a product with this SKU is already in
                    // the store, so the item is switched to the update path.
                    if (responseContent.Contains("\"code\":\"product_invalid_sku\""))
                    {
                        UpdateExistingProduct(product, item, _generalConfig, data, provider);
                    }
                }
            }
            catch (Exception ex)
            {
                data.ErrorList.Add(Language.Translate(43456, product.name) + " - " + ex.Message);
                Log.Write(Language.Translate(43456, product.name) + " - " + ex.Message);
            }

            return data;
        }

        private void ProcessProductImages(WooCommerceProduct product, FunctionResponse functionResponse, DigitalArchiveProvider provider, WooCommerceProduct pCreated = null)
        {
            // Without a separately created product, the product itself receives the uploaded
            // images, as on the update path.
            if (pCreated == null)
            {
                pCreated = product;
            }

            if (product.imageArchive != null)
            {
                // The image list is rebuilt from this run's uploads only.
                pCreated.images = new List<WooCommerceImage>();

                foreach (KeyValuePair<string, DigitalArchive> keyValuePair in product.imageArchive)
                {
                    //Send Image To media
                    var response = SendImage(pCreated.id, keyValuePair.Value);
                    // SendImage returns the default pair (0, null) when the upload fails or the
                    // archive has no name, so comparing with the default separates successes from
                    // failures.
                    WooCommerceImage image;

                    if (!response.ResponseData.Equals(default(KeyValuePair<int, string>)))
                    {
                        image = new WooCommerceImage();
                        image.id = response.ResponseData.Key;
                        image.src = response.ResponseData.Value;
                        pCreated.images.Add(image);

                        // Records the media id on the archive and persists it, which is what lets
                        // SyncItems skip the file next time.
                        keyValuePair.Value.ExternalReferences[_woocommerceImageExternalReference] = image.id.ToString();
                        provider.UpdateDigitalArchiveExternalReferences(keyValuePair.Value);
                    }
                }

                // The product is updated with its new image list only when at least one upload
                // worked. If archives were queued but none uploaded, an error is reported instead.
                if (pCreated.images != null && pCreated.images.Count > 0)
                {
                    UpdateWooCommerceProduct(pCreated.id, pCreated);
                }
                else if(product.imageArchive.Count > 0)
                {
                    functionResponse.ErrorList.Add(Language.Translate(43450, product.name));
                }
            }
        }

        /// <summary>
        /// Runs when creating a product failed because its SKU exists. It does anything only if
        /// prices or images should be updated, or the product manages stock. It then updates each
        /// store product with that SKU, rebuilds and reconciles its variations when the item has
        /// attributes, and re-sends images when UpdateImagesIfExists is set.
        /// </summary>
        private void UpdateExistingProduct(WooCommerceProduct product, ItemBE item, OnlineShopIntegrationSettings _generalConfig, FunctionResponse functionResponse, DigitalArchiveProvider provider)
        {
            // Update the product with the same SKU
            if (_config.UpdatePricesIfExists || _config.UpdateImagesIfExists || product.manage_stock == true)
            {
                // One of two translated messages is added to ErrorList before any work, so a
                // product that takes this path is always reported through the error branch of the
                // per-item log.
                if (_config.UpdatePricesIfExists)
                {
                    functionResponse.ErrorList.Add(Language.Translate(43451, product.name));
                }
                else
                {
                    functionResponse.ErrorList.Add(Language.Translate(43453, product.name));
                }

                // Looks the product up by SKU. No match, or a failed request, ends with an error
                // message.
                var responseInfo = GetWooCommerceProducts(product.sku);
                if (responseInfo == null || responseInfo.Count == 0)
                {
                    functionResponse.ErrorList.Add(Language.Translate(43452, product.name));
                }
                else
                {
                    // A SKU query may return several products, and every match is updated.
                    foreach (var storeProduct in responseInfo)
                    {
                        //Update product
                        bool updated = storeProduct.Update(product, _config, _generalConfig, item, client: this, _provider);

                        // The product is sent only when Update reported a change.
                        if (updated)
                        {
                            UpdateWooCommerceProduct(storeProduct.id, storeProduct);
                        }

                        // Update variations if the item has attributes configured
                        if (item.AttributeInfo != null && item.AttributeInfo.Attributes.Count > 0)
                        {
                            // All existing variations are read, 100 per page, and then checked
                            // against the item's current attribute values.
                            var allVariations = GetWooCommerceVariations(storeProduct.id);

                            // Delete old variations
                            for (int i = allVariations.Count - 1; i >= 0; i--)
                            {
                                // The loop runs backwards so removing a variation does not shift
                                // the indexes still to be visited.
                                bool delete = false;
                                WooCommerceProduct child = allVariations[i];
                                // A variation whose attribute count differs from the item's is
                                // deleted outright.
                                if (item.AttributeInfo.Attributes.Count != child.attributes.Count)
                                {
                                    delete = true;
                                }
                                else
                                {
                                    foreach (WooCommerceProductAttribute attribute in child.attributes)
                                    {
                                        var itemAttribute = item.AttributeInfo.Attributes.FirstOrDefault(x => x.Name.ToLower() == attribute.nameIgnored.ToLower());
                                        // A variation is also deleted when one of its options is
                                        // no longer a value of the matching item attribute.
                                        // Attribute names the item does not have are ignored, and
                                        // names and values are compared case-insensitively.
                                        if (itemAttribute != null && itemAttribute.Values.FirstOrDefault(x => x.Value.ToLower() == attribute.option.ToLower()) == null)
                                        {
                                            delete = true;
                                        }
                                    }
                                }

                                if (delete)
                                {
                                    // The variation leaves the local list only if the store
                                    // confirmed the deletion, so a failed delete is still treated
                                    // as existing below.
                                    if (DeleteVariation(storeProduct.id, child.id))
                                    {
                                        allVariations.Remove(child);
                                    }
                                }
                            }

                            // New variation SKUs continue from the number of variations that
                            // remain. With 3 left, the next SKU ends in "__3".
                            int id = allVariations.Count;

                            // Send or Update new variations
                            var variationsProduct = SendWooCommerceVariations(storeProduct, item, _generalConfig, ref id, allVariations).ResponseData;

                            // Update product stock
                            foreach (var child in allVariations)
                            {
                                // Set whenever stock or price differs, so only changed variations
                                // are sent back.
                                bool updatechild = false;
                                List<ItemAttributeElement> attributeElements = new List<ItemAttributeElement>();
                                foreach (var wooAtt in child.attributes)
                                {
                                    ItemAttributeElement temp = new ItemAttributeElement();
                                    // Maps each store option back to the item's attribute and
                                    // value ids, case-insensitively. Options with no matching item
                                    // value are left out of the lookup.
                                    var itemAttribute = item.AttributeInfo.Attributes.FirstOrDefault(x => string.Equals(x.Name, wooAtt.nameIgnored, StringComparison.InvariantCultureIgnoreCase));
                                    if (itemAttribute != null)
                                    {
                                        temp.ItemAttributeId = itemAttribute.Id;
                                        var attValue = itemAttribute.Values.FirstOrDefault(x => string.Equals(x.Value, wooAtt.option, StringComparison.InvariantCultureIgnoreCase));
                                        if (attValue != null)
                                        {
                                            temp.ItemAttributeValueId = attValue.Id;
                                            attributeElements.Add(temp);
                                        }
                                    }
                                }

                                if (attributeElements != null && attributeElements.Count > 0)
                                {
                                    ItemDocAttributeInfo itemDocAttributeInfo = new ItemDocAttributeInfo();
                                    itemDocAttributeInfo.Attributes = attributeElements;

                                    // Stock
                                    ItemStock itemStock = null;
                                    // Stock is looked up only with the attributes that drive
                                    // stock, and only when the item has stock control.
                                    List<ItemAttributeElement> attributesForStock = itemDocAttributeInfo.GetElements(item.AttributeInfo.GetStockAttributes());
                                    if (item.StockControl)
                                    {
                                        itemStock = _provider.Get(item.KeyId, _generalConfig.DefaultWarehouse, attributesForStock);
                                    }

                                    if (itemStock != null)
                                    {
                                        // A differing quantity marks the variation for update. The
                                        // fields below are set even when nothing changed.
                                        if (child.stock_quantity != (int)itemStock.AvailableQuantity)
                                        {
                                            updatechild = true;
                                        }
                                        child.manage_stock = true;
                                        // The available quantity is truncated to an integer, so
                                        // 2.7 becomes 2.
                                        child.stock_quantity = (int)itemStock.AvailableQuantity;
                                        // Any non-zero quantity is marked in stock, and exactly
                                        // zero is marked out of stock.
                                        if (child.stock_quantity != 0)
                                        {
                                            child.stock_status = "instock";
                                        }
                                        else
                                        {
                                            child.stock_status = "outofstock";
                                        }
                                    }

                                    // Price
                                    if (_config.UpdatePricesIfExists)
                                    {
                                        List<ItemAttributeElement> attributesForPrice = itemDocAttributeInfo.GetElements(item.AttributeInfo.GetPriceAttributes());
                                        // The tax-included price for the price-driving attributes
                                        // is formatted with two decimals and a dot. In a
                                        // comma-decimal culture 12.5 becomes "12,50" and then
                                        // "12.50".
                                        string price = item.AttributeInfo.AttributePriceInfo.GetPrice(_generalConfig.PriceLine, attributesForPrice).TaxIncludedPrice.ToString("0.00").Replace(',','.');
                                        // The price is written only when it differs from the
                                        // variation's regular price or current price.
                                        if (price != child.regular_price || price != child.price)
                                        {
                                            updatechild = true;
                                            child.regular_price = price;
                                            child.price = price;
                                        }
                                    }
                                }

                                // Update simple
                                if (_config.UpdatePricesIfExists)
                                {
                                    // When the variation has no price or a zero price, the parent
                                    // product's prices are copied down so the variation does not
                                    // stay at zero.
                                    if (string.IsNullOrEmpty(child.regular_price) || string.IsNullOrEmpty(child.price) || child.regular_price.StringToDouble() == 0 || child.price.StringToDouble() == 0)
                                    {
                                        if (child.price != product.price)
                                        {
                                            child.price = product.price;
                                            updatechild = true;
                                        }
                                        if (child.regular_price != product.regular_price)
                                        {
                                            child.regular_price = product.regular_price;
                                            updatechild = true;
                                        }
                                    }
                                }

                                // Update variation in account
                                if (updatechild)
                                {
                                    // Only changed variations are written back, under
                                    // products/{parent}/variations/{id}.
                                    UpdateWooCommerceVariation(storeProduct.id, child.id, child);
                                }
                            }
                        }

                        if (_config.UpdateImagesIfExists)
                        {
                            // Images
                            // Send the images and remove the online ones that are no longer in the archive
                            if (product.imageArchive != null && product.imageArchive.Count > 0)
                            {
                                // Without a separately created product, the images are uploaded
                                // and attached to product itself. Its images list then holds only
                                // this run's successful uploads.
                                ProcessProductImages(product, functionResponse, provider);

                                // When fewer uploads succeeded than archives were queued, images
                                // are reconciled by name.
                                if (product.images.Count != product.imageArchive.Count)
                                {
                                    DeleteUnusedProductImages(product);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                functionResponse.ErrorList.Add(Language.Translate(43453, product.name));
            }
        }

        /// <summary>
        /// Deletes store images whose names match no queued archive. Archive names have spaces and
        /// hyphens turned into underscores, as in SendImage, and store names have "-1.", "-2." or
        /// "-3." collapsed to ".", so store "A100_1-1.jpg" matches archive "A100 1.jpg".
        /// </summary>
        private void DeleteUnusedProductImages(WooCommerceProduct product)
        {
            // The loop runs backwards because unmatched images are removed from the same list.
            for (int i = product.images.Count - 1; i >= 0; i--)
            {
                var image = product.images[i];
                bool found = false;
                foreach (var img in product.imageArchive)
                {
                    if (img.Value.Name.Replace(" ", "_").Replace("-", "_") == image.name.Replace("-1.", ".").Replace("-2.", ".").Replace("-3.", "."))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    // The media is deleted permanently through the WordPress API using the image's
                    // store id.
                    DeleteImage(image.id.Value);
                    product.images.Remove(image);
                }
                // Every visited image has its name cleared afterwards, including the ones kept.
                image.name = null;
            }
        }

        /// <summary>
        /// Method used to send the attribute variations of a WooCommerce item. This method includes the recursive process for dynamic creation of the product's attribute combinations.
        /// </summary>
        /// <param name="product"></param>
        /// <param name="item"></param>
        /// <param name="generalConfig"></param>
        /// <param name="id"></param>
        /// <param name="allVariations"></param>
        /// <returns></returns>
        public FunctionResponse<int> SendWooCommerceVariations(WooCommerceProduct product, ItemBE item, OnlineShopIntegrationSettings generalConfig, ref int id, List<WooCommerceProduct> allVariations = null)
        {
            // Create a child
            var child = JsonConvert.DeserializeObject<WooCommerceProduct>(JsonConvert.SerializeObject(product));

            // The child is a deep copy made by a JSON round trip, so editing it leaves product
            // unchanged. When attributes sync individually, its attributes are cleared so the
            // recursion starts at the first item attribute and sends every value combination.
            if (_config.SyncAttributesIndividually)
            {
                child.attributes = null;
                return SendWooCommerceVariations(child, product, item, generalConfig.DefaultWarehouse, generalConfig.PriceLine, ref id, allVariations);
            }
            else
            {
                // Otherwise a single variation is sent with no attributes and the SKU product.sku
                // + "__1". The counter passed by reference is not advanced in this case.
                child.attributes = new List<WooCommerceProductAttribute>();
                child.id = 0;
                child.sku = child.sku + "__1";
                return SendWooCommerceVariation(child, product, item);
            }
        }

        /// <summary>
        /// Method used to recursively build and send every attribute combination of an item as product variations
        /// </summary>
        /// <param name="child">Variation being built</param>
        /// <param name="product">Parent product</param>
        /// <param name="item">Item with the attributes</param>
        /// <param name="warehouseId">Warehouse used for the stock</param>
        /// <param name="priceLineId">Line from Sales Price</param>
        /// <param name="id">Counter used for the variation sku</param>
        /// <param name="allVariations">Variations already in the store</param>
        /// <returns>Number of variations sent</returns>
        public FunctionResponse<int> SendWooCommerceVariations(WooCommerceProduct child, WooCommerceProduct product, ItemBE item, int warehouseId, int priceLineId, ref int id, List<WooCommerceProduct> allVariations = null)
        {
            // ResponseData returns the number of leaf variations sent directly by this call.
            // Counts from nested calls are not added to it.
            FunctionResponse<int> data = new FunctionResponse<int>();

            int numberOfVariations = 0;

            // The recursion depth equals the number of attributes already fixed on the child. At
            // depth idx the child holds one value of each earlier attribute.
            int idx = child.attributes == null ? 0 : child.attributes.Count;

            // Loop to create all combinations
            ItemAttribute attribute = item.AttributeInfo.Attributes[idx];
            WooCommerceProductAttribute productAttribute = null;
            if (product.attributes != null)
            {
                // The store attribute with the same name, compared case-insensitively, supplies
                // the attribute id sent with each option.
                productAttribute = product.attributes.FirstOrDefault(x => x.nameIgnored.ToLower() == attribute.Name.ToLower());
            }
            foreach (ItemAttributeValue value in attribute.Values)
            {
                // At the top level the attribute list starts empty for every value, so no partial
                // combination is carried over.
                if (idx == 0)
                {
                    child.attributes = new List<WooCommerceProductAttribute>();
                }

                // At the last attribute each value completes one combination. For Size {S, M} and
                // Color {Red, Blue}, starting at 1, the leaves are S/Red, S/Blue, M/Red and M/Blue
                // with SKUs ending "__1" to "__4".
                if (idx == item.AttributeInfo.Attributes.Count - 1)
                {
                    child.id = 0;
                    // The id is zeroed so the copied parent id is not sent, and the SKU takes the
                    // next shared counter value.
                    child.sku = product.sku + "__" + id++;
                    child.status = "publish";

                    var temp = new WooCommerceProductAttribute();
                    if (productAttribute != null)
                    {
                        temp.id = productAttribute.id;
                    }
                    temp.name = attribute.Name;
                    temp.nameIgnored = attribute.Name;
                    temp.option = value.Value;

                    child.attributes.Add(temp);

                    // Stock
                    ItemStock itemStock = null;
                    List<ItemAttributeElement> attributeElements = new List<ItemAttributeElement>();
                    foreach (var wooAtt in child.attributes)
                    {
                        ItemAttributeElement temp2 = new ItemAttributeElement();
                        // Every option on the child came from item.AttributeInfo, so the name and
                        // value lookups are run against the same source, comparing lower-cased
                        // text.
                        temp2.ItemAttributeId = item.AttributeInfo.Attributes.FirstOrDefault(x => x.Name.ToLower() == wooAtt.nameIgnored.ToLower()).Id;
                        temp2.ItemAttributeValueId = item.AttributeInfo.Attributes.FirstOrDefault(x => x.Name.ToLower() == wooAtt.nameIgnored.ToLower()).Values.FirstOrDefault(x => x.Value.ToLower() == wooAtt.option.ToLower()).Id;
                        attributeElements.Add(temp2);
                    }
                    if (attributeElements != null && attributeElements.Count > 0)
                    {                        
                        ItemDocAttributeInfo itemDocAttributeInfo = new ItemDocAttributeInfo();
                        itemDocAttributeInfo.Attributes = attributeElements;
                        // Only the attributes that drive stock select the stock record, and stock
                        // is read only when the item has stock control.
                        List<ItemAttributeElement> attributesForStock = itemDocAttributeInfo.GetElements(item.AttributeInfo.GetStockAttributes());
                        if (item.StockControl)
                        {
                            itemStock = _provider.Get(item.KeyId, warehouseId, attributesForStock);
                        }

                        // A found stock record always marks the variation in stock, whatever the
                        // quantity.
                        if (itemStock != null)
                        {
                            child.stock_status = "instock";
                            child.stock_quantity = (int)itemStock.AvailableQuantity;
                            child.manage_stock = true;
                        }

                        // Price
                        List<ItemAttributeElement> attributesForPrice = itemDocAttributeInfo.GetElements(item.AttributeInfo.GetPriceAttributes());
                        // The regular price is the tax-included price for the combination's price
                        // attributes, formatted with two decimals and a dot.
                        child.regular_price = item.AttributeInfo.AttributePriceInfo.GetPrice(priceLineId, attributesForPrice).TaxIncludedPrice.ToString("0.00").Replace(',', '.');
                    }

                    // When existing variations are given, a combination whose attribute and value
                    // ids equal one of theirs is skipped.
                    if (allVariations != null)
                    {
                        bool found = false;
                        foreach (var child2 in allVariations)
                        {
                            List<ItemAttributeElement> unsorted = new List<ItemAttributeElement>();
                            foreach (var wooAtt in child2.attributes)
                            {
                                ItemAttributeElement temp2 = new ItemAttributeElement();
                                var itemAttribute = item.AttributeInfo.Attributes.FirstOrDefault(x => string.Equals(x.Name, wooAtt.nameIgnored, StringComparison.InvariantCultureIgnoreCase));
                                if (itemAttribute != null)
                                {
                                    temp2.ItemAttributeId = itemAttribute.Id;
                                    var attValue = itemAttribute.Values.FirstOrDefault(x => string.Equals(x.Value, wooAtt.option, StringComparison.InvariantCultureIgnoreCase));
                                    if (attValue != null)
                                    {
                                        temp2.ItemAttributeValueId = attValue.Id;
                                        unsorted.Add(temp2);
                                    }
                                }
                            }

                            bool r = ItemAttributeElement.Equals(attributeElements, unsorted);
                            if (r)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (found)
                        {
                            // The leaf's own attribute is removed before skipping, so the next
                            // value starts from the same prefix.
                            child.attributes.Remove(temp);
                            continue;
                        }
                    }

                    foreach (var wooAtt in child.attributes)
                    {
                        // When a store attribute id is known, the name is cleared so the id alone
                        // identifies the attribute. SendWooCommerceVariation then drops the empty
                        // name from the body.
                        if (wooAtt.id != 0)
                        {
                            wooAtt.name = null;
                        }
                    }

                    // Only combinations actually sent are counted.
                    numberOfVariations++;
                    SendWooCommerceVariation(child, product, item);

                    // Removes this leaf's option so the next value of the last attribute can be
                    // added in its place.
                    child.attributes.Remove(temp);
                }
                else
                {
                    var temp = new WooCommerceProductAttribute();
                    if (productAttribute != null)
                    {
                        temp.id = productAttribute.id;
                    }
                    temp.name = attribute.Name;
                    temp.nameIgnored = attribute.Name;
                    temp.option = value.Value;

                    child.attributes.Add(temp);

                    // Recurses one level deeper with this value fixed. The SKU counter is shared
                    // by reference, so numbering continues across branches.
                    SendWooCommerceVariations(child, product, item, warehouseId, priceLineId, ref id, allVariations);

                    // Removes the value again after the subtree is sent, restoring the prefix for
                    // the next value.
                    child.attributes.Remove(temp);
                }
            }

            data.ResponseData = numberOfVariations;

            return data;
        }

        /// <summary>
        /// Method used to send a product variation to the WooCommerce Store
        /// </summary>
        /// <param name="product">Product to send</param>
        /// <param name="item">Item associated with the Product</param>
        /// <returns>FunctionResponse, where ErrorList has errors</returns>
        public FunctionResponse<int> SendWooCommerceVariation(WooCommerceProduct product, WooCommerceProduct parentProduct, ItemBE item)
        {
            FunctionResponse<int> data = new FunctionResponse<int>();

            try
            {
                // Variations are posted under the parent's store id, so parentProduct.id must
                // already be set.
                var _endPoint = new Uri(string.Format("{0}://{1}/{2}/{3}/variations",
                                                  _config.Schema,
                                                  _config.WebsiteUrl,
                                                  _endPointProducts,
                                                  parentProduct.id));

                var payload = new HttpRequestMessage(HttpMethod.Post, _endPoint);

                // Remove empty attributes so that they are not passed
                JObject content = (JObject)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(product));
                ((JArray)content.Property("attributes").Value).Select(jo => (JObject)jo).ToList().ForEach(x =>
                {
                    x.Properties().ToList().ForEach(p =>
                    {
                        // Inside each attribute object, only "id", "option" and a non-empty "name"
                        // survive. For example {"id":5,"name":null,"option":"M"} becomes
                        // {"id":5,"option":"M"}, while a name of "Size" would be kept.
                        if (p.Name != "name" || ((((JValue)p.Value).Value != null) ? ((JValue)p.Value).Value.ToString() : string.Empty) == string.Empty)
                        {
                            if (p.Name != "option" && p.Name != "id")
                            {
                                p.Remove();
                            }
                        }
                    });
                });

                // The top-level id is removed so the store assigns a new variation id.
                content.Remove("id");

                var _content = new StringContent(content.ToString(), Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("POST", _endPoint.ToString(), null);

                var result = _httpClient.PostAsync(_endPoint, _content).Result;

                // A created variation returns "Created". Other answers are logged with the URL and
                // body.
                if (result.IsSuccessStatusCode && result.ReasonPhrase == "Created")
                {
                    var response = JsonConvert.DeserializeObject<WooCommerceProduct>(new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd());
                    return data;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                data.ErrorList.Add(Language.Translate(43456, product.name) + " - " + ex.Message);
                Log.Write(Language.Translate(43456, product.name) + " - " + ex.Message);
            }

            return data;
        }

        /// <summary>
        /// Method to update existing WooCommerce item given the id
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="product"></param>
        public bool UpdateWooCommerceProduct(int storeId, WooCommerceProduct product)
        {
            try
            {
                var _endPoint = new Uri(string.Format("{0}://{1}/{2}/{3}",
                                                  _config.Schema,
                                                  _config.WebsiteUrl,
                                                  _endPointProducts,
                                                  storeId));
                var _content = new StringContent(JsonConvert.SerializeObject(product), Encoding.UTF8, "application/json");

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("POST", _endPoint.ToString(), null);

                var result = _httpClient.PostAsync(_endPoint, _content).Result;

                // Any 2xx status counts as success.
                if (result.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                Log.Write(Language.Translate(45592, product.id.ToString()) + " - " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Method to update an existing WooCommerce variation given the ids
        /// </summary>
        /// <param name="itemId"></param>
        /// <param name="variationId"></param>
        /// <param name="product"></param>
        public bool UpdateWooCommerceVariation(int itemId, int variationId, WooCommerceProduct product)
        {
            try
            {
                var _endPoint = new Uri(string.Format("{0}://{1}/{2}/{3}/variations/{4}",
                                                  _config.Schema,
                                                  _config.WebsiteUrl,
                                                  _endPointProducts,
                                                  itemId,
                                                  variationId));
                // backorders is set to "no" on the caller's object before it is serialized, so the
                // change stays on that object.
                product.backorders = "no";
                var _content = new StringContent(JsonConvert.SerializeObject(product), Encoding.UTF8, "application/json");

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("POST", _endPoint.ToString(), null);

                var result = _httpClient.PostAsync(_endPoint, _content).Result;

                if (result.IsSuccessStatusCode)
                {
                    return true;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                Log.Write(Language.Translate(45593, variationId.ToString()) + " - " + ex.Message);
            }

            return false;
        }

        /// <summary>
        /// Method to get all products from WooCommerce Store
        /// </summary>
        /// <param name="sku">Sku parameter to find a product with specified shop code</param>
        /// <param name="page">Page of the products from store to receive</param>
        /// <returns>List<WooCommerceProduct></returns>
        public List<WooCommerceProduct> GetWooCommerceProducts(string sku = null, int page = 0)
        {
            // Stays null when the request fails or throws.
            List<WooCommerceProduct> listProducts = null;
            try
            {
                var _endPoint = new Uri(_config.Schema + "://" +
                        _config.WebsiteUrl +
                                            "/wp-json/wc/v3/products");

                // A SKU filter replaces the base URL.
                if (sku != null)
                {
                    _endPoint = new Uri(_config.Schema + "://" +
                        _config.WebsiteUrl +
                                            "/wp-json/wc/v3/products?sku=" + sku);
                }

                // A non-zero page builds a URL that carries only the page parameter.
                if (page != 0)
                {
                    _endPoint = new Uri(string.Format("{0}://{1}/{2}?page={3}",
                                                  _config.Schema,
                                                  _config.WebsiteUrl,
                                                  _endPointProducts,
                                                  page));
                }

                var payload = new HttpRequestMessage(HttpMethod.Get, _endPoint);
                var _content = new StringContent("", Encoding.UTF8, "application/json");
                payload.Content = _content;

                // The query passed here must match the one in the URL so the http OAuth signature
                // covers it.
                if (sku != null)
                {
                    _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("GET", _endPoint.ToString(), "sku=" + sku);
                }
                else if (page != 0)
                {
                    _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("GET", _endPoint.ToString(), string.Format("page={0}", page));
                }
                else
                {
                    _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("GET", _endPoint.ToString(), null);
                }

                var result = _httpClient.GetAsync(_endPoint).Result;
                if (result != null && result.IsSuccessStatusCode)
                {
                    listProducts = JsonConvert.DeserializeObject<List<WooCommerceProduct>>(result.Content.ReadAsStringAsync().Result);
                    // When paging was requested and exactly 10 products came back, the next page
                    // is fetched and appended. For 23 products from page 1 that is pages 1, 2 and
                    // 3 with 10, 10 and 3. With page 0 only the first response is returned.
                    if (sku == null && listProducts.Count == 10 && page != 0)
                    {
                        listProducts.AddRange(GetWooCommerceProducts(null, page + 1));
                    }
                    return listProducts;
                }
            }
            catch (Exception ex)
            {
                Log.Write(Language.Translate(45594, sku) + " - " + ex.Message);
            }

            return listProducts;
        }

        /// <summary>
        /// Method to Delete an existing product
        /// </summary>
        /// <param name="productId">Id of the product in the WooCommerce Store</param>
        /// <returns></returns>
        public bool DeleteProduct(int productId)
        {
            try
            {
                var _endPoint = new Uri(string.Format("{0}://{1}/{2}/{3}",
                                              _config.Schema,
                                              _config.WebsiteUrl,
                                              _endPointProducts,
                                              productId));

                // Deletion uses the WordPress store credentials rather than the WooCommerce key.
                _httpClient.DefaultRequestHeaders.Authorization = GetWPAuthentication();

                var result = _httpClient.DeleteAsync(_endPoint).Result;

                // Success requires a 2xx status with the reason phrase "OK".
                if (result.IsSuccessStatusCode && result.ReasonPhrase == "OK")
                {
                    var content = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    return true;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                Log.Write(Language.Translate(45595, productId.ToString()) + " - " + ex.Message);
            }

            return false;
        }
        #endregion

        #region Variations
        /// <summary>
        /// Method used to get the list of variations from a store item
        /// </summary>
        /// <param name="productId">Parent ID</param>
        /// <returns>Variations information</returns>
        public List<WooCommerceProduct> GetWooCommerceVariations(int productId)
        {
            // Variations are requested 100 per page, and the same value is repeated in the signed
            // query below.
            int perPage = 100;
            int page = 1;
            List<WooCommerceProduct> variations = null;
            List<WooCommerceProduct> variationsAux = new List<WooCommerceProduct>();
            try
            {
                do
                {
                    var _endPoint = new Uri(string.Format("{0}://{1}/{2}/{3}/variations?per_page={4}&page={5}",
                                                  _config.Schema,
                                                  _config.WebsiteUrl,
                                                  _endPointProducts,
                                                  productId,
                                                  perPage,
                                                  page));

                    var payload = new HttpRequestMessage(HttpMethod.Get, _endPoint);
                    var _content = new StringContent(string.Empty, Encoding.UTF8, "application/json");
                    payload.Content = _content;

                    // The signed query must repeat per_page=100 and the page number exactly as in
                    // the URL.
                    _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("GET", _endPoint.ToString(), "per_page=100&page=" + page.ToString());

                    var result = _httpClient.GetAsync(_endPoint).Result;
                    if (result != null && result.IsSuccessStatusCode)
                    {
                        variations = JsonConvert.DeserializeObject<List<WooCommerceProduct>>(result.Content.ReadAsStringAsync().Result);
                        if (variations.Count != 0)
                        {
                            variationsAux.AddRange(variations);
                        }
                    }
                    // The page number advances after every request, whether it succeeded or not.
                    page++;
                }
                while (variations != null && variations.Count == perPage);
                // Paging stops when a page holds fewer than 100 variations. For 230 variations
                // that is pages 1 to 3 with 100, 100 and 30.
                return variationsAux;
            }
            catch (Exception ex)
            {
                Log.Write(Language.Translate(45590) + " - " + ex.Message);
            }

            // After an exception, variations holds only the last page that was read, or null if
            // none was.
            return variations;
        }

        /// <summary>
        /// Method to Delete an existing product variation
        /// </summary>
        /// <param name="productId">Parent Id of the product in the WooCommerce Store</param>
        /// <param name="variationId">Child Id of the product in the WooCommerce Store</param>
        /// <returns></returns>
        public bool DeleteVariation(int productId, int variationId)
        {
            try
            {
                var _endPoint = new Uri(string.Format("{0}://{1}/{2}/{3}/variations/{4}",
                                              _config.Schema,
                                              _config.WebsiteUrl,
                                              _endPointProducts,
                                              productId,
                                              variationId));

                _httpClient.DefaultRequestHeaders.Authorization = GetWPAuthentication();

                var result = _httpClient.DeleteAsync(_endPoint).Result;

                if (result.IsSuccessStatusCode && result.ReasonPhrase == "OK")
                {
                    var content = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    return true;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                Log.Write(Language.Translate(45596, variationId.ToString()) + " - " + ex.Message);
            }

            return false;
        }

        # endregion

        #region Media
        /// <summary>
        /// Method to Send a Media Image to the WooCommerce Store
        /// </summary>
        /// <param name="storeId"></param>
        /// <param name="digitalArchive">Archive with the image content, name and extension</param>
        /// <returns></returns>
        public FunctionResponse<KeyValuePair<int, string>> SendImage(int storeId, DigitalArchive digitalArchive)
        {
            FunctionResponse<KeyValuePair<int, string>> data = new FunctionResponse<KeyValuePair<int, string>>();

            // An archive without a name returns immediately with the default pair (0, null), which
            // ProcessProductImages reads as a failed upload.
            if (digitalArchive.Name == null)
            {
                return data;
            }

            try
            {
                Uri _endPoint = new Uri(_config.Schema + "://" +
                        _config.WebsiteUrl +
                                            "/wp-json/wp/v2/media");

                var _content = new ByteArrayContent(digitalArchive.Content);
                _content.Headers.Remove("Content-Type");
                // The content type comes from the archive extension, so ".png" gives "image/png"
                // and ".jpg" gives "image/jpg".
                _content.Headers.Add("Content-Type", "image/" + digitalArchive.Extension.Replace(".", ""));
                // Spaces and hyphens in the file name become underscores, the same normalization
                // DeleteUnusedProductImages applies when comparing names.
                _content.Headers.Add("Content-Disposition", "attachment; filename=\"" + digitalArchive.Name.Replace(" ", "_").Replace("-", "_") + "\"");

                _httpClient.DefaultRequestHeaders.Authorization = GetWPAuthentication();

                var result = _httpClient.PostAsync(_endPoint, _content).Result;

                if (result.IsSuccessStatusCode && result.ReasonPhrase == "Created")
                {
                    var response = JsonConvert.DeserializeObject<WordPressObject>(new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd());
                    // The pair carries the new media id and the raw GUID URL that the store
                    // reports for the file.
                    data.ResponseData = new KeyValuePair<int, string>(response.id, response.guid.raw);
                    data.Success = true;
                    return data;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                data.ErrorList.Add(Language.Translate(43457, storeId.ToString()));
                Log.Write(Language.Translate(43457, storeId.ToString()));
                Log.Write(ex);
            }

            return data;
        }

        /// <summary>
        /// Method to Delete an existing media
        /// </summary>
        /// <param name="mediaId">Id of the media in the WooCommerce Store</param>
        /// <returns></returns>
        public FunctionResponse<KeyValuePair<int, string>> DeleteImage(long mediaId)
        {
            FunctionResponse<KeyValuePair<int, string>> data = new FunctionResponse<KeyValuePair<int, string>>();

            try
            {
                // force=true asks WordPress to delete the media permanently.
                var _endPoint = new Uri(string.Format("{0}://{1}/{2}/{3}?force=true",
                                              _config.Schema,
                                              _config.WebsiteUrl,
                                              _endPointMedia,
                                              mediaId));

                _httpClient.DefaultRequestHeaders.Authorization = GetWPAuthentication();

                var result = _httpClient.DeleteAsync(_endPoint).Result;

                if (result.IsSuccessStatusCode && result.ReasonPhrase == "OK")
                {
                    var contentResponse = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    // The response is empty both on success and on HTTP failure. Only an exception
                    // adds an error.
                    return data;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                data.ErrorList.Add(Language.Translate(45591) + " - " + ex.Message);
                Log.Write(Language.Translate(45591) + " - " + ex.Message);
            }

            return data;
        }
        #endregion

        #region Categories
        /// <summary>
        /// Method used to match the store categories with the local Item Groups available online
        /// </summary>
        /// <param name="categories">Categories from the store</param>
        /// <param name="onlineTree">Item Groups available online</param>
        public static void FindCorrespondingItemGroups(List<WooCommerceCategory> categories, List<ItemGroupBE> onlineTree)
        {
            foreach (var category in categories)
            {
                // A store category is linked to every online item group whose generated slug
                // equals the category slug.
                foreach (var itemGroup in onlineTree.FindAll(x => x.GenerateSlug() == category.slug))
                {
                    // Two roots are linked directly through localId.
                    if (itemGroup.IdParent == 0 && category.parent == 0)
                    {
                        category.localId = itemGroup.Id;
                    }
                    else
                    {
                        // if has a parent
                        var itemGroupParent = onlineTree.Find(x => x.Id == itemGroup.IdParent);
                        var categoryParent = categories.Find(x => x.id == category.parent);
                        // For nested entries, the item group's parent description, trimmed, must
                        // equal the store parent category's name.
                        if (itemGroupParent != null && categoryParent != null && itemGroupParent.Description.Trim() == categoryParent.name)
                        {
                            category.localId = itemGroup.Id;
                            // Stores the group id as localId and the store parent category's id as
                            // parentLocalId.
                            category.parentLocalId = categoryParent.id;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method used to send a single category to WooCommerce
        /// </summary>
        /// <param name="category">Category to send</param>
        /// <returns>FunctionResponse, where ErrorList has errors</returns>
        public FunctionResponse SendWooCommerceCategory(WooCommerceCategory category)
        {
            FunctionResponse data = new FunctionResponse();
            try
            {
                var _endPoint = new Uri(_config.Schema + "://" +
                        _config.WebsiteUrl +
                                            "/wp-json/wc/v3/products/categories");

                var payload = new HttpRequestMessage(HttpMethod.Post, _endPoint);
                var _content = new StringContent(JsonConvert.SerializeObject(category), Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("POST", _endPoint.ToString(), null);

                var result = _httpClient.PostAsync(_endPoint, _content).Result;

                if (result.IsSuccessStatusCode && result.ReasonPhrase == "Created")
                {
                    return data;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                data.ErrorList.Add(Language.Translate(45551, category.name));
                Log.Write(Language.Translate(45551, category.name) + " - " + ex.Message);
            }

            return data;
        }

        /// <summary>
        /// Method used to send Item Groups to WooCommerce 
        /// </summary>
        /// <param name="allTogether">All categories</param>
        /// <param name="categories">Categories to send</param>
        /// <returns>FunctionResponse, where ErrorList has errors</returns>
        public List<KeyValuePair<int, string>> SendWooCommerceCategories(List<WooCommerceCategory> allTogether, List<WooCommerceCategory> categories, bool manageLevels = true)
        {
            List<KeyValuePair<int, string>> data = new List<KeyValuePair<int, string>>();

            List<WooCommerceCategory> alreadySendList = new List<WooCommerceCategory>();

            // With nothing to send, an empty result is returned and no request is made.
            if (categories == null || categories.Count == 0)
            {
                return data;
            }

            try
            {
                Uri _endPoint = new Uri(_config.Schema + "://" +
                        _config.WebsiteUrl +
                                            "/wp-json/wc/v3/products/categories/batch");

                var payload = new HttpRequestMessage(HttpMethod.Post, _endPoint);
                string bodyContent = "";

                if (manageLevels)
                {
                    // One pass runs per tree level, so parents are created, and have store ids,
                    // before their children.
                    int maxLevels = FindMaxCategoriesLevel(categories);

                    for (int idx = 0; idx < maxLevels; idx++)
                    {
                        List<WooCommerceCategory> subset = new List<WooCommerceCategory>();

                        foreach (WooCommerceCategory category in categories)
                        {
                            // A category is sent in this pass when it is not yet created (id 0)
                            // and either has no parent at all or already knows its parent's store
                            // id. Example: root A and its child B. Pass 1 sends A, the loop below
                            // copies A's new id into B.parent, and pass 2 sends B.
                            if (category.id == 0 && ((category.parentLocalId == 0 && category.parent == 0) || (category.parentLocalId != 0 && category.parent != 0)))
                            {
                                subset.Add(category);
                            }
                        }

                        // When a pass finds nothing to send, the method returns an empty list at
                        // once.
                        if (subset.Count == 0)
                        {
                            return new List<KeyValuePair<int, string>>();
                        }

                        // The nested call sends the subset as a batch and writes the returned
                        // store ids into these same category objects.
                        SendWooCommerceCategories(allTogether, subset, false);
                        alreadySendList.AddRange(subset);

                        // all categories must be sent
                        foreach (WooCommerceCategory allCat in allTogether)
                        {
                            // Children still waiting for a parent id take it from a category just
                            // created in this pass, matching on parentLocalId against localId.
                            if (allCat.parentLocalId != 0 && allCat.parent == 0)
                            {
                                foreach (WooCommerceCategory sent in subset)
                                {
                                    if (sent.localId == allCat.parentLocalId && sent.id != 0 && allCat.parent == 0)
                                    {
                                        allCat.parent = sent.id;
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    List<WooCommerceCategory> subset = new List<WooCommerceCategory>();
                    foreach (WooCommerceCategory category in categories)
                    {
                        // Categories are sent 100 at a time. For 250, the nested call sends the
                        // first two groups of 100 and this call sends the last 50.
                        if (subset.Count == 100)
                        {
                            SendWooCommerceCategories(allTogether, subset, false);
                            bodyContent = string.Empty;
                            subset.Clear();
                        }
                        subset.Add(category);

                        // The JSON text for each category is built by concatenation, with the
                        // parent store id written as a string.
                        bodyContent += (@"{""name"": """ + category.name
                                  + @""",""parent"": """ + category.parent.ToString()
                                  + @""",""slug"": """ + category.slug
                                  + @""" },");
                    }
                }

                // An empty body means nothing is left for this call to send. This is the case
                // after the level-managed passes, so that path returns an empty list.
                if (string.IsNullOrEmpty(bodyContent))
                {
                    return data;
                }

                bodyContent = bodyContent.TrimEnd(new char[] { ',' });
                // The body is a batch create request of the form {"create":[...]}.
                var _content = new StringContent(@"{""create"": [" + bodyContent + "]}", Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("POST", _endPoint.ToString(), null);

                var result = _httpClient.PostAsync(_endPoint, _content).Result;

                if (result.IsSuccessStatusCode && result.ReasonPhrase == "OK")
                {
                    // The response wrapper {"create": ...} is stripped to leave the JSON array of
                    // results.
                    var content = result.Content.ReadAsStringAsync().Result.Replace("{\"create\":", "").TrimEnd(new char[] { '}' });
                    foreach (WooCommerceCategory cat in JsonConvert.DeserializeObject<List<WooCommerceCategory>>(content))
                    {
                        var catToUpdate = categories.Find(x => x.slug == cat.slug);
                        if (catToUpdate != null)
                        {
                            int idx = categories.IndexOf(catToUpdate);
                            // A per-entry error that carries resource_id refers to a category that
                            // already exists, and that existing id is adopted.
                            if (cat.error != null)
                            {
                                var catAlreadyExists = cat.error.data;
                                if (catAlreadyExists != null)
                                {
                                    categories[idx].id = catAlreadyExists.resource_id;
                                    data.Add(new KeyValuePair<int, string>(categories[idx].id, categories[idx].name));
                                }
                            }
                            else
                            {
                                // The new store id is written back into the caller's category
                                // object, which is how the level passes find the parent ids.
                                categories[idx].id = cat.id;
                                data.Add(new KeyValuePair<int, string>(cat.id, cat.name));
                            }
                        }

                    }

                    return data;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                Log.Write(Language.Translate(45585) + " - " + ex.Message);
            }

            return data;
        }

        /// <summary>
        /// Method used to find the maximum tree depth of a list of categories
        /// </summary>
        /// <param name="categories">List of Categories</param>
        /// <returns>maximum tree depth</returns>
        private int FindMaxCategoriesLevel(List<WooCommerceCategory> categories)
        {
            // The depth is counted by following parentLocalId through localId within the list. A
            // root alone is level 1, and the chain A → B → C gives 3.
            int result = 1;

            foreach (WooCommerceCategory category in categories)
            {
                int level = 1;
                // Parents are found by localId. A parent missing from the list ends the chain.
                WooCommerceCategory parent = categories.FirstOrDefault(x => x.localId == category.parentLocalId);
                while (parent != null)
                {
                    level++;
                    parent = categories.FirstOrDefault(x => x.localId == parent.parentLocalId);
                }

                if (level > result)
                {
                    result = level;
                }
            }

            return result;
        }

        /// <summary>
        /// Method used to bring all categories from WooCommerce Store
        /// </summary>
        /// <param name="page">Page of the categories to receive</param>
        /// <param name="completeList"></param>
        /// <returns>List<WooCommerceCategory></returns>
        public List<WooCommerceCategory> GetWooCommerceCategories(int page = 1, List<WooCommerceCategory> completeList = null)
        {
            List<WooCommerceCategory> listCategories = new List<WooCommerceCategory>();
            if (completeList == null)
            {
                completeList = new List<WooCommerceCategory>();
            }

            try
            {
                Uri _endPoint = new Uri(_config.Schema + "://" +
                        _config.WebsiteUrl +
                                            "/wp-json/wc/v3/products/categories?per_page=100&page=" + page);


                var payload = new HttpRequestMessage(HttpMethod.Get, _endPoint);
                var _content = new StringContent("", Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("GET", _endPoint.ToString(), "per_page=100&page=" + page.ToString());

                var result = _httpClient.GetAsync(_endPoint).Result;
                if (result != null && result.IsSuccessStatusCode)
                {
                    listCategories = JsonConvert.DeserializeObject<List<WooCommerceCategory>>(result.Content.ReadAsStringAsync().Result);
                    // Categories are fetched 100 per page. In a nested call, completeList is the
                    // previous page's list and receives this page.
                    if (completeList.Count != 0)
                    {
                        completeList.AddRange(listCategories);
                    }
                    // A full page triggers the next request. For 150 categories, page 1 returns
                    // 100, page 2 appends 50, and the outer call returns all 150.
                    if (listCategories.Count == 100)
                    {
                        completeList.AddRange(GetWooCommerceCategories(++page, completeList.Count != 0 ? completeList : listCategories));
                    }
                    if (completeList.Count != 0)
                    {
                        return completeList;
                    }
                    return listCategories;
                }
            }
            catch (Exception ex)
            {
                Log.Write(Language.Translate(45586) + " - " + ex.Message);
            }

            return listCategories;
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Method used to bring all attributes, with their terms, from WooCommerce Store
        /// </summary>
        /// <param name="page">Page of the attributes to receive</param>
        /// <param name="completeList"></param>
        /// <returns></returns>
        public List<WooCommerceAttribute> GetWooCommerceAttributes(int page = 1, List<WooCommerceAttribute> completeList = null)
        {
            // Stays null when the request fails or throws.
            List<WooCommerceAttribute> listAttributes = null;
            if (completeList == null)
            {
                completeList = new List<WooCommerceAttribute>();
            }

            try
            {
                Uri _endPoint = new Uri(_config.Schema + "://" +
                        _config.WebsiteUrl +  
                                            "/wp-json/wc/v3/products/attributes?per_page=100&page=" + page);


                var payload = new HttpRequestMessage(HttpMethod.Get, _endPoint);
                var _content = new StringContent("", Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("GET", _endPoint.ToString(), "per_page=100&page=" + page.ToString());

                var result = _httpClient.GetAsync(_endPoint).Result;
                if (result != null && result.IsSuccessStatusCode)
                {
                    listAttributes = JsonConvert.DeserializeObject<List<WooCommerceAttribute>>(result.Content.ReadAsStringAsync().Result);
                    if (completeList.Count != 0)
                    {
                        completeList.AddRange(listAttributes);
                    }
                    if (listAttributes.Count == 100)
                    {
                        completeList.AddRange(GetWooCommerceAttributes(++page, completeList.Count != 0 ? completeList : listAttributes));
                    }
                    // The terms of every returned attribute are loaded before the list is
                    // returned.
                    var result2 = completeList.Count != 0 ? completeList : listAttributes;
                    FillWooCommerceAttributeTerms(result2);
                    return result2;
                }
            }
            catch (Exception ex)
            {
                Log.Write(Language.Translate(45587) + " - " + ex.Message);
            }

            return listAttributes;
        }

        public void FillWooCommerceAttributeTerms(List<WooCommerceAttribute> attributeList)
        {
            foreach (WooCommerceAttribute attribute in attributeList)
            {
                // Replaces each attribute's terms with a fresh read, one request chain per
                // attribute.
                attribute.terms = GetWooCommerceAttributeTerm(attribute.id, 1);
            }
        }

        /// <summary>
        /// Method used to bring all attribute terms from a specific attribute from WooCommerce Store
        /// </summary>
        /// <param name="attributeId">Id of the attribute</param>
        /// <param name="page">Page of the terms to receive</param>
        /// <returns>List<WooCommerceAttributeTerm></returns>
        public List<WooCommerceAttributeTerm> GetWooCommerceAttributeTerm(int attributeId, int page = 1, List<WooCommerceAttributeTerm> completeList = null)
        {
            // Stays null on failure, so the attribute then has null terms.
            List<WooCommerceAttributeTerm> listAttribute = null;
            if (completeList == null)
            {
                completeList = new List<WooCommerceAttributeTerm>();
            }

            try
            {
                Uri _endPoint = new Uri(_config.Schema + "://" +
                        _config.WebsiteUrl +
                                            "/" + _endPointAttributes +
                                            "/" + attributeId +
                                            "/" + "terms" +
                                            "?per_page=100&page=" + page);


                var payload = new HttpRequestMessage(HttpMethod.Get, _endPoint);
                var _content = new StringContent("", Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("GET", _endPoint.ToString(), "per_page=100&page=" + page.ToString());

                var result = _httpClient.GetAsync(_endPoint).Result;
                if (result != null && result.IsSuccessStatusCode)
                {
                    listAttribute = JsonConvert.DeserializeObject<List<WooCommerceAttributeTerm>>(result.Content.ReadAsStringAsync().Result);
                    if (completeList.Count != 0)
                    {
                        completeList.AddRange(listAttribute);
                    }
                    if (listAttribute.Count == 100)
                    {
                        completeList.AddRange(GetWooCommerceAttributeTerm(attributeId, ++page, completeList.Count != 0 ? completeList : listAttribute));
                    }
                    return completeList.Count != 0 ? completeList : listAttribute;
                }
            }
            catch (Exception ex)
            {
                Log.Write(Language.Translate(45588) + " - " + ex.Message);
            }

            return listAttribute;
        }

        public void SendMissingAttributes(List<WooCommerceAttribute> storeAttributes, List<ItemAttribute> itemAttributes)
        {
            foreach (var attribute in itemAttributes)
            {
                if (attribute != null && attribute.Name != null)
                {
                    // Store attributes are matched on name, case-insensitively.
                    var existingAttribute = storeAttributes.FirstOrDefault(x => x.name.ToLower() == attribute.Name.ToLower());
                    // A value that no existing term matches by name (case-insensitive) becomes a
                    // new term. SingleOrDefault throws if two terms share a name.
                    if (existingAttribute != null)
                    {
                        // Get terms
                        foreach (var attributeValue in attribute.Values)
                        {
                            // search term
                            if (existingAttribute.terms.SingleOrDefault(x => x.name.ToLower() == attributeValue.Value.ToLower()) == null)
                            {
                                // create term
                                CreateWooCommerceAttributeTerm(existingAttribute.id, WooCommerceAttributeTerm.From(attributeValue));
                            }
                        }
                    }
                    else
                    {
                        // Send Attribute
                        var response = CreateWooCommerceAttribute(WooCommerceAttribute.From(attribute));
                        // ResponseData stays null when creation failed, and then no terms are
                        // created for that attribute.
                        if (response != null && response.ResponseData != null)
                        {
                            WooCommerceAttribute newAttribute = new WooCommerceAttribute();
                            newAttribute.id = response.ResponseData.id;
                            newAttribute.name = attribute.Name;
                            // The new attribute is added to the list the caller holds, so products
                            // built later in the same run can find its id.
                            storeAttributes.Add(newAttribute);
                            // Create Terms
                            foreach (ItemAttributeValue itemAttributeValue in attribute.Values)
                            {
                                // create term
                                CreateWooCommerceAttributeTerm(response.ResponseData.id, WooCommerceAttributeTerm.From(itemAttributeValue));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Method to create an attribute in the store
        /// </summary>
        /// <param name="attribute">Attribute to create</param>
        /// <returns></returns>
        public FunctionResponse<WooCommerceAttribute> CreateWooCommerceAttribute(WooCommerceAttribute attribute)
        {
            FunctionResponse<WooCommerceAttribute> data = new FunctionResponse<WooCommerceAttribute>();
            try
            {
                Uri _endPoint = new Uri(_config.Schema + "://" +
                        _config.WebsiteUrl +
                                            "/" + _endPointAttributes);


                var payload = new HttpRequestMessage(HttpMethod.Post, _endPoint);
                var _content = new StringContent(JsonConvert.SerializeObject(attribute), Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("POST", _endPoint.ToString(), null);

                var result = _httpClient.PostAsync(_endPoint, _content).Result;
                // A created attribute returns "Created", and its body supplies the new id.
                if (result.IsSuccessStatusCode && result.ReasonPhrase == "Created")
                {
                    WooCommerceAttribute attributeCreated = JsonConvert.DeserializeObject<WooCommerceAttribute>(result.Content.ReadAsStringAsync().Result);
                    data.ResponseData = attributeCreated;
                    return data;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                    if (string.IsNullOrWhiteSpace(responseContent))
                    {
                        // An empty error body is replaced by the reason phrase or the status code,
                        // so the log line is never blank.
                        responseContent = result.ReasonPhrase ?? result.StatusCode.ToString();
                    }
                    Log.Write(_endPoint.ToString() + "\n" + responseContent);
                }
            }
            catch (Exception ex)
            {
                data.ErrorList.Add(Language.Translate(45550, attribute.name));
                Log.Write(Language.Translate(45550, attribute.name) + " - " + ex.Message);
            }

            return data;
        }

        /// <summary>
        /// Method to create an attribute term in the store
        /// </summary>
        /// <param name="attributeId">Attribute ID</param>
        /// <param name="attributeTerm">Attribute Term to create</param>
        /// <returns></returns>
        public FunctionResponse CreateWooCommerceAttributeTerm(int attributeId, WooCommerceAttributeTerm attributeTerm)
        {
            FunctionResponse data = new FunctionResponse();
            try
            {
                Uri _endPoint = new Uri(string.Format("{0}://{1}/{2}/{3}/{4}",
                  _config.Schema,
                  _config.WebsiteUrl,
                  _endPointAttributes,
                  attributeId,
                  "terms"));

                var payload = new HttpRequestMessage(HttpMethod.Post, _endPoint);
                var _content = new StringContent(JsonConvert.SerializeObject(attributeTerm), Encoding.UTF8, "application/json");
                payload.Content = _content;

                _httpClient.DefaultRequestHeaders.Authorization = GetWooAuthentication("POST", _endPoint.ToString(), null);

                var result = _httpClient.PostAsync(_endPoint, _content).Result;
                // Only "Created" counts as success. HTTP failures leave ErrorList empty, and only
                // an exception adds an error.
                if (result.IsSuccessStatusCode && result.ReasonPhrase == "Created")
                {
                    return data;
                }
                else
                {
                    var responseContent = new StreamReader(result.Content.ReadAsStreamAsync().Result, Encoding.UTF8).ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                data.ErrorList.Add(Language.Translate(45550, attributeTerm.name));
                Log.Write(Language.Translate(45550, attributeTerm.name) + " - " + ex.Message);
            }

            return data;
        }
        #endregion

        /// <summary>
        /// Create and Display Configuration Window
        /// </summary>
        /// <param name="parent">Parent Window</param>
        public void ShowConfiguration(object parent)
        {
            // Reloads the saved settings into _config so the dialog starts from stored values.
            ConfigProvider provider = new ConfigProvider();
            provider.Get(_config);

            RequestItem<string> websiteAddress = new RequestItem<string>(caption: Language.Translate(43472), value: _config.WebsiteUrl) { CaptionPosition = LabelPosition.Left };
            RequestItemOptions<string> schemaSelection = new RequestItemOptions<string>(Language.Translate(43278), _config.Schema, new string[] { "http", "https" }) { CaptionPosition = LabelPosition.Left };
            // The WooCommerce key and secret are kept in Username and Password.
            RequestItem<string> username = new RequestItem<string>(caption: "Consumer key:", value: _config.Username) { CaptionPosition = LabelPosition.Left };
            RequestItem<string> password = new RequestItem<string>(caption: "Consumer secret:", value: _config.Password) { CaptionPosition = LabelPosition.Left };
            RequestItemOptions<string> productVisibilitySelection = new RequestItemOptions<string>(Language.Translate(43476), _config.ProductVisibility, new string[] { Language.Translate(43478), Language.Translate(43480) }) { CaptionPosition = LabelPosition.Left };
            RequestItem<bool> updatePrices = new RequestItem<bool>(Language.Translate(43483), _config.UpdatePricesIfExists) { CaptionPosition = LabelPosition.Left };
            RequestItem<bool> updateImages = new RequestItem<bool>(Language.Translate(43484), _config.UpdateImagesIfExists) { CaptionPosition = LabelPosition.Left };
            RequestItem<bool> syncCategories = new RequestItem<bool>(Language.Translate(43485), _config.SyncCategories) { CaptionPosition = LabelPosition.Left };
            RequestItem<bool> syncObservations = new RequestItem<bool>(Language.Translate(43851), _config.SyncObservations) { CaptionPosition = LabelPosition.Left };
            RequestItem<bool> syncIdentifier = new RequestItem<bool>(Language.Translate(43852), _config.SyncIdentifier) { CaptionPosition = LabelPosition.Left };
            RequestItem<bool> syncAttributesIndividually = new RequestItem<bool>(Language.Translate(43853), _config.SyncAttributesIndividually) { CaptionPosition = LabelPosition.Left };
            RequestItem<bool> syncPricesWithoutTax = new RequestItem<bool>(Language.Translate(43854), _config.SyncPricesWithoutTax) { CaptionPosition = LabelPosition.Left };
            RequestItem<bool> defaultWooAttributes = new RequestItem<bool>(Language.Translate(45552), _config.UseDefaultAttributes) { CaptionPosition = LabelPosition.Left };
            RequestItem<string> shippingItem = new RequestItem<string>(Language.Translate(45676), _config.ShippingItem) { CaptionPosition = LabelPosition.Left };
            RequestItem<string> feeItem = new RequestItem<string>(Language.Translate(45677), _config.FeeItem) { CaptionPosition = LabelPosition.Left };

            List<BaseRequestItem> itens = new List<BaseRequestItem>();
            RequestItem<string> storeUsername = new RequestItem<string>(Language.Translate(43856), _config.StoreUsername) { CaptionPosition = LabelPosition.Left };
            RequestItem<string> storePassword = new RequestItem<string>(Language.Translate(43859), _config.StorePassword) { CaptionPosition = LabelPosition.Left };
            itens.Add(storeUsername);
            itens.Add(storePassword);

            // Turning this group on enables SyncImages and requires the WordPress user and
            // password used for media requests.
            RequestItemGroup syncImages = new RequestItemGroup(Language.Translate(43860))
            {
                AllowGroupActivation = true,
                Orientation = ItemGroupOrientation.Vertical,
                Content = itens,
                IsGroupActive = _config.SyncImages
            };

            // The empty entry means no status filter when orders are read.
            RequestItemOptions<string> orderStateSelection = new RequestItemOptions<string>(Language.Translate(46868), _config.OrderState, new string[] { "", "pending", "processing", "on-hold", "completed", "cancelled", "refunded", "failed", "trash" }) { CaptionPosition = LabelPosition.Left };

            RequestItemValidator validateFields = new RequestItemValidator(values =>
            {
                // Website, schema, key, secret and product visibility are required. The store user
                // and password are required only when image sync is active.
                if (string.IsNullOrEmpty(websiteAddress.Value) || string.IsNullOrEmpty(username.Value) || string.IsNullOrEmpty(password.Value)
                || string.IsNullOrEmpty(schemaSelection.Value) || string.IsNullOrEmpty(productVisibilitySelection.Value))
                {
                    MessageDispatcher.Show(Language.Translate(43861));
                    return false;
                }

                if (syncImages.IsGroupActive)
                {
                    if (string.IsNullOrEmpty(storeUsername.Value) || string.IsNullOrEmpty(storePassword.Value))
                    {
                        MessageDispatcher.Show(Language.Translate(43862));
                        return false;
                    }
                }

                return true;
            });

            List<BaseRequestItem> products = new List<BaseRequestItem>();

            // The batch size is chosen from fixed values and is the step SyncWooCommerceItems uses
            // when splitting items.
            RequestItemOptions<int> batchSize = new RequestItemOptions<int>(Language.Translate(47110), _config.BatchSize, new int[] { 10, 20, 50, 100, 500 }) { CaptionPosition = LabelPosition.Left };
            products.Add(batchSize);

            RequestItemGroup batchUpdate = new RequestItemGroup(Language.Translate(47109))
            {
                AllowGroupActivation = true,
                Orientation = ItemGroupOrientation.Vertical,
                Content = products,
                IsGroupActive = _config.BatchUpdateProducts
            };

            // The fields are copied into _config only when the dialog returns true.
            if (MessageDispatcher.RequestData(Language.Translate(43863), 650, 0, new BaseRequestItem[] { websiteAddress, schemaSelection, username, password, productVisibilitySelection, updatePrices, updateImages, syncCategories, syncObservations, syncIdentifier, syncAttributesIndividually, syncPricesWithoutTax, defaultWooAttributes, shippingItem, feeItem, syncImages, orderStateSelection, batchUpdate, validateFields }))
            {
                _config.WebsiteUrl = websiteAddress.Value.Replace("https://", "").Replace("http://", "").Trim();

                if (_config.WebsiteUrl.EndsWith("/"))
                {
                    _config.WebsiteUrl = _config.WebsiteUrl.Substring(0, _config.WebsiteUrl.Length - 1);
                }

                _config.Schema = schemaSelection.Value;
                _config.Username = username.Value.Trim();
                _config.Password = password.Value.Trim();
                _config.ProductVisibility = productVisibilitySelection.Value;
                _config.SyncCategories = syncCategories.Value;
                _config.UpdatePricesIfExists = updatePrices.Value;
                _config.UpdateImagesIfExists = updateImages.Value;
                _config.SyncObservations = syncObservations.Value;
                _config.SyncIdentifier = syncIdentifier.Value;
                _config.SyncImages = syncImages.IsGroupActive;
                // The store fields may be left empty when the image group is off, hence the
                // null-conditional trims.
                _config.StoreUsername = storeUsername.Value?.Trim();
                _config.StorePassword = storePassword.Value?.Trim();
                _config.SyncAttributesIndividually = syncAttributesIndividually.Value;
                _config.SyncPricesWithoutTax = syncPricesWithoutTax.Value;
                _config.UseDefaultAttributes = defaultWooAttributes.Value;
                _config.ShippingItem = shippingItem.Value;
                _config.FeeItem = feeItem.Value;
                _config.OrderState = orderStateSelection.Value;
                _config.BatchUpdateProducts = batchUpdate.IsGroupActive;
                _config.BatchSize = batchSize.Value;

                // The settings are saved before the connection test, so a failing configuration is
                // still stored and only a warning is shown.
                provider.Save(_config);

                // Validate sends a real one-order request with the new settings.
                if (!Validate(_config))
                {
                    MessageDispatcher.Show(Language.Translate(43864));
                }
            }
        }

        /// <summary>
        /// Method to Initialize the Client
        /// </summary>
        /// <param name="config">Configuration object with all the configurations necessary</param>
        /// <param name="httpClient">Request Client</param>
        private void Init(WooCommerceSettings config = null, HttpClient httpClient = null)
        {
            // Without explicit settings, the stored WooCommerceSettings are loaded into a new
            // object.
            if (config == null)
            {
                _config = new WooCommerceSettings();
                ConfigProvider provider = new ConfigProvider();
                provider.Get(_config);
            }
            else
            {
                _config = config;
            }

            if (httpClient == null)
            {
                // An existing client is kept across repeated Init calls. A new one is created only
                // the first time, with a 60-second timeout.
                if (_httpClient == null)
                {
                    _httpClient = new HttpClient(new HttpClientHandler());
                    _httpClient.Timeout = TimeSpan.FromSeconds(60);
                }
            }
            else
            {
                _httpClient = httpClient;
            }

            // Adds a JSON Accept entry to the client's default headers.
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            // A new stock provider is created on every Init.
            _provider = new ItemStockProvider();
        }

        /// <summary>
        /// Method used to Validate configurations, try connection and get response from the WooCommerce Store
        /// </summary>
        /// <param name="settings">Configurations to Test</param>
        /// <returns>True if item is correctly validated, otherwise False</returns>
        public static bool Validate(WooCommerceSettings settings)
        {
            // Validate as much as possible
            if (string.IsNullOrEmpty(settings.WebsiteUrl) || string.IsNullOrEmpty(settings.Username) || string.IsNullOrEmpty(settings.Password))
            {
                return false;
            }

            if (settings == null)
            {
                return false;
            }

            // The check sends a one-order GET with the given settings. Any successful response
            // counts, even one with no orders, while null from a failed request or an exception
            // means the settings do not work.
            WooCommerceClient wooCommerceClient = new WooCommerceClient(settings);
            if (wooCommerceClient.GetWooCommerceOrders(1) != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Keeps the file name of a media link and collapses "-1.", "-2." or "-3." to ".", so
        /// "uploads/A100-1.jpg?size=2" gives "A100.jpg".
        /// </summary>
        public static string GetFileName(string hreflink)
        {
            int endIndex = hreflink.IndexOf("?"); // It has more info after jpg, so we cut it
            if (endIndex != -1)
                hreflink = hreflink.Substring(0, endIndex); // Finish cutting
            return Path.GetFileName(hreflink).Replace("-1.", ".").Replace("-2.", ".").Replace("-3.", ".");
        }

        public static string GetHashForByteArray(byte[] resource)
        {
            string hash = "";

            // Returns the SHA-256 digest as 64 lower-case hex characters.
            foreach (var item in new SHA256Managed()
                                    .ComputeHash(resource))
            {
                hash += item.ToString("x2");
            }

            return hash;
        }

        /// <summary>
        /// Runs the product sync as a registered background process, using the items, queued
        /// images, price line, client and settings captured at construction. DoWork syncs
        /// categories, then attributes, then products.
        /// </summary>
        public class ItemsBackgroundProcess
        {
            /// <summary>
            /// The items to sync, in order. Progress is counted against this list.
            /// </summary>
            private List<ItemBE> items;
            private List<KeyValuePair<string, DigitalArchive>> images;
            private int priceLine;
            private WooCommerceClient client;
            private WooCommerceSettings settings;
            private OnlineShopIntegrationSettings generalSettings;

            public ItemsBackgroundProcess(List<ItemBE> items, List<KeyValuePair<string, DigitalArchive>> images, int priceLine, WooCommerceClient client, WooCommerceSettings settings, OnlineShopIntegrationSettings generalSettings)
            {
                this.items = items;
                this.images = images;
                this.priceLine = priceLine;
                this.settings = settings;
                this.generalSettings = generalSettings;
                this.client = client;
            }

            public void Start()
            {
                // Only one run is allowed at a time. A running process registered under the same
                // translated name makes Start return without doing anything.
                if (BackgroundProcessManager.Processes.Any(x => x.Process.Name == Language.Translate(43459) && x.Process.Status == ProcessStatus.Running))
                {
                    return;
                }

                // MaxProgress is the item count plus one: step 1 covers the category and attribute
                // preparation, and the items follow.
                BackgroundProcess process = new BackgroundProcess()
                {
                    Name = Language.Translate(43459),
                    Description = Language.Translate(43462),
                    MaxProgress = items.Count + 1,
                    AllowCancelation = true,
                    AllowLog = true,
                    DoWork = DoWork,
                    RunWorkerCompleted = SendWooCommerceItemsCompleted
                };
                BackgroundProcessManager.Register(process);
                // The item list is passed to the process, and the progress UI is shown unless
                // silent mode is on.
                process.Start(items, !generalSettings.SilentMode);
            }

            private void DoWork(object sender, ProcessEventArgs e)
            {
                BackgroundProcess backgroundProcess = sender as BackgroundProcess;
                // Categories are synced first so the products built later can refer to store
                // category ids. The result is null when category sync is off.
                var onlineTreeNode = SyncCategories(backgroundProcess);

                List<WooCommerceAttribute> attributes = null;

                // Store attributes are read and completed only when default WooCommerce attributes
                // are used. Otherwise products are built with a null attribute list.
                if (settings.UseDefaultAttributes)
                {
                    attributes = client.GetWooCommerceAttributes();
                    if (attributes == null)
                    {
                        // A failed attribute read aborts the run. The exception reaches the
                        // completion handler, which shows its message.
                        throw new Exception(Language.Translate(45589));
                    }
                    // Merges the attributes of all items by id, taking the union of their values
                    // by id. Values are added into the first item's own ItemAttribute object.
                    List<ItemAttribute> itemAttributes = new List<ItemAttribute>();
                    foreach (ItemBE item in items)
                    {
                        if (item.AttributeInfo != null && item.AttributeInfo.HasAttributes)
                        {
                            foreach (var itemAttribute in item.AttributeInfo.Attributes)
                            {
                                var attr = itemAttributes.FirstOrDefault(x => x.Id == itemAttribute.Id);
                                if (attr == null)
                                {
                                    itemAttributes.Add(itemAttribute);
                                }
                                else
                                {
                                    foreach(var attr2 in itemAttribute.Values)
                                    {
                                        if (attr.Values.FirstOrDefault(x => x.Id == attr2.Id) == null)
                                        {
                                            attr.Values.Add(attr2);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Creates missing attributes and terms in the store and appends new attributes
                    // to the list passed in.
                    client.SendMissingAttributes(attributes, itemAttributes);
                }

                // Marks the preparation step as done, before any item is sent.
                backgroundProcess.UpdateCurrentProcessValue(1);

                SyncWooCommerceItems(e, backgroundProcess, onlineTreeNode, attributes);
            }

            private void SyncWooCommerceItems(ProcessEventArgs e, BackgroundProcess currentProcess, List<WooCommerceCategory> storeCategories, List<WooCommerceAttribute> storeAttributes)
            {
                if (settings.BatchUpdateProducts)
                {
                    int batchSize = settings.BatchSize;
                    // Reads the product list from page 1, following full pages of 10. If that
                    // fails, it falls back to a single unpaged request.
                    var onlineList = client.GetWooCommerceProducts(null, 1) ?? client.GetWooCommerceProducts();
                    // Items are taken in slices of BatchSize. With 25 items and size 10, the
                    // slices are 0–9, 10–19 and 20–24.
                    for (int i = 0; i < items.Count; i += batchSize)
                    {
                        var itemsSubset = items.Skip(i).Take(batchSize).ToList();

                        var responseBatch = client.SyncItemBatch(itemsSubset, onlineList, images, priceLine, generalSettings, storeCategories, storeAttributes);
                        if (responseBatch.ErrorList.Count == 0 && responseBatch.ResponseData != null)
                        {
                            var allProducts = responseBatch.ResponseData.Create.Concat(responseBatch.ResponseData.Update).ToList();
                            currentProcess.AddLog(Language.Translate(47108, itemsSubset.Count.ToString(), string.Join(", ", responseBatch.ResponseData.Create.Select(p => p.name))));

                            // Images are attached to batch products only when UpdateImagesIfExists
                            // is set.
                            if (settings.UpdateImagesIfExists)
                            {
                                DigitalArchiveProvider provider = new DigitalArchiveProvider();
                                foreach (var item in itemsSubset)
                                {
                                    var assocImages = images.FindAll(x => x.Key == item.KeyId);
                                    if (assocImages.Count == 0) continue;

                                    // The batch result is searched by SKU, which may be the item's
                                    // barcode or its key.
                                    var productForImages = allProducts.Find(x => x.sku == item.Barcode || x.sku == item.KeyId);
                                    if (productForImages != null)
                                    {
                                        productForImages.imageArchive = assocImages;

                                        client.ProcessProductImages(productForImages, new FunctionResponse(), provider);
                                    }
                                    else
                                    {
                                        var sku = !string.IsNullOrWhiteSpace(item.Barcode) ? item.Barcode : item.KeyId;
                                        var onl = client.GetWooCommerceProducts(sku);
                                        // If the product is not in the batch result, it is looked
                                        // up by SKU, and images are attached only when exactly one
                                        // product matches.
                                        if (onl.Count == 1)
                                        {
                                            productForImages = onl[0];
                                            productForImages.imageArchive = assocImages;

                                            client.ProcessProductImages(productForImages, new FunctionResponse(), provider);
                                        }
                                    }

                                    // When fewer images are online than archives were queued,
                                    // images with no matching archive name are deleted.
                                    if (productForImages != null && productForImages.images.Count != productForImages.imageArchive.Count)
                                    {
                                        client.DeleteUnusedProductImages(productForImages);
                                    }
                                }
                            }
                        }
                        else
                        {
                            currentProcess.AddLog(responseBatch.GetErrorMessage());
                        }

                        // Progress is set to the slice start plus 2, accounting for the
                        // preparation step.
                        currentProcess.UpdateCurrentProcessValue(i + 2);
                    }
                    return;
                }

                // Without batching, items are sent one at a time, each with only the images queued
                // under its KeyId.
                for (int i = 0; i < items.Count; i++)
                {
                    var assocImages = images.FindAll(x => x.Key == items[i].KeyId);

                    var response = client.SyncItem(items[i], assocImages, priceLine, generalSettings, storeCategories, storeAttributes);
                    if (response.ErrorList.Count == 0)
                    {
                        currentProcess.AddLog(Language.Translate(43466, items[i].Description));
                    }
                    else
                    {
                        currentProcess.AddLog(response.GetErrorMessage());
                    }

                    // Progress is index plus 2 because step 1 was the preparation.
                    currentProcess.UpdateCurrentProcessValue(i + 2);

                    // Cancellation is checked after each item, so the current item is always
                    // finished before the loop stops.
                    if (e.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }

            public List<WooCommerceCategory> SyncCategories(BackgroundProcess currentProcess)
            {
                // Sync Categories (ItemGroups)
                List<WooCommerceCategory> onlineTreeNode = null;
                // When category sync is off, no category work is done and products receive null
                // categories.
                if (settings.SyncCategories)
                {
                    // Reads all store categories. Their localId fields are then filled by
                    // FindCorrespondingItemGroups.
                    onlineTreeNode = client.GetWooCommerceCategories();
                    List<WooCommerceCategory> notOnline = new List<WooCommerceCategory>();

                    // Get OnlineTree and select all that exist on item list
                    List<ItemGroupBE> onlineTree = BuildOnlineListItemGroupTree();
                    WooCommerceClient.FindCorrespondingItemGroups(onlineTreeNode, onlineTree);
                    currentProcess.AddLog(Language.Translate(43464));

                    // Each distinct item group of the items being synced, with its online
                    // ancestors, is checked for a missing store category.
                    List<ItemGroupBE> itemGroupCategories = items.Select(x => x.ItemGroup).Distinct().ToList(); // Get categories joined in this set of Items to Sync
                    foreach (ItemGroupBE itemGroup in itemGroupCategories)
                    {
                        ItemGroupBE onlineTreeNode2 = onlineTree.Find(x => x.Id == itemGroup.Id);
                        if (onlineTreeNode2 != null)
                        {
                            notOnline = FillCategories(notOnline, onlineTreeNode, onlineTreeNode2, onlineTree);

                            // Add parent categories/itemgroups if Item Group of categories has parent
                            if (onlineTreeNode2.IdParent != 0)
                            {
                                var parentItemGroup = onlineTree.Find(x => x.Id == onlineTreeNode2.IdParent);
                                // Walks up the online tree, adding every online ancestor that has
                                // no category yet.
                                while (parentItemGroup != null)
                                {
                                    if (parentItemGroup.AvailableOnline)
                                    {
                                        notOnline = FillCategories(notOnline, onlineTreeNode, parentItemGroup, onlineTree);
                                    }
                                    parentItemGroup = onlineTree.Find(x => x.Id == parentItemGroup.IdParent);
                                }
                            }
                        }
                    }

                    // The combined list lets SendWooCommerceCategories give new child categories
                    // the ids of parents created earlier in the same run.
                    List<WooCommerceCategory> allTogether = onlineTreeNode.Concat(notOnline).ToList();
                    client.SendWooCommerceCategories(allTogether, notOnline, true);

                    // The new categories, now carrying store ids, are appended so products can be
                    // mapped to them.
                    onlineTreeNode.AddRange(notOnline);
                }
                return onlineTreeNode;
            }

            private List<ItemGroupBE> BuildOnlineListItemGroupTree()
            {
                // Groups are indexed by id for the parent walk. A parent id missing from the
                // global list makes the indexer throw.
                Dictionary<int, ItemGroupBE> dictItemGroups = GlobalVars.GlobalListItemGroups.ToDictionary(c => c.Id, c => c);
                List<ItemGroupBE> onlineTree = new List<ItemGroupBE>();

                foreach (ItemGroupBE itemGroup in GlobalVars.GlobalListItemGroups)
                {
                    if (itemGroup.AvailableOnline)
                    {
                        if (itemGroup.IdParent == 0)
                        {
                            onlineTree.Add(itemGroup);
                            continue;
                        }
                        else
                        {
                            // An online group is re-parented to its nearest online ancestor. In A
                            // (online) > B (offline) > C (online), C gets IdParent = A.
                            ItemGroupBE parent = dictItemGroups[itemGroup.IdParent];
                            while (false == parent.AvailableOnline && parent.IdParent != 0)
                            {
                                parent = dictItemGroups[parent.IdParent];
                            }
                            // When no ancestor is online, the group becomes a root with IdParent
                            // 0.
                            itemGroup.IdParent = parent.AvailableOnline ? parent.Id : 0;
                            onlineTree.Add(itemGroup);
                        }
                    }
                }
                return onlineTree;
            }

            /// <summary>
            /// Queues a new category for an item group that has neither a store category nor a
            /// queued one. The parent's store id is filled in when the parent already exists in the
            /// store; otherwise it stays 0, and the parent's group id is kept so
            /// SendWooCommerceCategories can resolve it after the parent is created.
            /// </summary>
            private List<WooCommerceCategory> FillCategories(List<WooCommerceCategory> categoriesToCreate, List<WooCommerceCategory> storeCategories, ItemGroupBE itemGroup, List<ItemGroupBE> onlineTree)
            {
                // Check if catetory on itemgroup already exists
                if (false == storeCategories.Exists(x => x.localId == itemGroup.Id) && false == categoriesToCreate.Exists(x => x.localId == itemGroup.Id))
                {
                    // Check if categories have parent or send id parents
                    ItemGroupBE parentItemGroup = null;
                    WooCommerceCategory parentWooCatFound = null;
                    if (itemGroup.IdParent != 0)
                    {
                        parentItemGroup = onlineTree.Find(x => x.Id == itemGroup.IdParent);
                        if (parentItemGroup != null)
                        {
                            parentWooCatFound = storeCategories.Find(x => x.localId == parentItemGroup.Id);
                        }
                    }

                    // The category is built from the group description, the parent store id (or
                    // 0), the group id, the parent group id (or 0) and the group's generated slug.
                    categoriesToCreate.Add(new WooCommerceCategory(itemGroup.Description, parentWooCatFound != null ? parentWooCatFound.id : 0, itemGroup.Id, parentItemGroup != null ? parentItemGroup.Id : 0, itemGroup.GenerateSlug()));
                }


                return categoriesToCreate;
            }

            private static void SendWooCommerceItemsCompleted(object sender, ProcessCompletedEventArgs e)
            {
                // The general settings are reloaded from storage so only the sync stamp changes
                // when they are saved again.
                OnlineShopIntegrationSettings generalConfig = new OnlineShopIntegrationSettings();
                ConfigProvider configProvider = new ConfigProvider();
                configProvider.Get(generalConfig);
                // The sync time is recorded whether the run finished, failed or was cancelled.
                generalConfig.SyncStamp = DateTime.Now;
                configProvider.Save(generalConfig);

                string msgTxt;
                if (e.Cancelled)
                {
                    msgTxt = Language.Translate(43376);
                }
                else if (e.Error != null)
                {
                    msgTxt = e.Error.Message;
                }
                else
                {
                    msgTxt = Language.Translate(43470);
                }
                MessageDispatcher.ViewMessage(string.Empty, msgTxt);
            }
        }
    }
}
