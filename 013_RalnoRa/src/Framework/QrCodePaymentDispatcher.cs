/*
 * Sends requests to show a QR-code payment screen to a single static implementation of
 * IQrCodePaymentDispatcher. SetDispatcherClient must register that implementation first. Until
 * then, or after null is registered, every ShowQrCode overload returns null and shows nothing. All
 * overloads forward to the four-argument form, which fills omitted values with no cancel action,
 * an empty logo and false for the second-screen flag.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Interfaces;

namespace RalnoRa.Framework
{
    /// <summary>
    /// Dispatcher Show a QrCodePayment. 
    /// </summary>
    public static class QrCodePaymentDispatcher
    {
        /// <summary>
        /// Shared by every caller in the process; each SetDispatcherClient call replaces the
        /// previous one.
        /// </summary>
        private static IQrCodePaymentDispatcher _dispatcher;

        public static void SetDispatcherClient(IQrCodePaymentDispatcher dispatcher)
        {

            _dispatcher = dispatcher;

        }

        public static QrCodePaymentNotifier ShowQrCode(QrCodePaymentTransactionBE qrCodeTransaction)
        {
            return ShowQrCode(qrCodeTransaction, null, string.Empty, false);
        }

        public static QrCodePaymentNotifier ShowQrCode(QrCodePaymentTransactionBE qrCodeTransaction, Action cancelAction)
        {
            return ShowQrCode(qrCodeTransaction, cancelAction, string.Empty, false);
        }

        public static QrCodePaymentNotifier ShowQrCode(QrCodePaymentTransactionBE qrCodeTransaction, Action cancelAction, bool showOnSecondScreenIfAvailable)
        {
            return ShowQrCode(qrCodeTransaction, cancelAction, string.Empty, showOnSecondScreenIfAvailable);
        }

        /// <summary>
        /// The order here is logo then cancelAction, the reverse of the four-argument overload it
        /// forwards to.
        /// </summary>
        public static QrCodePaymentNotifier ShowQrCode(QrCodePaymentTransactionBE qrCodeTransaction, string logo, Action cancelAction)
        {
            return ShowQrCode(qrCodeTransaction, cancelAction, logo, false);
        }

        public static QrCodePaymentNotifier ShowQrCode(QrCodePaymentTransactionBE qrCodeTransaction, Action cancelAction, string logo, bool showOnSecondScreenIfAvailable)
        {
            // The null-conditional call gives a null notifier when no dispatcher is set, so
            // callers must check before subscribing.
            return _dispatcher?.ShowQrCode(qrCodeTransaction, cancelAction, logo, showOnSecondScreenIfAvailable);
        }
    }
}
