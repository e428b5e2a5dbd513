/*
 * Modal dialog that creates or edits a customer direct debit for a bank account through
 * CustomerDirectDebitViewModel. The second constructor also seeds the view model with an existing
 * direct debit. The DataContext is set on the first Loaded event. Apply closes the dialog with
 * true only when Save succeeds, after which the caller reads the result through GetDirectDebit.
 */
using DevExpress.Xpf.Core;
using System;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    public partial class CustomerDirectDebitDialog : DXWindow
    {
        CustomerDirectDebitViewModel _viewModel;
        public CustomerDirectDebitDialog(BankAccount bankAccount)
        {
            // The tool-window styling and icon are applied before InitializeComponent loads the
            // XAML.
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book.png",
                IconPathType = System.UriKind.Absolute
            });

            this.InitializeComponent();

            this.Loaded += CustomerDirectDebitDialog_Loaded;

            _viewModel = new CustomerDirectDebitViewModel(bankAccount);
        }

        public CustomerDirectDebitDialog(BankAccount bankAccount, CustomerDirectDebit directDebit)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book.png",
                IconPathType = System.UriKind.Absolute
            });

            this.InitializeComponent();

            this.Loaded += CustomerDirectDebitDialog_Loaded;

             _viewModel = new CustomerDirectDebitViewModel(bankAccount);
            // Assigned after construction, so it replaces whatever direct debit the view model set
            // up from the bank account.
            _viewModel.DirectDebit = directDebit;
        }

        private void CustomerDirectDebitDialog_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= CustomerDirectDebitDialog_Loaded;
            // The view model is bound only once the window has loaded.
            this.DataContext = _viewModel;
        }

        private void uiApplyBt_Click(object sender, RoutedEventArgs e)
        {
            // When Save returns false, DialogResult is left unset and the dialog stays open for
            // corrections.
            if (_viewModel.Save())
            {
                this.DialogResult = true;
            }
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        public CustomerDirectDebit GetDirectDebit()
        {
            return _viewModel.DirectDebit;
        }
    }
}
