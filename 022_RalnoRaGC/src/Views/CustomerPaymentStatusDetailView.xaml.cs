/*
 * Shows a given list of payment-status transactions in a tool window that binds to itself. An
 * expander's header switches between translated "hide detail" and "show detail" texts as it opens
 * and closes. The apply button ends a modal showing with a true DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using FenbeRo.ImplementationCPSR;
using RalnoRa.GC.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CustomerPaymentStatusDetailView.xaml
    /// </summary>
    public partial class CustomerPaymentStatusDetailView : DevExpress.Xpf.Core.DXWindow
    {
        List<TransactionInformationAndStatus> _transactions;

        public CustomerPaymentStatusDetailView(List<TransactionInformationAndStatus> transactions)
        {

            DXToolWindow toolWindow = new DXToolWindow(this, new DXToolWindowStyle() {IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book.png", IconPathType = UriKind.Absolute });

            _transactions = transactions;
    
            InitializeComponent();

            // The window is its own DataContext, so the XAML binds to the
            // TransactionInformationAndStatus property below.
            this.DataContext = this;
        }

        public List<TransactionInformationAndStatus> TransactionInformationAndStatus { get { return this._transactions; } }

        private void uiApplyBt_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and makes ShowDialog
            // return true.
            this.DialogResult = true;
        }

        private void uiExpander_Expanded(object sender, RoutedEventArgs e)
        {
            (sender as Expander).Header = Language.Translate(DictionaryAreas.GC, 43788, "Ocultar detalhe");
        }

        private void uiExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            (sender as Expander).Header = Language.Translate(DictionaryAreas.GC, 43789, "Mostrar detalhe");
        }

    }
}
