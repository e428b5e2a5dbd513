/*
 * Holds one line of a composite item's composition, which is either a component item or an item
 * group. Each line has a fixed or editable quantity and an optional attributes key. The display
 * properties look names up in the shared GlobalVars item dictionary and item group list,
 * preferring DetailItemKey over ComponentKeyId when it is set. Reading Description can change
 * state: for a new item line it copies DetailItemKey into the component key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class CompositeDetail
    {
        private int _id = 0;
        private string _itemKeyId;
        private int _order;
        private CompositeDetailType _detailType;
        private CompositeDetailQuantityType _quantityType;
        private string _componentKeyId;
        private decimal _quantity = 0;
        private decimal _minRangedQuantity = 0;
        private decimal _maxRangedQuantity = 0;
        private string _attributesKey = null;

        /// <summary>
        /// New details default to an item component with a fixed quantity.
        /// </summary>
        public CompositeDetail()
        {
            _detailType = CompositeDetailType.Item;
            _quantityType = CompositeDetailQuantityType.Fixed;
        }

        /// <summary>
        /// Copies the definition but not Id or AttributesKey, which stay 0 and null, nor
        /// DetailItemKey and IsNew. The copy therefore starts as a line that is not new and has no
        /// attributes.
        /// </summary>
        public CompositeDetail(CompositeDetail item)
        {
            _itemKeyId = item.ItemKeyId;
            _order = item.Order;
            _detailType = item.DetailType;
            _quantityType = item.QuantityType;
            _componentKeyId = item.ComponentKeyId;
            _quantity = item.Quantity;
            _minRangedQuantity = item.MinRangedQuantity;
            _maxRangedQuantity = item.MaxRangedQuantity;
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        public string Description
        {
            // Resolves the text shown for the line, returning an empty string when no key
            // resolves.
            get
            {
                if (_detailType == CompositeDetailType.Item)
                {
                    // Side effect: for a new item line, the chosen item key is written into
                    // ComponentKeyId, so later reads of ComponentKeyId and Component see the new
                    // component.
                    if(IsNew == true && DetailItemKey != null)
                    {
                        _componentKeyId = DetailItemKey;
                    }

                    if (_componentKeyId != null && GlobalVars.GlobalDictionaryItems.ContainsKey(_componentKeyId))
                    {
                        return GlobalVars.GlobalDictionaryItems[_componentKeyId].Description;
                    }
                }
                else if (_detailType == CompositeDetailType.ItemGroup)
                {
                    // For a group line, a chosen item takes precedence; otherwise ComponentKeyId
                    // is matched against each group's Id as text.
                    if(DetailItemKey != null)
                    {
                        if (GlobalVars.GlobalDictionaryItems.ContainsKey(DetailItemKey))
                        {
                            return GlobalVars.GlobalDictionaryItems[DetailItemKey].Description;
                        }
                    }
                    else
                    {
                        ItemGroupBE c = GlobalVars.GlobalListItemGroups.FirstOrDefault(x => x.Id.ToString() == _componentKeyId);
                        if (c != null)
                        {
                            return c.Description;
                        }
                    }
                }
                return "";
            }
        }

        public int Order
        {
            get { return _order; }
            set { _order = value; }
        }

        public CompositeDetailType DetailType
        {
            get { return _detailType; }
            set { _detailType = value; }
        }

        public CompositeDetailQuantityType QuantityType
        {
            get { return _quantityType; }
            set { _quantityType = value; }
        }

        public string ComponentKeyId
        {
            get { return _componentKeyId; }
            set { _componentKeyId = value; }
        }

        public decimal Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        public decimal MinRangedQuantity
        {
            get { return _minRangedQuantity; }
            set { _minRangedQuantity = value; }
        }

        public decimal MaxRangedQuantity
        {
            get { return _maxRangedQuantity; }
            set { _maxRangedQuantity = value; }
        }

        public string AttributesKey
        {
            get { return _attributesKey; }
            set { _attributesKey = value; }
        }

        public bool HasAttributes()
        {
            if (string.IsNullOrEmpty(_attributesKey))
            {
                return false;
            }
            return true;
        }

        public string DescriptionHolder
        {
            get
            {
                // Attribute descriptions go on a second line only when an attributes key is set.
                if (HasAttributes())
                {
                    return Description + "\n" + AttributesHolder;
                }
                return Description;
            }
        }

        public string AttributesHolder
        {
            get
            {
                List<ItemAttributeElement> attributes = ItemAttributeElement.FromKey(_attributesKey);
                return attributes.GetDescription(true);
            }
        }

        public ItemBE Item
        {
            get
            {
                // Resolves only through DetailItemKey, used as is without trimming.
                if(DetailItemKey != null && RalnoRa.Utils.GlobalVars.GlobalDictionaryItems.ContainsKey(DetailItemKey))
                {
                    return RalnoRa.Utils.GlobalVars.GlobalDictionaryItems[DetailItemKey];
                }
                return null;
            }
        }

        /// <summary>
        /// The component's item by ComponentKeyId (trimmed), null when the key is unset or
        /// unknown. Unlike Item, it does not wait for DetailItemKey to be filled.
        /// </summary>
        public ItemBE Component
        {
            get
            {
                string key = ComponentKeyId?.Trim();
                if (!string.IsNullOrEmpty(key) && RalnoRa.Utils.GlobalVars.GlobalDictionaryItems != null
                    && RalnoRa.Utils.GlobalVars.GlobalDictionaryItems.TryGetValue(key, out ItemBE item))
                {
                    return item;
                }
                return null;
            }
        }

        public bool AllowEditQuantity
        {
            get
            {
                // Any quantity type other than Fixed makes the quantity editable.
                return QuantityType != CompositeDetailQuantityType.Fixed;
            }
        }

        public bool AllowEditItem
        {
            get
            {
                //Groups and newly inserted items can always be edited.
                if (DetailType != CompositeDetailType.Item || IsNew == true)
                {
                    return true;
                }
                //If item has attributes only can be edited before it has been saved
                if (HasAttributes() == true && (string.IsNullOrEmpty(AttributesKey) || AttributesKey.Contains("0")))
                {
                    return true;
                }
                return false;
            }
        }

        public string DetailItemKey
        {
            get;
            set;
        }

        public bool IsNew
        {
            get;
            set;
        }


        public object Clone()
        {
            // Shallow copy that, unlike the copy constructor, keeps Id, AttributesKey,
            // DetailItemKey and IsNew; it is returned as object, so callers must cast it.
            return (CompositeDetail)this.MemberwiseClone();
        }
    }
}
