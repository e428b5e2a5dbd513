/*
 * Minimal shapes for WordPress REST responses: an object id, an error with code, message and data
 * holding the HTTP status and resource id, and a guid in rendered and raw form.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.WooCommerce
{
    public class WordPressObject
    {
        public int id { get; set; }

        public WordPressError error { get; set; }

        public WordPressGuid guid { get; set; }
    }

    public class WordPressError 
    {
        public string code { get; set; }
        public string message { get; set; }
        public WooCommerceErrorData data { get; set; }

        public class WooCommerceErrorData
        {
            public int status { get; set; }
            public int resource_id { get; set; }
        }


    }

    public class WordPressGuid
    {
        public string rendered { get; set; }
        public string raw { get; set; }
    }
}
