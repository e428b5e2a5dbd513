using System.Xml.Serialization;

namespace RalnoRa.Entities {
    /// <summary>
    /// Links a group to a complement key. The description is stored here, not looked up as it is
    /// for item complements.
    /// </summary>
    public class ItemGroupComplementBE {

        private int _initialHashCode;

        private int _groupId;
        private string _complementKeyId;
        private string _descriptionHolder;

        public ItemGroupComplementBE() {
            _initialHashCode = this.GetHashCode();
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

        /// <summary>
        /// This is a shallow copy. The clone keeps the source's captured hash.
        /// </summary>
        public ItemGroupComplementBE Clone() {
            return (ItemGroupComplementBE)this.MemberwiseClone();
        }

        public bool HasChanges() {
            if (this._initialHashCode != this.GetHashCode())
                return true;
            return false;
        }

    }
}
