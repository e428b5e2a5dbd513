/*
 * Code-behind for a modal voucher payment dialog. It shows a view model supplied by the caller and
 * forwards the find, generate and confirm actions to that view model, which holds all the data and
 * logic. The dialog closes with true only after a successful Apply.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using RalnoRa.GC.Core.Model;
using DevExpress.Mvvm.UI;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for VoucherPaymentDialog.xaml
    /// </summary>
    public partial class VoucherPaymentDialog : DXWindow
    {
        private VoucherPaymentViewModel _viewModel;

        public VoucherPaymentDialog(VoucherPaymentViewModel viewModel)
        {
            // The title-bar close button is hidden, so the OK and Cancel buttons are the ways to
            // close the dialog.
            DXToolWindow dxToolWindow = new DXToolWindow(this, new DXToolWindowStyle() {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/VCH.png",
                IconPathType = UriKind.Absolute,
                CloseButton = false
            });
            this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            InitializeComponent();

            this._viewModel = viewModel;
            this.DataContext = this._viewModel;
        }

        private void uiOkBt_Click(object sender, RoutedEventArgs e)
        {
            // If Apply returns false, the dialog stays open so the user can correct the input.
            if(this._viewModel.Apply())
                DialogResult = true;
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void uiDocumentNumberValue_EventButtonClick(object sender, RoutedEventArgs e)
        {
            this._viewModel.FindVoucher();
        }

        private void generateButton_Click(object sender, RoutedEventArgs e)
        {
            this._viewModel.GenerateVoucher();
        }
    }
}
