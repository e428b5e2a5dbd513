using RalnoRa.Utils;
using System.ComponentModel;
using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Entities are keyed by TaxCodeId alone, so two groups with the same tax code count as the
    /// same record.
    /// </summary>
    [UniqueKeyId(new string[] { "TaxCodeId" }, null)]
    [ClassTranslation(31010)]
    public class XConfigTaxGroupBE : ExtendableObject
    {
        private int _initialHashCode;
        private int _taxCodeId;
        private string _taxTypeKeyId;
        private int _regionId;
        private int _taxId;
        private string _descriptionHolder;

        /// <summary>
        /// Constructor for the XConfigTaxGroupBE class.
        /// </summary>
        public XConfigTaxGroupBE()
        {
            // Snapshot taken once at construction. HasChanges compares against it, so whatever
            // GetHashCode reflects decides what counts as a change.
            _initialHashCode = GetHashCode();
        }

        /// <summary>
        /// Gets or sets the TaxCodeId for the Config TaxGroup Entitie.
        /// </summary>
        [Browsable(false)]
        public int TaxCodeId
        {
            get
            {
                return _taxCodeId;
            }

            set
            {
                _taxCodeId = value;
            }
        }

        /// <summary>
        /// Gets the Tax code description.
        /// </summary>
        [DisplayNameLocalized(31651)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEdits)]
        public string TaxCodeDescription
        {
            get
            {
                // Ids of zero or below are treated as unset and give an empty label without
                // searching the list.
                if (GlobalVars.GlobalListTaxesCodes != null && _taxCodeId > 0)
                {
                    // SingleOrDefault throws if the global list holds two codes with the same Id,
                    // so those Ids must be unique.
                    var taxCode = GlobalVars.GlobalListTaxesCodes.SingleOrDefault(o => o.Id == _taxCodeId);
                    if (taxCode != null)
                    {
                        return taxCode.Description;
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// Gets or sets the Tax type Id.
        /// </summary>
        [DisplayNameLocalized(31652)]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InEdits)]
        public string TaxTypeKeyId
        {
            get
            {
                return _taxTypeKeyId;
            }

            set
            {
                _taxTypeKeyId = value;
            }
        }

        /// <summary>
        /// Gets or sets the RegionId.
        /// </summary>
        [Browsable(false)]
        public int RegionId
        {
            get
            {
                return _regionId;
            }

            set
            {
                _regionId = value;
            }
        }

        /// <summary>
        /// Gets or sets the TaxId for the Config TaxGroup Entitie.
        /// </summary>
        [Browsable(false)]
        public int TaxId
        {
            get
            {
                return _taxId;
            }

            set
            {
                _taxId = value;
            }
        }

        /// <summary>
        /// Gets the region description.
        /// </summary>
        [DisplayNameLocalized(31653)]
        [ColumnWidth(180)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string RegionDescriptionHolder
        {
            get
            {
                // Zero or negative RegionId, or no loaded region list, shows an empty column.
                if (GlobalVars.GlobalListRegions != null && _regionId > 0)
                {
                    var region = GlobalVars.GlobalListRegions.SingleOrDefault(o => o.Id == _regionId);
                    if (region != null)
                    {
                        // Region KeyId "A", Description "North", country "Spain" gives "[A] North
                        // (Spain)".
                        return "[" + region.KeyId + "] " + region.Description + " (" + region.CountryDescriptionHolder + ")"; ;
                    }
                }

                return "";
            }
            // The setter is empty so the binding can treat the column as writable; assignments are
            // discarded.
            set { }
        }

        /// <summary>
        /// Gets the tax full description.
        /// </summary>
        [ColumnWidth(180)]
        [DisplayNameLocalized(31654)]
        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        public string TaxFullDescriptionHolder
        {
            get
            {
                if (GlobalVars.GlobalListTaxes != null && _taxId > 0)
                {
                    // SingleOrDefault throws if the tax list holds duplicate Ids.
                    var taxDescription = GlobalVars.GlobalListTaxes.SingleOrDefault(o => o.Id == _taxId);
                    if (taxDescription != null)
                    {
                        // Id 3, Tax 23, Description "Normal" gives "[3] 23.00% Normal". The
                        // decimal separator follows the current culture.
                        return "[" + taxDescription.Id + "] " + taxDescription.Tax.ToString("0.00") + "% " + taxDescription.Description;
                    }
                }

                return "";
            }
            set { }
        }

        /// <summary>
        /// TaxGroup DescriptionHolder
        /// </summary>
        public string DescriptionHolder
        {
            get
            {
                return _descriptionHolder;
            }
            set
            {
                _descriptionHolder = value;
            }
        }

        /// <summary>
        /// Gets the TaxCodeDescriptionHolder.
        /// </summary>
        public string TaxCodeDescriptionHolder
        {
            get
            {
                // FirstOrDefault takes the first match when Ids repeat. Unlike the other labels,
                // there is no null check on the list and no guard for a zero Id.
                var actualTaxCode = GlobalVars.GlobalListTaxesCodes.FirstOrDefault(o => o.Id == TaxCodeId);
                if (actualTaxCode != null)
                {
                    // Id 5 with Description "Exempt" gives "5 - Exempt".
                    return actualTaxCode.Id + " - " + actualTaxCode.Description;
                }

                return "";
            }
            set { }
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>XConfigTaxGroup the description of the object Taxcode to clone</returns>
        public XConfigTaxGroupBE Clone()
        {
            // Shallow copy. The clone also keeps the original's construction-time hash, so
            // HasChanges on the clone compares against the source's snapshot.
            return (XConfigTaxGroupBE)MemberwiseClone();
        }

        /// <summary>
        /// Has changes method to verify the initial state of the XCONFIGTAXGROUP  vs end state...
        /// </summary>
        /// <returns>bool true if anything changed...</returns>
        public bool HasChanges()
        {
            // True whenever the current hash differs from the construction-time snapshot.
            if (_initialHashCode != GetHashCode())
            {
                return true;
            }
            return false;
        }
    }

}
