/*
 * Passes invoice payment detail rows to the Db layer for insert, update, delete and select by id,
 * and can hold one InvoicePaymentDetailsBE for a caller through its property.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class InvoicePaymentDetailsBO
    {
        /// <summary>
        /// Created on the first GetInstance call and reused after that; instances made with the
        /// public constructors are separate from it and hold their own detail object.
        /// </summary>
        private static InvoicePaymentDetailsBO _instance;
        private InvoicePaymentDetailsBE _invoicePaymentDetail;
        
        public InvoicePaymentDetailsBO()
        {
        }

        public InvoicePaymentDetailsBO( InvoicePaymentDetailsBE invoicePaymentDetail)
        { 
            _invoicePaymentDetail = invoicePaymentDetail;
        }

        public static InvoicePaymentDetailsBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new InvoicePaymentDetailsBO();
            }
            return _instance;
        }

        public InvoicePaymentDetailsBE InvoicePaymentDetails
        {
            get { return _invoicePaymentDetail; }
            set { _invoicePaymentDetail = value; }
        }

        #region Functions DB

        public int DbInsert(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            return Db.InvoicePaymentDetailsInsert(invoicePaymentDetail);
        }


        public int DbUpdate(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            return Db.InvoicePaymentDetailsUpdate(invoicePaymentDetail);
        }
        
        
        public int DbDelete(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            return Db.InvoicePaymentDetailsDelete(invoicePaymentDetail);
        }


        /// <summary>
        /// Returns whatever Db.InvoicePaymentDetailsSelect gives for the id, with no extra handling
        /// here.
        /// </summary>
        public InvoicePaymentDetailsBE DbSelect(int invoicePaymentDetailId)
        {
            return Db.InvoicePaymentDetailsSelect(invoicePaymentDetailId);
        }

        #endregion
    }
}
