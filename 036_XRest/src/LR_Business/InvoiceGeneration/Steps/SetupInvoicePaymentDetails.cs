/*
 * Builds the payment lines for the invoice from the header's paid amount, the change value and any
 * advance already taken for the table. Lines already loaded from an external source are kept. The
 * step only adds or tops up lines when the list is null or empty, or when an advance is present.
 * With cashier details, no item lines and no payment lines, it writes one line for the rounded
 * cashier total. Otherwise it puts paid minus advance plus change on a line with the header's
 * payment type, or on a new line followed by an optional negative change line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    /// <summary>
    /// Sets up the invoice payment details.
    /// </summary>
    public class SetupInvoicePaymentDetails : IInvoiceStep
    {
        private BoardInvoiceDetails _invoiceDetails;
        private XRestInvoiceProperties _properties;
        /// <summary>
        /// Advance taken for the table. When its AdvancedNonFiscalTotal is above zero it forces
        /// this step to run, and it is subtracted from the amount recorded.
        /// </summary>
        private AdvanceForTableProperties _upfront;

        public string Identifier
        {
            get { return "SetupInvoicePaymentDetails"; }
        }

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.BoardInvoiceDetails>();
            _upfront = context.GetProperties<XRest.LR_Entity.InvoiceGeneration.AdvanceForTableProperties>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            var response = InvoicingEngineResponses.DefaultSuccess();

            /* Se tiver ido por um interface externa (p.ex., base de dados) já devem ter sido carregados os cartões
             * ou outros tipos de pagamento: fazer verificação de null no _properties.InvoicePaymentDetailsList */
            if (_properties.InvoicePaymentDetailsList == null || _properties.InvoicePaymentDetailsList.Count == 0 || _upfront.AdvancedNonFiscalTotal > 0)
            {
                // A null list is replaced on the shared properties with an empty one, so the Sum
                // and Add calls below never see null.
                if (_properties.InvoicePaymentDetailsList == null)
                {
                    _properties.InvoicePaymentDetailsList = new List<InvoicePaymentDetailsBE>();
                }
                //Gravar a forma de Pagamento
                decimal invoicePaidAmount;

                // Null and empty cashier details are treated alike.
                var cashierDetailsHasValues = _invoiceDetails.CashierDetails != null && _invoiceDetails.CashierDetails.Count > 0;

                // Example: cashier amounts 10.005 and 5.00 sum to 15.005, which rounds away from
                // zero to 15.01 and is written as one payment line.
                if(cashierDetailsHasValues && _invoiceDetails.InvoiceDetails.Count == 0 &&  _properties.InvoicePaymentDetailsList.Count == 0 )
                {
                    AddPaymentDetail(Math.Round(_invoiceDetails.CashierDetails.Sum(x => x.TotalAmount), 2, MidpointRounding.AwayFromZero));        
                }
                else
                {
                    invoicePaidAmount = _invoiceDetails.InvoiceHeader.PaidAmount;
                    // Nothing is added when the existing lines already cover the paid amount. For
                    // example, lines totalling 20 against a paid 20 leave the list as it is.
                    if (_properties.InvoicePaymentDetailsList.Sum(o => o.Total) < invoicePaidAmount)
                    {
                        // If paid plus change exceeds the advance, only the excess is recorded:
                        // paid 50, change 5 and advance 20 give 50 - 20 + 5 = 35. If a non-zero
                        // advance covers paid plus change, neither branch adds anything.
                        if (invoicePaidAmount + _properties.ExchangeValue > _upfront.AdvancedNonFiscalTotal) //O total pago é maior que o adiantamento
                        {
                            bool newPayment = true;
                            foreach (var payment in _properties.InvoicePaymentDetailsList)
                            {
                                // Only the first line whose type matches the header's payment type
                                // is topped up, and the loop stops after it.
                                if (payment.PaymentTypeId == _invoiceDetails.InvoiceHeader.PaymentType)
                                {
                                    newPayment = false;
                                    // This top-up rounds to the original currency's decimal
                                    // places, while new lines round to 2. With 0 places, 12.5
                                    // becomes 13 here but stays 12.50 on a new line. No negative
                                    // change line is added on this path.
                                    payment.Total += Math.Round(invoicePaidAmount , _invoiceDetails.InvoiceHeader.OriginalCurrency.DecimalPlaces, MidpointRounding.AwayFromZero) - _upfront.AdvancedNonFiscalTotal + _properties.ExchangeValue;
                                    break;
                                }
                            }
                            if (newPayment)
                            {
                                // A new line carries paid minus advance plus change.
                                // AddExchangeDetail then adds the change back as a negative line,
                                // so the two lines net to paid minus advance.
                                AddPaymentDetail(Math.Round(invoicePaidAmount, 2, MidpointRounding.AwayFromZero) - _upfront.AdvancedNonFiscalTotal + _properties.ExchangeValue);
                                AddExchangeDetail();
                            }
                        }
                        else if (_upfront.AdvancedNonFiscalTotal == 0)
                        {
                            // This branch runs only when the advance is zero and paid plus change
                            // is not above it, so paid plus change is zero or negative. For
                            // example, paid -10 with change 0 records -10.
                            bool newPayment = true;
                            foreach (var payment in _properties.InvoicePaymentDetailsList)
                            {
                                if (payment.PaymentTypeId == _invoiceDetails.InvoiceHeader.PaymentType)
                                {
                                    newPayment = false;
                                    payment.Total += Math.Round(invoicePaidAmount, 2, MidpointRounding.AwayFromZero) + _properties.ExchangeValue;
                                    break;
                                }
                            }
                            if (newPayment)
                            {
                                AddPaymentDetail(Math.Round(invoicePaidAmount, 2, MidpointRounding.AwayFromZero) + _properties.ExchangeValue);
                                AddExchangeDetail();
                            }
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Stamps the line with the header's number, series, document type, currency, rate and
        /// payment type, so those header fields must already be set. An empty PaymentMechanism
        /// falls back to the name of PaymentMechanism.NU. It passes false where AddExchangeDetail
        /// passes true.
        /// </summary>
        private void AddPaymentDetail(decimal total)
        {
            _properties.InvoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(_invoiceDetails.InvoiceHeader.Number, _invoiceDetails.InvoiceHeader.SerieId,
                _invoiceDetails.InvoiceHeader.DocumentTypeId, _invoiceDetails.InvoiceHeader.CurrencyId, _invoiceDetails.InvoiceHeader.CurrencyRate,
                _invoiceDetails.InvoiceHeader.PaymentType, total, String.IsNullOrEmpty(_properties.PaymentTypeBE.PaymentMechanism) ? PaymentMechanism.NU.ToString() : _properties.PaymentTypeBE.PaymentMechanism,false, _properties.PaymentTypeBE.SendToCheckingAccount, 0.0M));
        }

        private void AddExchangeDetail()
        {
            // The negative change line is added only for change above zero. It uses
            // PaymentTypeBE.Id rather than the header's PaymentType, and the literal "NU" as the
            // fallback mechanism.
            if (_properties.ExchangeValue > 0)
            {
                _properties.InvoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(_invoiceDetails.InvoiceHeader.Number, _invoiceDetails.InvoiceHeader.SerieId,
                _invoiceDetails.InvoiceHeader.DocumentTypeId, _invoiceDetails.InvoiceHeader.CurrencyId, _invoiceDetails.InvoiceHeader.CurrencyRate,
                _properties.PaymentTypeBE.Id, -1 * _properties.ExchangeValue, String.IsNullOrEmpty(_properties.PaymentTypeBE.PaymentMechanism) ? "NU" : _properties.PaymentTypeBE.PaymentMechanism, true, _properties.PaymentTypeBE.SendToCheckingAccount, 0.0M));
            }
        }
    }
}
