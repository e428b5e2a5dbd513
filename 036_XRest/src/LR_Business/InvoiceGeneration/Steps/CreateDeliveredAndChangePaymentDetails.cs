/*
 * Builds the payment details when none were supplied and the rounded invoice total is positive. It
 * adds one delivered line with the chosen payment type and, when ExchangeValue is above zero, a
 * negative change line. Setup decides whether suggested tips are enabled from a global flag and a
 * positive configured tip percentage. A zero DeliveredValue may first be filled from cashier
 * totals plus the paid amount, or from the paid amount alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class CreateDeliveredAndChangePaymentDetails : IInvoiceStep
    {
        XRestInvoiceProperties _properties;
        BoardInvoiceDetails _invoiceDetails;
        AdvanceForTableProperties _upfront;
        bool _tipsEnabled;

        public string Identifier
        {
            get { return "CreateDeliveredAndChangePaymentDetails"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
            _upfront = context.GetProperties<AdvanceForTableProperties>();
            _tipsEnabled = GlobalVars.CanUseSuggestedTip && GlobalVars.GlobalXConfigBE.OtherConfigurations.SuggestedTipPercent > 0;
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            // Any existing payment details, or a total that rounds to zero or below, ends the step
            // unchanged; 0.004 rounds to 0.00, and -0.005 rounds away from zero to -0.01.
            if ((_properties.InvoicePaymentDetailsList != null && _properties.InvoicePaymentDetailsList.Count > 0) || 
                Math.Round(_invoiceDetails.InvoiceHeader.Total, 2, MidpointRounding.AwayFromZero) <= 0)
                return response;

            if (_properties.InvoicePaymentDetailsList == null || _properties.InvoicePaymentDetailsList.Count <= 0)
            {
                _properties.InvoicePaymentDetailsList = new List<InvoicePaymentDetailsBE>();
                // DeliveredValue is derived only when the invoice has lines and nothing was
                // delivered or exchanged. For example, PaidAmount 10 plus cashier totals 5 and 3
                // gives 18, and a non-positive sum leaves 0. Without cashier details, PaidAmount
                // is used only when the payment type needs no exchange and tips are off.
                if (_invoiceDetails.InvoiceDetails.Count > 0 && _properties.DeliveredValue == 0 && _properties.ExchangeValue == 0)
                {
                    if (_invoiceDetails.CashierDetails != null && _invoiceDetails.CashierDetails.Count > 0)
                    {
                        decimal cashierTotal = _invoiceDetails.InvoiceHeader.PaidAmount +
                            _invoiceDetails.CashierDetails.Sum(x => x.TotalAmount);

                        if (cashierTotal > 0)
                            _properties.DeliveredValue = cashierTotal;
                    }
                    else if (!_properties.PaymentTypeBE.RequiresExchange && !_tipsEnabled)
                        _properties.DeliveredValue = _invoiceDetails.InvoiceHeader.PaidAmount;

                }

                // The delivered line is always added, even when DeliveredValue is 0; an empty
                // PaymentMechanism falls back to "NU".
                _properties.InvoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(0, 0, 0, _invoiceDetails.InvoiceHeader.CurrencyId,
                    _invoiceDetails.InvoiceHeader.CurrencyRate, _properties.PaymentTypeBE.Id, _properties.DeliveredValue,
                    String.IsNullOrEmpty(_properties.PaymentTypeBE.PaymentMechanism) ? "NU" : _properties.PaymentTypeBE.PaymentMechanism, false, _properties.PaymentTypeBE.SendToCheckingAccount, 0));

                // Change is stored negated, with the ninth argument true, unlike the delivered
                // line; ExchangeValue 2.50 adds -2.50.
                if (_properties.ExchangeValue > 0)
                    _properties.InvoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(0, 0, 0, _invoiceDetails.InvoiceHeader.CurrencyId,
                    _invoiceDetails.InvoiceHeader.CurrencyRate, _properties.PaymentTypeBE.Id, -1 * _properties.ExchangeValue,
                    String.IsNullOrEmpty(_properties.PaymentTypeBE.PaymentMechanism) ? "NU" : _properties.PaymentTypeBE.PaymentMechanism, true, _properties.PaymentTypeBE.SendToCheckingAccount, 0));

                // Index 0 is always the delivered line, because the list was created empty just
                // above.
                if (_properties.TipValue > 0)
                    _properties.InvoicePaymentDetailsList[0].TipValue = _properties.TipValue;
            }

            return response;
        }
    }
}
