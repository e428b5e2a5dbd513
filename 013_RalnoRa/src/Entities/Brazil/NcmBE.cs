/*
 * Holds one tax-rate record (a code, two strings, a table number and four decimal rates) and
 * reports whether any of those values changed after construction. The constructor hashes the
 * fields while they are still at their defaults. HasChanges hashes them again and compares the two
 * results, and Clone copies every field, including that saved hash.
 */
using System;

namespace RalnoRa.Entities.Brazil
{
    public class NcmBE
    {
        /// <summary>
        /// Written only in the constructor, so changes are always measured against the all-default
        /// state of zeros and nulls, not against values set later.
        /// </summary>
        private int _initialHashCode;
        private int _code;
        private string _ex;
        private int _table;
        private string _description;
        private decimal _nationalTax;
        private decimal _importedTax;
        private decimal _stateTax;
        private decimal _municipalTax;

        public NcmBE()
        {
            _initialHashCode = ComputeStateHash();
        }

        public int Code
        {
            get { return _code; }
            set { _code = value; }
        }

        public string Ex
        {
            get { return _ex; }
            set { _ex = value; }
        }

        public int Table
        {
            get { return _table; }
            set { _table = value; }
        }

        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public decimal NationalTax
        {
            get { return _nationalTax; }
            set { _nationalTax = value; }
        }

        public decimal ImportedTax
        {
            get { return _importedTax; }
            set { _importedTax = value; }
        }

        public decimal StateTax
        {
            get { return _stateTax; }
            set { _stateTax = value; }
        }

        public decimal MunicipalTax
        {
            get { return _municipalTax; }
            set { _municipalTax = value; }
        }

        /// <summary>
        /// Last day on which the rates of the NCM table this record came from are valid.
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        /// <summary>
        /// MemberwiseClone copies every field, so the copy keeps the original's construction-time
        /// hash, and HasChanges on the copy compares against that same starting point.
        /// </summary>
        public NcmBE Clone()
        {
            return (NcmBE)this.MemberwiseClone();
        }

        /// <summary>
        /// Compares a hash of the current field values against the one taken at construction.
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
        /// Folds the eight rate-record fields together in a fixed order with a multiply-by-31 step,
        /// counting null strings as 0. For example, a Code of 5 gives 17*31+5 = 532 after the first
        /// step. ExpirationDate is not part of the hash, so changing only that date does not make
        /// HasChanges return true.
        /// </summary>
        private int ComputeStateHash()
        {
            // unchecked lets the repeated multiplication wrap around instead of throwing
            // OverflowException when the build checks arithmetic.
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + _code.GetHashCode();
                hash = hash * 31 + (_ex == null ? 0 : _ex.GetHashCode());
                hash = hash * 31 + _table.GetHashCode();
                hash = hash * 31 + (_description == null ? 0 : _description.GetHashCode());
                hash = hash * 31 + _nationalTax.GetHashCode();
                hash = hash * 31 + _importedTax.GetHashCode();
                hash = hash * 31 + _stateTax.GetHashCode();
                hash = hash * 31 + _municipalTax.GetHashCode();
                return hash;
            }
        }
    }
}
