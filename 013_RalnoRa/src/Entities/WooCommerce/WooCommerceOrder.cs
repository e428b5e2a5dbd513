using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RalnoRa.Entities.WooCommerce
{
    /// <summary>
    /// An order of the shop (orders), as much of it as a sales document needs. An order marked with
    /// the meta data "sent_to_ERP" was imported already.
    /// </summary>
    public class WooCommerceOrder : WordPressObject
    {
        public string status { get; set; }

        public DateTime? date_created { get; set; }

        public string total { get; set; }

        public string shipping_total { get; set; }

        public string customer_note { get; set; }

        public WooCommerceOrderAddress billing { get; set; }

        public List<WooCommerceOrderLine> line_items { get; set; }

        public List<KeyValuePair<string, string>> meta_data { get; set; }

        public bool already_imported
        {
            get { return meta_data != null && meta_data.Any(x => x.Key == "sent_to_ERP" && x.Value == "true"); }
        }

        /// <summary>
        /// The order in the shop-independent form; each line's item is found by its SKU (the item's key).
        /// </summary>
        public OnlineShopOrder ToBasic(WooCommerceSettings config)
        {
            OnlineShopOrder order = new OnlineShopOrder
            {
                OrderId = "Online_Shop_Order_" + id,
                OrderDate = date_created ?? DateTime.Now,
                Status = status,
                Notes = customer_note,
                Total = ToDecimal(total),
                ShippingTotal = ToDecimal(shipping_total)
            };

            if (billing != null)
            {
                order.CustomerName = string.IsNullOrWhiteSpace(billing.company) ? (billing.first_name + " " + billing.last_name).Trim() : billing.company;
                order.CustomerEmail = billing.email;
                order.CustomerPhone = billing.phone;
                order.CustomerAddress = (billing.address_1 + " " + billing.address_2).Trim();
                order.CustomerPostalCode = billing.postcode;
                order.CustomerCity = billing.city;
                order.CustomerCountry = billing.country;
            }

            foreach (WooCommerceOrderLine line in line_items ?? new List<WooCommerceOrderLine>())
            {
                order.Lines.Add(new OnlineShopOrderLine
                {
                    ItemKeyId = line.sku,
                    Description = line.name,
                    Quantity = line.quantity,
                    UnitPrice = line.quantity == 0 ? 0 : (ToDecimal(line.total) + ToDecimal(line.total_tax)) / line.quantity,
                    Total = ToDecimal(line.total) + ToDecimal(line.total_tax)
                });
            }

            return order;
        }

        private static decimal ToDecimal(string value)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : 0;
        }
    }

    public class WooCommerceOrderAddress
    {
        public string first_name { get; set; }

        public string last_name { get; set; }

        public string company { get; set; }

        public string address_1 { get; set; }

        public string address_2 { get; set; }

        public string city { get; set; }

        public string postcode { get; set; }

        public string country { get; set; }

        public string email { get; set; }

        public string phone { get; set; }
    }

    public class WooCommerceOrderLine
    {
        public string name { get; set; }

        public int product_id { get; set; }

        public string sku { get; set; }

        public decimal quantity { get; set; }

        public string total { get; set; }

        public string total_tax { get; set; }
    }
}
