/*
 * Maps a local ItemBE onto the JSON shape of the WooCommerce products resource, with property
 * names matching the API's snake_case fields. From builds a new product from an item, the
 * integration settings and the store's known categories and attributes, filling price, visibility,
 * tax class, stock and dimensions. Update takes a product that From freshly built for the same
 * item and copies selected fields onto this instance, which holds the store's current copy. It
 * returns whether anything changed. From reads stock through a new ItemStockProvider, while Update
 * uses the one passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RestSharp;
using RalnoRa.Business.WooCommerce;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Entities.WooCommerce
{
    public class WooCommerceProduct
    {
        /// <summary>
        /// Relative path of the product collection; batch calls use
        /// WooCommerceProductBatch.Endpoint instead.
        /// </summary>
        public const string Endpoint = "products";

        public int id { get; set; }
        public string name { get; set; }
        public string slug { get; set; }
        public string permalink { get; set; }
        public DateTime? date_created { get; set; }
        public DateTime? date_created_gmt { get; set; }
        public DateTime? date_modified { get; set; }
        public DateTime? date_modified_gmt { get; set; }
        public string type { get; set; }
        public string status { get; set; }
        public bool? featured { get; set; }
        public string description { get; set; }
        public bool? enable_html_description { get; set; }
        public string short_description { get; set; }
        public string enable_html_short_description { get; set; }
        public string sku { get; set; }
        public string regular_price { get; set; }
        public string price { get; set; }
        public string sale_price { get; set; }
        public DateTime? date_on_sale_from { get; set; }
        public DateTime? date_on_sale_from_gmt { get; set; }
        public DateTime? date_on_sale_to { get; set; }
        public DateTime? date_on_sale_to_gmt { get; set; }
        public string price_html { get; set; }
        public bool? purchasable { get; set; }
        public long? total_sales { get; set; }
        public bool? _virtual { get; set; }
        public bool? downloadable { get; set; }
        public int? download_limit { get; set; }
        public int? download_expiry { get; set; }
        public string external_url { get; set; }
        public string button_text { get; set; }
        public string tax_status { get; set; }
        public string tax_class { get; set; }
        public bool? manage_stock { get; set; }
        public int? stock_quantity { get; set; }
        public string stock_status { get; set; }
        public string backorders { get; set; }
        public bool? backorders_allowed { get; set; }
        public bool? backordered { get; set; }
        public bool? sold_individually { get; set; }
        public List<int> related_ids { get; set; }
        public List<int> upsell_ids { get; set; }
        public int? parent_id { get; set; }
        public string purchase_note { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public List<WooCommerceCategoryLine> categories { get; set; }
        public List<WooCommerceImage> images { get; set; }
        /// <summary>
        /// Never serialized; it only carries the item's images alongside the product inside the
        /// process.
        /// </summary>
        [JsonIgnore]
        public List<KeyValuePair<string, DigitalArchive>> imageArchive { get; set; }

        /// <summary>
        /// A public field; Json.NET serializes it just like the properties.
        /// </summary>
        public List<WooCommerceProductAttribute> attributes;

        public List<int> variations { get; set; }
        public List<int> grouped_products { get; set; }
        public int? menu_order { get; set; }
        public WooCommerceProductDimension dimensions { get; set; }
        public string weight { get; set; }

        /// <summary>
        /// This also runs when Json.NET deserializes a product, so a response without "status"
        /// leaves "publish".
        /// </summary>
        public WooCommerceProduct ()
        {
            status = "publish";
        }

        public static WooCommerceProduct From(ItemBE item, int priceLine, WooCommerceSettings config = null, OnlineShopIntegrationSettings generalConfig = null, List<WooCommerceCategory> categories = null, List<WooCommerceAttribute> attributes = null, List<KeyValuePair<string, DigitalArchive>> imageList = null)
        {
            var product = new WooCommerceProduct();
            product.name = item.Description;
            product.sku = item.Barcode;
            product.stock_status = "instock";

            // && binds tighter than ||. An empty barcode therefore falls back to KeyId even when
            // config is null, and SyncIdentifier forces KeyId whatever the barcode is.
            if(config != null && config.SyncIdentifier || string.IsNullOrEmpty(product.sku))
            {
                product.sku = item.KeyId;
            }

            var productPrice = "";
            if(config != null && config.SyncPricesWithoutTax)
            {
                // Formats with two decimals in the current culture and then swaps a comma for a
                // dot. For example, 12.5 gives "12,50" under a comma culture, which becomes
                // "12.50". Price and regular_price always match here, and sale_price is left
                // unset.
                productPrice = product.price = product.regular_price = item.NetPrice(priceLine).ToString("0.00").Replace(",",".");
            }
            else
            {
                productPrice = product.price = product.regular_price = item.RetailPrice(priceLine).ToString("0.00").Replace(",", ".");
            }
            if(config != null && config.SyncObservations)
            {
                product.description = item.ExtraDescription;
            }

            // Private visibility hides every product; otherwise only discontinued items are
            // hidden. The comparison with "Privado" is exact and case-sensitive.
            if(config != null && config.ProductVisibility == "Privado")
            {
                product.status = "private";
            } else
            {
                if(item.Discontinued)
                {
                    product.status = "private";
                } else
                {
                    product.status = "publish";
                }
            }

            if(categories != null)
            {
                if(item.ItemGroup != null)
                {
                    // Matches the item group by localId; the first match wins, and no match leaves
                    // categories null.
                    var category = categories.Find(x => x.localId == item.ItemGroup.Id);
                    if (category != null)
                    {
                        product.categories = new List<WooCommerceCategoryLine>();
                        var categoryLine = new WooCommerceCategoryLine();
                        categoryLine.id = category.id;
                        categoryLine.name = category.name;
                        categoryLine.slug = category.slug;
                        product.categories.Add(categoryLine);
                    }
                }
            }

            product.imageArchive = imageList;

            // Any attribute makes the product "variable", with one WooCommerceProductAttribute per
            // item attribute.
            if(item.AttributeInfo != null && item.AttributeInfo.Attributes.Count >= 1)
            {
                product.type = "variable";
                product.attributes = new List<WooCommerceProductAttribute>();
                foreach(var att in item.AttributeInfo.Attributes)
                {
                    var productAttribute = new WooCommerceProductAttribute();

                    if(attributes != null)
                    {
                        // Links to an existing store attribute by case-insensitive name so its id
                        // is reused; without a match, the id stays 0.
                        var existingAttribute = attributes.FirstOrDefault(x => x.name.ToLower() == att.Name.ToLower());
                        if(existingAttribute != null)
                        {
                            productAttribute.id = existingAttribute.id;
                        }
                    }

                    productAttribute.name = att.Name;
                    productAttribute.nameIgnored = att.Name;
                    
                    // Every value of the attribute becomes an option, in the item's order.
                    productAttribute.options = att.Values.Select(x => x.Value).ToArray();
                    product.attributes.Add(productAttribute);
                }
            }

            // The item's tax description is lowercased and cleaned by GetClearString. "normal"
            // then maps to the empty string, which WooCommerce uses for the standard tax class.
            product.tax_class = StringUtils.GetClearString(item.TaxCodeDescriptionHolder.ToLower());
            if(product.tax_class == "normal")
            {
                product.tax_class = "";
            }

            // This covers items that the stock block below skips, such as those with attributes:
            // they are marked as managed but get no quantity.
            if(item.StockControl && generalConfig != null && generalConfig.DefaultWarehouse != 0)
            {
                product.manage_stock = true;
            }


            if(item.StockControl && generalConfig != null)
            {
                if(item.AttributeInfo == null || !item.AttributeInfo.HasAttributes)
                {
                    var itemStockProvider = new ItemStockProvider();
                    // Stock is read even when the warehouse is 0, in which case its value goes
                    // unused.
                    var stock = itemStockProvider.Get(item.KeyId, generalConfig.DefaultWarehouse);

                    // Warehouse 0 means no stock tracking, so the product is always in stock.
                    if(generalConfig.DefaultWarehouse == 0)
                    {
                        product.stock_status = "instock";
                        product.manage_stock = false;
                    } else
                    {
                        product.manage_stock = true;
                        // The cast truncates toward zero, so 0.7 available becomes 0 and the
                        // product is "outofstock". Only exactly 0 counts as out of stock, so a
                        // negative quantity still shows "instock".
                        product.stock_quantity = (int)stock.AvailableQuantity;
                        if (product.stock_quantity != 0)
                        {
                            product.stock_status = "instock";
                        }
                        else
                        {
                            product.stock_status = "outofstock";
                        }
                    }
                }
            }

            // Measure1 is sent as height, Measure2 as length and Measure3 as width, each formatted
            // like the price.
            product.dimensions = new WooCommerceProductDimension()
            {
                height = item.Measure1.ToString("0.00").Replace(",", "."),
                length = item.Measure2.ToString("0.00").Replace(",", "."),
                width = item.Measure3.ToString("0.00").Replace(",", ".")
            };

            product.weight = item.FixedWeight.ToString("0.00").Replace(",", ".");

            return product;
        }
       
       
        /// <summary>
        /// Config must not be null. generalSettings and stockProvider are used when the item
        /// controls stock and has no attributes. this is the store's copy, and product is the one
        /// From built for the same item; its price, status, tax class and attributes are copied
        /// across.
        /// </summary>
        public bool Update(WooCommerceProduct product, WooCommerceSettings config, OnlineShopIntegrationSettings generalSettings, ItemBE item, WooCommerceClient client, ItemStockProvider stockProvider)
        {

            var changed = false;
            // Compared ignoring case, so a rename that changes only case is not sent.
            if (!string.Equals(this.name,item.Description,StringComparison.InvariantCultureIgnoreCase))
            {
                changed = true;
                this.name = item.Description;
            }

            // Assigned and counted as a change without comparing it to the current description.
            if (config.SyncObservations && item.ExtraDescription != null)
            {
                changed = true;
                this.description = item.ExtraDescription;
            }

            // Prices of a store product typed "variable" are left alone.
            if (config.UpdatePricesIfExists && this.type != "variable")
            {
                if (this.price != product.price)
                {
                    this.price = product.price;
                    changed = true;
                }

                
                if(this.regular_price != product.regular_price)
                {
                    this.regular_price = product.regular_price;
                    changed = true;
                }

            }

            if(this.status != product.status)
            {
                this.status = product.status;
                changed = true;
            }

            if (item.StockControl)
            {
                if (item.AttributeInfo == null || !item.AttributeInfo.HasAttributes)
                {
                    var stock = stockProvider.Get(item.KeyId, generalSettings.DefaultWarehouse);
                    // With warehouse 0, a change is reported only when the store copy was not
                    // already unmanaged and in stock.
                    if (generalSettings.DefaultWarehouse == 0)
                    {
                        if (this.stock_status != "instock" || this.manage_stock == true)
                        {
                            changed = true;
                        }
                        this.stock_status = "instock";
                        this.manage_stock = false;
                    }
                    else if (this.stock_quantity != (int)stock.AvailableQuantity)
                    {
                        // The quantity is rewritten only when it differs, using the same
                        // truncating cast and zero rule as From. An equal quantity leaves status
                        // and manage_stock as they are.
                        changed = true;
                        this.manage_stock = true;
                        this.stock_quantity = (int)stock.AvailableQuantity;
                        if (this.stock_quantity != 0)
                        {
                            this.stock_status = "instock";
                        }
                        else
                        {
                            this.stock_status = "outofstock";
                        }
                    }
                }
            }

            // Compares with the tax class From derived, including the empty string for "normal".
            if(tax_class != product.tax_class)
            {
                this.tax_class = product.tax_class;
                changed = true;
            }

            if(item.AttributeInfo != null)
            {
                // Attributes are replaced and counted as a change whenever the item has any,
                // without comparing them.
                if(item.AttributeInfo.Attributes.Count > 0)
                {
                    this.attributes = product.attributes;
                    changed = true;
                }
            }

            // False means none of the checked fields differed.
            return changed;
        }
    }
}
