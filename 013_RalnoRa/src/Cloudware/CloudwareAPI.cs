/*
 * Wraps an online accounting service's REST API in static methods. Setup picks one of two host
 * pairs and stores the OAuth client credentials. GetAuthorizationCode and GetToken run the OAuth
 * authorization-code flow, and the token that GetToken returns is passed to every later call. The
 * other methods read lookup lists, or create and update units, series, customers, addresses,
 * items, sales documents and receipts, all through the private Http helper. Http builds the
 * resource path from the JSON:API body's data.type and sends the request to API_URL. Setup must
 * run first, because both URL fields start empty.
 */
namespace RalnoRa.Cloudware
{
    using Newtonsoft.Json.Linq;
    using RestSharp;
    using RestSharp.Authenticators;
    using System.Web;
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Linq;
    using System.Net;
    using RalnoRa.Utils;

    /// <summary>
    /// Holds no instance state. All configuration lives in static fields that Setup overwrites, so
    /// the last Setup call decides the host and credentials for every caller in the process.
    /// </summary>
    static class CloudwareAPI
    {
        /// <summary>
        /// One of the two fixed OAuth/API host pairs. Setup copies one pair into OAUTH_URL and
        /// API_URL, and the constants are never used directly for requests.
        /// </summary>
        internal const String CLOUD_OAUTH_URL = "https://app.cloudware.pt/oauth/";
        internal const String CLOUD_API_URL = "https://api-cwb01.cldware.com/";

        /// <summary>
        /// The alternate host pair, selected when Setup is called with useToc set to true.
        /// </summary>
        internal const String TOC_OAUTH_URL = "https://app.toconline.pt/oauth/";
        internal const String TOC_API_URL   = "https://apiv1.toconline.com/";

        /// <summary>
        /// Active base URLs read by every request. They stay empty until Setup runs, so a request
        /// built before then has no usable base address.
        /// </summary>
        internal static String OAUTH_URL = "";
        internal static String API_URL = "";
        /// <summary>
        /// OAuth client settings filled in by Setup. The id and redirect URL go into the
        /// authorization query, and the id and secret become the HTTP Basic credentials of the
        /// token request.
        /// </summary>
        private static String OAUTH_CLIENT_ID = "";
        private static String OAUTH_CLIENT_SECRET = "";
        private static String OAUTH_REDIRECT_URL = "";

        /// <summary>
        /// Sets the shared static configuration in one step. The three credential values are stored
        /// as given, and the flag only chooses which constant pair becomes OAUTH_URL and API_URL.
        /// </summary>
        internal static void Setup(String oauth_client_id, String oauth_client_secret, String redirect_url, bool useToc = false)
        {
            OAUTH_CLIENT_ID = oauth_client_id;
            OAUTH_CLIENT_SECRET = oauth_client_secret;
            OAUTH_REDIRECT_URL = redirect_url;
            if (useToc)
            {
                OAUTH_URL = TOC_OAUTH_URL;
                API_URL   = TOC_API_URL;
            }
            else
            {
                OAUTH_URL = CLOUD_OAUTH_URL;
                API_URL = CLOUD_API_URL;
            }
        }

        /// <summary>
        /// Requests an authorization code with a GET to "auth" on OAUTH_URL, sending the client id,
        /// redirect URI, response_type=code and the "commercial" scope. The result is read from the
        /// query string of the Location header on a 302 Found response, not from the body. Failures
        /// come back as strings starting with "ERROR", so callers must check that prefix before
        /// treating the value as a code.
        /// </summary>
        internal static String GetAuthorizationCode()
        {
            RestClient rc = new RestClient(OAUTH_URL);
            RestRequest rr = new RestRequest("auth");
            rr.AddQueryParameter("client_id", OAUTH_CLIENT_ID);
            rr.AddQueryParameter("redirect_uri", OAUTH_REDIRECT_URL);
            rr.AddQueryParameter("response_type", "code");
            rr.AddQueryParameter("scope", "commercial");
            rr.RequestFormat = DataFormat.Json;
            RestResponse response = rc.ExecuteGet(rr);
            // Any status other than 302 Found, or a 302 without a Location header, falls through
            // to the generic "ERROR -1" string at the end.
            if (response.StatusCode == HttpStatusCode.Found)
            {
                Parameter loc = response.Headers.FirstOrDefault(header => header.Name == "Location");
                if (loc != null)
                {
                    String location = loc.Value.ToString();
                    // Only the part after the first '?' is parsed. A Location with no '?' parses
                    // an empty string, which gives a count of zero and takes the error branch.
                    int queryStart = location.IndexOf('?');
                    NameValueCollection results = HttpUtility.ParseQueryString(queryStart >= 0 ? location.Substring(queryStart + 1) : "");
                    // Exactly one query parameter is read as success. For example, "...?code=abc"
                    // returns "abc". If that single parameter is named something other than
                    // "code", Get returns null.
                    if (results.Count == 1)
                    {
                        String authorizationCode = results.Get("code");
                        return authorizationCode;
                    }
                    else
                    {
                        // With zero or several parameters, the error fields are formatted into the
                        // text. For example, error=access_denied plus an error_description of
                        // "denied" gives "ERROR access_denied: denied". Missing fields format as
                        // empty text, such as "ERROR : ".
                        String error = results.Get("error");
                        String error_description = results.Get("error_description");
                        return String.Format("ERROR {0}: {1}", error, error_description);
                    }
                }
            }
            return "ERROR -1: Unable to find the error cause";
        }

        /// <summary>
        /// Exchanges an authorization code for a CloudwareToken. It POSTs form fields to "token" on
        /// OAUTH_URL, authenticated with HTTP Basic using the client id and secret from Setup. On
        /// 200 OK the response body is deserialized into the token. Any other status logs the
        /// status and raw body and returns null.
        /// </summary>
        internal static CloudwareToken GetToken(String authorizationCode)
        {
            RestClient rc = new RestClient(new RestClientOptions(OAUTH_URL) { Authenticator = new HttpBasicAuthenticator(OAUTH_CLIENT_ID, OAUTH_CLIENT_SECRET) });
            RestRequest rr = new RestRequest("token");
            rr.AddHeader("Content-Type", "application/x-www-form-urlencoded");
            rr.AddParameter("grant_type", "authorization_code", ParameterType.GetOrPost);
            rr.AddParameter("code", authorizationCode, ParameterType.GetOrPost);
            rr.AddParameter("scope", "commercial", ParameterType.GetOrPost);
            rr.RequestFormat = DataFormat.Json;
            RestResponse<CloudwareToken> response = rc.ExecutePost<CloudwareToken>(rr);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                return response.Data;
            }
            else
            {
                Log.Write("HTTP {0} Error obtaining token", response.StatusCode.ToString());
                Log.Write("Details: {0}", response.Content);
                return null;
            }
            
        }

        #region Tax Regions and Taxes

        /// <summary>
        /// Builds a lookup of region to tax code to (percentage, server tax id) from the "taxes"
        /// resource. For example, an entry with id "7", tax_country_region R, tax_code C and
        /// tax_percentage "23" yields dic[R][C] = (23, 7). Any exception while fetching or parsing
        /// is swallowed, and the method returns null, as it also does for a non-OK status or an
        /// empty result.
        /// </summary>
        internal static Dictionary<String, Dictionary<String, Tuple<decimal, int>>> GetRegionsTaxes(CloudwareToken token)
        {
            try
            {
                RestResponse response = Http(token, Method.Get, "taxes");
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    JObject jsonObj = JObject.Parse(response.Content);
                    if (jsonObj != null)
                    {
                        Dictionary<String, Dictionary<String, Tuple<decimal, int>>> dic = new Dictionary<string, Dictionary<string, Tuple<decimal, int>>>();
                        foreach (JToken paymentTerm in jsonObj["data"])
                        {
                            String tax_country_region = paymentTerm["attributes"]["tax_country_region"].ToString();
                            String tax_code           = paymentTerm["attributes"]["tax_code"].ToString();
                            // The region key is added before the entry is validated. A region
                            // whose only entries fail to parse therefore stays in the result with
                            // an empty inner dictionary.
                            if (!dic.ContainsKey(tax_country_region))
                                dic.Add(tax_country_region, new Dictionary<String, Tuple<decimal, int>>());
                            decimal tax_percentage;
                            int     tax_id;
                            // The first entry for a region and code pair wins, and later
                            // duplicates are skipped. Entries whose percentage or id does not
                            // parse are dropped without notice. Decimal.TryParse uses the current
                            // culture here.
                            if (!dic[tax_country_region].ContainsKey(tax_code) &&
                                Decimal.TryParse(paymentTerm["attributes"]["tax_percentage"].ToString(), out tax_percentage) &&
                                int    .TryParse(paymentTerm["id"].ToString(), out tax_id))
                                dic[tax_country_region].Add(tax_code, new Tuple<decimal, int>(tax_percentage, tax_id));
                        }
                        if (dic.Count > 0)
                            return dic;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        #endregion

        #region Units Of Measure

        /// <summary>
        /// Creates a unit of measure whose name is the given key and returns the new server id.
        /// Http takes the request path "units_of_measure" from the body's data.type. Any non-OK
        /// status returns null.
        /// </summary>
        internal static String CreateUnitMesure(CloudwareToken token, String key)
        {
            JObject jsonObj = new JObject(new JProperty("data",
                                new JObject(new JProperty("type", "units_of_measure"),
                                    new JProperty("attributes", new JObject(new JProperty("unit_of_measure", key))))));
            RestResponse response = Http(token, Method.Post, null, jsonObj);
            if (response.StatusCode == HttpStatusCode.OK)
                return JObject.Parse(response.Content)["data"]["id"].ToString();
            return null;
        }

        #endregion

        #region Document Series

        /// <summary>
        /// Maps each document type to the id of its series, keeping only series whose prefix is
        /// exactly "XD". When several such series share a document type, the first one listed is
        /// kept. Returns null when the request fails or no series matches.
        /// </summary>
        internal static Dictionary<String, String> GetDocumentSeriesList(CloudwareToken token)
        {
            RestResponse response = Http(token, Method.Get, "commercial_document_series");
            if (response.StatusCode == HttpStatusCode.OK)
            {
                JObject jsonObj = JObject.Parse(response.Content);
                if (jsonObj != null)
                {
                    Dictionary<String, String> dic = new Dictionary<string, String>();
                    foreach (JToken series in jsonObj["data"])
                        if ("XD".Equals(series["attributes"]["prefix"].ToString()) && !dic.ContainsKey(series["attributes"]["document_type"].ToString()))
                            dic.Add(series["attributes"]["document_type"].ToString(), series["id"].ToString());
                    if (dic.Count > 0)
                        return dic;
                }
            }
            return null;
        }

        /// <summary>
        /// POSTs a new commercial document series built from the given object's fields and returns
        /// the id the server assigns, or null on a non-OK status.
        /// </summary>
        internal static String CreateDocumentSeries(CloudwareToken token, CloudwareDocumentSeries documentSeries)
        {
            JObject jsonObj = new JObject(new JProperty("data",
                                 new JObject(new JProperty("type", "commercial_document_series"),
                                    new JProperty("attributes", new JObject(new JProperty[]
                                        {
                                            new JProperty("document_type",         documentSeries.DocumentType),
                                            new JProperty("prefix",                documentSeries.Prefix),
                                            new JProperty("description",           documentSeries.Description),
                                            new JProperty("external_registration", documentSeries.ExternalRegistration),
                                            new JProperty("manual_registration",   documentSeries.ManualRegistration)
                                        })
                                    )
                                )
                            ));
            RestResponse response = Http(token, Method.Post, null, jsonObj);
            if (response.StatusCode == HttpStatusCode.OK)
                return JObject.Parse(response.Content)["data"]["id"].ToString();
            return null;
        }
        #endregion

        #region Customers & Addresses

        /// <summary>
        /// Returns customers keyed by tax registration number, each mapped to (customer id, main
        /// address id). The address id is null when the customer has no main_address relationship.
        /// Only the first customer for a repeated tax number is kept, and null is returned on
        /// failure or when no customers are listed.
        /// </summary>
        internal static Dictionary<String, Tuple<String, String>> GetCustomersAndAddressesList(CloudwareToken token)
        {
            RestResponse response = Http(token, Method.Get, "customers");
            if (response.StatusCode == HttpStatusCode.OK)
            {
                JObject jsonObj = JObject.Parse(response.Content);
                if (jsonObj != null)
                {
                    Dictionary<String, Tuple<String, String>> dic = new Dictionary<string, Tuple<String, String>>();
                    foreach (JToken customer in jsonObj["data"])
                    {
                        String tax_registration_number = customer["attributes"]["tax_registration_number"].ToString();
                        JToken main_address_id = customer.SelectToken("relationships.main_address.data.id");
                        if (!dic.ContainsKey(tax_registration_number))
                            dic.Add(tax_registration_number, new Tuple<String, String>(customer["id"].ToString(), main_address_id != null ? main_address_id.ToString() : null));
                    }
                    if (dic.Count > 0)
                        return dic;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates the address first so that CreateAddress can fill customer.Address.Id.
        /// GetCustomerJObject then sees that id and adds the main_address relationship to the
        /// customer body. Reversing the two calls would send a new customer with no address link.
        /// Returns the new customer id, or null on a non-OK status or a null customer.
        /// </summary>
        internal static String CreateCustomer(CloudwareToken token, CloudwareCustomer customer)
        {
            if (customer == null)
                return null;
            CreateAddress(token, customer.Address);
            RestResponse response = Http(token, Method.Post, null, GetCustomerJObject(customer));
            if (response.StatusCode == HttpStatusCode.OK)
            {
                JObject jsonObj = JObject.Parse(response.Content);
                // The local address id is set to the main_address id the service returns, so it
                // matches the server's link. A customer written with no address link returns none.
                JToken main_address_id = jsonObj.SelectToken("data.relationships.main_address.data.id");
                if (main_address_id != null)
                    customer.Address.Id = main_address_id.ToString();
                return jsonObj["data"]["id"].ToString();
            }
            return null;
        }

        /// <summary>
        /// Creates the address if it has data but no id yet, otherwise updates it, and then PATCHes
        /// the customer at customers/{id}. The address outcome is not checked; only the customer
        /// PATCH decides the returned bool.
        /// </summary>
        internal static bool UpdateCustomer(CloudwareToken token, String id, CloudwareCustomer customer)
        {
            if (customer == null)
                return false;
            CreateOrUpdate(token, customer.Address);
            RestResponse response = Http(token, Method.Patch, null, GetCustomerJObject(customer, id), id);
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Builds the JSON:API body shared by customer create and update. The id is included only
        /// for updates. The main_address relationship is added only when the address already has a
        /// server id, which is why callers create or update the address before calling this.
        /// </summary>
        private static JObject GetCustomerJObject(CloudwareCustomer customer, String id = null)
        {
            JObject attributes = new JObject(new JProperty[]
                {
                           new JProperty("tax_registration_number", customer.VATNumber),
                           new JProperty("business_name",           customer.BusinessName),
                           new JProperty("contact_name",            customer.ContactName),
                           new JProperty("phone_number",            customer.PhoneNumber),
                           new JProperty("mobile_number",           customer.MobileNumber),
                           new JProperty("email",                   customer.Email)
                });
            JObject data = new JObject(new JProperty("type", "customers"));
            if (!String.IsNullOrEmpty(id))
                data.Add(new JProperty("id", id));
            data.Add("attributes", attributes);
            if (!String.IsNullOrEmpty(customer.Address.Id))
                data.Add("relationships",
                            new JObject(new JProperty("main_address", new JObject(new JProperty("data", new JObject(new JProperty("type", "addresses"), new JProperty("id", customer.Address.Id)))))));
            return new JObject(new JProperty("data", data));
        }

        /// <summary>
        /// The || short-circuits. When CreateAddress posts a new address successfully, no update
        /// follows. Otherwise, meaning the address already has an id, has no data, or its POST
        /// failed, UpdateAddress is tried, and it returns false when the id is still empty.
        /// </summary>
        internal static bool CreateOrUpdate(CloudwareToken token, CloudwareAddress address)
        {
            return CreateAddress(token, address) || UpdateAddress(token, address);
        }

        /// <summary>
        /// POSTs only an address that has data and no server id yet. On success the returned id is
        /// written back into address.Id, so a second call for the same object does nothing and
        /// returns false.
        /// </summary>
        internal static bool CreateAddress(CloudwareToken token, CloudwareAddress address)
        {
            if (address != null && address.HasData && String.IsNullOrEmpty(address.Id))
            {
                RestResponse response = Http(token, Method.Post, null, GetAddressJObject(address));
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    address.Id = JObject.Parse(response.Content)["data"]["id"].ToString();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// PATCHes addresses/{Id}. The id must already be set, usually by CreateAddress, or nothing
        /// is sent and false is returned.
        /// </summary>
        internal static bool UpdateAddress(CloudwareToken token, CloudwareAddress address)
        {
            if (address != null && !String.IsNullOrEmpty(address.Id))
            {
                RestResponse response = Http(token, Method.Patch, null, GetAddressJObject(address), address.Id);
                return response.StatusCode == HttpStatusCode.OK;
            }
            return false;
        }

        /// <summary>
        /// Builds the JSON:API address body. The id is included only when already known, which
        /// matches the PATCH path built from the same id.
        /// </summary>
        private static JObject GetAddressJObject(CloudwareAddress address)
        {
            JObject attributes = new JObject(new JProperty[]
                {
                           new JProperty("is_primary",     address.IsPrimary),
                           new JProperty("address_detail", address.AddressDetail),
                           new JProperty("city",           address.City),
                           new JProperty("postcode",       address.Postcode)
                });
            JObject data = new JObject(new JProperty("type", "addresses"));
            if (!String.IsNullOrEmpty(address.Id))
                data.Add(new JProperty("id", address.Id));
            data.Add("attributes", attributes);
            return new JObject(new JProperty("data", data));
        }

        #endregion

        #region Items

        /// <summary>
        /// Maps each item_code to its server id from the "products" resource, keeping the first id
        /// for a repeated code. Returns null on failure or an empty list.
        /// </summary>
        internal static Dictionary<String, String> GetItemsList(CloudwareToken token)
        {
            RestResponse response = Http(token, Method.Get, "products");
            if (response.StatusCode == HttpStatusCode.OK)
            {
                JObject jsonObj = JObject.Parse(response.Content);
                if (jsonObj != null)
                {
                    Dictionary<String, String> dic = new Dictionary<string, String>();
                    foreach (JToken item in jsonObj["data"])
                        if (!dic.ContainsKey(item["attributes"]["item_code"].ToString()))
                            dic.Add(item["attributes"]["item_code"].ToString(), item["id"].ToString());
                    if (dic.Count > 0)
                        return dic;
                }
            }
            return null;
        }

        /// <summary>
        /// Items of type NotValid are rejected before any request. A TaxDescriptor item passes this
        /// check, so GetItemJObject's NotSupportedException reaches the caller.
        /// </summary>
        internal static String CreateItem(CloudwareToken token, CloudwareItem item)
        {
            if (item == null || item.Type == CloudwareItemType.NotValid)
                return null;
            RestResponse response = Http(token, Method.Post, null, GetItemJObject(item));
            if (response.StatusCode == HttpStatusCode.OK)
                return JObject.Parse(response.Content)["data"]["id"].ToString();
            return null;
        }

        /// <summary>
        /// Requires both a server id and a valid item, then PATCHes the item under the resource
        /// path that its type selects, such as products/{id}.
        /// </summary>
        internal static bool UpdateItem(CloudwareToken token, String id, CloudwareItem item)
        {
            if (String.IsNullOrEmpty(id) || item == null || item.Type == CloudwareItemType.NotValid)
                return false;
            RestResponse response = Http(token, Method.Patch, null, GetItemJObject(item, id), id);
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Two separate "type" properties are filled in by the switch. The data-level one
        /// ("products" or "services") also becomes the request path in Http. The attribute-level
        /// one ("Product" or "Service") is a field of the item itself.
        /// </summary>
        private static JObject GetItemJObject(CloudwareItem item, String id = null)
        {
            JProperty jpType = new JProperty("type", "");
            JProperty jpTypeAttributes = new JProperty("type", "");
            JObject attributes = new JObject(new JProperty[]
                {
                           jpTypeAttributes,
                           new JProperty("item_code",         item.Code),
                           new JProperty("item_description",  item.Description),
                           new JProperty("sales_price",       item.SalesPrice),
                           new JProperty("sales_price_2",     item.SalesPrice2),
                           new JProperty("sales_price_3",     item.SalesPrice3),
                           new JProperty("tax_code",          item.TaxCode)
                });
            // Only Product and Service build a body. Product also sends purchase_price, and it
            // sends unit_of_measure only when one is set. TaxDescriptor and any other value throw.
            switch (item.Type)
            {
                case CloudwareItemType.Product:
                    jpType.Value = "products";
                    jpTypeAttributes.Value = "Product";
                    attributes.Add(new JProperty("purchase_price", item.PurchasePrice));
                    if (!String.IsNullOrEmpty(item.UnitOfMeasure))
                        attributes.Add(new JProperty("unit_of_measure", item.UnitOfMeasure));
                    break;
                case CloudwareItemType.Service:
                    jpType.Value = "services";
                    jpTypeAttributes.Value = "Service";
                    break;
                case CloudwareItemType.TaxDescriptor:
                default:
                    throw new NotSupportedException();
            }
            // jpType was created before the switch, so its value set there is already in place
            // when it becomes the first property of data.
            JObject data = new JObject(jpType);
            if (!String.IsNullOrEmpty(id))
                data.Add(new JProperty("id", id));
            data.Add("attributes", attributes);
            return new JObject(new JProperty("data", data));
        }

        #endregion

        #region Document Handling

        /// <summary>
        /// Opens a sales document and returns its server id, which CreateDocumentLine and
        /// FinalizeDocument need. external_reference is "DocType Serie/Number"; for example,
        /// DocType "FT", Serie 3 and Number 15 give "FT 3/15". The document is linked to the series
        /// through doc.SerieId. Returns null on a non-OK status.
        /// </summary>
        internal static String InitializeDocument(CloudwareToken token, CloudwareDocument doc)
        {

            JObject jsonObj = new JObject(
                                    new JProperty(
                                        "data", new JObject(
                                            new JProperty("type", "commercial_sales_documents"),
                                            new JProperty("attributes", new JObject(
                                                new JProperty("document_type", doc.InvoiceType),
                                                new JProperty("customer_tax_registration_number", doc.Entity.Vat),
                                                new JProperty("external_reference", doc.DocType + " " + doc.Serie.ToString() + "/" + doc.Number.ToString()),
                                                new JProperty("operation_country", doc.TaxRegion)
                                            )),
                                            new JProperty("relationships", new JObject(
                                                new JProperty("commercial_document_series", new JObject(
                                                    new JProperty("data", new JObject(
                                                        new JProperty("type", "commercial_document_series"),
                                                        new JProperty("id", doc.SerieId)
                                                    ))
                                                ))
                                            ))
                                        )
                                    )
                                );
            RestResponse response = Http(token, Method.Post, null, jsonObj);
            if (response.StatusCode == HttpStatusCode.OK)
                return JObject.Parse(response.Content)["data"]["id"].ToString();
            return null;
        }

        /// <summary>
        /// Adds one line to a document opened by InitializeDocument, linking it through the
        /// documentId relationship. item_type is the enum's name text, and the tax attribute is
        /// detail.TaxId. Returns whether the POST returned OK.
        /// </summary>
        internal static bool CreateDocumentLine(CloudwareToken token, String documentId, CloudwareDocumentDetail detail)
        {

            JObject jsonObj = new JObject(
                                    new JProperty(
                                        "data", new JObject(
                                            new JProperty("type", "commercial_sales_document_lines"),
                                            new JProperty("attributes", new JObject(
                                                new JProperty("item_type", detail.ItemType.ToString()),
                                                new JProperty("item_code", detail.ItemKeyId),
                                                new JProperty("quantity", detail.Quantity),
                                                new JProperty("unit_price", detail.UnitPrice),
                                                new JProperty("tax", detail.TaxId)
                                            )),
                                            new JProperty("relationships", new JObject(
                                                new JProperty("document", new JObject(
                                                    new JProperty("data", new JObject(
                                                        new JProperty("type", "commercial_sales_documents"),
                                                        new JProperty("id", documentId)
                                                    ))
                                                ))
                                            ))
                                        )
                                    )
                                );
            RestResponse response = Http(token, Method.Post, null, jsonObj);
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// PATCHes commercial_sales_documents/{documentId} with only the status, sent as the enum's
        /// integer value.
        /// </summary>
        internal static bool FinalizeDocument(CloudwareToken token, String documentId, CloudwareDocumentStatus status)
        {

            JObject jsonObj = new JObject(
                                    new JProperty(
                                        "data", new JObject(
                                            new JProperty("type", "commercial_sales_documents"),
                                            new JProperty("id", documentId),
                                            new JProperty("attributes", new JObject(
                                                new JProperty("status", (int)status)
                                            ))
                                        )
                                    )
                                );
            RestResponse response = Http(token, Method.Patch, null, jsonObj, documentId);
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Returns true without contacting the service, whatever the document holds.
        /// </summary>
        internal static bool UpdateDocumentHeader(CloudwareToken token, CloudwareDocument doc)
        {
            return true;
        }

        #endregion

        #region Payments

        /// <summary>
        /// Creates a receipt in two POSTs: first the receipt header, then one receipt line that
        /// pays rec.Paid against rec.DocumentId. A null Info is sent as an empty string.
        /// </summary>
        internal static String CreateReceipt(CloudwareToken token, CloudwareReceipt rec)
        {

            JObject jsonObj = new JObject(
                                    new JProperty(
                                        "data", new JObject(
                                            new JProperty("type", "commercial_sales_receipts"),
                                            new JProperty("attributes", new JObject(
                                                new JProperty("document_series_id", rec.SerieId),
                                                new JProperty("payment_mechanism", rec.PaymentMechanism),
                                                new JProperty("internal_observations", (rec.Info != null ? rec.Info : ""))
                                            ))
                                        )
                                    )
                              );
            RestResponse response = Http(token, Method.Post, null, jsonObj);
            if (response.StatusCode == HttpStatusCode.OK)
            {
                // rec.ReceiptId is set as soon as the header succeeds. If the line POST then
                // fails, the method returns null but rec still carries the new receipt id.
                rec.ReceiptId = JObject.Parse(response.Content)["data"]["id"].ToString();
                if (!String.IsNullOrEmpty(rec.ReceiptId))
                {
                    JObject jsonObj2 = new JObject(
                                            new JProperty(
                                                "data", new JObject(
                                                    new JProperty("type", "commercial_sales_receipt_lines"),
                                                    new JProperty("attributes", new JObject(
                                                        new JProperty("receipt_id", rec.ReceiptId),
                                                        new JProperty("received_value", rec.Paid),
                                                        new JProperty("receivable_type", "Document"),
                                                        new JProperty("receivable_id", rec.DocumentId)
                                                    ))
                                                )
                                            )
                                        );
                    response = Http(token, Method.Post, null, jsonObj2);
                    if (response.StatusCode == HttpStatusCode.OK)
                        return rec.ReceiptId;
                }
            }
            return null;
        }

        /// <summary>
        /// Sends a DELETE to commercial_sales_receipts/{receiptId}, with the JSON body also
        /// attached, and reports whether the status was OK.
        /// </summary>
        internal static bool DeleteReceipt(CloudwareToken token, String receiptId)
        {

            JObject jsonObj = new JObject(
                                    new JProperty(
                                        "data", new JObject(
                                            new JProperty("type", "commercial_sales_receipts"),
                                            new JProperty("id", receiptId)
                                        )
                                    )
                                );
            RestResponse response = Http(token, Method.Delete, null, jsonObj, receiptId);
            return response.StatusCode == HttpStatusCode.OK;
        }

        /// <summary>
        /// Updates the receipt's payment mechanism, then reads the receipt back to find its first
        /// line and PATCHes that line's received_value to rec.Paid. Returns true only when all
        /// three requests succeed. Any exception, for example a receipt with no lines, is swallowed
        /// and gives false.
        /// </summary>
        internal static bool UpdateReceiptAndLine(CloudwareToken token, CloudwareReceipt rec)
        {
            try
            {
                JObject jsonObj = new JObject(
                                        new JProperty(
                                            "data", new JObject(
                                                new JProperty("type", "commercial_sales_receipts"),
                                                new JProperty("id", rec.ReceiptId),
                                                new JProperty("attributes", new JObject(
                                                    new JProperty("payment_mechanism", rec.PaymentMechanism)
                                                ))
                                            )
                                        )
                                  );
                RestResponse response = Http(token, Method.Patch, null, jsonObj, rec.ReceiptId);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // jsonObj is passed again only so that Http builds the
                    // commercial_sales_receipts/{id} path for the GET.
                    response = Http(token, Method.Get, null, jsonObj, rec.ReceiptId);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // Only the first entry in the receipt's lines relationship is read.
                        // Further lines are never updated.
                        string id = JObject.Parse(response.Content)["data"]["relationships"]["lines"]["data"][0]["id"].ToString();
                        int intId;
                        // The line id must parse as a positive integer. For example, "12" passes,
                        // while "0" or a non-numeric id stops the method before the line PATCH.
                        if (!String.IsNullOrEmpty(id) && Int32.TryParse(id, out intId) && intId > 0)
                        {
                            JObject jsonObj2 = new JObject(
                                                    new JProperty(
                                                        "data", new JObject(
                                                            new JProperty("type", "commercial_sales_receipt_lines"),
                                                            new JProperty("id", id),
                                                            new JProperty("attributes", new JObject(
                                                                new JProperty("received_value", rec.Paid)
                                                            ))
                                                        )
                                                    )
                                                );
                            RestResponse response2 = Http(token, Method.Patch, null, jsonObj2, id);
                            if (response2.StatusCode == HttpStatusCode.OK)
                                return true;
                        }
                    }
                }
            }
            catch
            {
            }
            return false;
        }

        #endregion

        #region RestSharp Helper Methods


        /// <summary>
        /// Sends one request to API_URL. When a body is given, the path is taken from its data.type
        /// and overrides requestUrl, with "/{id}" appended when referId is set. For example, a
        /// PATCH body of type "addresses" with referId "42" goes to addresses/42. Without a body,
        /// requestUrl is used as given, and the id segment is still filled when referId is set.
        /// Returns null when no path results.
        /// </summary>
        private static RestResponse Http(CloudwareToken token, Method requestType, String requestUrl = null, JObject jsonObj = null, String referId = null)
        {
            if (jsonObj != null)
            {
                requestUrl = jsonObj["data"]["type"].ToString();
                if (!String.IsNullOrEmpty(referId))
                    requestUrl += "/{id}";
            }
            if (String.IsNullOrEmpty(requestUrl))
                return null;
            RestRequest rr = new RestRequest(requestUrl);
            // The bearer token is attached to every call, so token must be non-null and hold the
            // access token that GetToken returned.
            rr.AddHeader("Authorization", "Bearer " + token.AccessToken);
            rr.AddHeader("Content-Type", "application/vnd.api+json");
            if (!String.IsNullOrEmpty(referId))
                rr.AddUrlSegment("id", referId);
            // The body is serialized without indentation and sent with the JSON:API media type.
            if (jsonObj != null)
                rr.AddStringBody(jsonObj.ToString(Newtonsoft.Json.Formatting.None), "application/vnd.api+json");
            rr.RequestFormat = DataFormat.Json;
            // Only these four methods are executed, each through a new RestClient built on
            // API_URL. Any other Method value returns null without sending anything.
            switch (requestType)
            {
                case Method.Post:
                case Method.Get:
                case Method.Patch:
                case Method.Delete:
                    return new RestClient(API_URL).Execute(rr, requestType);
            }
            return null;
        }

        #endregion

    }
}
