using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Business.SIBS;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The MB WAY dialog (022 PaymentMBWayDetailsView) of a payment line: Ok pushes the payment
    /// of the amount to the customer's phone through SIBS and asks the view for its one-second
    /// timer; each tick (SaveDocumentAfterMBWayResponse) counts down and reads how the request
    /// ended. Paid: PaymentMBWayDetail holds the transaction and the dialog closes. Refused,
    /// failed or out of time: the inputs are unlocked for another try.
    /// </summary>
    public class PaymentMBWayDetailsViewModel : BindableBase
    {
        private readonly InvoicePaymentDetailsBE _paymentDetail;
        private readonly string _documentIdentifier;
        private SIBSPaymentManager _manager;
        private CancellationTokenSource _cts;
        private Task<EnumSIBSTransactionStatus> _payment;
        private bool _isPhoneNumberControlEnabled = true;
        private bool _ischeckCountryEnabled = true;
        private bool _iscomboBusinessAccountEnabled = true;
        private bool _isSaveEnabled = true;

        /// <summary>Seconds left for the customer to accept the payment on the phone.</summary>
        public int remainingSeconds = 300;

        public event Action RequestTimerInitialization;
        public event Action RequestTimerStopTimer;
        public event EventHandler RequestCancelClicked;

        public PaymentMBWayDetailsViewModel(InvoicePaymentDetailsBE paymentDetail, decimal amount, string documentIdentifier, string phoneNumber)
        {
            _paymentDetail = paymentDetail;
            _documentIdentifier = documentIdentifier;
            Amount = amount != 0 ? amount : paymentDetail.Total;
            PhoneNumber = phoneNumber ?? string.Empty;
            BusinessAccountId = paymentDetail.BusinessAccountId;
        }

        public InvoicePaymentDetailsBE PaymentDetail => _paymentDetail;

        /// <summary>The payment is asked while closing a sale: giving up leaves the line without amount.</summary>
        public bool MandatoryValue { get; set; }

        public decimal Amount { get; set; }

        public string CountryCode { get; set; } = "351";

        public string PhoneNumber { get; set; }

        public int BusinessAccountId { get; set; }

        public List<BusinessAccount> BusinessAccounts => GlobalVars.GlobalListBusinessAccount ?? new List<BusinessAccount>();

        /// <summary>The line is paid by MB WAY (the phone number is asked).</summary>
        public bool PaymentMBWay => _paymentDetail.PaymentMechanism == PaymentMechanism.MW.ToString();

        /// <summary>The payment made, once SIBS reports it as paid.</summary>
        public PaymentMBWayDetail PaymentMBWayDetail { get; private set; }

        public string PaymentTimer => TimeSpan.FromSeconds(Math.Max(remainingSeconds, 0)).ToString(@"mm\:ss");

        public bool IsPhoneNumberControlEnabled { get => _isPhoneNumberControlEnabled; set { _isPhoneNumberControlEnabled = value; RaisePropertyChanged(nameof(IsPhoneNumberControlEnabled)); } }
        public bool IscheckCountryEnabled { get => _ischeckCountryEnabled; set { _ischeckCountryEnabled = value; RaisePropertyChanged(nameof(IscheckCountryEnabled)); } }
        public bool IscomboBusinessAccountEnabled { get => _iscomboBusinessAccountEnabled; set { _iscomboBusinessAccountEnabled = value; RaisePropertyChanged(nameof(IscomboBusinessAccountEnabled)); } }
        public bool IsSaveEnabled { get => _isSaveEnabled; set { _isSaveEnabled = value; RaisePropertyChanged(nameof(IsSaveEnabled)); } }

        /// <summary>
        /// Checks the phone number (9 digits) and the amount, then sends the payment request and
        /// starts the view's timer.
        /// </summary>
        public void CanSave()
        {
            string phone = (PhoneNumber ?? string.Empty).Trim();
            if (phone.Length != 9 || !long.TryParse(phone, out _) || Amount <= 0)
            {
                MessageDispatcher.Show(Language.Translate("Indique um número de telemóvel válido e um valor superior a zero."), Language.Translate(63), MessageButton.OK, MessageImage.Warning);
                return;
            }

            remainingSeconds = 300;
            _manager = new SIBSPaymentManager();
            _cts = new CancellationTokenSource();
            string fullPhone = (string.IsNullOrEmpty(CountryCode) ? "351" : CountryCode) + "#" + phone;
            _payment = Task.Run(() => _manager.HandheldTerminalsPayUsingMbwayAsync(fullPhone, _documentIdentifier, Amount, "EUR", _cts));
            RequestTimerInitialization?.Invoke();
        }

        /// <summary>
        /// One tick of the wait: true once the payment is done (PaymentMBWayDetail is then set).
        /// Out of time, the request is cancelled.
        /// </summary>
        public bool SaveDocumentAfterMBWayResponse()
        {
            if (_payment == null)
                return false;

            remainingSeconds--;
            RaisePropertyChanged(nameof(PaymentTimer));

            if (!_payment.IsCompleted)
            {
                if (remainingSeconds <= 0)
                    _cts.Cancel();
                return false;
            }

            EnumSIBSTransactionStatus status = _payment.IsFaulted ? EnumSIBSTransactionStatus.ErrorUnspecified : _payment.Result;
            _payment = null;
            RequestTimerStopTimer?.Invoke();

            if (status == EnumSIBSTransactionStatus.Success)
            {
                PaymentMBWayDetail = new PaymentMBWayDetail
                {
                    Guid = Guid.NewGuid(),
                    PaymentTypeId = _paymentDetail.PaymentTypeId,
                    DocumentTypeId = _paymentDetail.DocumentTypeId,
                    SerieId = _paymentDetail.SerieId,
                    Number = _paymentDetail.InvoiceNumber,
                    Date = DateTime.Now,
                    Amount = Amount,
                    PhoneNumber = PhoneNumber,
                    TransactionId = _manager.TransactionIdFromSIBS,
                    BusinessAccountId = BusinessAccountId
                };
                return true;
            }

            MessageDispatcher.Show(Language.Translate("O pagamento MB WAY não foi concluído.") + " (" + status + ")", Language.Translate(63), MessageButton.OK, MessageImage.Warning);
            return false;
        }

        /// <summary>
        /// Cancels a request still waiting for the customer. True when the payment was already
        /// done (the dialog then closes as paid).
        /// </summary>
        public bool HandleCancel()
        {
            if (_payment != null && !_payment.IsCompleted)
            {
                _cts.Cancel();
                RequestTimerStopTimer?.Invoke();
            }
            if (MandatoryValue && PaymentMBWayDetail == null)
                Amount = 0;
            return PaymentMBWayDetail != null;
        }

        /// <summary>Asks the view to close as cancelled.</summary>
        public void Cancel()
        {
            RequestCancelClicked?.Invoke(this, EventArgs.Empty);
        }
    }
}
