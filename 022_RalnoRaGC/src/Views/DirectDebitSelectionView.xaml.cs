using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using RalnoRa.Entities;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Chooses which of a customer's direct debit mandates a document is paid by (asked by the sales document when the
    /// customer has more than one, or a single one that is not active).
    /// </summary>
    public partial class DirectDebitSelectionView : DXWindow
    {
        public DirectDebitSelectionView(Entity customer, List<CustomerDirectDebit> directDebits)
        {
            new DXToolWindow(this, new DXToolWindowStyle()
            {
                IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book.png",
                IconPathType = System.UriKind.Absolute
            });

            InitializeComponent();

            uiCustomer.Text = customer == null ? string.Empty : customer.KeyId + " - " + customer.Name;
            uiDirectDebits.ItemsSource = directDebits;
            // The first active mandate is proposed.
            uiDirectDebits.SelectedItem = directDebits?.FirstOrDefault(x => x.Status == DirectDebitStatus.Active) ?? directDebits?.FirstOrDefault();
        }

        /// <summary>The mandate chosen (set only when the dialog is accepted with a selection).</summary>
        public CustomerDirectDebit SelectedDirectDebit { get; private set; }

        private void Accept()
        {
            // Without a selection the dialog stays open.
            if (uiDirectDebits.SelectedItem is CustomerDirectDebit directDebit)
            {
                SelectedDirectDebit = directDebit;
                DialogResult = true;
            }
        }

        private void uiApplyBt_Click(object sender, RoutedEventArgs e)
        {
            Accept();
        }

        private void uiDirectDebits_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Accept();
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
