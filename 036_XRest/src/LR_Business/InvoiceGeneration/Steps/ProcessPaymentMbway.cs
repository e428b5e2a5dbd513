/*
 * Runs the MW payment of an entry-flow invoice. Execute first skips exit-flow documents and
 * invoices without an MW payment line. It then needs an internet connection unless the transaction
 * has already run. Orders from an external device outside ExchangeTableWT go through
 * HandheldTerminalsPayUsingMbway with no UI, and that path turns failures into exceptions. It also
 * leaves the transaction id, phone, amount and MbWay flag in the static
 * InvoiceHelperMbwayPaymentDetails members. Other orders open the PaymentModeMBwayUI dialog and
 * stop quietly when it returns false. Setup must run first, because it fills both fields from the
 * engine context.
 */
using RalnoRa.Business;
using System;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Business.SIBS;
using RalnoRa.Entities;
using RalnoRa.Entities.SIBS;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;
using XRest.UI_Dialog.QRCodePayment;
using XRest.Util;
using static RalnoRa.Entities.SIBS.InvoiceHelperMbwayPaymentDetails;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class ProcessPaymentMbway : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        public string Identifier => nameof(ProcessPaymentMbway);

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();
            // Exit-flow documents, and below any flow other than Entry, get the default success
            // without further work.
            if (_properties.DocumentType.CashierFlow == (int)DocumentTypeCashierFlow.Exit)
                return response;

            // Only the first payment line whose mechanism is "MW" is handled; any further MW lines
            // are ignored.
            var mbWayPayment = _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList.Find(p => p.PaymentMechanism == PaymentMechanism.MW.ToString());

            if (_properties.DocumentType.CashierFlow != (int)DocumentTypeCashierFlow.Entry || mbWayPayment == null)
                return response;

            // A payment already executed needs no network, so the connectivity check is skipped
            // for it.
            if (!mbWayPayment.PaymentTransactionAlreadyExecuted && !NetworkUtils.CheckForInternetConnection(true))
            {
                // External-device orders have no dialog to show the warning, so they get an
                // exception carrying the same translated text.
                if (_properties.FromExternalDevice && _properties.ContextWindow is not ExchangeTableWT)
                {
                    throw new Exception(Language.Translate(13061));
                }
                return InvoicingEngineResponses.StopWithResultResponse(new InvoiceValidationResult
                {
                    MessageSeverity = MessageImage.WARNING,
                    MessageTitle = Constant.ApplicationName,
                    Message = Language.Translate(13061)
                });
            }

            // A null customer mobile keeps whatever phone number the shared static helper already
            // holds.
            if (_properties.Customer.MobilePhone1 != null)
                InvoiceHelperMbwayPaymentDetails.PhoneNumber = _properties.Customer.MobilePhone1;

            if (_properties.FromExternalDevice && _properties.ContextWindow is not ExchangeTableWT)
            {
                // Result blocks on the task. The MobileException thrown inside for canceled,
                // timeout, invalid-number, failure and rejected statuses therefore arrives wrapped
                // in an AggregateException. Any other status except Success reaches the ternary's
                // exception.
                return HandheldTerminalsPayUsingMbway(InvoiceHelperMbwayPaymentDetails.PhoneNumber, mbWayPayment).Result == EnumSIBSTransactionStatus.Success
                    ? response
                    : throw new Exception(Language.Translate(46426));
            }

            if (!PaymentModeMBwayUI.PaymentModeMBwayUIShow(InvoiceHelperMbwayPaymentDetails.PhoneNumber, mbWayPayment.Total, mbWayPayment.OriginalCurrencyKeyId, _invoiceDetails.InvoiceHeader.DocumentIdentifier))
                return InvoicingEngineResponses.StopWithNoErrorResponse();

            return response;
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        private async Task<EnumSIBSTransactionStatus> HandheldTerminalsPayUsingMbway(string phoneNumber, InvoicePaymentDetailsBE mbWayPayment)
        {
            // A number holding '#' is cut to the part after the first '#', so "aa#123" becomes
            // "123" and is sent as "351#123", not with two prefixes.
            if (phoneNumber?.Contains("#") ?? false)
                phoneNumber = phoneNumber.Split('#')[1];

            // An executed payment reuses its stored transaction id and reports Success without
            // calling the terminal; MbWay is false on this path and true after a new transaction.
            if (mbWayPayment.PaymentTransactionAlreadyExecuted)
            {
                TransactionId = mbWayPayment.PaymentMBWayDetail?.TransactionId;
                InvoiceHelperMbwayPaymentDetails.PhoneNumber = phoneNumber;
                MbWay = false;
                Amount = mbWayPayment.Total;
                return EnumSIBSTransactionStatus.Success;
            }

            using var cts = new CancellationTokenSource();

            var sibsManager = new SIBSPaymentManager();
            var response = await sibsManager.HandheldTerminalsPayUsingMbwayAsync($"351#{phoneNumber}", _invoiceDetails.InvoiceHeader.DocumentIdentifier, mbWayPayment.Total, mbWayPayment.OriginalCurrencyKeyId, cts);
            // Each failure status maps to its own MobileException code, 1201 to 1204, so callers
            // can tell them apart; Success and any status not listed fall through.
            switch (response)
            {
                case EnumSIBSTransactionStatus.Canceled:
                    throw new MobileException(1201, Language.Translate(46434));
                case EnumSIBSTransactionStatus.TimeOutError:
                    throw new MobileException(1202, Language.Translate(46213));
                case EnumSIBSTransactionStatus.InvalidPhoneNumber:
                    throw new MobileException(1204, Language.Translate(46083));
                case EnumSIBSTransactionStatus.Failure or EnumSIBSTransactionStatus.MbWayRejected:
                    throw new MobileException(1203, Language.Translate(46426));
            }

            // Stores in the shared static helper the transaction id the manager captured during
            // the call, together with phone, amount and MbWay.
            TransactionId = sibsManager.TransactionIdFromSIBS;
            InvoiceHelperMbwayPaymentDetails.PhoneNumber = phoneNumber;
            MbWay = true;
            Amount = mbWayPayment.Total;
            return response;
        }
    }
}
