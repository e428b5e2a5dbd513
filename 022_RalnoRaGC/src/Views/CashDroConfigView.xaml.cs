/*
 * Is a tool window for CashDro settings that creates and binds its own CashDroConfigViewModel. The
 * user can pick the request and response folders, which are written into the view model's Config.
 * The save button saves through the view model and then closes, and the other button only closes.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    public partial class CashDroConfigView : DXWindow
    {
        private CashDroConfigViewModel _viewModel;

        public CashDroConfigView()
        {
            // The DXToolWindow wraps this window before InitializeComponent runs. It gives the
            // window the money icon, makes the application's context window its owner, and keeps
            // it from staying on top.
            DXToolWindow tool = new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/money.png",
                IconPathType = UriKind.Absolute,
                Owner = App.ContextWindow(),
                Topmost = false
            });

            InitializeComponent();
            CashDroConfigViewModel pCmd = new CashDroConfigViewModel();

            _viewModel = pCmd;
            this.DataContext = _viewModel;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Save();
            this.Close();
        }
        private void Button_RequestBrowse_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog _dialog = new FolderBrowserDialog();
            _dialog.Description = "Browse";
           
            // A cancelled dialog leaves the folder setting unchanged. A non-empty path is written
            // straight into Config, and RaiseProperties is called afterwards because the change
            // does not go through a view-model property.
            if (_dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;

            if (!String.IsNullOrEmpty(_dialog.SelectedPath))
            {
                _viewModel.Config.CashDroRequestsFolder = _dialog.SelectedPath;
                _viewModel.RaiseProperties();
            }
        }

        private void Button_ResponseBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog _dialog = new System.Windows.Forms.FolderBrowserDialog();
            _dialog.Description = "Browse";
            // This follows the same pattern as the request folder, but stores the chosen path as
            // the responses folder.
            if (_dialog.ShowDialog() == System.Windows.Forms.DialogResult.Cancel)
                return;

            if (!String.IsNullOrEmpty(_dialog.SelectedPath))
            {
                _viewModel.Config.CashDroResponsesFolder = _dialog.SelectedPath;
                _viewModel.RaiseProperties();
            }
        }

        /// <summary>
        /// Closes without calling Save, so changes already written into Config are not saved by
        /// this window.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
