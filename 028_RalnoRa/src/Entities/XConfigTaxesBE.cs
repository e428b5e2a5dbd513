/*
 * Holds a tax rate record: description, rate, document text, tax code, type, exemption key and a
 * sync timestamp. The constructor snapshots GetHashCode for HasChanges, stamps SyncStamp with the
 * local time, and sets ExemptionKeyId to an empty string rather than null. Clone gives a shallow
 * copy that carries the same snapshot.
 */
using System;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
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

        public XConfigTaxesBE()
        {
            // The snapshot is taken before _syncStamp and _exemptionKeyId are assigned. If the
            // inherited hash covers those fields, the baseline reflects their default values, not
            // the values set just below.
            _initialHashCode = GetHashCode();
            // SyncStamp starts as the local time of construction until it is assigned.
            _syncStamp = DateTime.Now;
            // ExemptionKeyId starts empty rather than null, so string members can be called on it
            // without a null check until something assigns null.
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
            // No range check is made, so negative or very large rates are stored as given.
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

        // A shallow copy, including _initialHashCode, so the clone's HasChanges uses the
        // original's snapshot.
        public XConfigTaxesBE Clone()
        {
            return (XConfigTaxesBE)this.MemberwiseClone();
        }

        // Returns true as soon as the current GetHashCode differs from the constructor snapshot.
        // Equal hashes count as unchanged.
        public bool HasChanges()
        {
            if (_initialHashCode != this.GetHashCode())
                return true;
            return false;
        }
    }

    #region Entity with extra attributes

    #endregion

    #region Entity not from database
    #endregion
}
