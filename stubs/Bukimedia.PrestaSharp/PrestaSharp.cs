// Stand-in for Bukimedia.PrestaSharp (the PrestaShop webservice client; not served): the resources the core's
// PrestashopManager reads and writes, as the webservice's XML (<prestashop><product>...</product></prestashop>),
// and one client that sends them over HTTP to the shop's address with the webservice key (basic authentication).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Bukimedia.PrestaSharp
{
    /// <summary>An answer of the webservice other than success.</summary>
    public class PrestaSharpException : Exception
    {
        public PrestaSharpException(string message, HttpStatusCode status)
            : base(message)
        {
            Status = status;
        }

        public HttpStatusCode Status { get; }
    }
}

namespace Bukimedia.PrestaSharp.Entities
{
    /// <summary>A text in one language of the shop.</summary>
    public class language
    {
        [XmlAttribute("id")] public long id { get; set; }
        [XmlText] public string Value { get; set; }
    }

    /// <summary>A shop language (resource "languages").</summary>
    [XmlRoot("language")]
    public class shoplanguage
    {
        public long? id { get; set; }
        public string iso_code { get; set; }
        public int active { get; set; }
    }

    public class image
    {
        public long id { get; set; }
    }

    public class category_ref
    {
        public long id { get; set; }
    }

    public class combination_ref
    {
        public long id { get; set; }
    }

    public class product_option_value_ref
    {
        public long id { get; set; }
    }

    public class stock_available_ref
    {
        public long id { get; set; }
        public long id_product_attribute { get; set; }
    }

    public class order_row
    {
        public long product_id { get; set; }
        public string product_reference { get; set; }
        public string product_name { get; set; }
        public decimal product_quantity { get; set; }
        public decimal unit_price_tax_incl { get; set; }
    }

    public class AssociationsProduct
    {
        [XmlArrayItem("category")] public List<category_ref> categories { get; set; } = new List<category_ref>();
        [XmlArrayItem("image")] public List<image> images { get; set; } = new List<image>();
        [XmlArrayItem("combination")] public List<combination_ref> combinations { get; set; } = new List<combination_ref>();
        [XmlArrayItem("stock_available")] public List<stock_available_ref> stock_availables { get; set; } = new List<stock_available_ref>();
    }

    [XmlRoot("product")]
    public class product
    {
        public long? id { get; set; }
        public long? id_category_default { get; set; }
        public long? id_default_image { get; set; }
        public string reference { get; set; }
        public decimal price { get; set; }
        public int active { get; set; } = 1;
        public string state { get; set; } = "1";
        [XmlArrayItem("language")] public List<language> name { get; set; } = new List<language>();
        [XmlArrayItem("language")] public List<language> description { get; set; } = new List<language>();
        [XmlArrayItem("language")] public List<language> link_rewrite { get; set; } = new List<language>();
        public AssociationsProduct associations { get; set; } = new AssociationsProduct();
    }

    [XmlRoot("category")]
    public class category
    {
        public long? id { get; set; }
        public long id_parent { get; set; }
        public int active { get; set; } = 1;
        [XmlArrayItem("language")] public List<language> name { get; set; } = new List<language>();
        [XmlArrayItem("language")] public List<language> link_rewrite { get; set; } = new List<language>();
    }

    [XmlRoot("product_option")]
    public class product_option
    {
        public long? id { get; set; }
        public string group_type { get; set; } = "select";
        [XmlArrayItem("language")] public List<language> name { get; set; } = new List<language>();
        [XmlArrayItem("language")] public List<language> public_name { get; set; } = new List<language>();
    }

    [XmlRoot("product_option_value")]
    public class product_option_value
    {
        public long? id { get; set; }
        public long id_attribute_group { get; set; }
        [XmlArrayItem("language")] public List<language> name { get; set; } = new List<language>();
    }

    public class AssociationsCombination
    {
        [XmlArrayItem("product_option_value")] public List<product_option_value_ref> product_option_values { get; set; } = new List<product_option_value_ref>();
    }

    [XmlRoot("combination")]
    public class combination
    {
        public long? id { get; set; }
        public long id_product { get; set; }
        public string reference { get; set; }
        public decimal minimal_quantity { get; set; } = 1;
        public AssociationsCombination associations { get; set; } = new AssociationsCombination();
    }

    [XmlRoot("stock_available")]
    public class stock_available
    {
        public long? id { get; set; }
        public long id_product { get; set; }
        public long id_product_attribute { get; set; }
        public decimal quantity { get; set; }
        public int depends_on_stock { get; set; }
        public int out_of_stock { get; set; } = 2;
    }

    public class AssociationsOrder
    {
        [XmlArrayItem("order_row")] public List<order_row> order_rows { get; set; } = new List<order_row>();
    }

    [XmlRoot("order")]
    public class order
    {
        public long? id { get; set; }
        public long id_customer { get; set; }
        public long id_address_delivery { get; set; }
        public long id_address_invoice { get; set; }
        public long current_state { get; set; }
        public string date_add { get; set; }
        public string reference { get; set; }
        public decimal total_paid { get; set; }
        public decimal total_shipping { get; set; }
        public AssociationsOrder associations { get; set; } = new AssociationsOrder();
    }

    [XmlRoot("customer")]
    public class customer
    {
        public long? id { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string email { get; set; }
    }

    [XmlRoot("address")]
    public class address
    {
        public long? id { get; set; }
        public long id_country { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string company { get; set; }
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string postcode { get; set; }
        public string city { get; set; }
        public string phone { get; set; }
        public string phone_mobile { get; set; }
        public string vat_number { get; set; }
        public string other { get; set; }
    }

    [XmlRoot("country")]
    public class country
    {
        public long? id { get; set; }
        public string iso_code { get; set; }
    }
}

namespace Bukimedia.PrestaSharp.Factories
{
    using Bukimedia.PrestaSharp.Entities;

    /// <summary>
    /// Reads and writes the shop's resources through its webservice ({BaseUrl}/{resource}).
    /// </summary>
    public class RestFactory
    {
        private readonly string _baseUrl;
        private readonly string _account;
        private readonly string _password;

        /// <param name="baseUrl">The webservice address, e.g. http://shop/api.</param>
        /// <param name="account">The webservice key.</param>
        public RestFactory(string baseUrl, string account, string password)
        {
            _baseUrl = baseUrl.TrimEnd('/');
            _account = account;
            _password = password ?? string.Empty;
        }

        /// <summary>The resources that answer the filter (field name to value, e.g. "[1]" or "[a,b]").</summary>
        public List<T> GetByFilter<T>(string resource, Dictionary<string, string> filter)
        {
            var query = new StringBuilder("?display=full");
            if (filter != null)
            {
                foreach (var pair in filter)
                    query.Append("&filter[").Append(pair.Key).Append("]=").Append(Uri.EscapeDataString(pair.Value));
            }

            var document = XDocument.Parse(Send("GET", resource + query, null));
            var list = new List<T>();
            var root = document.Root?.Element(resource);
            if (root == null)
                return list;
            foreach (var element in root.Elements())
                list.Add(Deserialize<T>(element));
            return list;
        }

        public T Get<T>(string resource, long id)
        {
            var document = XDocument.Parse(Send("GET", resource + "/" + id, null));
            return Deserialize<T>(document.Root.Elements().First());
        }

        /// <summary>Creates the resource; the shop's copy of it, with its id.</summary>
        public T Add<T>(string resource, T entity)
        {
            var document = XDocument.Parse(Send("POST", resource, Serialize(entity)));
            return Deserialize<T>(document.Root.Elements().First());
        }

        public T Update<T>(string resource, long id, T entity)
        {
            var document = XDocument.Parse(Send("PUT", resource + "/" + id, Serialize(entity)));
            return Deserialize<T>(document.Root.Elements().First());
        }

        /// <summary>Adds an image to a product; the new image's id.</summary>
        public long AddProductImage(long productId, byte[] content)
        {
            return ImageId(SendImage("images/products/" + productId, content));
        }

        /// <summary>Replaces an image of a product; the image's id.</summary>
        public long UpdateProductImage(long productId, long imageId, byte[] content)
        {
            return ImageId(SendImage("images/products/" + productId + "/" + imageId + "?ps_method=PUT", content));
        }

        /// <summary>Whether the webservice answers with this key.</summary>
        public void CheckConnection()
        {
            Send("GET", string.Empty, null);
        }

        private static long ImageId(string answer)
        {
            var id = XDocument.Parse(answer).Root?.Element("image")?.Element("id");
            return id == null ? -1 : long.Parse(id.Value);
        }

        private string SendImage(string path, byte[] content)
        {
            string boundary = "----prestasharp" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            byte[] head = Encoding.UTF8.GetBytes("--" + boundary + "\r\nContent-Disposition: form-data; name=\"image\"; filename=\"image.jpg\"\r\nContent-Type: image/jpeg\r\n\r\n");
            byte[] tail = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");
            body.Write(head, 0, head.Length);
            body.Write(content, 0, content.Length);
            body.Write(tail, 0, tail.Length);
            return Send("POST", path, body.ToArray(), "multipart/form-data; boundary=" + boundary);
        }

        private string Send(string method, string path, string xml)
        {
            return Send(method, path, xml == null ? null : Encoding.UTF8.GetBytes(xml), "text/xml");
        }

        private string Send(string method, string path, byte[] body, string contentType)
        {
            var request = (HttpWebRequest)WebRequest.Create(_baseUrl + (path.Length == 0 || path.StartsWith("?") ? path : "/" + path));
            request.Method = method;
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_account + ":" + _password));
            if (body != null)
            {
                request.ContentType = contentType;
                using (var stream = request.GetRequestStream())
                    stream.Write(body, 0, body.Length);
            }

            try
            {
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    return reader.ReadToEnd();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse error)
            {
                using (var reader = new StreamReader(error.GetResponseStream(), Encoding.UTF8))
                    throw new PrestaSharpException(reader.ReadToEnd(), error.StatusCode);
            }
        }

        private static string Serialize<T>(T entity)
        {
            var element = new XDocument();
            using (var writer = element.CreateWriter())
                new XmlSerializer(typeof(T)).Serialize(writer, entity, new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty }));
            return new XDocument(new XElement("prestashop", element.Root)).ToString();
        }

        private static T Deserialize<T>(XElement element)
        {
            var root = typeof(T).GetCustomAttributes(typeof(XmlRootAttribute), false);
            var name = root.Length > 0 ? ((XmlRootAttribute)root[0]).ElementName : typeof(T).Name;
            var copy = new XElement(element) { Name = name };
            using (var reader = copy.CreateReader())
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
        }
    }
}
