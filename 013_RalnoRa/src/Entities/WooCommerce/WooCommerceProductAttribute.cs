/*
 * One product attribute in WooCommerce JSON. nameIgnored is excluded from JSON and returns name
 * until set; visible and variation default to true, and options lists the values.
 */
using Newtonsoft.Json;

namespace RalnoRa.Entities.WooCommerce
{
    public class WooCommerceProductAttribute
    {
        private string _nameIgnored;

        public int id { get; set; }
        public string name { get; set; }

        [JsonIgnore]
        public string nameIgnored { get { if (_nameIgnored == null) return name; return _nameIgnored; } set { _nameIgnored = value; } }
        public int position { get; set; }
        public bool visible = true;
        public bool variation = true;
        public string[] options;
        public string option;
    }
}
