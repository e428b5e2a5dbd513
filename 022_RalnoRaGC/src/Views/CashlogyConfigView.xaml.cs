/*
 * Is a tool window for Cashlogy settings that creates and binds its own CashlogyConfigViewModel.
 * The user can browse for the connector executable, open the backoffice through the view model,
 * save and close, or close without saving.
 */
using DevExpress.Xpf.Core;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    public partial class CashlogyConfigView : DXWindow
    {
        private CashlogyConfigViewModel _viewModel;

        public CashlogyConfigView()
        {
            DXToolWindow tool = new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/money.png",
                IconPathType = UriKind.Absolute,
                Owner = App.ContextWindow(),
                Topmost = false
            });

            InitializeComponent();
            CashlogyConfigViewModel pCmd = new CashlogyConfigViewModel();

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
            string connectorpath = null;

            // The Microsoft.Win32 dialog returns a nullable bool, and only true counts as a
            // choice. Otherwise connectorpath stays null and Config is left as it was. No filter
            // is set, so DefaultExt only adds .exe to a file name typed without an extension.
            var dialog = new OpenFileDialog();
            dialog.DefaultExt = ".exe";
            dialog.Multiselect = false;
            bool? result = dialog.ShowDialog();

            if (result == true)
                connectorpath = dialog.FileName;

            if (!String.IsNullOrEmpty(connectorpath))
            {
                // The path is written straight into Config, so RaiseProperties is called
                // afterwards.
                _viewModel.Config.ConnectorPath = connectorpath;
                _viewModel.RaiseProperties();
            }
        }
        /// <summary>
        /// Closes without calling Save, so changes already written into Config are not saved here.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Button_Backoffice(object sender, RoutedEventArgs e)
        {
            _viewModel.OpenBackoffice();
        }
    }
}
