/*
 * Links a complement key to an item group by id, with a stored description. HasChanges detects
 * edits by comparing a hash of these three fields with the one taken when the object was built.
 */
using System.Xml.Serialization;

namespace RalnoRa.Entities {
    public class ItemGroupComplementBE {

        private int _initialHashCode;

        private int _groupId;
        private string _complementKeyId;
        private string _descriptionHolder;

        public ItemGroupComplementBE() {
            // The baseline is the default state (0, null, null), so assigning non-default values
            // after construction makes HasChanges true until they are reset.
            _initialHashCode = this.ComputeValueHash();
        }

        public int GroupId {
            get { return _groupId; }
            set { _groupId = value; }
        }

        public string ComplementKeyId {
            get { return _complementKeyId; }
            set { _complementKeyId = value; }
        }

        public string DescriptionHolder {
            get { return _descriptionHolder; }
            set { _descriptionHolder = value; }
        }

        public ItemGroupComplementBE Clone() {
            return (ItemGroupComplementBE)this.MemberwiseClone();
        }

        public bool HasChanges() {
            if (this._initialHashCode != this.ComputeValueHash())
                return true;
            return false;
        }

        private int ComputeValueHash() {
            unchecked {
                int hash = 17;
                // Example: group id 5 with both strings null gives ((17*31+5)*31)*31 = 511252.
                // Unchecked lets large products wrap instead of throwing.
                hash = hash * 31 + _groupId;
                hash = hash * 31 + (_complementKeyId == null ? 0 : _complementKeyId.GetHashCode());
                hash = hash * 31 + (_descriptionHolder == null ? 0 : _descriptionHolder.GetHashCode());
                return hash;
            }
        }

    }
}
