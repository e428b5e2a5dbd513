/*
 * Describes one barcode of an item with its barcode type, quantity, prices and an optional set of
 * item attributes, and uses attributes to set column width, localized headings and grid templates.
 * The barcode type is stored as an integer code and exposed as text that converts both ways.
 * Attribute data is held in two linked forms, the list of attribute elements and its string key in
 * ItemAttributeCode. Assigning Attributes rebuilds the key, and CheckAttributes rebuilds the list
 * from the key and then builds the readable ItemAttributeHolder text from the global attribute
 * dictionary. Clone returns a shallow copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Utils;
using System.ComponentModel;
namespace RalnoRa.Entities
{
    [ClassTranslation(32904)]
    public partial class ItemBarcodeBE
    {
        private int _id;
        private string _itemKeyId;
        private string _barcode;
        /// <summary>
        /// Type code; only 1 to 4 have their own label, and any other value is shown as Normal.
        /// </summary>
        private int _barcodeType;
        private string _description;
        private decimal _quantity;
        private decimal _netPrice;
        private decimal _retailPrice;
        private DateTime _syncStamp;
        private bool _useItemPrice;
        private string _itemAttributeCode;
        /// <summary>
        /// Display text built by CheckAttributes, or set directly through ItemAttributeHolder.
        /// </summary>
        private string _itemAttributeHolder;

        private List<ItemAttributeElement> _attributes;

        public ItemBarcodeBE()
        {
            // Stamps new instances with the local current time; SyncStamp can be overwritten
            // afterwards.
            _syncStamp = DateTime.Now;
        }


        public int id
        {
            get { return _id; }
            set { _id = value; }
        }


        public string ItemKeyId
        {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        [DisplayNameLocalized(32131)]
        [BrowsableFlags(BrowsableFlagTypes.Master)]
        [ColumnWidth(150)]
        public string Barcode
        {
            get { return _barcode; }
            set { _barcode = value; }
        }


        public int BarcodeType
        {
            get { return _barcodeType; }
            set { _barcodeType = value; }
        }

        [DisplayNameLocalized(32135)]
        [BrowsableFlags(BrowsableFlagTypes.Master)]
        [ColumnWidth(100)]
        public string BarcodeTypeDescription
        {
            get
            {
                // Codes outside 1 to 4, 0 included, all fall to the default label.
                switch (this._barcodeType)
                {
                    case 1:
                        return "Valor Incluido";
                    case 2:
                        return "Peso Incluido";
                    case 3:
                        return "Valor Total";
                    case 4:
                        return "Atributos";
                    default:
                        return "Normal";
                }
            }
            set
            {
                // Matching ignores case and surrounding spaces: " peso incluido " becomes PESO
                // INCLUIDO and sets code 2. Any unrecognised text, Normal included, sets 0, so
                // getter and setter round-trip for every listed label.
                string rs = value.Trim().ToUpper();
                switch (rs)
                {
                    case "VALOR INCLUIDO":
                        _barcodeType = 1;
                        break;
                    case "PESO INCLUIDO":
                        _barcodeType = 2;
                        break;
                    case "VALOR TOTAL":
                        _barcodeType = 3;
                        break;
                    case "ATRIBUTOS":
                        _barcodeType = 4;
                        break;
                    default:
                        _barcodeType = 0;
                        break;
                }
            }
        }

        [ColumnWidth(100)]
        [DisplayNameLocalized(32132)]
        [BrowsableFlags(BrowsableFlagTypes.Master)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }


        [QuantityCellTemplate]
        [DisplayNameLocalized(32133)]
        [ColumnWidth(80)]
        [BrowsableFlags(BrowsableFlagTypes.Master)]
        public decimal Quantity
        {
            get { return _quantity; }
            set { _quantity = value; }
        }

        [ColumnWidth(80)]
        [DisplayNameLocalized(32152)]
        [BrowsableFlags(BrowsableFlagTypes.Master)]
        [AmountCellTemplate(IsPrice = true)]
        public decimal RetailPrice
        {
            get { return _retailPrice; }
            set { _retailPrice = value; }
        }

        [DisplayNameLocalized(32151)]
        [AmountCellTemplate(IsPrice = true)]
        [BrowsableFlags(BrowsableFlagTypes.Master)]
        [ColumnWidth(80)]
        public decimal NetPrice
        {
            get { return _netPrice; }
            set { _netPrice = value; }
        }

        public string QuantityDescription
        {
            // Always three decimals in the current culture, so 2.5 is shown as 2.500 with that
            // culture's separator.
            get { return _quantity.ToString("0.000"); }
        }

        public string RetailPriceDescription
        {
            get {
                // When the item's own price is used, the barcode price is replaced by a translated
                // text in parentheses.
                return (!_useItemPrice
                    ? _retailPrice.ToString("0.00")
                    : "(" + Localization.Language.Translate(14461) + ")");
            }
        }


        [Browsable(false)]
        public DateTime SyncStamp
        {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }

        public bool UseItemPrice
        {
            get { return _useItemPrice; }
            set { _useItemPrice = value; }
        }

        public string ItemAttributeCode
        {
            // Returns an empty string instead of null, so callers can compare or concatenate
            // without a null check.
            get { return (!string.IsNullOrEmpty(this._itemAttributeCode)?this._itemAttributeCode:string.Empty); }
            set { _itemAttributeCode = value; }
        }

        [ColumnWidth(100)]
        [DisplayNameLocalized(39505)]
        [BrowsableFlags(BrowsableFlagTypes.Master)]
        public string ItemAttributeHolder
        {
            get { return _itemAttributeHolder; }
            set { _itemAttributeHolder = value; }
        }

        public List<ItemAttributeElement> Attributes
        {
            get { return _attributes; }
            set
            {
                _attributes = value;
                // Keeps the key in step with a newly assigned list; later changes inside the same
                // list object do not update the key until a list is assigned again.
                this._itemAttributeCode = ItemAttributeElement.GetKey(this._attributes);
            }
        }

        public void CheckAttributes()
        {
            // With no key nothing is rebuilt, and both the attribute list and the holder text keep
            // their previous values.
            if (!string.IsNullOrEmpty(this._itemAttributeCode))
            {
                // Assigns the field directly, bypassing the Attributes setter, so the key is not
                // recomputed from the list just parsed from it.
                _attributes = ItemAttributeElement.FromKey(this._itemAttributeCode);
                var desc = "";
                for (var itemAttributePos = 0; itemAttributePos < this._attributes.Count; itemAttributePos++)
                {
                    var ascorrente = this._attributes[itemAttributePos];
                    // Attributes absent from the global dictionary add no text at all.
                    if (GlobalVars.GlobalDicItemAttribute.ContainsKey(ascorrente.ItemAttributeId))
                    {
                        var attsf = GlobalVars.GlobalDicItemAttribute[ascorrente.ItemAttributeId];
                        // Builds name and value pairs joined by commas, so attributes Color with
                        // value Red and Size with value M give "Color - Red, Size - M".
                        if (itemAttributePos == 0)
                            desc += attsf.Name + " - ";
                        else
                            desc += ", " + attsf.Name + " - ";

                        // FirstOrDefault gives null when the value id is not among the attribute's
                        // values, and then no value text is added.
                        var attv = attsf.Values.FirstOrDefault(x => x.Id == ascorrente.ItemAttributeValueId);

                        if (attv != null)
                            desc += attv.Value;
                    }
                }

                this._itemAttributeHolder = desc;
            }
        }

        public ItemBarcodeBE Clone()
        {
            // The Attributes list is shared with the source, so changing its elements through
            // either object affects both.
            return (ItemBarcodeBE)this.MemberwiseClone();
        }

    }
}
