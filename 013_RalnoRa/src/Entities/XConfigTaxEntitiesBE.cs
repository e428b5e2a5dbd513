/*
 * Defines tax configuration records. TaxValue extends a tax definition with amount fields that
 * callers fill in, starting from a copy of a base tax's descriptive fields. XConfigTaxGroupBE ties
 * a tax code, a region and a tax together by id. It turns those ids into display text by looking
 * them up in lists held in GlobalVars, and returns an empty string when a list is not loaded or no
 * entry matches. The group, exemption and type records each take a hash at construction that
 * HasChanges compares later. Every Clone is a shallow MemberwiseClone.
 */
namespace RalnoRa.Entities
{
    using System.Linq;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;

    public class TaxValue : XConfigTaxesBE
    {
        private int _secondaryId;
        private decimal _taxAmount;
        private decimal _mainTaxAmount;
        private decimal _secondaryTaxAmount;
        private decimal _taxIncidenceAmount;
        private decimal _taxTotalAmount;
        private decimal _netRoundValue;
        private decimal _totalRoundValue;
        private decimal _secondaryTax;

        public TaxValue()
        {
        }

        /// <summary>
        /// Copies only the descriptive fields of the base tax and does not keep a reference to it.
        /// SecondaryId and all amount fields start at zero.
        /// </summary>
        public TaxValue(XConfigTaxesBE baseTax)
        {
            Id = baseTax.Id;
            Description = baseTax.Description;
            Tax = baseTax.Tax;
            DocumentDescription = baseTax.DocumentDescription;
            TaxCode = baseTax.TaxCode;
            TaxType = baseTax.TaxType;
            ExemptionKeyId = baseTax.ExemptionKeyId;
        }

        public int SecondaryId
        {
            get
            {
                return _secondaryId;
            }
            set
            {
                _secondaryId = value;
            }
        }

        public decimal SecondaryTax
        {
            get
            {
                return _secondaryTax;
            }
            set
            {
                _secondaryTax = value;
            }
        }

        public decimal TaxAmount
        {
            get
            {
                return _taxAmount;
            }
            set
            {
                _taxAmount = value;
            }
        }

        public decimal MainTaxAmount
        {
            get
            {
                return _mainTaxAmount;
            }
            set
            {
                _mainTaxAmount = value;
            }
        }

        public decimal SecondaryTaxAmount
        {
            get
            {
                return _secondaryTaxAmount;
            }
            set
            {
                _secondaryTaxAmount = value;
            }
        }

        public decimal TaxIncidenceAmount
        {
            get
            {
                return _taxIncidenceAmount;
            }
            set
            {
                _taxIncidenceAmount = value;
            }
        }

        public decimal TaxTotalAmount
        {
            get
            {
                return _taxTotalAmount;
            }
            set
            {
                _taxTotalAmount = value;
            }
        }

        public decimal NetRoundValue
        {
            get
            {
                return _netRoundValue;
            }
            set
            {
                _netRoundValue = value;
            }
        }

        public decimal TotalRoundValue
        {
            get
            {
                return _totalRoundValue;
            }
            set
            {
                _totalRoundValue = value;
            }
        }

        /// <summary>
        /// Shallow copy. Every field declared in this class is a value type, so amounts changed on
        /// the copy leave the original untouched.
        /// </summary>
        public TaxValue Clone()
        {
            return (TaxValue)this.MemberwiseClone();
        }
    }

    [ClassTranslation(31010)]
    [UniqueKeyId("TaxCodeId")]
    [DataSyncProvider(typeof(RalnoRa.DataSync.Syncers.TaxGroupSynchronizer))]
    public class XConfigTaxGroupBE : ExtendableObject
    {
        /// <summary>
        /// Baseline taken in the constructor, before any property is assigned. HasChanges compares
        /// the current GetHashCode result against it.
        /// </summary>
        private int _initialHashCode;
        private int _taxCodeId;
        private string _taxTypeKeyId;
        private int _regionId;
        private int _taxId;
        private string _descriptionHolder;

        public XConfigTaxGroupBE()
        {
            _initialHashCode = GetHashCode();
        }

        public int Id
        { get; set; }

        /// <summary>
        /// The class's UniqueKeyId attribute names this property as the key, which is separate from
        /// Id above.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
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

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(31651)]
        public string TaxCodeDescription
        {
            get
            {
                // Needs a positive id and a loaded list. SingleOrDefault throws
                // InvalidOperationException if two codes share an id, whereas
                // TaxCodeDescriptionHolder uses FirstOrDefault and takes the first match.
                if (GlobalVars.GlobalListTaxesCodes != null && _taxCodeId > 0)
                {
                    XConfigTaxCodeBE tmp = GlobalVars.GlobalListTaxesCodes.SingleOrDefault(o => o.Id == _taxCodeId);
                    if (tmp != null)
                        return tmp.Description;
                }
                return "";
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(31652)]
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

        [System.ComponentModel.Browsable(false)]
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

        [System.ComponentModel.Browsable(false)]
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

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(180)]
        [DisplayNameLocalized(31653)]
        public string RegionDescriptionHolder
        {
            get
            {
                if (GlobalVars.GlobalListRegions != null && _regionId > 0)
                {
                    // Builds text such as [N] North (Country) from the region's KeyId and
                    // Description and its country description.
                    XConfigRegionBE tmp = GlobalVars.GlobalListRegions.SingleOrDefault(o => o.Id == _regionId);
                    if (tmp != null)
                        return "[" + tmp.KeyId + "] " + tmp.Description + " (" + tmp.CountryDescriptionHolder + ")";
                }
                return "";
            }
            // Assignments are discarded because the text is always rebuilt from RegionId. The same
            // holds for the other holders that have an empty setter.
            set
            {
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists)]
        [ColumnWidth(180)]
        [DisplayNameLocalized(31654)]
        public string TaxFullDescriptionHolder
        {
            get
            {
                if (GlobalVars.GlobalListTaxes != null && _taxId > 0)
                {
                    // For tax id 3 at a rate of 23 with description Normal this yields [3] 23.00%
                    // Normal, with the current culture's decimal separator. SingleOrDefault throws
                    // if two taxes share an id.
                    XConfigTaxesBE tmp = GlobalVars.GlobalListTaxes.SingleOrDefault(o => o.Id == _taxId);
                    if (tmp != null)
                        return "[" + tmp.Id.ToString() + "] " + tmp.Tax.ToString("0.00") + "% " + tmp.Description;
                }
                return "";
            }
            set
            {
            }
        }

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

        public string TaxCodeDescriptionHolder
        {
            get
            {
                // There is no positive-id check here, unlike TaxCodeDescription, so an id of 0 is
                // still looked up. A match gives text such as 5 - Description.
                if (GlobalVars.GlobalListTaxesCodes == null)
                    return "";

                XConfigTaxCodeBE tmp = GlobalVars.GlobalListTaxesCodes.FirstOrDefault(o => o.Id == TaxCodeId);

                if (tmp != null)
                    return tmp.Id.ToString() + " - " + tmp.Description;
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// Shallow copy that also copies _initialHashCode, so the clone's HasChanges compares
        /// against the baseline taken for the original.
        /// </summary>
        public XConfigTaxGroupBE Clone()
        {
            return (XConfigTaxGroupBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (this._initialHashCode != this.GetHashCode())
            {
                return true;
            }
            return false;
        }
    }

    public class XConfigTaxExemptionBE
    {
        private int _initialHashCode;
        private string _keyId;
        private string _description;
        private string _documentDescription;

        public XConfigTaxExemptionBE()
        {
            _initialHashCode = GetHashCode();
        }

        public string KeyId
        {
            get
            {
                return _keyId;
            }
            set
            {
                _keyId = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public string DocumentDescription
        {
            get
            {
                return _documentDescription;
            }
            set
            {
                _documentDescription = value;
            }
        }

        /// <summary>
        /// Shallow copy. The copy shares the original's string instances, and because strings are
        /// immutable, a later assignment on either object leaves the other unchanged.
        /// </summary>
        public XConfigTaxExemptionBE Clone()
        {
            return (XConfigTaxExemptionBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (this._initialHashCode != this.GetHashCode())
            {
                return true;
            }
            return false;
        }
    }

    [ClassTranslation(36529)]
    public class XConfigTaxTypeBE
    {
        private int _initialHashCode;
        private string _keyId;
        private string _description;

        public XConfigTaxTypeBE()
        {
            // The baseline is taken while both fields are still null, giving 16337 (17 * 31 = 527,
            // then 527 * 31 = 16337). Values from an object initializer are set after this, so
            // such an object reports changes as soon as either field is non-null.
            _initialHashCode = ComputeStateHash();
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(36530)]
        [ColumnWidth(75)]
        public string KeyId
        {
            get
            {
                return this._keyId;
            }
            set
            {
                this._keyId = value;
            }
        }

        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        [DisplayNameLocalized(36531)]
        [ColumnWidth(300)]
        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
            }
        }

        public XConfigTaxTypeBE Clone()
        {
            return (XConfigTaxTypeBE)this.MemberwiseClone();
        }

        /// <summary>
        /// Recomputes the hash from KeyId and Description. Different text that happens to produce
        /// an equal hash reads as unchanged.
        /// </summary>
        public bool HasChanges()
        {
            if (this._initialHashCode != this.ComputeStateHash())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Combines both fields with the 17/31 pattern and counts a null field as 0. Unchecked lets
        /// the multiplication wrap around instead of throwing when checked arithmetic is enabled.
        /// </summary>
        private int ComputeStateHash()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (this._keyId == null ? 0 : this._keyId.GetHashCode());
                hash = hash * 31 + (this._description == null ? 0 : this._description.GetHashCode());
                return hash;
            }
        }
    }
}
