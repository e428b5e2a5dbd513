/*
 * For debit cashier-flow documents paid with mechanism "GA", opens the PaymentModeGuitaUI payment
 * form for the header total and the customer's mobile phone. It throws when the form reports an
 * error without processing. VerifyGetInvoicePaymentDetails rejects a mix of "GA" with other
 * payment lines by throwing.
 */
#region Using Directives

using System;

using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

using XRest.LR_Entity.InvoiceGeneration;
using XRest.UI_Forms;

#endregion Using Directives

namespace XRest.LR_Business.InvoiceGeneration.Steps;

/// <summary>
/// Processa a transação com o sistema de pagamentos da Guita
/// </summary>
public class ProcessGuitaTransaction : IInvoiceStep
{
    private BoardInvoiceDetails _invoiceDetails;
    private XRestInvoiceProperties _properties;

    public string Identifier => "ProcessGuitaTransaction";

    public FunctionResponse<InvoiceStepSummary> Execute()
    {
        FunctionResponse<InvoiceStepSummary> response = InvoicingEngineResponses.DefaultSuccess();

        // Because of short-circuiting, the payment-line check and its exception run only for
        // debit-flow documents.
        if (_properties.DocumentType.CashierFlow == (int)CashierFlow.Debit && VerifyGetInvoicePaymentDetails())
        {
            // decimal.Parse throws a FormatException when ActualCurrencyTotal is not a number in
            // the current culture.
            PaymentModeGuitaUI beToBePaidGuita = new(
                parentForm: null,
                formWidth: 800,
                formHeight: 600,
                formName: string.Empty,
                formTitle: string.Empty,
                total: decimal.Parse(_invoiceDetails.InvoiceHeader.ActualCurrencyTotal),
                coin: _invoiceDetails.InvoiceHeader.OriginalCurrencyKeyId,
                phoneNumber: _properties.Customer.MobilePhone1
            );

            // Only the combination of not processed and error throws. If the form is closed
            // without processing and without an error, the step ends in success.
            if (!beToBePaidGuita.Processed && beToBePaidGuita.Error)
            {
                throw new Exception(Language.Translate(14241));
            }
        }

        return response;
    }

    private bool VerifyGetInvoicePaymentDetails()
    {
        // For example, two payment lines where one is "GA" throw an exception, while a single "GA"
        // line passes on to the check below. The final decision rests on PaymentTypeBE, not on the
        // payment lines.
        bool hasMoreThanOnePaymentDetails = _invoiceDetails.InvoiceHeader.GetInvoicePaymentDetails.Count > 1;
        bool anyGuitaPayment = _invoiceDetails.InvoiceHeader.GetInvoicePaymentDetails.Exists(x => x.PaymentMechanism.Equals("GA"));

        if (hasMoreThanOnePaymentDetails && anyGuitaPayment)
        {
            throw new Exception("Somente é possível emitir uma fatura com o método de pagamento Guita.");
        }

        if (_properties.PaymentTypeBE.PaymentMechanism != "GA")
        {
            return false;
        }

        return true;
    }

    public void Setup(IInvoicingEngine context)
    {
        _properties = context.GetProperties<XRestInvoiceProperties>();
        _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
    }
}
