/*
 * Holds one country record, with an internal numeric Id, a string KeyId, and short and long
 * descriptions. Its attributes supply localized captions, column widths and visibility flags.
 * HasChanges compares against a hash snapshot taken at construction, and Clone makes a shallow
 * copy.
 */
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(30532)]//Paises
    [UniqueKeyId(new string[] { "KeyId" })]
    public class XConfigCountryBE : ExtendableObject
    {
        private int _initialHashCode;
        private int _id;
        private string _keyId;
        private string _shortDescription;
        private string _description;
        private string _countryBarCodePrefix;

        public XConfigCountryBE()
        {
            // Taken before any property is set. HasChanges later compares GetHashCode against this
            // value.
            _initialHashCode = GetHashCode();
        }

        [ColumnWidth(50)]
        [DisplayNameLocalized(31638)]//Id Interno
        [BrowsableFlags(BrowsableFlagTypes.DefaultReadOnly | BrowsableFlagTypes.InLayoutDesigner)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        // KeyId, not the numeric Id, is the property that the class-level UniqueKeyId attribute
        // names as the unique key.
        [ColumnWidth(50)]
        [DisplayNameLocalized(31639)]//Id
        [BrowsableFlags(BrowsableFlagTypes.DefaultReadOnly | BrowsableFlagTypes.InLayoutDesigner)]
        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        [DisplayNameLocalized(31640)]//Designação Curta
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string ShortDescription
        {
            get { return _shortDescription; }
            set { _shortDescription = value; }
        }

        [DisplayNameLocalized(31641)]//Designação
        [ColumnWidth(150)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        
        #region FNC's
        
        // Shallow copy that also carries the hash snapshot, so the clone's HasChanges compares
        // against the original's starting value.
        public XConfigCountryBE Clone()
        {
            return (XConfigCountryBE)MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != GetHashCode()) return true;
            return false;

        }
        #endregion
    }
}
