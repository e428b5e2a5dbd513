/*
 * Runs the close-cashier dialog. The constructor styles the window, binds the injected view model,
 * and subscribes to the view model's request to count payment types. When that request comes, the
 * view model gets a nested counting dialog. Close asks the view model to close the cashier: on
 * failure the error is shown and the dialog result is false, on success it is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.ViewModel;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CloseCashierView.xaml
    /// </summary>
    public partial class CloseCashierView
    {
        private readonly CloseCashierViewModel _closeCashierViewModel;

        public CloseCashierView(CloseCashierViewModel closeCashierViewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/gear.png",
                IconPathType = UriKind.Absolute
            });
            InitializeComponent();

            this.DataContext = this._closeCashierViewModel = closeCashierViewModel;
            // Shortcut keys are routed through the shared manager before the window's own controls
            // see them.
            PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;

            // The handler reports the nested dialog's outcome back through e.Handled, so the view
            // model can tell a confirmed count from a cancelled one.
            _closeCashierViewModel.ShowPaymentTypeCountRequest += OnShowPaymentTypeCount;
        }

        #region Eventos

        private void BtClose_Click(object sender, RoutedEventArgs e)
        {
            var response = this._closeCashierViewModel.CloseCashier();
            if (!response.Success)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, RalnoRa.Utils.Localization.Language.Translate(41402), response.GetErrorMessage());
                // A failed close ends the dialog with false, the same result Cancel gives.
                this.DialogResult = false;
                return;
            }
            this.DialogResult = true;
        }

        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion

        #region MÃ©todos

        private void OnShowPaymentTypeCount(object sender, ShowPaymentTypeCountEventArgs e)
        {
            PaymentTypeCountView view = new PaymentTypeCountView(new PaymentTypeCountViewModel(e));
            // ShowDialog returns a nullable bool; null counts as not confirmed, so Handled is true
            // only when the count dialog returned true.
            e.Handled = view.ShowDialog() ?? false;
        }

        #endregion
    }
}
