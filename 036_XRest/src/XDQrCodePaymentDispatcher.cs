/*
 * Shows a QR-code payment dialog over the active window and, when asked and GTKViewUtils allows
 * it, a view on a second screen. Both are wired to one QrCodePaymentNotifier, whose
 * CancellationTokenSource acts as the close signal for both windows.
 */
using System;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Interfaces;
using XRest.UI_Dialog;
using XRest.UI_Dialog.QRCodePayment;

namespace XRest {
    public class XDQrCodePaymentDispatcher : IQrCodePaymentDispatcher {
        
        public QrCodePaymentNotifier ShowQrCode(QrCodePaymentTransactionBE qrCodeTransaction, Action cancelAction, string logo, bool showOnSecondScreenIfAvailable) {
            var qrCodePaymentNotifier = new QrCodePaymentNotifier {
                Cts = new CancellationTokenSource()
            };
            var parent = WidgetUtil.GetActiveWindow();
            
            WidgetUtil.Invoke(parent, () => {
                // The cancel action is handed to the dialog; this class does not call it itself.
                var ui = new QRCodePaymentDG(parent, qrCodeTransaction, logo){CancelAction = cancelAction};
                
                ui.SetQrCodePaymentNotifier(qrCodePaymentNotifier);
                
                QrCodePaymentSecondScreen secondQrCodeView = null;
                // secondQrCodeView stays null when no second screen is shown, which the
                // null-conditional close below tolerates.
                if (showOnSecondScreenIfAvailable && GTKViewUtils.ShouldShowSecondScreen()) {
                    secondQrCodeView = ShowQrCodePaymentSecondScreen(qrCodePaymentNotifier, qrCodeTransaction, logo);
                }
                
                qrCodePaymentNotifier.Cts.Token.Register(() => {
                    ui.CloseWindow();
                    secondQrCodeView?.CloseWindow();
                    ForceGtkEventsToCatchUp();
                });
                
            });
            // Pumps events once so the dialog can be drawn before the notifier is returned.
            ForceGtkEventsToCatchUp();
            
            return qrCodePaymentNotifier;
        }
        
        private QrCodePaymentSecondScreen ShowQrCodePaymentSecondScreen(QrCodePaymentNotifier qrCodePaymentNotifier, QrCodePaymentTransactionBE transaction, string logo) {
            var secondScreenConfig = new SecondScreenConfig();
            // Get receives the new config object, which is then passed to the second-screen view.
            new ConfigProvider().Get(secondScreenConfig);
            var ui = new QrCodePaymentSecondScreen(transaction, secondScreenConfig, logo);
            ui.SetQrCodePaymentNotifier(qrCodePaymentNotifier);
            return ui;
        }
        
        private void ForceGtkEventsToCatchUp() {
            while (Gtk.Application.EventsPending()) {
                Gtk.Application.RunIteration();
            }
        }
        
    }
}
