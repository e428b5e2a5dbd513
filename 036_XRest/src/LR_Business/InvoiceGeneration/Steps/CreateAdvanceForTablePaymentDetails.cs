/*
 * Removes detail lines whose ItemKeyId is "9017" from the invoice body. When no payment details
 * exist yet, each removed line becomes a payment detail carrying its currency, rate, payment type,
 * total and payment mechanism. If payment details were already present, the lines are only
 * removed, and nothing is added or reassigned to the header.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using XRest.LR_Entity.InvoiceGeneration;
using RalnoRa.Utils;
using System.Linq;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class CreateAdvanceForTablePaymentDetails : IInvoiceStep
    {
        XRestInvoiceProperties _properties;
        BoardInvoiceDetails _invoiceDetails;

        public string Identifier
        {
            get { return "CreateAdvanceForTablePaymentDetails"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

            // Matching lines are copied into a separate list, so they can be removed from
            // InvoiceDetails inside the loop without changing the collection being enumerated.
            List<DocumentBodyBE> CashierDetails = _invoiceDetails.InvoiceDetails.Where(o => o.ItemKeyId == "9017").ToList();

            if (CashierDetails != null && CashierDetails.Count > 0)
            {
                // This is decided once, before the loop, so the payment added for the first line
                // does not stop later lines from adding theirs.
                bool emptyPaymentList = false;
                if (_properties.InvoicePaymentDetailsList == null || _properties.InvoicePaymentDetailsList.Count == 0)
                {
                    _properties.InvoicePaymentDetailsList = new List<InvoicePaymentDetailsBE>();
                    emptyPaymentList = true;
                }

                foreach (var cashier in CashierDetails)
                {
                    if (emptyPaymentList)
                    {
                        // An unknown payment type id leaves sendToCheckingAccount false, and the
                        // line is still added.
                        var paymentType = GlobalVars.GlobalListPaymentType.FirstOrDefault(x => x.Id == cashier.PaymentType);
                        bool sendToCheckingAccount = false;
                        if (paymentType != null)
                            sendToCheckingAccount = paymentType.SendToCheckingAccount;
                        
                        _properties.InvoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(0, 0, 0, cashier.CurrencyId, cashier.CurrencyRate, cashier.PaymentType, cashier.Total, Function.GetPaymentMechanism(cashier.PaymentType), false, sendToCheckingAccount, 0));
                    }

                    _invoiceDetails.InvoiceDetails.Remove(cashier);
                }

                // The header shares the list only when this step created it.
                if (emptyPaymentList)
                    _invoiceDetails.InvoiceHeader.InvoicePaymentDetailsList = _properties.InvoicePaymentDetailsList;
            }

            return response;
        }
    }
}
