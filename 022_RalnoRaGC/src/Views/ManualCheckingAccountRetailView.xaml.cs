/*
 * Code-behind for a retail window that enters a manual checking-account document. On construction
 * it binds the view model, asks it for a new entity and takes the view model's presenter. It
 * listens on that presenter for payment-detail requests and answers each one with a modal
 * PaymentDetailsView, returning the chosen details through the event args. Key handlers move focus
 * toward the observation field and then to the save button on Enter. Print and cancel buttons call
 * the view model or close the dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    public partial class ManualCheckingAccountRetailView
    {
        #region Losts

        private ManualCheckingAccountViewModel _viewModel;
        private ManualCheckingAccountPresenter _presenter;
        #endregion

        #region Constructors

        public ManualCheckingAccountRetailView(ManualCheckingAccountViewModel viewModel)
        {
            new DXToolWindow(this, new DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book-add.png", IconPathType = UriKind.Absolute });
            _viewModel = viewModel;
            InitializeComponent();

            this.DataContext = _viewModel;
            // A new document is started once the data context is set, so the bindings show it from
            // the first render.
            _viewModel.NewEntity();
            // The as cast yields null if the presenter is a different type, and the subscription
            // on the next line would then throw.
            _presenter = _viewModel.Presenter as ManualCheckingAccountPresenter;
            _presenter.DocumentPaymentDetailsRequest += _presenter_DocumentPaymentDetailsRequest;

            uiDocumentTypeValue.Focus();
            FocusManager.SetFocusedElement(this, uiDocumentTypeValue);
            Keyboard.Focus(uiDocumentTypeValue);
            this.PreviewKeyDown += App.ShortcutKeyManager.KeyDownShortcut;

            this.Closed += ManualCheckingAccountRetailView_Closed;
        }

        private void ManualCheckingAccountRetailView_Closed(object sender, EventArgs e)
        {
            // Removing this handler stops the presenter from keeping a reference to the closed
            // window.
            _presenter.DocumentPaymentDetailsRequest -= _presenter_DocumentPaymentDetailsRequest;
            this.Closed -= ManualCheckingAccountRetailView_Closed;
        }

        #endregion

        #region UI Actions

        private void uiAmount_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Handled is not set here, so the Enter key still reaches any other KeyDown
                // handlers.
                uiObs.Focus();
            }
        }

        private void uiObs_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Shift+Enter is left alone so the observation box receives it. Plain Enter is
                // marked handled in the preview phase, so the box never sees it and focus jumps to
                // the save button.
                if (Keyboard.Modifiers != ModifierKeys.Shift)
                {
                    e.Handled = true;
                    uiSaveCA.Focus();
                }
            }
        }

        
        private void uiExtraTableSearch_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                uiObs.Focus();
            }
        }
        #endregion

        #region Métodos

        private void _presenter_DocumentPaymentDetailsRequest(object sender, DocumentPaymentDetailsRequestEventArgs e)
        {
            // The payment details view model is built from the current document model, with the
            // document's currency preselected.
            PaymentDetailsViewModel paymentDetailsViewModel = new PaymentDetailsViewModel(_viewModel.Model);
            paymentDetailsViewModel.SelectedCurrency = _viewModel.Model.Currency;

            PaymentDetailsView paymentDetailsView = new PaymentDetailsView(paymentDetailsViewModel);

            // The args are filled and Handled set only when the dialog is confirmed. On cancel the
            // event args are left as they were.
            if (paymentDetailsView.ShowDialog().GetValueOrDefault())
            {
                e.Handled = true;
                e.PaymentDetails = paymentDetailsViewModel.PaymentDetailsList;
                e.ViewModel = paymentDetailsViewModel;
            }
        }


        #endregion

        private void btCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        private void btPrint_Click(object sender, RoutedEventArgs e)
        {
            // Prints the current document, passing print as the command parameter.
            _viewModel.PrintDocument(new CommandParameter("print"));
        }
    }
}
