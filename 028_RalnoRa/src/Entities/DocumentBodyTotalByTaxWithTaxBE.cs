/*
 * Plain holder pairing an integer tax id with a decimal tax value and a decimal total; it has no
 * logic, and all three values start at 0 until set.
 */
namespace RalnoRa.Entities
{
    public class DocumentBodyTotalByTaxWithTaxBE
    {

        #region Fields    

        private int _taxId;
        private decimal _taxValue;
        private decimal _total;

        #endregion

        #region Constructors

        public DocumentBodyTotalByTaxWithTaxBE()
        {
        }

        #endregion

        #region Properties

        public int TaxId
        {
            get { return _taxId; }
            set { _taxId = value; }
        }
        public decimal TaxValue
        {
            get { return _taxValue; }
            set { _taxValue = value; }
        }
        public decimal Total
        {
            get { return _total; }
            set { _total = value; }
        }

        #endregion

    }
}
