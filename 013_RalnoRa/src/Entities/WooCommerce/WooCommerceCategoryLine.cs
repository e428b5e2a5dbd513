using System;

namespace RalnoRa.Entities.WooCommerce
{
    /// <summary>
    /// A category a WooCommerce product belongs to.
    /// </summary>
    public class WooCommerceCategoryLine
    {
        public int id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
    }
}
