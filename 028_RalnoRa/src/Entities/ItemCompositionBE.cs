/*
 * Holds one component line of an item's composition: the parent item key, the component key, a
 * quantity, a cost, a cached description and a sync stamp. Reading DescriptionHolder looks the
 * component up in the global item dictionary and, on a hit, also copies the result into
 * Description.
 */
using System;

using System.Xml.Serialization;

namespace RalnoRa.Entities {
    public class ItemCompositionBE {

        private int _initialHashCode;

        private string _itemKeyId;
        private string _compositionKeyId;
        private string _description;
        private decimal _quantity;
        private DateTime _syncStamp;

        public ItemCompositionBE() {
            _initialHashCode = this.GetHashCode();
            // Uses local time at creation, not UTC; loaded records can replace it through
            // SyncStamp.
            _syncStamp = DateTime.Now;
        }

        public string ItemKeyId {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        public string CompositionKeyId {
            get { return _compositionKeyId; }
            set { _compositionKeyId = value; }
        }

        public string DescriptionHolder {
            get {
                string s = "";
                if (!string.IsNullOrEmpty(this.CompositionKeyId) && Utils.GlobalVars.GlobalDictionaryItems.ContainsKey(this.CompositionKeyId)) {
                    // Assigns the field as well as the local, so this getter has a side effect. On
                    // a miss, Description keeps its old value while the getter returns an empty
                    // string.
                    _description = s = Utils.GlobalVars.GlobalDictionaryItems[this.CompositionKeyId].Description;
                }
                return s;
            }
        }

        public string Description {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>The component's cost for the quantity (purchase price times quantity; not stored).</summary>
        public decimal CostPrice { get; set; }

        public decimal Quantity {
            get { return _quantity; }
            set { _quantity = value; }
        }

        public DateTime SyncStamp {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }

        public ItemCompositionBE Clone() {
            // Makes a shallow copy, but every field is a string, a decimal or a DateTime, so
            // nothing that can be changed in place is shared.
            return (ItemCompositionBE)this.MemberwiseClone();
        }
        
    }
}
