using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// One attribute value of an item variant (e.g. colour = red): the attribute id and the value
    /// id. A list of them is stored as a key "attributeId:valueId;attributeId:valueId", the
    /// AttributeCode of stock rows, lines, batches and serial numbers ("" without attributes).
    /// </summary>
    public class ItemAttributeElement
    {
        private const char ElementSeparator = ';';
        private const char ValueSeparator = ':';

        private string _attributeValue;

        public ItemAttributeElement()
        {
        }

        public ItemAttributeElement(int itemAttributeId, int itemAttributeValueId)
        {
            ItemAttributeId = itemAttributeId;
            ItemAttributeValueId = itemAttributeValueId;
        }

        public ItemAttributeElement(ItemAttribute attribute, ItemAttributeValue value)
            : this(attribute.Id, value.Id)
        {
            _attributeValue = value.Value;
        }

        public int ItemAttributeId { get; set; }

        public int ItemAttributeValueId { get; set; }

        /// <summary>
        /// The text of the value, looked up in the configured attributes when not given.
        /// </summary>
        public string AttributeValue
        {
            get
            {
                if (_attributeValue == null && GlobalVars.GlobalDicItemAttribute != null
                    && GlobalVars.GlobalDicItemAttribute.ContainsKey(ItemAttributeId)) {
                    _attributeValue = GlobalVars.GlobalDicItemAttribute[ItemAttributeId].Values
                        .FirstOrDefault(x => x.Id == ItemAttributeValueId)?.Value;
                }
                return _attributeValue;
            }
            set => _attributeValue = value;
        }

        /// <summary>
        /// Name of the attribute, from the configured attributes.
        /// </summary>
        public string AttributeName
        {
            get
            {
                ItemAttribute attribute = null;
                if (GlobalVars.GlobalDicItemAttribute != null) {
                    GlobalVars.GlobalDicItemAttribute.TryGetValue(ItemAttributeId, out attribute);
                }
                return attribute?.Name;
            }
        }

        public override string ToString()
        {
            return ItemAttributeId.ToString() + ValueSeparator + ItemAttributeValueId;
        }

        /// <summary>The key of this value alone.</summary>
        public string GetKey()
        {
            return GetKey(new List<ItemAttributeElement> { this });
        }

        /// <summary>
        /// The key of a list of values, in the list's order; "" for a null or empty list.
        /// </summary>
        public static string GetKey(List<ItemAttributeElement> elements)
        {
            if (elements == null || elements.Count == 0) {
                return string.Empty;
            }
            return string.Join(ElementSeparator.ToString(), elements.Select(x => x.ToString()));
        }

        /// <summary>
        /// The values of a key; an empty list for a blank key. Malformed parts are skipped.
        /// </summary>
        public static List<ItemAttributeElement> FromKey(string key)
        {
            var result = new List<ItemAttributeElement>();
            if (string.IsNullOrWhiteSpace(key)) {
                return result;
            }
            foreach (var part in key.Split(new[] { ElementSeparator }, StringSplitOptions.RemoveEmptyEntries)) {
                var ids = part.Split(ValueSeparator);
                int attributeId, valueId;
                if (ids.Length == 2 && int.TryParse(ids[0], out attributeId) && int.TryParse(ids[1], out valueId)) {
                    result.Add(new ItemAttributeElement(attributeId, valueId));
                }
            }
            return result;
        }

        /// <summary>
        /// The values sorted by attribute id, the order stock keys use.
        /// </summary>
        public static List<ItemAttributeElement> KeysOrderByAttributeId(List<ItemAttributeElement> elements)
        {
            return elements?.OrderBy(x => x.ItemAttributeId).ToList();
        }

        /// <summary>
        /// The values in the order the item's attributes are configured; values of attributes
        /// the item does not list go last. Null stays null.
        /// </summary>
        public static List<ItemAttributeElement> ReorderAttributesByUserConfig(string itemKeyId, List<ItemAttributeElement> elements)
        {
            if (elements == null || string.IsNullOrEmpty(itemKeyId) || GlobalVars.GlobalDictionaryItems == null
                || !GlobalVars.GlobalDictionaryItems.ContainsKey(itemKeyId)) {
                return elements;
            }
            var attributes = GlobalVars.GlobalDictionaryItems[itemKeyId].AttributeInfo?.Attributes;
            if (attributes == null || attributes.Count == 0) {
                return elements;
            }
            return elements.OrderBy(x => {
                int index = attributes.FindIndex(a => a.Id == x.ItemAttributeId);
                return index < 0 ? int.MaxValue : index;
            }).ToList();
        }
    }
}
