using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// An order read from an online shop, in the shop-independent form the sales documents are made
    /// from. OrderId is the shop's id of the order, prefixed with "Online_Shop_Order_".
    /// </summary>
    public class OnlineShopOrder
    {
        public OnlineShopOrder()
        {
            Lines = new List<OnlineShopOrderLine>();
        }

        public string OrderId { get; set; }

        public DateTime OrderDate { get; set; }

        public string Status { get; set; }

        public string CustomerName { get; set; }

        public string CustomerVat { get; set; }

        public string CustomerEmail { get; set; }

        public string CustomerPhone { get; set; }

        public string CustomerAddress { get; set; }

        public string CustomerPostalCode { get; set; }

        public string CustomerCity { get; set; }

        public string CustomerCountry { get; set; }

        public string Notes { get; set; }

        public decimal ShippingTotal { get; set; }

        public decimal Total { get; set; }

        public List<OnlineShopOrderLine> Lines { get; set; }
    }

    /// <summary>
    /// A line of an online shop order: the item by its reference (the item's key), how many and at what
    /// unit price with tax.
    /// </summary>
    public class OnlineShopOrderLine
    {
        public string ItemKeyId { get; set; }

        public string Description { get; set; }

        public decimal Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal Total { get; set; }
    }
}
