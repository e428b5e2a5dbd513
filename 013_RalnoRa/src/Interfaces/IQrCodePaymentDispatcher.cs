/*
 * Shows a QR code payment transaction, optionally on a second screen, and returns a
 * QrCodePaymentNotifier.
 */
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Interfaces
{
    public interface IQrCodePaymentDispatcher
    {
		QrCodePaymentNotifier ShowQrCode(QrCodePaymentTransactionBE qrCodeTransaction, System.Action cancelAction, string logo, bool showOnSecondScreenIfAvailable);
    }
}
