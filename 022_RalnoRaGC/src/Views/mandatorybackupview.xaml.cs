/*
 * Modal DevExpress window that asks for a folder, runs a backup into it and records the backup
 * times in the stored BackupConfig. Both constructors apply a tool-window style without a close
 * button and set up mandatory mode. They also hook an optional right-click handler and disable the
 * path box for users without the Backup permission. OK validates the path, runs
 * BackupManager.Backup under a progress dialog and saves timestamps when it succeeds. Not now
 * closes the window, and it updates the config only under the same condition that shows the
 * button.
 */
using RalnoRa.GC.Core.Model;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using RalnoRa.GC.Utils;
using System.Configuration;
using System.Reflection;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Editors.Validation;
using DevExpress.Xpf.Editors.Helpers;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for MandatoryBackupView.xaml
    /// </summary>
    public partial class MandatoryBackupView : DevExpress.Xpf.Core.DXWindow
    {
        public MandatoryBackupView(bool isMandatory)
        {
            // The DXToolWindow is constructed only for its effect on this window; the instance is
            // not kept.
            new DXToolWindow(this, new DXToolWindowStyle() { CloseButton = false, IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/zip.png", IconPathType = UriKind.Absolute });
            InitializeComponent();

            CheckMandatory(isMandatory);
            VerifySpyPlugin();

            // This runs after CheckMandatory, so under a debugger or with this client VAT the skip
            // button is shown even in mandatory mode.
            if (System.Diagnostics.Debugger.IsAttached || RalnoRa.Utils.SolroMex.ClientVat == "999999990")
                btNotNow.Visibility = Visibility.Visible;

            //Sem acesso de escrita
            if (!SystemSettings.CurrentUser.CheckActionPermission("Backup"))
                uiBackupPathSelector.IsEnabled = false;
        }

        /// <summary>
        /// Same setup as the other constructor, but it pre-fills the path box.
        /// </summary>
        public MandatoryBackupView(string path, bool isMandatory)
        {
            new DXToolWindow(this, new DXToolWindowStyle() { CloseButton = false, IconPath = @"pack://application:,,,/RalnoRa.Resources;component/Images/16x16/zip.png", IconPathType = UriKind.Absolute });
            InitializeComponent();

            uiBackupPathSelector.Text = path;

            CheckMandatory(isMandatory);
            VerifySpyPlugin();

            if (System.Diagnostics.Debugger.IsAttached || RalnoRa.Utils.SolroMex.ClientVat == "999999990")
                btNotNow.Visibility = Visibility.Visible;

            //Sem acesso de escrita
            if (!SystemSettings.CurrentUser.CheckActionPermission("Backup"))
                uiBackupPathSelector.IsEnabled = false;
        }

        /// <summary>
        /// Reads "Spy Enable" from the executing assembly's configuration; a missing key or an
        /// unparsable value leaves it off. When it is on and the plugin dll exists under "plugins"
        /// relative to the current directory, right-clicks on this window are forwarded to the main
        /// window view model's SpyEvent.
        /// </summary>
        private void VerifySpyPlugin()
        {
            System.Configuration.Configuration configuration = ConfigurationManager.OpenExeConfiguration(Assembly.GetExecutingAssembly().Location);
            bool IsSpyEnable = false;
            try
            {
                if (configuration.AppSettings.Settings.AllKeys.Contains("Spy Enable"))
                    IsSpyEnable = Convert.ToBoolean(configuration.AppSettings.Settings["Spy Enable"].Value);

            }
            catch
            {
                IsSpyEnable = false;
            }
            if (IsSpyEnable)
            {
                if (File.Exists(String.Format("{0}{1}{2}", "plugins", Path.DirectorySeparatorChar, "RalnoRa.Localize.Custom.dll")))
                {
                    this.MouseRightButtonDown += delegate
                    {
                        var Viewmodel = ((Core.ViewModel.MainWindowViewModel)Application.Current.MainWindow.DataContext);
                        Viewmodel.SpyEvent.MouseDown();
                    };
                }
            }
        }


        /// <summary>
        /// Mandatory mode hides the skip button and replaces the message text; non-mandatory mode
        /// keeps the XAML defaults.
        /// </summary>
        private void CheckMandatory(bool isMandatory)
        {
            if (isMandatory)
            {
                btNotNow.Visibility = Visibility.Collapsed;
                uiBackupMessageLabel.Content = RalnoRa.Utils.Localization.Language.Translate(30744);
            }
        }

        /// <summary>
        /// An empty path shows a validation tooltip and stops. An existing folder disables the path
        /// box, runs the backup and closes the window whether the backup failed or not. A folder
        /// that does not exist shows a message and leaves the window open.
        /// </summary>
        private void btOk_Click(object sender, RoutedEventArgs e)
        {
            //Check path Operations
            if (string.IsNullOrEmpty(uiBackupPathSelector.Text))
            {
                BaseEditHelper.SetValidationError(uiBackupPathSelector, new BaseValidationError(RalnoRa.Utils.Localization.Language.Translate(36795)));
                uiBackupPathSelector.ShowErrorToolTip = true;
                return;
            }

            if (Directory.Exists(uiBackupPathSelector.Text))
            {
                uiBackupPathSelector.IsEnabled = false;

                // The path is copied into a local before the lambda is handed to the progress
                // dialog, so the action does not read the text box.
                var backupDir = uiBackupPathSelector.Text;
                var r = Utils.ProgressDialog.ProgressDialog.Execute(Window.GetWindow(this), RalnoRa.Utils.Localization.Language.Translate(36796), () =>
                {
                    BackupManager.Backup(backupDir);
                });

                // On failure the error is logged and the user is warned; the stored config is not
                // changed.
                if (r.OperationFailed)
                {
                    RalnoRa.Utils.Log.Write(r.Error);
                    MessageDispatcher.ViewMessage(ViewMessageImage.Warning, string.Empty, RalnoRa.Utils.Localization.Language.Translate(36797));
                }
                else
                {

                    var backupConfig = ConfigHelper.Load<BackupConfig>();
                    if (backupConfig != null)
                    {
                        // With SaveOnlyOnConfig set, the configured path is kept; otherwise the
                        // folder just used becomes the stored path.
                        if (!backupConfig.SaveOnlyOnConfig)
                        {
                            backupConfig.BackupPath = uiBackupPathSelector.Text;
                        }

                        backupConfig.LastBackup = DateTime.UtcNow;
                        backupConfig.LastNotification = DateTime.UtcNow;
                        // Example: a NoticationInterval of 15 sets the next reminder 15 days after
                        // the current UTC time.
                        backupConfig.NextNotification = DateTime.UtcNow.AddDays(backupConfig.NoticationInterval);
                    }
                    else
                    {
                        // With no stored config, one is created with the folder just used, a
                        // MandatoryInterval of 30, a NoticationInterval of 15 and notifications
                        // enabled.
                        backupConfig = new BackupConfig()
                        {
                            BackupPath = uiBackupPathSelector.Text,
                            LastBackup = DateTime.UtcNow,
                            LastNotification = DateTime.UtcNow,
                            MandatoryInterval = 30,
                            NoticationInterval = 15,
                            NotificationEnabled = true,
                        };
                    }
                    ConfigHelper.Save(backupConfig);

                    MessageDispatcher.ViewMessage(string.Empty, RalnoRa.Utils.Localization.Language.Translate(36798));
                }
                Close();
            }
            else
            {
                MessageBox.Show(string.Format(RalnoRa.Utils.Localization.Language.Translate(36799), uiBackupPathSelector.Text), RalnoRa.Utils.Localization.Language.Translate(36800));
            }
        }

        /// <summary>
        /// Outside the debugger or client VAT condition this only closes the window. Inside it, and
        /// when a config exists, the times are stamped as if a backup had just run, so the reminder
        /// is pushed back by NoticationInterval days.
        /// </summary>
        private void btNotNow_Click(object sender, RoutedEventArgs e)
        {
            //A data do backup não pode ser atualizada
            if (System.Diagnostics.Debugger.IsAttached || RalnoRa.Utils.SolroMex.ClientVat == "999999990")
            {
                var backupConfig = ConfigHelper.Load<Core.Model.BackupConfig>();
                if (backupConfig != null)
                {
                    backupConfig.LastBackup = DateTime.UtcNow;
                    backupConfig.LastNotification = DateTime.UtcNow;
                    backupConfig.NextNotification = DateTime.UtcNow.AddDays(backupConfig.NoticationInterval);

                    ConfigHelper.Save(backupConfig);
                }
            }
            Close();
        }

        private void uiBackupPathSelector_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog fbd1 = new FolderBrowserDialog();

            // DialogResult is compared by its name, so only an OK result replaces the path text.
            if (fbd1.ShowDialog().ToString() == "OK")
            {
                uiBackupPathSelector.Text = fbd1.SelectedPath;
            }
        }
    }
}
