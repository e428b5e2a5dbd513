/*
 * Holds per-tax amounts: a tax id plus decimal TaxValue, TotalIncome, TotalTaxes and Total, each a
 * plain get/set property. The empty constructor leaves every value at 0, and nothing here computes
 * or checks the totals against each other, so callers must keep them consistent.
 */
namespace RalnoRa.Entities {
    public class TaxValueBE {

        private int _taxId;
        private decimal _taxValue;
        private decimal _totalIncome;
        private decimal _totalTaxes;
        private decimal _total;

        public TaxValueBE() {
        }

        public int TaxId {
            get {
                return this._taxId;
            }
            set {
                this._taxId = value;
            }
        }

        public decimal TaxValue {
            get {
                return this._taxValue;
            }
            set {
                this._taxValue = value;
            }
        }

        public decimal TotalIncome {
            get {
                return this._totalIncome;
            }
            set {
                this._totalIncome = value;
            }
        }

        public decimal TotalTaxes {
            get {
                return this._totalTaxes;
            }
            set {
                this._totalTaxes = value;
            }
        }

        public decimal Total {
            get {
                return this._total;
            }
            set {
                this._total = value;
            }
        }
    }
}
