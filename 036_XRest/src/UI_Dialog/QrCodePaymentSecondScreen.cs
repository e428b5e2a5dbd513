/*
 * Shows a QR code payment view for a transaction on a second screen, with no parent window and no
 * action buttons. It stays above other windows and does not take focus.
 */
using Gtk;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace XRest.UI_Dialog
{
    public class QrCodePaymentSecondScreen : QRCodePaymentBase
    {
        public QrCodePaymentSecondScreen(QrCodePaymentTransactionBE transaction, SecondScreenConfig secondScreenConfig, string logo) : base(null, transaction)
        {
            InitializeForm(secondScreenConfig, logo);

            Build();

            ShowAll();
        }

        private void InitializeForm(SecondScreenConfig secondScreenConfig, string logo)
        {
            (int width, int height) area;
            (int width, int height) point;
            // With the override set, size and position come from the ini values and the window is
            // not full screen. Otherwise the chosen monitor's geometry is used and the position is
            // shifted one pixel up and left: a monitor at Left 1920, Top 0 gives a move to (1919,
            // -1).
            if (IniFile.OverrideSecondScreenConfig)
            {
                area = (IniFile.WSecondScreen, IniFile.HSecondScreen);
                point = (IniFile.XSecondScreen, IniFile.YSecondScreen);
            }
            else
            {
                var monitorGeometry = Gdk.Screen.Default.GetMonitorGeometry(secondScreenConfig.Screen); 
                area = (monitorGeometry.Width, monitorGeometry.Height);
                point = (monitorGeometry.Left - 1, monitorGeometry.Top - 1);
            }

            Logo = logo;
            ActionButtons = false;
            Area = area;
            FullScreen = !IniFile.OverrideSecondScreenConfig;
            CanDefault = false;
            CanFocus = false;
            KeepAbove = true;

            InitializeForm();

            // The tuple fields named width and height hold the x and y position here.
            Move(point.width, point.height);
        }
    }
}
