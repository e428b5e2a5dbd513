/*
 * Holds one payment line of an invoice: invoice, series, document type, currency and rate, payment
 * type and amount, plus optional bank and voucher details. Several display properties are computed
 * on each read from shared global lists, so the payment type description and the currency symbol,
 * key and mask follow whatever GlobalVars holds at that moment. The Total setter pushes the amount
 * into an attached PaymentBankDetail, so the two stay equal only when the detail is attached
 * before the total is set. Clone gives a shallow copy that shares the bank and voucher detail
 * objects with the source.
 */
using System;
using System.Linq;

using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    public partial class InvoicePaymentDetailsBE
    {
        private int _id;
        private int _invoiceNumber;
        private int _serieId;
        private int _documentTypeId;
        private int _currencyId;
        private decimal _currencyRate;
        private int _paymentTypeId;
        private decimal _total;
        private string _paymentMechanism;

        /// <summary>
        /// Marks a change line; it flips the sign of negative totals in TotalHolder and appends a
        /// translated suffix to Description.
        /// </summary>
        private bool _isChange;
        private decimal _tipValue;
        private Guid _childGuid;
        private PaymentBankDetail _paymentBankDetail;
        private VoucherPaymentDetail _voucherPaymentDetail;
        private int _businessAccountId;
        private string _directDebitId;

        /// <summary>
        /// Leaves every field at its default, so PaymentBankDetail and VoucherPaymentDetail start
        /// null and both visibility flags read false.
        /// </summary>
        public InvoicePaymentDetailsBE()
        {
        }

        /// <summary>
        /// Sets the core payment values; Id, ChildGuid, the bank and voucher details,
        /// BusinessAccountId and DirectDebitId stay at their defaults.
        /// </summary>
        public InvoicePaymentDetailsBE
            (int invoiceNumber, int serieId,
            int documentTypeId, int currencyId,
            decimal currencyRate, int paymentTypeId,
            decimal total, string paymentMechanism, bool isChange, decimal tipValue)
        {
            _invoiceNumber = invoiceNumber;
            _serieId = serieId;
            _documentTypeId = documentTypeId;
            _currencyId = currencyId;
            _currencyRate = currencyRate;
            _paymentTypeId = paymentTypeId;
            _total = total;
            this._paymentMechanism = paymentMechanism;
            this._isChange = isChange;
            this._tipValue = tipValue;
        }

        #region Properties

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public int InvoiceNumber
        {
            get { return _invoiceNumber; }
            set { _invoiceNumber = value; }
        }

        public int SerieId
        {
            get { return _serieId; }
            set { _serieId = value; }
        }

        public int DocumentTypeId
        {
            get { return _documentTypeId; }
            set { _documentTypeId = value; }
        }

        public int CurrencyId
        {
            get { return _currencyId; }
            set { _currencyId = value; }
        }

        public decimal CurrencyRate
        {
            get { return _currencyRate; }
            set { _currencyRate = value; }
        }

        public int PaymentTypeId
        {
            get { return _paymentTypeId; }
            set { _paymentTypeId = value; }
        }

        public decimal Total
        {
            get { return _total; }
            set
            {
                _total = value;
                // Keeps the bank detail amount equal to the line total. The PaymentBankDetail
                // setter does not copy Total, so a detail attached after this runs keeps its own
                // Amount until Total is set again.
                if (IsPaymentBankDetailVisible)
                {
                    PaymentBankDetail.Amount = value;
                }
            }
        }

        public decimal TotalHolder
        {
            get
            {
                // Only change lines are flipped: a Total of -5.50 with IsChange true gives 5.50,
                // while -5.50 on an ordinary line stays -5.50, and positive totals pass through
                // unchanged.
                if (_isChange && _total < 0)
                {
                    return _total * -1;
                }

                return _total;
            }
        }

        public String Description
        {
            get
            {
                // Stays an empty string when the payment type list is not loaded or has no entry
                // with this PaymentTypeId.
                string ret = "";
                if (GlobalVars.GlobalListPaymentType != null)
                {
                    PaymentTypeBE item =
                        (from p in GlobalVars.GlobalListPaymentType
                         where p.Id == _paymentTypeId
                         select p).FirstOrDefault();

                    if (item != null)
                    {
                        ret = item.Description;

                        if (_isChange)
                        {
                            // The translated suffix follows a space, so the same payment type
                            // reads differently on a change line than on a payment line.
                            ret += " " + Localization.Language.Translate(38902);
                        }
                    }
                }
                return ret;
            }
        }

        public DocumentCurrencyBE OriginalCurrency
        {
            get
            {
                // Scans the list again on every read, and the first currency with a matching Id
                // wins.
                for (int i = 0; i < GlobalVars.GlobalCurrencyList.Count; i++)
                {
                    if (_currencyId == GlobalVars.GlobalCurrencyList[i].Id)
                        return GlobalVars.GlobalCurrencyList[i];
                }
                // An unknown CurrencyId yields a fresh default currency object rather than null,
                // so the properties below can dereference it without a null check.
                return new DocumentCurrencyBE();
            }
        }

        public string OriginalCurrencySymbol
        {
            // Each currency property repeats the OriginalCurrency lookup, so reading several of
            // them scans the list once per property.
            get { return OriginalCurrency.Symbol; }
        }

        public string OriginalCurrencyKeyId
        {
            get { return OriginalCurrency.KeyId; }
        }

        public int OriginalCurrencyPosition
        {
            get { return OriginalCurrency.SymbolPosition; }
        }

        // código do pagamento efectuado (referência mbway, código multibanco)
        public string PaymentMechanism
        {
            get { return _paymentMechanism; }
            set { _paymentMechanism = value; }
        }

        public bool IsChange
        {
            get { return _isChange; }
            set { _isChange = value; }
        }

        public decimal TipValue
        {
            get { return _tipValue; }
            set { _tipValue = value; }
        }

        public bool SendToCheckingAccountHolder { get; set; }

        public string ImagePath { get; set; }

        public string MaskCurrency
        {
            get { return OriginalCurrency.MaskCurrency(false, true); }
        }

        public Guid ChildGuid
        {
            get { return _childGuid; }
            set { _childGuid = value; }
        }

        public PaymentBankDetail PaymentBankDetail
        {
            get { return _paymentBankDetail; }
            set { _paymentBankDetail = value; }
        }

        /// <summary>
        /// True whenever a bank detail object is attached; the Total setter uses this to decide
        /// whether to sync the amount.
        /// </summary>
        public bool IsPaymentBankDetailVisible
        {
            get
            {
                if (this.PaymentBankDetail != null)
                    return true;
                else
                    return false;
            }
        }

        public bool IsPaymentVoucherDetailVisible
        {
            get
            {
                if (this.VoucherPaymentDetail != null)
                    return true;
                else
                    return false;
            }
        }

        public VoucherPaymentDetail VoucherPaymentDetail
        {
            get { return _voucherPaymentDetail; }
            set { _voucherPaymentDetail = value; }
        }

        public int BusinessAccountId
        {
            get { return _businessAccountId; }
            set { _businessAccountId = value; }
        }

        public string DirectDebitId
        {
            get { return _directDebitId; }
            set { _directDebitId = value; }
        }

        #endregion

        #region Public

        public InvoicePaymentDetailsBE Clone()
        {
            // Value fields are copied, but PaymentBankDetail and VoucherPaymentDetail are the same
            // objects as in the source, so setting Total on the copy also changes the source's
            // bank detail Amount.
            return (InvoicePaymentDetailsBE)this.MemberwiseClone();
        }

        #endregion

    }
}
