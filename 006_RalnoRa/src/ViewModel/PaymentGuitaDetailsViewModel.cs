using System;
using System.Threading.Tasks;
using RalnoRa.Business.Guita;
using RalnoRa.Entities;
using RalnoRa.Entities.Guita;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The Guita wallet dialog (022 PaymentGuitaView) of a payment line, in two steps: with the
    /// customer's mobile number a checkout of the amount is opened at Guita and, once accepted,
    /// the one-time code (OTP) is asked (IsOptEnabled); with the code the payment is made. When
    /// Guita accepts it PaymentGuitaDetail holds the transaction and Save returns true.
    /// </summary>
    public class PaymentGuitaDetailsViewModel : BindableBase
    {
        private readonly InvoicePaymentDetailsBE _paymentDetail;
        private readonly IApiManager _apiManager;
        private string _checkoutId;
        private bool _isOptEnabled;

        public PaymentGuitaDetailsViewModel(InvoicePaymentDetailsBE paymentDetail, decimal amount)
            : this(paymentDetail, amount, new ApiManager())
        {
        }

        public PaymentGuitaDetailsViewModel(InvoicePaymentDetailsBE paymentDetail, decimal amount, IApiManager apiManager)
        {
            _paymentDetail = paymentDetail;
            _apiManager = apiManager;
            Amount = amount != 0 ? amount : paymentDetail.Total;
        }

        public InvoicePaymentDetailsBE PaymentDetail => _paymentDetail;

        public decimal Amount { get; set; }

        public string Mobile { get; set; }

        public string Otp { get; set; }

        /// <summary>The checkout was accepted: the one-time code is asked.</summary>
        public bool IsOptEnabled
        {
            get { return _isOptEnabled; }
            set
            {
                _isOptEnabled = value;
                RaisePropertyChanged(nameof(IsOptEnabled));
            }
        }

        public PaymentGuitaDetail PaymentGuitaDetail { get; private set; }

        /// <summary>
        /// First call: opens the checkout for the mobile number (false: the code is asked next).
        /// Next call: pays with the code; true when Guita accepted the payment.
        /// </summary>
        public async Task<bool> Save()
        {
            try
            {
                if (!IsOptEnabled)
                {
                    if (string.IsNullOrWhiteSpace(Mobile) || Amount <= 0)
                    {
                        MessageDispatcher.Show(Language.Translate("Indique o número de telemóvel."), Language.Translate(63), MessageButton.OK, MessageImage.Warning);
                        return false;
                    }
                    LocationResponse checkout = await _apiManager.CreateCheckout(new GenerateCheckout { Mobile = Mobile.Trim(), Amount = Amount });
                    if (checkout?.Location == null || !await IsAccepted(checkout.Location))
                        return false;
                    _checkoutId = checkout.Location;
                    IsOptEnabled = true;
                    return false;
                }

                LocationResponse payment = await _apiManager.GeneratePayment(new GeneratePayment { Otp = Otp, ParentTransactionId = _checkoutId });
                if (payment?.Location == null || !await IsAccepted(payment.Location))
                    return false;

                PaymentGuitaDetail = new PaymentGuitaDetail
                {
                    Guid = Guid.NewGuid(),
                    TransactionId = Guid.TryParse(payment.Location, out Guid transactionId) ? transactionId : Guid.Empty,
                    DocumentNumber = _paymentDetail.InvoiceNumber,
                    DocumentSerieId = _paymentDetail.SerieId,
                    DocumentTypeId = _paymentDetail.DocumentTypeId,
                    Amount = Amount
                };
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                MessageDispatcher.Show(ex.Message, Language.Translate(63), MessageButton.OK, MessageImage.Error);
                return false;
            }
        }

        private async Task<bool> IsAccepted(string transactionId)
        {
            TransactionDataResponse status = await _apiManager.GetPaymentStatus(transactionId);
            if (status?.Status == "accepted")
                return true;
            string reason = status?.StatusReason != null ? status.StatusReason.Description + ". " + status.StatusReason.Message : Language.Translate("O pagamento Guita não foi aceite.");
            MessageDispatcher.Show(reason, Language.Translate(63), MessageButton.OK, MessageImage.Warning);
            return false;
        }
    }
}
