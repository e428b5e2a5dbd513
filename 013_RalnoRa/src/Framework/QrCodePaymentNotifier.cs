/*
 * Carries updates from payment code to whatever displays a QR-code payment. Status, paid and
 * failed updates are raised as events through the inherited ExecuteActionAndPostIfNeeded helper.
 * Ending the payment cancels the token source that the owner stored in Cts.
 */
using System;
using System.Threading;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    public class QrCodePaymentNotifier : DispatchingNotifier
    {
        public event Action<string> StatusMessageChanged;

        public event Action<(QrCodePaymentTransactionBE transaction, int successLifetime)> PaidTransactionShown;

        public event Action<QrCodePaymentTransactionBE> FailedTransactionShown;

        public CancellationTokenSource Cts { get; set; }

        ~QrCodePaymentNotifier()
        {
            // The finalizer only disposes the token source; it does not cancel it.
            Cts?.Dispose();
        }

        public void ChangeStatusMessage(string message)
        {
            ExecuteActionAndPostIfNeeded(StatusMessageChanged, message);
        }

        public void ShowPaidTransaction(QrCodePaymentTransactionBE transaction, int successScreenLifetime = 5)
        {
            // The tuple pairs the transaction with how long the success screen should stay, which
            // defaults to 5.
            ExecuteActionAndPostIfNeeded(PaidTransactionShown, (transaction, successScreenLifetime));
        }

        public void ShowFailedTransaction(QrCodePaymentTransactionBE transaction)
        {
            ExecuteActionAndPostIfNeeded(FailedTransactionShown, transaction);
        }

        public void EndPayment()
        {
            ExecuteActionAndPostIfNeeded(() =>
            {
                // Cancels through Cts instead of raising an event; nothing happens if Cts was
                // never set.
                Cts?.Cancel();
            });
        }
    }
}
