/*
 * Runs a cash machine payment for the invoice and records what the machine took in and gave back
 * as payment lines. Execute first clears CancelPayment, then returns early for XDOrders orders,
 * deliveries, or a document type whose CashierFlow is 0. Otherwise InternalExecute works out the
 * amount and starts a transaction through CashMachineTransactionManager. It blocks on
 * WaitForCompletion, and a success event fills DeliveredValue and ExchangeValue. A failed wait
 * sets CancelPayment, which CheckCancellationRequest reads. The method then picks a payment type
 * and replaces any SISMatic payment lines with new lines for the delivered and exchanged amounts.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.LR_Entity.InvoiceGeneration;

namespace XRest.LR_Business.InvoiceGeneration.Steps
{
    public class CashMachineTransaction : IInvoiceStep
    {
        private XRestInvoiceProperties _properties;
        private BoardInvoiceDetails _invoiceDetails;

        public string Identifier => nameof(CashMachineTransaction);

        public void Setup(IInvoicingEngine context)
        {
            _properties = context.GetProperties<XRestInvoiceProperties>();
            _invoiceDetails = context.GetProperties<BoardInvoiceDetails>();
        }

        public FunctionResponse<InvoiceStepSummary> Execute()
        {
            // The flag is cleared before any early return, so skipped cases always leave
            // CancelPayment false.
            _properties.CancelPayment = false;
            var response = InvoicingEngineResponses.DefaultSuccess();

            if (_properties.FromXDOrders)
            {
                return response;
            }

            if (_properties.IsDelivery)
            {
                return response;
            }

            if (_properties.DocumentType.CashierFlow == 0)
            {
                return response;
            }

            InternalExecute();

            return response;
        }

        /// <summary>
        /// The logger is static, so one instance is shared by every instance of this step.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private void InternalExecute()
        {
            // The flag is cleared for the duration of the machine exchange and set back to true
            // once the wait and the dialog check finish.
            MainWindow.FCONTA_FLAG = false;

            Logger.Debug("{Method}: Starting internal execution of cash machine transaction.", nameof(InternalExecute));

            // Handlers
            EventHandler<RalnoRa.Business.CashMachineResponse> HandleTransactionSuccess = (object sender, RalnoRa.Business.CashMachineResponse response) =>
            {
                Logger.Debug("Handling TransactionSuccess. Received op id is {response}. Global op id is {global}", response.OperationId, GlobalVars.GlobalCashMachineSaleIdentification);

                // With CashierFlow 1, money in is what was delivered and money out is the change.
                // Any other flow swaps the two. For example, flow 1 with 50 in and 12.5 out gives
                // delivered 50 and exchange 12.5.
                _properties.DeliveredValue = _properties.DocumentType.CashierFlow == 1 ? response.MoneyIn : response.MoneyOut;
                _properties.ExchangeValue = _properties.DocumentType.CashierFlow == 1 ? response.MoneyOut : response.MoneyIn;
            };

            // Logic
            decimal total = default;
            // When payment details exist, only SISMatic entries count, each with its tip. Other
            // mechanisms are ignored, so entries of 20 plus a tip of 2 and 10 give 32.
            if (_properties.InvoicePaymentDetailsList != null && _properties.InvoicePaymentDetailsList.Count > 0)
            {
                foreach (InvoicePaymentDetailsBE invoicePaymentDetailsBE in _properties.InvoicePaymentDetailsList)
                {
                    if (invoicePaymentDetailsBE.PaymentMechanism == PaymentMechanism.SISMatic.ToString())
                    {
                        total += invoicePaymentDetailsBE.Total + invoicePaymentDetailsBE.TipValue;
                    }
                }
            }
            else
            {
                // Without payment details, the amount is the header total plus every CashIn or
                // CashOut line found in the cashier details.
                total = _invoiceDetails.InvoiceHeader.Total;
                if (_invoiceDetails.CashierDetails != null)
                {
                    foreach (DocumentBodyBE currcashier in _invoiceDetails.CashierDetails)
                    {
                        if (currcashier.ItemType == (int)ItemType.CashIn || currcashier.ItemType == (int)ItemType.CashOut)
                        {
                            total += currcashier.TotalAmount;
                        }
                    }
                }
            }

            var transactionManager = new RalnoRa.Business.CashMachineTransactionManager(_properties.DbContext);

            // The handler is attached before Transact so that a success raised during the call
            // reaches it. It is detached after the wait, so the manager keeps no reference to this
            // step.
            transactionManager.TransactionSuccess += HandleTransactionSuccess;

            Logger.Debug($"Calling {nameof(RalnoRa.Business.CashMachineTransactionManager)}.{nameof(RalnoRa.Business.CashMachineTransactionManager.Transact)}");
            transactionManager.Transact(_properties.DocumentType.CashierFlow, total);

            // A rejected transaction only sets CancelPayment. DeliveredValue and ExchangeValue are
            // not touched on this path.
            if (transactionManager.WaitForCompletion() == false)
            {
                Logger.Debug("Status changed to rejected. Global error is {global}", GlobalVars.GlobalCashMachineError);
                _properties.CancelPayment = true;
            }

            Logger.Debug($"{nameof(RalnoRa.Business.CashMachineTransactionManager)} completed. CancelPayment is {{cancel}}", _properties.CancelPayment);

            transactionManager.TransactionSuccess -= HandleTransactionSuccess;

            WidgetUtil.EnsureActiveWindowIsNotWaitingDialog();

            Logger.Debug("Waiting dialog closed.");

            MainWindow.FCONTA_FLAG = true;

            // The payment type is searched in this order: the chosen type if it is SISMatic, then
            // any SISMatic type, then the header's payment type. If none is found, the method
            // throws.
            var cashmachineBE = GlobalVars.GlobalListPaymentType.FirstOrDefault(payment => payment.Id == _properties.PaymentTypeBE.Id && payment.PaymentMechanism == PaymentMechanism.SISMatic.ToString());
            if (cashmachineBE == null)
            {
                cashmachineBE = GlobalVars.GlobalListPaymentType.FirstOrDefault(o => o.PaymentMechanism == PaymentMechanism.SISMatic.ToString());
            }

            if (cashmachineBE == null)
            {
                cashmachineBE = GlobalVars.GlobalListPaymentType.FirstOrDefault(o => o.Id == _invoiceDetails.InvoiceHeader.PaymentType);
            }

            if (cashmachineBE == null)
            {
                throw new Exception(Language.Translate(14439));
            }

            // Update payment details
            if (_properties.InvoicePaymentDetailsList == null)
            {
                _properties.InvoicePaymentDetailsList = new List<InvoicePaymentDetailsBE>();
            }

            // The loop runs backwards so that RemoveAt does not shift entries that have not been
            // visited yet. Removing the old SISMatic entries means the machine results replace
            // them rather than add to them.
            for (int i = _properties.InvoicePaymentDetailsList.Count - 1; i >= 0; i--)
            {
                if (_properties.InvoicePaymentDetailsList[i].PaymentMechanism == PaymentMechanism.SISMatic.ToString())
                {
                    _properties.InvoicePaymentDetailsList.RemoveAt(i);
                }
            }

            // Zero or negative values add no line. Delivered money is added as a positive amount,
            // and change as a negated amount with the boolean set to true. For example, 50
            // delivered and 12.5 back give entries of +50 and -12.5.
            if (_properties.DeliveredValue > 0)
            {
                _properties.InvoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(
                    0,
                    0,
                    0,
                    _invoiceDetails.InvoiceHeader.CurrencyId,
                    _invoiceDetails.InvoiceHeader.CurrencyRate,
                    cashmachineBE.Id,
                    _properties.DeliveredValue,
                    "NU",
                    false,
                    cashmachineBE.SendToCheckingAccount,
                    0));
            }

            if (_properties.ExchangeValue > 0)
            {
                _properties.InvoicePaymentDetailsList.Add(new InvoicePaymentDetailsBE(
                    0,
                    0,
                    0,
                    _invoiceDetails.InvoiceHeader.CurrencyId,
                    _invoiceDetails.InvoiceHeader.CurrencyRate,
                    cashmachineBE.Id,
                    -1 * _properties.ExchangeValue,
                    "NU",
                    true,
                    cashmachineBE.SendToCheckingAccount,
                    0));
            }

            Logger.Debug("{Method}: Finished internal execution of cash machine transaction.", nameof(InternalExecute));
        }
    }
}
