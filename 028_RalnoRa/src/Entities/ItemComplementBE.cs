/*
 * Records one complement attached to an item: the item key, the complement key, the complement
 * type and a quantity. The two description properties look up the complement key in global
 * collections each time they are read. HasChanges recomputes a hash over the four data fields and
 * compares it with the hash the constructor took.
 */
using System.Xml.Serialization;

namespace RalnoRa.Entities {
    public partial class ItemComplementBE {

        /// <summary>
        /// Holds the hash of the default state (null keys, default type, quantity 0), taken by the
        /// constructor. MemberwiseClone copies it into clones unchanged.
        /// </summary>
        private int _initialHashCode;

        private string _itemKeyId;
        private string _complementKeyId;
        private RalnoRa.Utils.ComplementType _complementType;
        private decimal _quantity;

        public ItemComplementBE() {
            _initialHashCode = this.ComputeStateHash();
        }

        public string ItemKeyId {
            get { return _itemKeyId; }
            set { _itemKeyId = value; }
        }

        public string DescriptionHolder {
            get {
                string s = "";
                // The type picks the lookup: EcoTax complements are read from the eco-tax
                // dictionary and every other type from the item dictionary. An empty or unknown
                // key gives an empty string.
                if (_complementType == Utils.ComplementType.EcoTax) {
                    if (!string.IsNullOrEmpty(this.ComplementKeyId) && Utils.GlobalVars.GlobalDictionaryItemEcoTax.ContainsKey(this.ComplementKeyId)) {
                        s = Utils.GlobalVars.GlobalDictionaryItemEcoTax[this.ComplementKeyId].Description;
                    }
                } else {
                    if (!string.IsNullOrEmpty(this.ComplementKeyId) && Utils.GlobalVars.GlobalDictionaryItems.ContainsKey(this.ComplementKeyId)) {
                        s = Utils.GlobalVars.GlobalDictionaryItems[this.ComplementKeyId].Description;
                    }
                }
                return s;
            }
        }

        public string KeyIdDescriptionHolder {
            get {
                ItemBE item = null;
                if (!string.IsNullOrEmpty(this.ComplementKeyId)) {
                    // Searches the global item list with Find, not the dictionaries
                    // DescriptionHolder reads, and ignores the complement type. Example: key "C7"
                    // whose item is described "Ice" gives "C7 - Ice"; no match gives an empty
                    // string.
                    item = Utils.GlobalVars.GlobalListItemBE.Find(i => i.KeyId == this.ComplementKeyId);
                    if (item!=null) {
                        return this.ComplementKeyId + " - " + item.Description;
                    }
                }
                return "";
            }
        }

        public string ComplementKeyId {
            get { return _complementKeyId; }
            set { _complementKeyId = value; }
        }

        public RalnoRa.Utils.ComplementType ComplementType {
            get { return _complementType; }
            set { _complementType = value; }
        }

        public decimal Quantity {
            get { return _quantity; }
            set { _quantity = value; }
        }

        public ItemComplementBE Clone() {
            return (ItemComplementBE)this.MemberwiseClone();
        }

        /// <summary>
        /// Reports a change only when the current state hash differs from the value captured in
        /// the constructor.
        /// </summary>
        public bool HasChanges() {
            if (this._initialHashCode != this.ComputeStateHash())
                return true;
            return false;
        }

        private int ComputeStateHash() {
            unchecked {
                int h = 17;
                // Null strings add 0, and unchecked lets the products wrap instead of throwing.
                // Example: with a null item key the first step gives 17*31+0 = 527. Restoring all
                // four original values makes HasChanges false again.
                h = h * 31 + (_itemKeyId == null ? 0 : _itemKeyId.GetHashCode());
                h = h * 31 + (_complementKeyId == null ? 0 : _complementKeyId.GetHashCode());
                h = h * 31 + _complementType.GetHashCode();
                h = h * 31 + _quantity.GetHashCode();
                return h;
            }
        }
        
    }
}
