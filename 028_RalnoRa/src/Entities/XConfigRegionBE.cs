/*
 * Stores a region row with a key, a country reference and a description, and resolves the
 * country's description from GlobalVars.GlobalListCountries for display. Change tracking compares
 * GetHashCode at construction with GetHashCode now, so what HasChanges detects depends on the hash
 * this class inherits through ExtendableObject.
 */
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation(30799)]
    [UniqueKeyId(new string[] {"KeyId"})]
    public class XConfigRegionBE : ExtendableObject
    {
        private int _initialHashCode;
        private int _id;

        #region System atributes - Do NOT change ANY of the names or types of the members of this class since this are used by reflection

        private string _keyId;
        private int _countryId;
        private string _description;

        #endregion

        public XConfigRegionBE()
        {
            // The snapshot is taken before any property is set.
            _initialHashCode = GetHashCode();
        }

        #region System properties - Do NOT change the getters/setters since this are used by reflection

        [DisplayNameLocalized(31642), ColumnWidth(75), BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(31643), BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists)]
        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        [DisplayNameLocalized(31644), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public int CountryId
        {
            get { return _countryId; }
            set { _countryId = value; }
        }

        [DisplayNameLocalized(31645), BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        //holder
        [DisplayNameLocalized(31646), BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists), ColumnWidth(150)]
        public string CountryDescriptionHolder
        {
            get
            {
                // Returns the description of the country whose Id equals CountryId. The lookup
                // only runs when the global list exists and this region's own Id is positive, so a
                // region with Id 0 shows an empty string even when CountryId matches.
                // SingleOrDefault throws if two countries share the Id.
                string result = "";
                if (GlobalVars.GlobalListCountries != null && _id > 0)
                {
                    var countryItem = GlobalVars.GlobalListCountries.SingleOrDefault(o => o.Id == _countryId);
                    if (countryItem != null)
                        return countryItem.Description;
                }
                return result;
            }
            // Assignments are discarded, and the value is always derived from CountryId.
            set { }
        }
        #endregion

        // A shallow copy that also carries the constructor's hash snapshot.
        public XConfigRegionBE Clone()
        {
            return (XConfigRegionBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
    }
}
