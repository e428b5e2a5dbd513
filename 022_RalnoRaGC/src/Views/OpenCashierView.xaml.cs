/*
 * Dialog for opening the cashier. The open button calls OpenCashierViewModel.OpenCashier and ends
 * the dialog with true on success. On failure it shows a warning with the response's error message
 * and ends the dialog with false. Cancel also ends it with false. When the view model asks for a
 * count by payment type, a PaymentTypeCountView dialog is shown and its result is passed back
 * through the event arguments.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using DevExpress.Xpf.Core;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Lógica de interacción para OpenCashierView.xaml
    /// </summary>
    public partial class OpenCashierView : DXWindow
    {
        private readonly OpenCashierViewModel _openCashierViewModel;

        public OpenCashierView(OpenCashierViewModel openCashierViewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
                IconPathType = UriKind.Absolute,
            });

            this.InitializeComponent();
            this.DataContext = _openCashierViewModel = openCashierViewModel;

            // Key presses in the window reach the application's shortcut manager before the
            // focused control sees them.
            PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
            _openCashierViewModel.ShowPaymentTypeCountRequest += OnShowPaymentTypeCount;
        }

        private void BtOpen_Click(object sender, RoutedEventArgs e)
        {
            var response = _openCashierViewModel.OpenCashier();
            if (!response.Success)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, Language.Translate(41402),
                    response.GetErrorMessage());
                DialogResult = false;
                return;
            }
            DialogResult = true;
        }
        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void OnShowPaymentTypeCount(object sender, ShowPaymentTypeCountEventArgs e)
        {
            var paymentCountDialog
                = new PaymentTypeCountView(new PaymentTypeCountViewModel(e));
            // The event is marked handled only when the count dialog returns true; false or no
            // result counts as not handled.
            e.Handled = paymentCountDialog.ShowDialog().GetValueOrDefault();
        }
    }
}
