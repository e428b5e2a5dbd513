using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Bukimedia.PrestaSharp.Entities;
using Bukimedia.PrestaSharp.Factories;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business.Prestashop
{
    /// <summary>
    /// Works on a PrestaShop shop through its webservice: orders and their customers, languages,
    /// categories for the item families, attribute groups and values for the item attributes, and
    /// the products (one per item, by reference = item key) with their combinations, stock and
    /// images. Every method answers false (or null) when the shop refuses a call.
    /// </summary>
    internal class PrestashopManager
    {
        /// <summary>Id of the shop's root ("Home") category, parent of the family categories.</summary>
        private const long HomeCategoryId = 2;

        private readonly RestFactory _factory;

        public PrestashopManager(string baseUrl, string apiKey, string password)
        {
            _factory = new RestFactory(baseUrl, apiKey, password);
        }

        public static bool CheckConnection(string baseUrl, string apiKey, string password, out string error)
        {
            error = null;
            try
            {
                new RestFactory(baseUrl, apiKey, password).CheckConnection();
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>The orders in the given state (all, when empty).</summary>
        public List<order> GetOrders(string stateFilter)
        {
            return Try(() => _factory.GetByFilter<order>("orders", string.IsNullOrEmpty(stateFilter) ? null : new Dictionary<string, string> { { "current_state", "[" + stateFilter + "]" } }));
        }

        /// <summary>The orders in the given state made between the two dates (both days included).</summary>
        public List<order> GetOrders(DateTime startDate, DateTime endDate, string stateFilter)
        {
            return GetOrders(stateFilter)?.Where(o =>
            {
                DateTime date;
                return DateTime.TryParse(o.date_add, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) && date.Date >= startDate.Date && date.Date <= endDate.Date;
            }).ToList();
        }

        public customer GetCustomer(long id) => Try(() => _factory.Get<customer>("customers", id));

        public address GetAddress(long id) => Try(() => _factory.Get<address>("addresses", id));

        public country GetCountry(long id) => Try(() => _factory.Get<country>("countries", id));

        public bool GetLanguagesIds(out HashSet<long> languageIds)
        {
            var languages = Try(() => _factory.GetByFilter<shoplanguage>("languages", new Dictionary<string, string> { { "active", "[1]" } }));
            languageIds = languages == null ? null : new HashSet<long>(languages.Where(l => l.id.HasValue).Select(l => l.id.Value));
            return languageIds != null && languageIds.Count > 0;
        }

        /// <summary>
        /// The category of each family of the items, found by name; with
        /// <paramref name="createMissing"/> a family without one gets a new category under Home.
        /// </summary>
        public bool CheckCategories(List<ItemBE> items, HashSet<long> languageIds, bool createMissing, out Dictionary<int, long> categories, out string error)
        {
            categories = new Dictionary<int, long>();
            error = null;
            try
            {
                var existing = _factory.GetByFilter<category>("categories", null);
                foreach (int groupId in items.Select(i => i.GroupId).Distinct())
                {
                    var group = GlobalVars.GlobalListItemGroups?.FirstOrDefault(g => g.Id == groupId);
                    if (group == null || string.IsNullOrWhiteSpace(group.Description))
                        continue;

                    var match = existing.FirstOrDefault(c => c.name.Any(n => string.Equals(n.Value, group.Description, StringComparison.OrdinalIgnoreCase)));
                    if (match == null && createMissing)
                    {
                        match = _factory.Add("categories", new category
                        {
                            id_parent = HomeCategoryId,
                            name = Texts(languageIds, group.Description),
                            link_rewrite = Texts(languageIds, LinkRewrite(group.Description))
                        });
                        existing.Add(match);
                    }
                    if (match?.id != null)
                        categories[groupId] = match.id.Value;
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The attribute groups and values of the shop for the item attributes (by name, the missing
        /// ones created): Item1 gives the item attribute and value of a shop value, Item2 the shop
        /// value of an item attribute's value.
        /// </summary>
        public bool CheckAttributes(HashSet<long> languageIds, out string error, out Tuple<Dictionary<long, Tuple<int, int>>, Dictionary<int, Dictionary<int, long>>> attributes)
        {
            error = null;
            var byShopValue = new Dictionary<long, Tuple<int, int>>();
            var byItemValue = new Dictionary<int, Dictionary<int, long>>();
            attributes = Tuple.Create(byShopValue, byItemValue);
            try
            {
                var options = _factory.GetByFilter<product_option>("product_options", null);
                var values = _factory.GetByFilter<product_option_value>("product_option_values", null);
                foreach (var attribute in GlobalVars.GlobalDicItemAttribute.Values)
                {
                    var option = options.FirstOrDefault(o => o.name.Any(n => string.Equals(n.Value, attribute.Name, StringComparison.OrdinalIgnoreCase)))
                                 ?? _factory.Add("product_options", new product_option { name = Texts(languageIds, attribute.Name), public_name = Texts(languageIds, attribute.Name) });
                    byItemValue[attribute.Id] = new Dictionary<int, long>();

                    foreach (var attributeValue in attribute.Values ?? Enumerable.Empty<ItemAttributeValue>())
                    {
                        var value = values.FirstOrDefault(v => v.id_attribute_group == option.id && v.name.Any(n => string.Equals(n.Value, attributeValue.Value, StringComparison.OrdinalIgnoreCase)))
                                    ?? _factory.Add("product_option_values", new product_option_value { id_attribute_group = option.id.Value, name = Texts(languageIds, attributeValue.Value) });
                        byItemValue[attribute.Id][attributeValue.Id] = value.id.Value;
                        byShopValue[value.id.Value] = Tuple.Create(attribute.Id, attributeValue.Id);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// The shop's products by reference; <paramref name="duplicatedReferences"/> gets the
        /// references that more than one product has (those cannot be synchronized).
        /// </summary>
        public Dictionary<string, product> GetAllProducts(out HashSet<string> duplicatedReferences)
        {
            duplicatedReferences = new HashSet<string>();
            var products = _factory.GetByFilter<product>("products", null);
            var result = new Dictionary<string, product>();
            foreach (var p in products.Where(p => !string.IsNullOrEmpty(p.reference)))
            {
                if (result.ContainsKey(p.reference))
                    duplicatedReferences.Add(p.reference);
                else
                    result[p.reference] = p;
            }
            return result;
        }

        public bool InsertProducts(List<product> products, out List<product> inserted)
        {
            inserted = new List<product>();
            try
            {
                foreach (var p in products)
                    inserted.Add(_factory.Add("products", p));
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        /// <summary>
        /// One combination per value of each attribute of the item a product stands for.
        /// </summary>
        public bool InsertItemsAttributes(List<product> products, Dictionary<int, Dictionary<int, long>> shopValues)
        {
            foreach (var p in products.Where(p => p.id.HasValue && GlobalVars.GlobalDictionaryItems.ContainsKey(p.reference)))
            {
                var item = GlobalVars.GlobalDictionaryItems[p.reference];
                if (!item.AttributeInfo.HasAttributes)
                    continue;

                foreach (var values in Combinations(item.AttributeInfo.Attributes))
                {
                    var combination = new combination { id_product = p.id.Value, reference = p.reference };
                    combination.associations.product_option_values.AddRange(values
                        .Where(v => shopValues.ContainsKey(v.ItemAttributeId) && shopValues[v.ItemAttributeId].ContainsKey(v.Id))
                        .Select(v => new product_option_value_ref { id = shopValues[v.ItemAttributeId][v.Id] }));
                    if (Try(() => _factory.Add("combinations", combination)) == null)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Sets the products' stock in the shop (per combination for items with attributes) to the
        /// available quantity in the warehouse (none when it is 0), and their price to the given price
        /// line's (kept when it is negative).
        /// </summary>
        public bool UpdateStock(List<product> products, int warehouse, int priceLine, Tuple<Dictionary<long, Tuple<int, int>>, Dictionary<int, Dictionary<int, long>>> attributes)
        {
            var stockProvider = new ItemStockProvider();
            foreach (var p in products.Where(p => p.id.HasValue && GlobalVars.GlobalDictionaryItems.ContainsKey(p.reference)))
            {
                var item = GlobalVars.GlobalDictionaryItems[p.reference];
                if (priceLine >= 0)
                    p.price = item.RetailPrice(priceLine);
                if (warehouse <= 0)
                    continue;

                var stocks = Try(() => _factory.GetByFilter<stock_available>("stock_availables", new Dictionary<string, string> { { "id_product", "[" + p.id.Value + "]" } }));
                if (stocks == null)
                    return false;

                foreach (var stock in stocks)
                {
                    List<ItemAttributeElement> elements = null;
                    if (stock.id_product_attribute != 0)
                    {
                        var combination = Try(() => _factory.Get<combination>("combinations", stock.id_product_attribute));
                        elements = combination?.associations.product_option_values
                            .Where(v => attributes != null && attributes.Item1.ContainsKey(v.id))
                            .Select(v => new ItemAttributeElement(attributes.Item1[v.id].Item1, attributes.Item1[v.id].Item2)).ToList();
                    }

                    var itemStock = elements == null ? stockProvider.Get(item.KeyId, warehouse) : stockProvider.Get(item.KeyId, warehouse, elements);
                    stock.quantity = Math.Truncate(itemStock?.AvailableQuantity ?? 0);
                    if (Try(() => _factory.Update("stock_availables", stock.id.Value, stock)) == null)
                        return false;
                }
            }
            return true;
        }

        public bool InsertImage(long productId, byte[] content, out long imageId)
        {
            imageId = -1;
            try
            {
                imageId = _factory.AddProductImage(productId, content);
                return imageId > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public bool UpdateImage(long productId, long imageId, byte[] content, out long newImageId)
        {
            newImageId = -1;
            try
            {
                newImageId = _factory.UpdateProductImage(productId, imageId, content);
                return newImageId > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
        }

        public bool UpdateProducts(List<product> products)
        {
            return products.Where(p => p.id.HasValue).All(p => Try(() => _factory.Update("products", p.id.Value, p)) != null);
        }

        /// <summary>A text in each of the languages.</summary>
        internal static List<language> Texts(IEnumerable<long> languageIds, string text)
        {
            return (languageIds ?? Enumerable.Empty<long>()).Select(id => new language { id = id, Value = text ?? string.Empty }).ToList();
        }

        /// <summary>The friendly-URL form of a name: lower-case letters and digits joined by hyphens.</summary>
        internal static string LinkRewrite(string name)
        {
            var words = new string((name ?? string.Empty).ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) ? c : ' ').ToArray())
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return words.Length == 0 ? "item" : string.Join("-", words);
        }

        private static IEnumerable<List<ItemAttributeValue>> Combinations(List<ItemAttribute> attributes)
        {
            IEnumerable<List<ItemAttributeValue>> result = new[] { new List<ItemAttributeValue>() };
            foreach (var attribute in attributes.Where(a => a.Values != null && a.Values.Count > 0))
                result = result.SelectMany(list => attribute.Values.Select(v => new List<ItemAttributeValue>(list) { v }));
            return result.Where(list => list.Count > 0);
        }

        private static T Try<T>(Func<T> call) where T : class
        {
            try
            {
                return call();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return null;
            }
        }
    }
}
