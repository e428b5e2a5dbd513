/*
 * One detail line of a production order, linked to it by ProductionOrderGuid, with item, quantity,
 * stock flow and behaviour, a wasted-product flag and an attributes key. Description and
 * AverageCostPrice read the _item field, which only the Item getter or setter fills. They
 * therefore return an empty string and 0 until Item has been read or set. DescriptionHolder
 * appends the attribute text when an attributes key is present.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using RalnoRa.Utils;
using RalnoRa.Framework;

namespace RalnoRa.Entities
{
    public class ProductionOrderDetail : BindableBase, ICloneable
    {
        Guid _guid;
        Guid _productionOrderGuid;

        string _itemKeyId;
        decimal _quantity;

        StockFlow _stockFlow;
        StockBehaviour _stockBehaviour;
		bool _isWastedProduct;

        /// <summary>
        /// A new line starts in the New state until a caller changes DetailState.
        /// </summary>
        DetailStateType _state = DetailStateType.New;
        string _attributeKey;

        ItemBE _item;

        decimal _itemUnitPrice;
        decimal _totalQuantity;


        public ProductionOrderDetail()
        {

        }

        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        public decimal Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        public Guid Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public DetailStateType DetailState
        {
            get { return _state; }
            set { _state = value; }
        }

        public StockFlow StockFlow
        {
            get { return _stockFlow; }
            set { _stockFlow = value; }
        }

        public StockBehaviour StockBehaviour
        {
            get { return _stockBehaviour; }
            set { _stockBehaviour = value; }
        }

        public Guid ProductionOrderGuid
        {
            get { return _productionOrderGuid; }
            set { _productionOrderGuid = value; }
        }


        public bool IsWastedProduct
        {
            get { return _isWastedProduct; }
            set { _isWastedProduct = value; }
        }


        public string AttributesKey
        {
            get { return _attributeKey; }
            set { _attributeKey = value; }
        }


        /// <summary>
        /// The getter refreshes _item from GlobalDictionaryItems on every read and clears it when
        /// the key is null or unknown. The setter needs a non-null item because it reads
        /// value.KeyId, and it keeps the item only if that key is in the dictionary.
        /// </summary>
        public ItemBE Item
        {
            get
            {
                if (_itemKeyId != null && GlobalVars.GlobalDictionaryItems.ContainsKey(_itemKeyId))
                {
                    _item = GlobalVars.GlobalDictionaryItems[_itemKeyId];
                }
                else
                {
                    _item = null;
                }
                return _item;
            }

            set
            {
                if (GlobalVars.GlobalDictionaryItems.ContainsKey(value.KeyId))
                {
                    _item = value;
                }
                else
                {
                    _item = null;
                }
            }
        }

        public string Description
        {
            get
            {
                if (_item != null)
                {
                    return _item.Description;
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Example: an item described as Flour with a non-empty attributes key gives Flour, a
        /// newline, then the attribute description. With an empty or null key the result is just
        /// Flour.
        /// </summary>
        public string DescriptionHolder
        {
            get
            {
                if (HasAttributes())
                {
                    return Description + "\n" + AttributesHolder;
                }

                return Description;
            }
        }

        public bool HasAttributes()
        {
            if (!String.IsNullOrEmpty(_attributeKey))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Rebuilds the text on every read from the elements that ItemAttributeElement.FromKey
        /// parses out of the attributes key.
        /// </summary>
        public string AttributesHolder
        {
            get
            {
                List<ItemAttributeElement> e = ItemAttributeElement.FromKey(_attributeKey);
                return e.GetDescription(true);
            }
        }

        /// <summary>
        /// Falls back to 0 when _item is not loaded, which a caller summing costs cannot tell apart
        /// from an item costing 0.
        /// </summary>
        public decimal AverageCostPrice
        {
            get
            {
                if (_item != null)
                {
                    return _item.AverageCostPrice;
                }
                return 0;
            }
        }


        /// <summary>
        /// ItemUnitPrice and TotalQuantity are stored as given; nothing here derives them from
        /// Quantity or the item.
        /// </summary>
        public decimal ItemUnitPrice {
            get
            {
                return _itemUnitPrice;
            }
            set {
                _itemUnitPrice = value;
            }
        }

        public decimal TotalQuantity
        {
            get
            {
                return _totalQuantity;
            }
            set
            {
                _totalQuantity = value;
            }
        }


        /// <summary>
        /// Shallow copy: the clone shares the same ItemBE held in _item.
        /// </summary>
        public object Clone()
        {
            return (ProductionOrderDetail)this.MemberwiseClone();
        }
    }
}
