/*
 * A modal import dialog. The user picks a CSV file through a Windows Forms file dialog, and the
 * chosen path goes into QuameVelImportViewModel.FilePath. Apply then runs while a waiting dialog
 * is shown, and it closes the window with a true result only when it succeeds. The caller reads
 * the resulting settings through GetImportSettings, as QuameVelExtendedView does before opening
 * the message build step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using DxWaitDialog = RalnoRa.UI.Utils.WaitingDialog.WaitingDialog;
using DataTable = System.Data.DataTable;
using MessageBox = System.Windows.MessageBox;
using RalnoRa.GC.Core.ViewModel;
using System.Windows.Forms;
using RalnoRa.UI.Utils;
using DevExpress.Xpf.Editors;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using DevExpress.Xpf.Core;

namespace RalnoRa.UI.Views
{
    /// <summary>
    /// Lógica interna para QuameVelImportView.xaml
    /// </summary>
    public partial class QuameVelImportView : DXWindow
    {
        #region [ FIELDS ]

        /// <summary>
        /// Holds the selected FilePath and the Settings produced by Apply.
        /// </summary>
        QuameVelImportViewModel _viewModel;

        #endregion


        public QuameVelImportView()
        {
            DXToolWindow dx = new DXToolWindow(this, new DXToolWindowStyle(){
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/excel.png",
                IconPathType = UriKind.Absolute});

            InitializeComponent();
            _viewModel = new QuameVelImportViewModel();
           
            this.DataContext = _viewModel;

            

        }


        #region [ METHOD ]


        public SmsImportSettings GetImportSettings()
        {
            // Meant to be read after the dialog returned true, when Apply has filled Settings.
            return _viewModel.Settings;
        }


        #endregion

        #region [ EVENTS ]

        private void uiApplyBt_Click(object sender, RoutedEventArgs e)
        {
            DxWaitDialog.ShowWaitingDialog("A carregar ficheiro, por favor aguarde...", () =>
            {
                // DialogResult is set only when Apply returns true, so a failed load leaves the
                // dialog open for another attempt.
                if (_viewModel.Apply())
                    DialogResult = true;

            });
                
        }
        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }


        private void uiFileSelector_DefaultButtonClick(object sender, RoutedEventArgs e)
        {
          
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.DefaultExt = ".csv";
            // Two filter entries, CSV first and then all files. The label of the second entry
            // comes from Language.Translate.
            dialog.Filter = $"CSV (*.csv)|*.csv|{Language.Translate(38212)} (*.*)|*.*";
            dialog.Multiselect = false;
            // FilterIndex is one-based, so 1 preselects the CSV entry.
            dialog.FilterIndex = 1;

            System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.None;
            // Dispatcher.Invoke is synchronous, so result is assigned before the check below reads
            // it.
            Dispatcher.Invoke(new Action(() =>
            {

                result = dialog.ShowDialog();
            }));

           


            // Any result other than OK clears FilePath, so a cancelled browse does not keep an
            // earlier selection.
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                _viewModel.FilePath = dialog.FileName;
            }
                
            else
                _viewModel.FilePath = string.Empty;
                

           
        }


        #endregion

    }
}
