/*
 * Holds one payment line of a receipt: its payment type, currency, rate, net amount and mechanism,
 * an exchange flag, GUIDs, and optional bank or voucher details. The constructor records a hash of
 * all this state. HasChanges recomputes that hash to tell whether anything was modified
 * afterwards. Clone produces a shallow copy that carries the same snapshot.
 */
namespace RalnoRa.Entities {
    #region Using directives.
    using System;
    using System.Web;
    using System.Xml.Serialization;

    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    #endregion

    public partial class ReceiptPaymentDetailBE {

        #region Private fields.

        /// <summary>
        /// Hash of the field state taken in the constructor, when every field still has its default
        /// value.
        /// </summary>
        private int _initialHashCode;
        private Int32 _id;
        private Int32 _idBody;
        private Int32 _paymentTypeId;
        private Int32 _currencyId;
        private Decimal _currencyRate;
        private Decimal _netAmount;
        private String _paymentMechanism;
        private Boolean _isChange;

        private Guid _childGuid;
        private PaymentBankDetail _paymentBankDetail;
        private Guid _documentGuid;
        private Guid _guid;
        public Guid DocumentGuid {
            get { return _documentGuid; }
            set { _documentGuid = value; }
        }

        public Guid Guid {
            get { return _guid; }
            set { _guid = value; }
        }
        #endregion

        /// <summary>
        /// The snapshot runs before any object initializer, so values set in an initializer already
        /// count as changes.
        /// </summary>
        public ReceiptPaymentDetailBE() {
            _initialHashCode = ComputeStateHash();
        }

        #region Public properties.

        public Int32 Id {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// (FK ReceiptPaymentBody) 
        /// </summary>
        // ReSharper disable once InconsistentNaming
        public Int32 IdBody {
            get { return _idBody; }
            set { _idBody = value; }
        }

        /// <summary>
        /// (FK PaymentType) 
        /// </summary>
        public Int32 PaymentTypeId {
            get { return _paymentTypeId; }
            set { _paymentTypeId = value; }
        }

        /// <summary>
        /// (FK Currency) 
        /// </summary>
        public Int32 CurrencyId {
            get { return _currencyId; }
            set { _currencyId = value; }
        }

        /// <summary>
        /// Currency exchange rate applied.
        /// </summary>
        public Decimal CurrencyRate {
            get { return _currencyRate; }
            set { _currencyRate = value; }
        }

        /// <summary>
        /// Total without VAT.
        /// </summary>
        public Decimal NetAmount {
            get { return _netAmount; }
            set { _netAmount = value; }
        }

        /// <summary>
        /// Payment Mechanism of a payment type
        /// </summary>
        public String PaymentMechanism {
            get { return _paymentMechanism; }
            set { _paymentMechanism = value; }
        }

        /// <summary>
        /// Is a payment of exchanged products
        /// </summary>
        public Boolean IsChange {
            get { return _isChange; }
            set { _isChange = value; }
        }

        public Guid ChildGuid {
            get { return _childGuid; }
            set { _childGuid = value; }
        }

        public PaymentBankDetail PaymentBankDetail {
            get { return _paymentBankDetail; }
            set { _paymentBankDetail = value; }
        }

        private VoucherPaymentDetail _voucherPaymentDetail;
        public VoucherPaymentDetail VoucherPaymentDetail {
            get { return _voucherPaymentDetail; }
            set { _voucherPaymentDetail = value; }
        }

        #endregion

        #region Public methods.

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public ReceiptPaymentDetailBE Clone() {
            // MemberwiseClone copies field by field. The clone shares the PaymentBankDetail and
            // VoucherPaymentDetail instances with the original and inherits its _initialHashCode.
            return (ReceiptPaymentDetailBE) this.MemberwiseClone();
        }

        /// <summary>
        /// Method to check for any object change after it has been initialize.
        /// </summary>
        public bool HasChanges() {
            // True only if the state hash differs from the one taken in the constructor.
            if (_initialHashCode != ComputeStateHash())
                return true;

            // A modification that yields the same 32-bit hash is also read as no change.
            return false;
        }

        /// <summary>
        /// Mixes all 13 fields in a fixed order with seed 17 and multiplier 31, letting overflow
        /// wrap inside unchecked. For example, 17*31 + 5 = 532 is the running value after an _id of
        /// 5, and each later field is added on top of it.
        /// </summary>
        private int ComputeStateHash() {
            unchecked {
                int hash = 17;
                hash = hash * 31 + _id.GetHashCode();
                hash = hash * 31 + _idBody.GetHashCode();
                hash = hash * 31 + _paymentTypeId.GetHashCode();
                hash = hash * 31 + _currencyId.GetHashCode();
                hash = hash * 31 + _currencyRate.GetHashCode();
                hash = hash * 31 + _netAmount.GetHashCode();
                // Null contributes 0, so a null mechanism never throws while hashing.
                hash = hash * 31 + (_paymentMechanism == null ? 0 : _paymentMechanism.GetHashCode());
                hash = hash * 31 + _isChange.GetHashCode();
                hash = hash * 31 + _childGuid.GetHashCode();
                hash = hash * 31 + _documentGuid.GetHashCode();
                hash = hash * 31 + _guid.GetHashCode();
                // The nested details contribute whatever their own GetHashCode returns, and 0 when
                // null.
                hash = hash * 31 + (_paymentBankDetail == null ? 0 : _paymentBankDetail.GetHashCode());
                hash = hash * 31 + (_voucherPaymentDetail == null ? 0 : _voucherPaymentDetail.GetHashCode());
                return hash;
            }
        }
        #endregion
    }
}
