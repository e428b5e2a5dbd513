/*
 * Code-behind for a dialog window that edits a business account ledger entry through the view
 * model it receives. The constructor sets that view model as the data context and puts keyboard
 * focus on the account id field. It also subscribes to two view model requests and answers each
 * one by opening a modal dialog. On close, the tool window wrapper is disposed and part of the
 * wiring is detached.
 */
using System;
using System.Windows;
using System.Windows.Input;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using RalnoRa.ViewModel;
using DevExpress.Xpf.Editors;

namespace RalnoRa.GC.Views
{
    public partial class BusinessAccountLedgerRetailView
    {

        #region Contructors

        private BusinessAccountLedgerViewModel _viewModel;
        private DXToolWindow dXTool;
        public BusinessAccountLedgerRetailView(BusinessAccountLedgerViewModel viewModel)
        {
            // Kept in a field so the Closed handler can dispose it.
            this.dXTool = new DXToolWindow(this, new DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book-add.png", IconPathType = UriKind.Absolute });
            _viewModel = viewModel;
            InitializeComponent();
            
            this.DataContext = _viewModel;

            _viewModel.PrintLayoutOptsRequest += _viewModel_PrintLayoutOptsRequest;

            // Focus is set three ways. The element gets focus now, it is recorded as the focused
            // element of this window's focus scope, and it also gets keyboard focus.
            uiBusinessAccountIdValue.Focus();
            FocusManager.SetFocusedElement(this, uiBusinessAccountIdValue);
            Keyboard.Focus(uiBusinessAccountIdValue);

            // PreviewKeyDown tunnels, so the application-wide shortcut handler sees each key
            // before child controls do.
            this.PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;
            this.Closed += BusinessAccountLedgerRetailView_Closed;
            _viewModel.ShowPaymentTypeCountRequest += OnShowPaymentTypeCount;
        }

        #endregion

        /// <summary>
        /// Detaches the handlers so the view model's event no longer holds a reference to this
        /// closed window.
        /// </summary>
        private void BusinessAccountLedgerRetailView_Closed(object sender, EventArgs e)
        {
            dXTool?.Dispose();
            this.PreviewKeyDown -= App.ShortcutKeyManager.KeyDownShortcut;
            _viewModel.PrintLayoutOptsRequest -= _viewModel_PrintLayoutOptsRequest;
            this.Closed -= BusinessAccountLedgerRetailView_Closed;
        }

        private void _viewModel_PrintLayoutOptsRequest(object sender, PrintLayoutOptsRequestEventArgs e)
        {
            // ShowDialog blocks, so the view model's raise call does not return until the printing
            // options dialog is closed.
            new PrintingOptionsView(e).ShowDialog();
        }

        private void CreationDateEdit_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            // One edit in the creation date editor sets both the creation and payment dates to the
            // same value.
            this._viewModel.CreationDate = (DateTime)e.NewValue;
            this._viewModel.PaymentDate = (DateTime)e.NewValue;
        }

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and that ShowDialog
            // call returns false.
            DialogResult = false;
        }
        private void OnShowPaymentTypeCount(object sender, ShowPaymentTypeCountEventArgs e)
        {
            PaymentTypeCountView paymentTypeCountView = new PaymentTypeCountView(new PaymentTypeCountViewModel(e));
            // Handled is true only if the count dialog returned true. A result of false or null
            // gives false.
            e.Handled = paymentTypeCountView.ShowDialog().GetValueOrDefault();
        }
    }
}
