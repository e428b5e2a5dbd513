using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bukimedia.PrestaSharp.Entities;
using RalnoRa.Entities;

namespace RalnoRa.Business.Prestashop
{
    /// <summary>
    /// Items as PrestaShop products (reference = item key, name = description, description = extra
    /// description, price = the price line's, category = the family's) and PrestaShop orders as
    /// online shop orders.
    /// </summary>
    internal static class PrestashopExtensions
    {
        /// <summary>
        /// Whether the product already shows what the settings update of the item: name, description,
        /// price and category.
        /// </summary>
        public static bool IsEqualTo(this ItemBE item, product product, PrestashopSettings settings, Dictionary<int, long> categories, int priceLine, int warehouse)
        {
            if (settings.UpdateDescription && product.name.Any(n => n.Value != item.Description))
                return false;
            if (settings.UseObsAsDescription && product.description.Any(n => n.Value != (item.ExtraDescription ?? string.Empty)))
                return false;
            if (settings.UpdatePrice && priceLine >= 0 && product.price != item.RetailPrice(priceLine))
                return false;
            return categories == null || !categories.ContainsKey(item.GroupId) || product.id_category_default == categories[item.GroupId];
        }

        /// <summary>Writes into the product what the settings update of the item.</summary>
        public static product ToProduct(this ItemBE item, product product, PrestashopSettings settings, HashSet<long> languageIds, Dictionary<int, long> categories, int priceLine, int warehouse)
        {
            if (settings.UpdateDescription)
            {
                product.name = PrestashopManager.Texts(languageIds, item.Description);
                product.link_rewrite = PrestashopManager.Texts(languageIds, PrestashopManager.LinkRewrite(item.Description));
            }
            if (settings.UseObsAsDescription)
                product.description = PrestashopManager.Texts(languageIds, item.ExtraDescription);
            if (settings.UpdatePrice && priceLine >= 0)
                product.price = item.RetailPrice(priceLine);
            SetCategory(product, item, categories);
            return product;
        }

        /// <summary>New products for the items.</summary>
        public static List<product> ToProducts(this List<ItemBE> items, HashSet<long> languageIds, Dictionary<int, long> categories, bool useObsAsDescription, int priceLine, int warehouse)
        {
            return items.Select(item =>
            {
                var product = new product
                {
                    reference = item.KeyId,
                    name = PrestashopManager.Texts(languageIds, item.Description),
                    link_rewrite = PrestashopManager.Texts(languageIds, PrestashopManager.LinkRewrite(item.Description)),
                    description = useObsAsDescription ? PrestashopManager.Texts(languageIds, item.ExtraDescription) : new List<language>(),
                    price = priceLine >= 0 ? item.RetailPrice(priceLine) : item.RetailPrice1
                };
                SetCategory(product, item, categories);
                return product;
            }).ToList();
        }

        /// <summary>
        /// The products the shop created for the items, brought up to date with them as an
        /// update would (the shop's copies carry its ids).
        /// </summary>
        public static List<product> ToProducts(this List<ItemBE> items, List<product> created, PrestashopSettings settings, HashSet<long> languageIds, Dictionary<int, long> categories, int priceLine, int warehouse)
        {
            return created.Select(product =>
            {
                var item = items.FirstOrDefault(i => i.KeyId == product.reference);
                return item == null ? product : item.ToProduct(product, settings, languageIds, categories, priceLine, warehouse);
            }).ToList();
        }

        /// <summary>The orders with their customer, delivery address and lines.</summary>
        public static List<OnlineShopOrder> ToOnlineShopOrders(this List<order> orders, PrestashopManager manager)
        {
            var result = new List<OnlineShopOrder>();
            foreach (var order in orders)
            {
                var customer = manager.GetCustomer(order.id_customer);
                var address = manager.GetAddress(order.id_address_delivery != 0 ? order.id_address_delivery : order.id_address_invoice);
                var country = address == null ? null : manager.GetCountry(address.id_country);

                DateTime date;
                DateTime.TryParse(order.date_add, CultureInfo.InvariantCulture, DateTimeStyles.None, out date);
                result.Add(new OnlineShopOrder
                {
                    OrderId = order.id?.ToString(),
                    OrderDate = date,
                    Status = order.current_state.ToString(),
                    CustomerName = customer == null ? null : (customer.firstname + " " + customer.lastname).Trim(),
                    CustomerEmail = customer?.email,
                    CustomerVat = address?.vat_number,
                    CustomerPhone = string.IsNullOrEmpty(address?.phone_mobile) ? address?.phone : address.phone_mobile,
                    CustomerAddress = address == null ? null : (address.address1 + " " + address.address2).Trim(),
                    CustomerPostalCode = address?.postcode,
                    CustomerCity = address?.city,
                    CustomerCountry = country?.iso_code,
                    Notes = address?.other,
                    ShippingTotal = order.total_shipping,
                    Total = order.total_paid,
                    Lines = order.associations.order_rows.Select(row => new OnlineShopOrderLine
                    {
                        ItemKeyId = row.product_reference,
                        Description = row.product_name,
                        Quantity = row.product_quantity,
                        UnitPrice = row.unit_price_tax_incl,
                        Total = row.product_quantity * row.unit_price_tax_incl
                    }).ToList()
                });
            }
            return result;
        }

        private static void SetCategory(product product, ItemBE item, Dictionary<int, long> categories)
        {
            if (categories == null || !categories.ContainsKey(item.GroupId))
                return;
            product.id_category_default = categories[item.GroupId];
            if (product.associations.categories.All(c => c.id != categories[item.GroupId]))
                product.associations.categories.Add(new category_ref { id = categories[item.GroupId] });
        }
    }
}
