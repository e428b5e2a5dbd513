using System;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Tax rate definition, unique by Id, with a code, a type and an optional exemption.
    /// </summary>
    [ClassTranslation(31002)]
    [UniqueKeyId(new string[] {"Id"})]
    public class XConfigTaxesBE : ExtendableObject
    {
        private int _initialHashCode;
        private int _id;

        #region System atributes - Do NOT change ANY of the names or types of the members of this class since this are used by reflection

        private string _description;
        private decimal _tax;
        private string _documentDescription;
        private string _taxCode;
        private DateTime _syncStamp;
        private string _taxType;
        private string _exemptionKeyId;
        #endregion

        // The hash is captured before SyncStamp and ExemptionKeyId are assigned.
        public XConfigTaxesBE()
        {
            _initialHashCode = GetHashCode();
            _syncStamp = DateTime.Now;
            // ExemptionKeyId starts as an empty string rather than null, so a new tax has no
            // exemption and can be compared without null checks.
            _exemptionKeyId = string.Empty;
        }

        #region System properties - Do NOT change the getters/setters since this are used by reflection

        [DisplayNameLocalized(31655), ColumnWidth(75), BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists)]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DisplayNameLocalized(31656), ColumnWidth(150), BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists)]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        [DisplayNameLocalized(31657), BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists)]
        public decimal Tax
        {
            get { return _tax; }
            set { _tax = value; }
        }

        [DisplayNameLocalized(31658), BrowsableFlags(BrowsableFlagTypes.InLists), ColumnWidth(380)]
        public string DocumentDescription
        {
            get { return _documentDescription; }
            set { _documentDescription = value; }
        }

        [DisplayNameLocalized(31659), BrowsableFlags(BrowsableFlagTypes.InGrids | BrowsableFlagTypes.InLists)]
        public string TaxCode
        {
            get { return _taxCode; }
            set { _taxCode = value; }
        }

        [Browsable(false)]
        public DateTime SyncStamp
        {
            get { return _syncStamp; }
            set { _syncStamp = value; }
        }
        
        [Browsable(false), ColumnWidth(80), DisplayNameLocalized(31780)]
        public string TaxType
        {
            get { return _taxType; }
            set { _taxType = value; }
        }

        [Browsable(false)]
        public string ExemptionKeyId
        {
            get { return _exemptionKeyId; }
            set { _exemptionKeyId = value; }
        }
        #endregion

        public XConfigTaxesBE Clone()
        {
            return (XConfigTaxesBE)this.MemberwiseClone();
        }

        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
    }

    #region Entity with extra attributes

    /// <summary>
    /// Tax rate carrying computed amounts: main and secondary tax, incidence, total and rounding.
    /// It is not a separate persisted record.
    /// </summary>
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

        /// <summary>
        /// The base constructor still runs, setting SyncStamp and the empty ExemptionKeyId.
        /// </summary>
        public TaxValue()
        {
        }

        public int SecondaryId
        {
            get { return _secondaryId; }
            set { _secondaryId = value; }
        }

        public decimal SecondaryTax
        {
            get { return _secondaryTax; }
            set { _secondaryTax = value; }
        }

        public decimal TaxAmount
        {
            get { return _taxAmount; }
            set { _taxAmount = value; }
        }

        public decimal MainTaxAmount
        {
            get { return _mainTaxAmount; }
            set { _mainTaxAmount = value; }
        }

        public decimal SecondaryTaxAmount
        {
            get { return _secondaryTaxAmount; }
            set { _secondaryTaxAmount = value; }
        }

        public decimal TaxIncidenceAmount
        {
            get { return _taxIncidenceAmount; }
            set { _taxIncidenceAmount = value; }
        }

        public decimal TaxTotalAmount
        {
            get { return _taxTotalAmount; }
            set { _taxTotalAmount = value; }
        }

        public decimal NetRoundValue
        {
            get { return _netRoundValue; }
            set { _netRoundValue = value; }
        }

        public decimal TotalRoundValue
        {
            get { return _totalRoundValue; }
            set { _totalRoundValue = value; }
        }

        /// <summary>
        /// Hides the base Clone. A call through an XConfigTaxesBE reference returns the base type,
        /// but MemberwiseClone still creates a TaxValue with all amounts copied.
        /// </summary>
        public new TaxValue Clone()
        {
            return (TaxValue)this.MemberwiseClone();
        }
    }
    #endregion

    #region Entity not from database
    /// <summary>
    /// Exemption reason, built in memory rather than read from the database. Its KeyId is what
    /// XConfigTaxesBE.ExemptionKeyId refers to.
    /// </summary>
    public class XConfigTaxExemptionBE
    {
        private int _initialHashCode;
        private string _keyId;
        private string _description;
        private string _documentDescription;

        /// <summary>
        /// This class has no base type. GetHashCode here is object's identity hash, which field
        /// edits do not change.
        /// </summary>
        public XConfigTaxExemptionBE()
        {
            _initialHashCode = this.GetHashCode();
        }

        public string KeyId
        {
            get { return _keyId; }
            set { _keyId = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public string DocumentDescription
        {
            get { return _documentDescription; }
            set { _documentDescription = value; }
        }

        public XConfigTaxExemptionBE Clone()
        {
            return (XConfigTaxExemptionBE)this.MemberwiseClone();
        }

        public bool HasChanges() {
            if (_initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
    }
    #endregion
}
