/*
 * Shows a QR code payment dialog for a transaction over a parent window, with an optional logo.
 */
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest.UI_Dialog.QRCodePayment
{
    public class QRCodePaymentDG : QRCodePaymentBase
    {
        public QRCodePaymentDG(Window parent, QrCodePaymentTransactionBE transaction) : this(parent, transaction, null) { }

        public QRCodePaymentDG(Window parent, QrCodePaymentTransactionBE transaction, string logo) : base (parent, transaction)
        {
            // Trimming and upper-casing make a value such as " fullscreen " count as full screen.
            FullScreen = IniFile.ScreenMode.Trim().ToUpper() == "FULLSCREEN";
            Logo = logo;

            InitializeForm();

            Build();

            ShowAll();
        }
    }
}
