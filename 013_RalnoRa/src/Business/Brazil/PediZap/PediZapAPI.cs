/*
 * Wraps a JSON REST service for categories, products and orders, plus a multipart photo upload,
 * using HttpWebRequest. Authenticate must succeed first. It probes the product endpoint with
 * TestConnection, and only on success does it store the base url and the Authorization value that
 * every later call reuses; Request refuses to run until that flag is set. Each public operation
 * builds its URL with GetUrl, sends it through Request with a set of accepted status codes, and
 * treats a set left holding exactly one code as success before deserializing the body into an
 * anonymous template. Failures are swallowed and returned as null or false.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Cache;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using RalnoRa.Entities.Brazil.PediZap;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.PediZap
{
    class PediZapAPI
    {
        /// <summary>
        /// Request and TestConnection send each member's name as the HTTP verb through ToString, so
        /// a member's spelling must match the verb exactly.
        /// </summary>
        enum HttpMethod
        {
            GET,
            POST,
            PUT,
            PATCH,
            DELETE
        }

        /// <summary>
        /// Path segments are appended in order: base url, then this prefix, then one of the
        /// resource segments below, then an optional query string (see ComposeUrl).
        /// </summary>
        private const string _apiUrl = "/api";
        private const string _familyUrl = "/categoria";
        private const string _itemUrl = "/produto";
        private const string _orderUrl = "/pedido";
        private const string _photosUrl = "/fotos";
        /// <summary>
        /// Base url and Authorization header value. They are set only by a successful Authenticate
        /// and are read by every request after it.
        /// </summary>
        private string _url;
        private string _authorization;
        /// <summary>
        /// Request checks this flag and throws before any network call when it is false.
        /// </summary>
        private bool _authenticated;
        public bool Authenticated { get { return _authenticated; } }

        public bool Authenticate(string url, string authorization)
        {
            // A failed probe leaves the earlier url, authorization and flag unchanged. The return
            // value therefore reflects any earlier successful authentication, not just this
            // attempt.
            if (TestConnection(url, authorization))
            {
                _url = url;
                _authorization = authorization;
                _authenticated = true;
            }

            return _authenticated;
        }

        #region Category

        public IList<PediZapCategory> GetCategories()
        {
            try
            {
                // The anonymous object serves only as a shape for DeserializeAnonymousType. The
                // body must carry the list under a "categoria" property, or the result comes back
                // null.
                var answer = new
                {
                    categoria = new PediZapCategory[0],
                };
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                };
                // Request narrows the set to the one status it accepted, or empties it on any
                // failure. Count == 1 is therefore the success test used throughout this class.
                var tempResponse = Request(ref answsers, HttpMethod.GET, GetUrl(_familyUrl));
                if (answsers.Count == 1 && !string.IsNullOrEmpty(tempResponse))
                {
                    var temp = JsonConvert.DeserializeAnonymousType(tempResponse, answer);
                    return temp?.categoria;
                }
            }
            catch
            {
            }

            return null;
        }

        public PediZapCategory InsertCategory(PediZapCategory category)
        {
            try
            {
                // The created category is read from a property named "category", unlike the
                // "categoria" list property read by GetCategories.
                var answer = new
                {
                    category = new PediZapCategory(),
                };
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                    HttpStatusCode.Created
                };
                var tempResponse = Request(ref answsers, HttpMethod.POST, GetUrl(_familyUrl), postData: JsonConvert.SerializeObject(category));
                if (answsers.Count == 1 && !string.IsNullOrEmpty(tempResponse))
                {
                    var temp = JsonConvert.DeserializeAnonymousType(tempResponse, answer);
                    return temp?.category;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Sends the same POST and reads the same response shape as InsertCategory.
        /// </summary>
        public PediZapCategory InsertCategoryWithImage(PediZapCategory category, PediZapProduct image)
        {
            try
            {
                var answer = new
                {
                    category = new PediZapCategory(),
                };
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                    HttpStatusCode.Created
                };
                var tempResponse = Request(ref answsers, HttpMethod.POST, GetUrl(_familyUrl), postData: JsonConvert.SerializeObject(category));
                if (answsers.Count == 1 && !string.IsNullOrEmpty(tempResponse))
                {
                    var tempCategory = JsonConvert.DeserializeAnonymousType(tempResponse, answer);
                    return tempCategory?.category;
                }
            }
            catch
            {
            }
            return null;
        }

        public bool UpdateCategory(PediZapCategory category)
        {
            try
            {
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK
                };
                // The id goes into the path and the whole category is sent as the body. Success
                // also requires a non-empty response body, which DeleteCategory does not require.
                var tempResponse = Request(ref answsers, HttpMethod.PUT, GetUrl($"{_familyUrl}/{category.Id}"), postData: JsonConvert.SerializeObject(category));
                if (answsers.Count == 1 && !string.IsNullOrEmpty(tempResponse))
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public bool DeleteCategory(PediZapCategory category)
        {
            try
            {
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                    HttpStatusCode.NoContent,
                };
                // A 204 No Content reply has an empty body, so only the status set is checked
                // here.
                Request(ref answsers, HttpMethod.DELETE, GetUrl($"{_familyUrl}/{category.Id}"));
                if (answsers.Count == 1)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        #endregion

        #region Products

        public IList<PediZapProduct> GetProducts()
        {
            try
            {
                // Setting totalPaginas to 1 in the template makes the loop fetch page 1 before the
                // real page count is known. Each deserialized page then replaces this value.
                var answer = new
                {
                    totalRegistros = 1,
                    totalPaginas = 1,
                    totalGeralRegistros = 0,
                    pagina = 0,
                    produtos = new
                    {
                        produto = new PediZapProduct[0]
                    }
                };
                // page is placed into the URL before it is incremented. After fetching page N the
                // loop compares N+1 with the server's totalPaginas. For example, totalPaginas = 3
                // stops the loop after pages 1, 2 and 3.
                var page = 1;
                var list = new List<PediZapProduct>();
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                };
                while (answer != null && page <= answer.totalPaginas)
                {
                    var tempResponse = Request(ref answsers, HttpMethod.GET, GetUrl(_itemUrl, $"page={page++}"));
                    if (answsers.Count == 1 && !string.IsNullOrEmpty(tempResponse))
                    {
                        answer = JsonConvert.DeserializeAnonymousType(tempResponse, answer);
                        // The count a page declares must match the products it actually carries,
                        // or the whole read is abandoned. A body without "produtos" throws here,
                        // and the outer catch turns that into null.
                        if (answer.totalRegistros != answer.produtos.produto.Length)
                        {
                            return null;
                        }

                        if (answer.totalRegistros > 0)
                        {
                            list.AddRange(answer.produtos.produto);
                        }
                        continue;
                    }
                    // Any failed page discards the pages already collected.
                    return null;
                }

                // The final check compares the server's overall total with the collected count.
                // For example, pages of 50, 50 and 10 pass only if totalGeralRegistros is 110.
                if (answer != null && answer.totalGeralRegistros == list.Count)
                {
                    return list;
                }
            }
            catch
            {
            }

            return null;
        }

        public PediZapProduct InsertProduct(PediZapProduct product)
        {
            try
            {
                var answer = new
                {
                    produto = new PediZapProduct(),
                };
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                    HttpStatusCode.Created,
                };
                var tempResponse = Request(ref answsers, HttpMethod.POST, GetUrl(_itemUrl), postData: JsonConvert.SerializeObject(product));
                if (answsers.Count == 1 && !string.IsNullOrEmpty(tempResponse))
                {
                    var temp = JsonConvert.DeserializeAnonymousType(tempResponse, answer);
                    // The image is not part of the serialized product as returned by the server,
                    // so it is copied onto the returned object before the upload.
                    // InsertProductImage then fills ImagePath on that same returned instance.
                    if (temp != null && temp.produto != null)
                    {
                        if (product.Image != null)
                        {
                            temp.produto.Image = product.Image;
                            // Upload or polling failures are swallowed inside InsertProductImage,
                            // so the created product is still returned without an ImagePath.
                            InsertProductImage(temp.produto);
                        }
                        return temp.produto;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public bool UpdateProduct(PediZapProduct product)
        {
            try
            {
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                    HttpStatusCode.Created,
                };
                var tempResponse = Request(ref answsers, HttpMethod.PUT, GetUrl($"{_itemUrl}/{product.Id}"), postData: JsonConvert.SerializeObject(product));
                if (answsers.Count == 1 && !string.IsNullOrEmpty(tempResponse))
                {
                    if (product.Image != null)
                    {
                        // Unlike InsertProduct, this uploads the new photo without polling, so
                        // product.ImagePath is left as it was.
                        InsertImage(product.Image, GetUrl($"{_itemUrl}/{product.Id}{_photosUrl}"));
                    }
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        /// <summary>
        /// The photo path is only known once the server has processed the upload. This polls the
        /// product every 200 ms until at least one photo path comes back or 30 seconds pass, then
        /// stores the first one on the product if any was found.
        /// </summary>
        public void InsertProductImage(PediZapProduct product)
        {
            try
            {
                if (product.Image != null)
                {
                    // InsertImage reports no outcome, so the poll below is the only sign that the
                    // upload took effect.
                    InsertImage(product.Image, GetUrl($"{_itemUrl}/{product.Id}{_photosUrl}"));
                    string[] photo = null;
                    // In the best case this is about 150 polls of 200 ms. Each poll's own request
                    // can also take up to its 30-second timeout, so the total wait can run well
                    // beyond 30 seconds.
                    var deadline = DateTime.UtcNow.AddMilliseconds(30000);
                    do
                    {
                        // The sleep comes before the first poll, which gives the server time to
                        // process the upload before it is first checked.
                        Thread.Sleep(200);
                        photo = GetProductImagePath(product.Id);
                    } while ((photo == null || photo.Length == 0) && DateTime.UtcNow < deadline);
                    if (photo != null && photo.Length > 0)
                    {
                        product.ImagePath = photo.First();
                    }
                }
            }
            catch
            {
            }
        }

        public bool DeleteProduct(PediZapProduct product)
        {
            try
            {
                // Both 200 and 204 count as success, and the response body is ignored.
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                    HttpStatusCode.NoContent
                };
                Request(ref answsers, HttpMethod.DELETE, GetUrl($"{_itemUrl}/{product.Id}"));
                if (answsers.Count == 1)
                {
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }

        #endregion

        #region Orders

        public IList<PediZapOrder> GetOrders(DateTime lastOrderUpdateDate)
        {
            try
            {
                var page = 1;
                var qr_code = 1;
                // The time part uses hyphens, not colons. For example, 2:05:09 PM is sent as
                // "14-05-09" after the date.
                var lastOrderUpdateDateFormated = lastOrderUpdateDate.ToString("yyyy-MM-dd HH-mm-ss");
                // Only 200 is accepted. After a success the set still holds just OK, so later
                // pages keep the same rule.
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                };
                PediZapOrderResponse answer;
                var orders = new List<PediZapOrder>();
                do
                {
                    var tempResponse = Request(ref answsers, HttpMethod.GET, GetUrl(_orderUrl, $"lastupdate_gte={lastOrderUpdateDateFormated}&page={page++}&qrcode={qr_code}"));
                    // A failed Request both empties the set and returns null, so this catches
                    // failures. Deserializing a null string would throw instead and be logged by
                    // the catch below.
                    if (answsers.Count != 1 && string.IsNullOrEmpty(tempResponse))
                    {
                        return null;
                    }

                    // Unlike the other reads, this uses the named PediZapOrderResponse type, whose
                    // TotalPages drives the loop condition.
                    answer = JsonConvert.DeserializeObject<PediZapOrderResponse>(tempResponse);
                    if (answer?.Data?.Orders?.Length > 0)
                    {
                        orders.AddRange(answer.Data.Orders.ToList());
                    }
                } while (answer != null && page <= answer.TotalPages);

                // An empty result returns null, the same value as a failure. Callers cannot tell
                // "no new orders" from an error.
                if (orders.Any())
                {
                    // Orders gathered across pages are sorted by Id in ascending order before they
                    // are returned.
                    return orders.OrderBy(x => x.Id).ToList();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return null;
        }

        public PediZapOrderDetail GetOrderDetail(string orderId)
        {
            try
            {
                var answer = new
                {
                    totalRegistros = 0,
                    pedidos = new
                    {
                        pedido = new PediZapOrderDetail[0],
                    },
                };
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                };
                var tempResponse = Request(ref answsers, HttpMethod.GET, GetUrl($"{_orderUrl}/{orderId}"));
                if (answsers.Count == 1 && !string.IsNullOrEmpty(tempResponse))
                {
                    answer = JsonConvert.DeserializeAnonymousType(tempResponse, answer);
                    // The reply must hold exactly one order, both by its declared total and by its
                    // array length. Anything else gives null.
                    if (answer != null && answer.totalRegistros == 1 && answer.pedidos.pedido.Length == 1)
                    {
                        return answer.pedidos.pedido[0];
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        public bool UpdateOrder(string orderId, PediZapUpdateOrder updateOrder)
        {
            try
            {
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                };
                // Null properties of updateOrder are left out of the JSON, so only the fields that
                // were set appear in the body.
                var postData = JsonConvert.SerializeObject(updateOrder, new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
                Request(ref answsers, HttpMethod.PUT, GetUrl($"{_orderUrl}/{orderId}"), postData: postData);
                // Success depends only on a 200 status; the response body is never read.
                return answsers.Count == 1;
            }
            catch
            {
            }
            return false;
        }

        #endregion

        private void InsertImage(PediZapImage image, string url)
        {
            try
            {
                ServicePointManagerSettings();
                byte[] byte_return = null;
                // The "N" format gives 32 hex digits, so the boundary is ten hyphens followed by
                // the GUID. This makes a clash with field content unlikely.
                var boundary = String.Format("----------{0:N}", Guid.NewGuid());
                string contentType = "multipart/form-data; boundary=" + boundary;
                using (MemoryStream memStream = new MemoryStream())
                {
                    // Each part is written as a boundary line, a Content-Disposition header naming
                    // the form field, a blank line and then the value, followed by CRLF. Three
                    // text fields are sent: description, photo_filename and photo_data.
                    string temp = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}", boundary, "description", image.Description);
                    memStream.Write(UTF8Encoding.UTF8.GetBytes(temp), 0, Encoding.UTF8.GetByteCount(temp));
                    memStream.Write(UTF8Encoding.UTF8.GetBytes("\r\n"), 0, Encoding.UTF8.GetByteCount("\r\n"));

                    temp = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}", boundary, "photo_filename", image.FileName);
                    memStream.Write(UTF8Encoding.UTF8.GetBytes(temp), 0, Encoding.UTF8.GetByteCount(temp));
                    memStream.Write(UTF8Encoding.UTF8.GetBytes("\r\n"), 0, Encoding.UTF8.GetByteCount("\r\n"));

                    // photo_data is written as the string form of image.Data. No CRLF follows it
                    // because the footer below starts with one.
                    temp = string.Format("--{0}\r\nContent-Disposition: form-data; name=\"{1}\"\r\n\r\n{2}", boundary, "photo_data", image.Data);
                    memStream.Write(UTF8Encoding.UTF8.GetBytes(temp), 0, Encoding.UTF8.GetByteCount(temp));

                    // The closing delimiter is the boundary with a trailing "--", which ends the
                    // multipart body.
                    string footer = "\r\n--" + boundary + "--\r\n";
                    memStream.Write(UTF8Encoding.UTF8.GetBytes(footer), 0, Encoding.UTF8.GetByteCount(footer));
                    byte_return = memStream.ToArray();
                }

                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                webRequest.Headers.Add("Authorization", _authorization);
                webRequest.Timeout = 30000;
                webRequest.ContentType = contentType;
                webRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                webRequest.Method = "POST";
                // ContentLength must be set before the request stream is opened. The response is
                // only closed, so this method cannot tell the caller whether the upload was
                // accepted.
                webRequest.ContentLength = byte_return.Length;

                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(byte_return, 0, byte_return.Length);
                }
                // GetResponse throws for error statuses, and the empty catch below swallows that
                // along with any other failure.
                using (WebResponse webResponse = webRequest.GetResponse())
                {
                }
            }
            catch
            {
            }
        }

        private string[] GetProductImagePath(string productId)
        {
            try
            {
                // Only the first product's photos.photo array is read. If the response has no
                // "produtos" or an empty "produto" array, the lookup throws and the catch returns
                // null, which the polling loop treats as "not ready yet".
                var answer = new
                {
                    produtos = new
                    {
                        produto = new[]
                        {
                            new
                            {
                                photos = new
                                {
                                    photo = new string[0],
                                },
                            },
                        },
                    },
                };
                var answsers = new HashSet<HttpStatusCode>
                {
                    HttpStatusCode.OK,
                };
                var tempResponse = Request(ref answsers, HttpMethod.GET, GetUrl($"{_itemUrl}/{productId}"));
                if (answsers.Count == 1 && !string.IsNullOrEmpty(tempResponse))
                {
                    return JsonConvert.DeserializeAnonymousType(tempResponse, answer)?.produtos.produto[0].photos.photo;
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// answser is both input and output. On entry it lists the acceptable statuses. On return
        /// it holds only the status actually received, or it is empty after any failure.
        /// </summary>
        private string Request(ref HashSet<HttpStatusCode> answser, HttpMethod method, string url, string postData = null, List<KeyValuePair<string, string>> addicionalHeaders = null)
        {
            // This throw comes before the try, so it escapes to the caller, whose own catch turns
            // it into null or false. GetOrders also logs it.
            if (!_authenticated)
            {
                throw new Exception("invalid authentication");
            }
            try
            {
                ServicePointManagerSettings();
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(url);
                webRequest.Headers.Add("Authorization", _authorization);
                webRequest.Timeout = 30000;
                webRequest.ContentType = "application/json;charset=UTF-8";
                webRequest.Accept = "application/json";
                webRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                // The HTTP verb is the enum member's name, for example "PUT".
                webRequest.Method = method.ToString();

                if (addicionalHeaders?.Count > 0)
                {
                    foreach (var addicionalHeader in addicionalHeaders)
                    {
                        webRequest.Headers.Add(addicionalHeader.Key, addicionalHeader.Value);
                    }
                }
                // A body is written only when postData is non-empty. ContentLength is the UTF-8
                // byte count, not the character count: "ção" is 3 characters but 5 bytes.
                if (!string.IsNullOrEmpty(postData))
                {
                    byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                    webRequest.ContentLength = byteArray.Length;
                    using (Stream dataStream = webRequest.GetRequestStream())
                    {
                        dataStream.Write(byteArray, 0, byteArray.Length);
                    }
                }
                // GetResponse throws a WebException for 4xx and 5xx statuses, so those reach the
                // catch below and empty the set rather than being checked here.
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    if (response == null)
                    {
                        throw new Exception("Can not obtain response from server!");
                    }
                    // A status outside the accepted set, such as 202 when only 200 is listed,
                    // throws below and also ends up as an empty set.
                    if (answser.Contains(response.StatusCode))
                    {
                        // The set now holds exactly one code, which is what callers check through
                        // Count == 1. A set reused for a later call accepts only that code.
                        answser.Clear();
                        answser.Add(response.StatusCode);
                        using (Stream dataStream = response.GetResponseStream())
                        {
                            using (StreamReader reader = new StreamReader(dataStream))
                            {
                                return reader.ReadToEnd();
                            }
                        }
                    }
                    throw new Exception("Invalid response from server!");
                }
            }
            catch (Exception)
            {
                // Clearing the set marks the call as failed for callers that inspect it, and null
                // is returned.
                answser.Clear();
            }

            return null;
        }

        private string GetUrl(string endpoint, params string[] args)
        {
            return ComposeUrl(_url, endpoint, args);
        }

        private static string ComposeUrl(string url, string endpoint, params string[] args)
        {
            // Query arguments are joined with "&" after a single "?". For example, base B,
            // endpoint "/produto" and args {"page=2"} give "B/api/produto?page=2"; with no args
            // nothing follows the endpoint.
            return $"{url}{_apiUrl}{endpoint}{((args?.Length > 0) ? $"?{string.Join("&", args)}" : "")}";
        }

        private static void ServicePointManagerSettings()
        {
            // The OR adds TLS 1.2 to the protocols already enabled without removing them. This is
            // a process-wide setting, so it affects every other ServicePointManager connection in
            // the process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        /// <summary>
        /// This is static and needs no earlier authentication. It issues one GET on the product
        /// list with the given credentials and returns true only for a 200.
        /// </summary>
        public static bool TestConnection(string url, string authorization)
        {
            try
            {
                ServicePointManagerSettings();
                // No query arguments are passed, so the probe requests the bare product endpoint.
                HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(ComposeUrl(url, _itemUrl));
                webRequest.Headers.Add("Authorization", authorization);
                webRequest.Timeout = 30000;
                webRequest.ContentType = "application/json;charset=UTF-8";
                webRequest.Accept = "application/json";
                webRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
                webRequest.Method = PediZapAPI.HttpMethod.GET.ToString();
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    // Any non-success status throws from GetResponse, and the empty catch maps
                    // that to false.
                    if (HttpStatusCode.OK.Equals(response.StatusCode) && response != null)
                    {
                        return true;
                    }
                }
            }
            catch { }
            return false;
        }
    }
}
