/*
 * Shows a modal, borderless dialog with numbered instructions and an authorization code, then
 * waits for an offline device to authenticate. The constructor creates a SmartConnectManager,
 * starts listening, and subscribes to its static OfflineDeviceAuthenticated event. Authentication
 * raises OfflineConnectionReceived and closes the window on the GTK thread. Cancel closes without
 * raising it. Both paths stop listening and remove the static subscription, because a static event
 * otherwise keeps a reference to this window.
 */
using System;
using Gdk;
using Gtk;
using RalnoRa.Business;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest
{
    public class OfflineSmartConnectUI : Gtk.Window
    {
        /// <summary>
        /// Stays null if the SmartConnectManager constructor throws, so the cancel path checks it
        /// before stopping the listener.
        /// </summary>
        private SmartConnectManager smartConnectManager = null;

        Gtk.Fixed fix;
        Gtk.VBox mainVBox;
        Gtk.HBox hButtonBox;
        Gtk.Label lbTitle,
                  lbText,
                  lbAuthCode;

        XDctrButtonWT btCancel;

        public delegate void OfflineConnectionReceivedHandler();
        /// <summary>
        /// Raised only when the device authenticates, before the window is destroyed; cancelling
        /// never raises it.
        /// </summary>
        public event OfflineConnectionReceivedHandler OfflineConnectionReceived;

        public OfflineSmartConnectUI(Gtk.Window parent)
        : base(Gtk.WindowType.Toplevel)
        {
            // Undecorated, modal and transient for the parent, so it sits centred over the caller
            // and blocks input to it.
            Decorated = false;
            WindowPosition = WindowPosition.CenterOnParent;
            TransientFor = parent;
            Modal = true;
            TypeHint = WindowTypeHint.Dialog;

            //Painel Principal
            fix = new Gtk.Fixed();
            fix.WidthRequest = ViewUtils.scale(600);
            fix.HeightRequest = ViewUtils.scaleHeight(485);
            SkinUtilsUI.Background.SetFixedBackgroundColor(fix, ViewUtils.scale(600), ViewUtils.scaleHeight(485));
            this.Add(fix);

            mainVBox = new Gtk.VBox();
            mainVBox.WidthRequest = ViewUtils.scale(600);
            mainVBox.HeightRequest = ViewUtils.scaleHeight(485);
            mainVBox.BorderWidth = (uint)ViewUtils.scale(15);
            fix.Put(mainVBox, 0, 0);

            btCancel = new XDctrButtonWT(ButtonType.Erase);
            btCancel.Clicked += BtCancel_Clicked;
            btCancel.WidthRequest = ViewUtils.scale(150);

            lbTitle = new Gtk.Label();
            lbTitle.WidthRequest = ViewUtils.scale(570);
            lbTitle.HeightRequest = ViewUtils.scaleHeight(45);
            lbTitle.Xalign = 0.5f;
            lbTitle.Yalign = 0.0f;
            lbTitle.LabelProp = Language.Translate(20533);
            SkinUtilsUI.Font.SetLabelFont(lbTitle, true, SkinUtilsUI.Font.FontSize.H2);

            lbText = new Gtk.Label();
            lbText.WidthRequest = ViewUtils.scale(570);
            lbText.HeightRequest = ViewUtils.scaleHeight(250);
            lbText.Xalign = 0.0f;
            lbText.Yalign = 0.0f;
            SkinUtilsUI.Font.SetLabelFont(lbText);
            // Builds an intro paragraph followed by five tab-indented numbered steps from
            // translated strings; with Wrap on, long steps wrap inside the 570-wide label.
            lbText.LabelProp = Language.Translate(20534) + "\n\n\t1 - " + Language.Translate(20535) + "\n\t2 - " + Language.Translate(20536) + "\n\t3 - " + Language.Translate(20537) + "\n\t4 - " + Language.Translate(20538) + "\n\t5 - " + Language.Translate(20539);
            lbText.Justify = Justification.Left;
            lbText.Wrap = true;


            lbAuthCode = new Gtk.Label();
            lbAuthCode.WidthRequest = ViewUtils.scale(570);
            lbAuthCode.HeightRequest = ViewUtils.scaleHeight(90);
            lbAuthCode.Xalign = 0.5f;
            lbAuthCode.Yalign = 0.0f;

            hButtonBox = new Gtk.HBox();
            hButtonBox.PackEnd(btCancel, false, false, 5);

            mainVBox.PackStart(lbTitle, false, false, 5);
            mainVBox.PackStart(lbText, true, true, 5);
            mainVBox.PackStart(lbAuthCode, true, true, 5);

            mainVBox.PackEnd(hButtonBox, false, false, 0);
            SkinUtilsUI.Font.SetLabelFont(lbAuthCode, true, SkinUtilsUI.Font.FontSize.H1);

            try
            {
                smartConnectManager = new SmartConnectManager();
                // The code returned by ListenForOfflineDevice is shown in upper case; if creating
                // the manager or listening throws, the label stays empty, a warning is shown, and
                // the window still opens.
                lbAuthCode.LabelProp = smartConnectManager.ListenForOfflineDevice().ToUpper();
            }
            catch (Exception e)
            {
                Log.Write(e);                
                MessageDG.ShowExclamation(parent, "Smart Connect", Language.Translate(20540));
            }

            ShowAll();

            // Subscribed last, after the window is shown, and removed again in both
            // BtCancel_Clicked and the authentication handler.
            SmartConnectManager.OfflineDeviceAuthenticated += SmartConnectManager_OfflineDeviceAuthenticated;
        }

        #region Eventos da interface
        /// <summary>
        /// Fecha janela sem ativar o OfflineConnectionReceived
        /// </summary>
        /// <param name="button"></param>
        void BtCancel_Clicked(XDctrButtonWT button)
        {
            // Stops listening before the window goes away, so no authentication arrives after the
            // dialog is closed.
            if (smartConnectManager != null)
                smartConnectManager.StopListeningForOfflineDevice();

            SmartConnectManager.OfflineDeviceAuthenticated -= SmartConnectManager_OfflineDeviceAuthenticated;

            Destroy();
        }

        /// <summary>
        /// Evento que representa o OfflineDeviceAuthenticated vindo da SDK
        /// </summary>
        void SmartConnectManager_OfflineDeviceAuthenticated()
        {
            // Subscribers run on whatever thread raises the SDK event, before the window is
            // destroyed.
            if (OfflineConnectionReceived != null)
                OfflineConnectionReceived();

            //Invoca o Destroy na thread principal do Gtk
            Application.Invoke(delegate
            {
                Destroy();

                // Runs inside the queued delegate, after Destroy, on the GTK main thread.
                smartConnectManager.StopListeningForOfflineDevice();
            });

            // Unsubscribes at once, before the queued Destroy runs, so a second authentication
            // event cannot raise OfflineConnectionReceived again.
            SmartConnectManager.OfflineDeviceAuthenticated -= SmartConnectManager_OfflineDeviceAuthenticated;
        }
        #endregion
    }
}
