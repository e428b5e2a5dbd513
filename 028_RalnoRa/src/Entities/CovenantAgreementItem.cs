/*
 * Holds one item line of a covenant agreement: the item key, description, quantity, unit, net and
 * tax-included prices, discount, and an optional attributes key. The prices are stored
 * independently, and nothing here derives one from another. When an attributes key is set,
 * DescriptionHolder appends the readable attribute text that ItemAttributeElement builds from that
 * key, on a new line under the description.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class CovenantAgreementItem
    {
        private Guid _id;
        private string _itemKeyId;
        private string _description;
        private decimal _quantity;
        private decimal _unitPrice;
        private decimal _netPrice;
        private decimal _taxIncludedPrice;
        private decimal _discount;
        private string _attributesKey;

        public CovenantAgreementItem()
        {
        }

        public Guid Id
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
            get { return _description; }
            set { _description = value; }
        }

        public decimal Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        public decimal NetPrice
        {
            get { return _netPrice; }
            set { _netPrice = value; }
        }

        public decimal TaxIncludedPrice
        {
            get { return _taxIncludedPrice; }
            set { _taxIncludedPrice = value; }
        }

        public decimal UnitPrice
        {
            get { return _unitPrice; }
            set { _unitPrice = value; }
        }

        public decimal Discount
        {
            get { return _discount; }
            set { _discount = value; }
        }

        public string AttributesKey
        {
            get { return _attributesKey; }
            set { _attributesKey = value; }
        }

        /// <summary>
        /// True for any non-null, non-empty key; a key of only whitespace still counts as present.
        /// </summary>
        public bool HasAttributes()
        {
            if (!String.IsNullOrEmpty(_attributesKey))
                return true;

            return false;
        }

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

        /// <summary>
        /// Parses the attributes key into elements and joins their descriptions. DescriptionHolder
        /// calls it only once HasAttributes is true.
        /// </summary>
        public string AttributesHolder
        {
            get
            {
                List<ItemAttributeElement> ls = ItemAttributeElement.FromKey(_attributesKey);
                return ls.GetDescription(true);
            }
        }

        /// <summary>
        /// A shallow copy, but every field is a value type or a string, so the copy can be changed
        /// without affecting the original.
        /// </summary>
        public CovenantAgreementItem Clone()
        {
            return (CovenantAgreementItem) this.MemberwiseClone();
        }
    }
}
