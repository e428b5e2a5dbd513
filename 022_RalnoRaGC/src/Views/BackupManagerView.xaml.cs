using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Model;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// The backup manager (System tab): the backup settings of BackupManagerViewModel, and the backup and restore it
    /// asks for. A restore replaces the database's data, so the program is closed after it (ClosingApp lets the main
    /// window close without asking).
    /// </summary>
    public partial class BackupManagerView : UserControl, IView<BackupManagerViewModel>
    {
        private static bool _closingApp;
        private readonly BackupManagerViewModel _viewModel;

        /// <summary>True once a restore has been made and the program is closing.</summary>
        public static bool ClosingApp { get { return _closingApp; } }

        public BackupManagerView(BackupManagerViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;
            _viewModel.BackupRequest += ViewModel_BackupRequest;
            _viewModel.RestoreRequest += ViewModel_RestoreRequest;
            Loaded += View_Loaded;
        }

        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            Loaded -= View_Loaded;
            _viewModel.OnViewLoaded();
        }

        private void uiBackupPath_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog dialog = new FolderBrowserDialog { SelectedPath = _viewModel.BackupPath };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                _viewModel.BackupPath = dialog.SelectedPath;
            }
        }

        private void ViewModel_BackupRequest(object sender, EventArgs e)
        {
            string directory = _viewModel.BackupPath;
            var result = Utils.ProgressDialog.ProgressDialog.Execute(Window.GetWindow(this), RalnoRa.Utils.Localization.Language.Translate(36796), () =>
            {
                BackupManager.Backup(directory);
            });

            if (result.OperationFailed)
            {
                Log.Write(result.Error);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, string.Empty, RalnoRa.Utils.Localization.Language.Translate(36797));
                return;
            }

            // As after the mandatory backup: the reminders count again from this backup.
            var backupConfig = ConfigHelper.Load<BackupConfig>() ?? new BackupConfig { BackupPath = directory, MandatoryInterval = 30, NoticationInterval = 15, NotificationEnabled = true };
            backupConfig.LastBackup = DateTime.UtcNow;
            backupConfig.LastNotification = DateTime.UtcNow;
            backupConfig.NextNotification = DateTime.UtcNow.AddDays(backupConfig.NoticationInterval);
            ConfigHelper.Save(backupConfig);
            _viewModel.LastBackup = backupConfig.LastBackup;

            MessageDispatcher.ViewMessage(string.Empty, RalnoRa.Utils.Localization.Language.Translate(36798));
        }

        private void ViewModel_RestoreRequest(object sender, EventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = Directory.Exists(_viewModel.BackupPath) ? _viewModel.BackupPath : string.Empty,
                Filter = "Backup (*.sql;*.db)|*.sql;*.db|*.*|*.*"
            };
            if (dialog.ShowDialog() != true)
                return;

            string file = dialog.FileName;
            var result = Utils.ProgressDialog.ProgressDialog.Execute(Window.GetWindow(this), RalnoRa.Utils.Localization.Language.Translate(30325), () =>
            {
                BackupManager.Restore(file);
            });

            if (result.OperationFailed)
            {
                Log.Write(result.Error);
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, string.Empty, result.Error?.Message);
                return;
            }

            // The data in memory no longer matches the database: the program closes (without the closing question).
            _closingApp = true;
            MessageDispatcher.ViewMessage(string.Empty, RalnoRa.Utils.Localization.Language.Translate(30325));
            Application.Current.Shutdown();
        }

        #region IView<BackupManagerViewModel> Members

        public BackupManagerViewModel ViewModel
        {
            get { return _viewModel; }
        }

        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        public object Ribbon
        {
            get { return MainRibbon; }
        }

        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        public WindowTypes Type
        {
            get { return WindowTypes.Entity; }
        }

        public void Show()
        {
            DataContext = _viewModel;
            Visibility = Visibility.Visible;
        }

        public void Show(object Entity)
        {
            Show();
        }

        public void Close()
        {
            // The hosting document panel is marked closed, as the other entity views do.
            if (Parent is ContentPresenter presenter && presenter.Parent is DocumentPanel panel)
            {
                panel.Closed = true;
            }

            _viewModel.BackupRequest -= ViewModel_BackupRequest;
            _viewModel.RestoreRequest -= ViewModel_RestoreRequest;
            SubscriberManager.Detach(_viewModel.Presenter);
            _viewModel.OnViewClosed();
            ViewClosed?.Invoke(this, new ViewClosedEventArgs(_viewModel.ViewId));
        }

        #endregion
    }
}
