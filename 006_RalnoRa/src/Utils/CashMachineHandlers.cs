using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.PosDevices;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The back office's answer to a document's cash machine request (CashDroRequest of the sales
    /// and receipt screens): the cash part of the document's payment (cash lines less the change
    /// given) goes to the configured machine in the direction of the document type's cashier flow,
    /// and the args tell whether it went through the machine, whether the machine accepted it and
    /// the amounts it took and gave.
    /// </summary>
    public static class CashMachineHandlers
    {
        public static void CashMachineTransactionRequest(object sender, CashMachineReturnArgs e, Document document)
        {
            List<InvoicePaymentDetailsBE> payments = document is ItemTransactionDocument itemDocument ? itemDocument.PaymentDetails
                : document is ReceiptDocument receipt ? receipt.PaymentDetails
                : null;

            decimal cash = CashAmount(payments);
            if (cash == 0 || document.TypeEntity == null)
                return;

            // A credit document taking money (or a debit one giving it back) is a sale for the
            // machine: it takes the money and gives change; otherwise it pays out.
            bool sale = (document.TypeEntity.CashierFlow == (int)CashierFlow.Credit) == (cash > 0);
            var manager = new CashMachineTransactionManager();
            manager.TransactionSuccess += (s, response) =>
            {
                e.TotalInserted = response.MoneyIn;
                if (sale)
                    e.TotalChange = response.MoneyOut;
                else
                    e.TotalPaidOut = response.MoneyOut;
            };

            e.WentThroughCashMachine = true;
            e.TotalOwed = Math.Abs(cash);
            manager.Transact(document.TypeEntity.CashierFlow, cash);
            e.Handled = manager.WaitForCompletion();
        }

        /// <summary>The cash lines (of payment types that give change) and the change lines, summed.</summary>
        public static decimal CashAmount(IEnumerable<InvoicePaymentDetailsBE> payments)
        {
            return payments == null ? 0 : payments.Where(x => x.IsChange || (x.PaymentType()?.RequiresExchange ?? false)).Sum(x => x.Total);
        }
    }
}
