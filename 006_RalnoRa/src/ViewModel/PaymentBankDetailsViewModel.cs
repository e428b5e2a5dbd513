using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The bank data dialog (022 PaymentBankDetailsView) of a cheque (CH) or bank transfer (TB)
    /// payment line: the cheque number or transfer reference, the deferred date, the business
    /// account the money goes to and the scanned documents. Opened from a payment line being paid
    /// (amount: the amount paid, 0 for the line's total), or read-only from a ledger movement.
    /// </summary>
    public class PaymentBankDetailsViewModel : BindableBase
    {
        public PaymentBankDetailsViewModel(InvoicePaymentDetailsBE paymentDetail, decimal amount)
        {
            PaymentDetail = paymentDetail;
            PaymentBankDetail = paymentDetail.PaymentBankDetail ?? new PaymentBankDetail
            {
                Guid = Guid.NewGuid(),
                DeferredDate = DateTime.Today,
                BusinessAccountId = paymentDetail.BusinessAccountId
            };
            PaymentBankDetail.Number = paymentDetail.InvoiceNumber;
            PaymentBankDetail.SerieId = paymentDetail.SerieId;
            PaymentBankDetail.DocumentTypeId = paymentDetail.DocumentTypeId;
            PaymentBankDetail.PaymenTypeId = paymentDetail.PaymentTypeId;
            PaymentBankDetail.PaymentMechanism = paymentDetail.PaymentMechanism;
            PaymentBankDetail.Amount = amount != 0 ? amount : paymentDetail.Total;
            IsEditable = true;
        }

        public PaymentBankDetailsViewModel(PaymentBankDetail paymentBankDetail, bool isEditable)
        {
            PaymentBankDetail = paymentBankDetail;
            IsEditable = isEditable;
        }

        /// <summary>The payment line (null when opened from a ledger movement).</summary>
        public InvoicePaymentDetailsBE PaymentDetail { get; }

        public PaymentBankDetail PaymentBankDetail { get; }

        public bool IsEditable { get; }

        /// <summary>A cheque asks for its number; a transfer for its reference.</summary>
        public bool IsCheck => PaymentBankDetail.PaymentMechanism == PaymentMechanism.CH.ToString();

        /// <summary>The business accounts the payment may be filed in.</summary>
        public List<BusinessAccount> BusinessAccounts => GlobalVars.GlobalListBusinessAccount ?? new List<BusinessAccount>();

        public int BusinessAccountId
        {
            get { return PaymentBankDetail.BusinessAccountId; }
            set
            {
                PaymentBankDetail.BusinessAccountId = value;
                RaisePropertyChanged(nameof(BusinessAccountId));
            }
        }

        /// <summary>A cheque needs its number, and the payment an amount.</summary>
        public FunctionResponse Validate()
        {
            var response = new FunctionResponse(true);
            if (IsCheck && string.IsNullOrWhiteSpace(PaymentBankDetail.CheckSequenceNumber))
            {
                response.Success = false;
                response.AppendError(Language.Translate("Indique o número do cheque."));
            }
            if (PaymentBankDetail.Amount == 0)
            {
                response.Success = false;
                response.AppendError(Language.Translate("Indique o valor do pagamento."));
            }
            return response;
        }
    }
}
