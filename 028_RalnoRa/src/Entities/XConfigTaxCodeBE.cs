/*
 * Holds a tax code's Id and Description. Clone copies the fields shallowly, and HasChanges
 * compares the current GetHashCode with the value taken in the constructor.
 */
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(30997)]
    [UniqueKeyId(new string[] {"Id"})]
    public class XConfigTaxCodeBE : ExtendableObject
    {
        private int _initialHashCode;
        private int _id;

        #region System atributes - Do NOT change ANY of the names or types of the members of this class since this are used by reflection
        private string _description;
        #endregion

        public XConfigTaxCodeBE()
        {
            // Captured before any property is set. Whether later edits change this value depends
            // on the GetHashCode inherited through ExtendableObject.
            _initialHashCode = GetHashCode();
        }

        #region System properties - Do NOT change the getters/setters since this are used by reflection

        [DisplayNameLocalized(31647), ColumnWidth(50), BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }
        [DisplayNameLocalized(31649), BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists)]
        [ColumnWidth(150)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        #endregion

        // The clone keeps this instance's _initialHashCode, so its HasChanges measures against the
        // original's constructor-time hash.
        public XConfigTaxCodeBE Clone()
        {
            return (XConfigTaxCodeBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
    }
}
