/*
 * Forwards insert, update, delete and select of invoice payment detail records to static Db
 * methods, adding no checks of its own. GetInstance lazily creates one shared instance. A single
 * record can be carried on an instance through the InvoicePaymentDetails property or the
 * one-argument constructor.
 */
namespace RalnoRa.Business
{
    using RalnoRa.Data;
    using RalnoRa.Entities;

    public class InvoicePaymentDetailsBO
    {
        /// <summary>
        /// Shared instance, created on the first GetInstance call.
        /// </summary>
        private static InvoicePaymentDetailsBO _instance;

        private InvoicePaymentDetailsBE _invoicePaymentDetail;

        public static InvoicePaymentDetailsBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new InvoicePaymentDetailsBO();
            }
            return _instance;
        }

        public InvoicePaymentDetailsBO()
        {
        }

        public InvoicePaymentDetailsBO(InvoicePaymentDetailsBE invoicePaymentDetail)
        {
            this._invoicePaymentDetail = invoicePaymentDetail;
        }

        public InvoicePaymentDetailsBE InvoicePaymentDetails
        {
            get
            {
                return _invoicePaymentDetail;
            }
            set
            {
                _invoicePaymentDetail = value;
            }
        }

        /// <summary>
        /// Each data method works on its argument, not on the record held in the property, and
        /// returns Db's int result unchanged.
        /// </summary>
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

        public InvoicePaymentDetailsBE DbSelect(int invoicePaymentDetailId)
        {
            return Db.InvoicePaymentDetailsSelect(invoicePaymentDetailId);
        }
    }
}
