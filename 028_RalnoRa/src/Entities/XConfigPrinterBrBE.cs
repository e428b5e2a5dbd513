/*
 * Holds printer settings stored as int flags and codes, plus change tracking. The constructor
 * records a hash of all seven fields, HasChanges recomputes the hash and compares, and Clone
 * copies every field, including the recorded hash.
 */
using System.Drawing.Design;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public class XConfigPrinterBrBE
    {
        private int _initialHashCode;
        private int _id;

        #region System atributes - Do NOT change ANY of the names or types of the members of this class since this are used by reflection
        private int _informCpfBeforeInvoice;
        private int _includeTaxWaiter;
        private int _taxWaiterType;
        private int _paperCutAutomatically;
        private int _reductionZonClosingDay;
        private int _includeOrderNumber;

        #endregion

        public XConfigPrinterBrBE()
        {
            // Called before any property is set, so the baseline is the hash of all zeros.
            // HasChanges therefore reports whether the current values hash differently from that
            // zero state.
            _initialHashCode = ComputeStateHash();
        }

        private int ComputeStateHash()
        {
            unchecked
            {
                // Each step is hash * 31 + field with unchecked wrap-around. _id is multiplied by
                // 31 six more times, so raising it by 1 moves the hash by 31^6 = 887503681, while
                // raising _includeOrderNumber by 1 moves it by exactly 1.
                int hash = 17;
                hash = hash * 31 + _id;
                hash = hash * 31 + _informCpfBeforeInvoice;
                hash = hash * 31 + _includeTaxWaiter;
                hash = hash * 31 + _taxWaiterType;
                hash = hash * 31 + _paperCutAutomatically;
                hash = hash * 31 + _reductionZonClosingDay;
                hash = hash * 31 + _includeOrderNumber;
                return hash;
            }
        }

        #region System properties - Do NOT change the getters/setters since this are used by reflection

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int InformCpfBeforeInvoice
        {
            get { return _informCpfBeforeInvoice; }
            set { _informCpfBeforeInvoice = value; }
        }

        public int IncludeTaxWaiter
        {
            get { return _includeTaxWaiter; }
            set { _includeTaxWaiter = value; }
        }

        public int TaxWaiterType
        {
            get { return _taxWaiterType; }
            set { _taxWaiterType = value; }
        }

        public int PaperCutAutomatically
        {
            get { return _paperCutAutomatically; }
            set { _paperCutAutomatically = value; }
        }

        public int ReductionZonClosingDay
        {
            get { return _reductionZonClosingDay; }
            set { _reductionZonClosingDay = value; }
        }

        public int IncludeOrderNumber
        {
            get { return _includeOrderNumber; }
            set { _includeOrderNumber = value; }
        }
        
        #endregion

        /// <summary>
        /// A shallow copy. With only int fields the clone is fully independent, but it keeps the
        /// original's baseline hash.
        /// </summary>
        public XConfigPrinterBrBE Clone()
        {
            return (XConfigPrinterBrBE)this.MemberwiseClone();
        }

        /// <summary>
        /// True when the current field hash differs from the constructor-time value. Equal hashes
        /// count as unchanged.
        /// </summary>
        public bool HasChanges()
        {
            if (_initialHashCode != this.ComputeStateHash())
                return true;
            return false;
        }
    }
}
