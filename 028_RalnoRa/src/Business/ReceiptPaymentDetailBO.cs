/*
 * Wraps one receipt payment detail entity and passes insert, update, delete and select-by-id calls
 * for that entity type straight to the static Db layer. Nothing is checked or changed here, so
 * each method returns whatever the matching Db method returns.
 */
using System;
using System.Data.Common;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Language;
using RalnoRa.Services;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class ReceiptPaymentDetailBO
    {
        #region Constructors

        /// <summary>
        /// Holds the entity given to the constructor or the property. The Db methods below never
        /// read it; each acts only on the entity passed to it.
        /// </summary>
        private ReceiptPaymentDetailBE _receiptPaymentDetail;
        public ReceiptPaymentDetailBO() { }

        public ReceiptPaymentDetailBO(ReceiptPaymentDetailBE receiptPaymentDetail)
        {
            _receiptPaymentDetail = receiptPaymentDetail;
        }

        public ReceiptPaymentDetailBE ReceiptPaymentDetail
        {
            get
            {
                return _receiptPaymentDetail;
            }

            set
            {
                _receiptPaymentDetail = value;
            }
        }

        #endregion Constructors

        #region Public Methods

        public int DbInsert(ReceiptPaymentDetailBE receiptPaymentDetail)
        {
            return Db.ReceiptPaymentDetailInsert(receiptPaymentDetail);
        }

        public int DbUpdate(ReceiptPaymentDetailBE receiptPaymentDetail)
        {
            return Db.ReceiptPaymentDetailUpdate(receiptPaymentDetail);
        }

        public int DbDelete(ReceiptPaymentDetailBE receiptPaymentDetail)
        {
            return Db.ReceiptPaymentDetailDelete(receiptPaymentDetail);
        }

        /// <summary>
        /// Looks the row up by id alone. The entity it returns is not stored in the held field.
        /// </summary>
        public ReceiptPaymentDetailBE DbSelect(Int32 receiptPaymentDetailId)
        {
            return Db.ReceiptPaymentDetailSelect(receiptPaymentDetailId);
        }

        #endregion Public Methods
    }
}
