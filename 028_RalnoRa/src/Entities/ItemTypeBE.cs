using System.Xml.Serialization;

namespace RalnoRa.Entities {
    /// <summary>
    /// An id/description pair for a product type.
    /// </summary>
    public class ItemTypeBE {

        private int _initialHashCode;

        private int _id;
        private string _description;

        /// <summary>
        /// This constructor does not capture a hash, so HasChanges compares against 0 for objects
        /// built this way.
        /// </summary>
        public ItemTypeBE(int Id, string Description) {
            _id = Id;
            _description = Description;
        }

        public ItemTypeBE() {
            _initialHashCode = this.GetHashCode();
        }

        public int Id {
            get { return _id; }
            set { _id = value; }
        }

        public string Description {
            get { return _description; }
            set { _description = value; }
        }

        public ItemTypeBE Clone() {
            return (ItemTypeBE)this.MemberwiseClone();
        }

        public bool HasChanges() {
            if (this._initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
    }
}
