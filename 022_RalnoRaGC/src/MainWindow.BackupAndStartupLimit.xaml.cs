/*
 * Runs two startup checks for the main window. The first shows a backup reminder dialog when a
 * backup or its notification is due. The second applies only to the Startup program line: it
 * rejects more than one terminal, switches to consultation mode once a quarterly or yearly sales
 * limit is passed, and warns when sales come within 10% of the limit. The license check returns
 * false only in the multi-terminal case.
 */
using System;
using System.Windows;
using DevExpress.Xpf.Ribbon;
using RalnoRa.Data;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Views;
using RalnoRa.License;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    
    public partial class MainWindow : DXRibbonWindow, IViewManager
    {
        public MainWindowViewModel ViewModel
        {
            get { return viewModel; }
        }

        /// <summary>
        /// A missing config skips the check. An overdue backup (NextBackup at or before UTC now)
        /// makes the dialog mandatory. Otherwise a due notification shows the dialog only when
        /// notifications are enabled.
        /// </summary>
        private void CheckBackup() {
            BackupConfig backup = ConfigHelper.Load<BackupConfig>();

            if (backup != null) {
                int compareResultBackup = backup.NextBackup.CompareTo(DateTime.UtcNow);
                int compareResultNotif = backup.NextNotification.CompareTo(DateTime.UtcNow);

                bool notify = false;
                bool isMandatory = false;

                if (compareResultBackup <= 0) {
                    notify = true;
                    isMandatory = true;
                } else if (compareResultNotif <= 0) {
                    if (backup.NotificationEnabled) {
                        notify = true;
                    }
                }

                if (notify) {
                    // Invoke runs the modal dialog synchronously on the window's UI thread, so
                    // this method returns only after the dialog closes.
                    this.Dispatcher.Invoke(() => {
                        Window infoDialog = new MandatoryBackupView(backup.BackupPath, isMandatory);
                        infoDialog.Topmost = true;
                        infoDialog.ShowDialog();
                    });
                }
            }
        }

        private bool CheckStartupLicenseUsage() {
            if (SolroMex.XDProgramLine != XDProgLine.Startup) {
                return true;
            }

            if (IniFile.Terminal > 1 ) {
                MessageBox.Show(Language.Translate(38271), Language.Translate(37299), MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            SalesDocumentProvider sdp = new SalesDocumentProvider();

            // Passing a limit still ends in returning true, so startup continues in consultation
            // mode.
            if (sdp.StartUpQuarterLimitPassed() || sdp.StartUpYearLimitPassed()) {
                GlobalVars.ActivateConsultationMode(false);
                MessageBox.Show(Language.Translate(37297), Language.Translate(37299), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else {
                decimal result = sdp.GetCurrentStartupSales(DateTime.Now);

                // Warns when the remaining headroom is at most 10% of the limit. With a limit of
                // 100000, sales of 90000 leave 10000, which is at most 10000, so it warns.
                if (SalesDocumentProvider.StartupLimit - result <= (SalesDocumentProvider.StartupLimit * (decimal)0.1)) {
                    // Wraps the currency mask into a composite format item for string.Format.
                    string siuForm = "{0:" + GlobalVars.GlobalCurrency.MaskCurrency(false, true) + "}";
                    MessageBox.Show(Language.Translate(37924, new string[] {
                        string.Format(siuForm, result)
                    }), Language.Translate(37299), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }

            return true;
        }

        
    }
}
