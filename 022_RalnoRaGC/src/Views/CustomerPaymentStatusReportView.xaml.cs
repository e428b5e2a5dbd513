/*
 * Displays a CustomerPaymentStatusReport as a grid of transactions. The constructor builds four
 * translated columns and flattens the transactions of every payment group in the report's group
 * header into one list. The window is its own DataContext, so the grid, the group header details
 * and the SelectedItems collection bind to its properties. Apply ends a modal showing with true,
 * and cancel just closes it. See Details hands a copy of the selected rows to
 * CustomerPaymentStatusDetailView, keeping this window hidden while that dialog is open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Utils;
using FenbeRo.DirectDebit;
using FenbeRo.ImplementationCPSR;
using System.Collections.ObjectModel;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for CustomerPaymentStatusReportView.xaml
    /// </summary>
    public partial class CustomerPaymentStatusReportView : DevExpress.Xpf.Core.DXWindow
    {
        CustomerPaymentStatusReport _document;

        /// <summary>
        /// Column definitions handed to the grid through TransactionColumns.
        /// </summary>
        ObservableCollection<Column> _columns;

        List<TransactionInformationAndStatus> _transactions;

        public CustomerPaymentStatusReportView(CustomerPaymentStatusReport document)
        {

            DXToolWindow toolWindow = new DXToolWindow(this, new DXToolWindowStyle() {IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/account_book.png", IconPathType = UriKind.Absolute });
    
            InitializeComponent();
            
            this._document = document;
            

            // Each Column's first argument is the property path on a transaction row, with nested
            // members dotted, and the second is the translated header. The widths add up to 50 +
            // 70 + 100 + 200 = 420.
            _columns = new ObservableCollection<Column>()
            {
                new Column("IsValidHolder", Language.Translate(DictionaryAreas.GC, 14544, "Ok"), false, null, 0, true, true) { Width = 50 },
                new Column("OriginalTransactionReference.DocumentNumber", Language.Translate(DictionaryAreas.GC, 10412, "Nº Recibo"), false, null, 0, true, true) { Width = 70 },
                new Column("OriginalTransactionReference.DebtorName", Language.Translate(DictionaryAreas.GC, 4235, "Nome do cliente"), false, null, 0, true, true) { Width = 100 },
                new Column("StatusReasonInformationHolder", Language.Translate(DictionaryAreas.GC, 14513, "Motivo Rejeição"), false, null, 0, true, true) { Width = 200 }
            };

            //Gest the list of Transationinformation and Status from the document
            _transactions = new List<TransactionInformationAndStatus>();

            // A null document leaves the list empty instead of failing.
            // OriginalPaymentInformationAndStatus below also falls back to an empty list.
            if (_document != null)
            {
                // Concatenates the groups in order, e.g. groups with 3 and 2 transactions give one
                // list of 5 rows.
                for (int i = 0; i < _document.GroupHeader.OriginalPaymentInformationAndStatus.Count; i++)
                {
                    OriginalPaymentInformationAndStatus group = _document.GroupHeader.OriginalPaymentInformationAndStatus[i];
                    this._transactions.AddRange(group.TransactionInformationAndStatus);
                }
            }


            // Created before DataContext is set, so a binding to SelectedItems finds a collection
            // from the start.
            this.SelectedItems = new ObservableCollection<TransactionInformationAndStatus>();
            this.DataContext = this;
            
        }

        /// <summary>
        /// Gets the document.
        /// </summary>
        /// <value>The document.</value>
        public CustomerPaymentStatusReport Document
        {
            get
            {
                return this._document;
            }
        }        

        /// <summary>
        /// Gets the transaction columns.
        /// </summary>
        /// <value>The transaction columns.</value>
        public ObservableCollection<Column> TransactionColumns
        {
            get
            {
                return this._columns;
            }
        }

        /// <summary>
        /// Gets the original group information and status.
        /// </summary>
        public OriginalGroupInformationAndStatus OriginalGroupInformationAndStatus { get { return this._document.GroupHeader.OriginalGroupInformationAndStatus; } }

        /// <summary>
        /// Gets the transaction information and status.
        /// </summary>
        public List<TransactionInformationAndStatus> TransactionInformationAndStatus { get { return this._transactions; } }

        /// <summary>
        /// Gets the selected items.
        /// </summary>
        public ObservableCollection<TransactionInformationAndStatus> SelectedItems { get; set; }



        /// <summary>
        /// Gets the original payment information and status.
        /// </summary>
        public List<OriginalPaymentInformationAndStatus> OriginalPaymentInformationAndStatus
        {
            get
            {
                // When there is no document, each get returns a new empty list.
                if (_document != null)
                {
                    return this._document.GroupHeader.OriginalPaymentInformationAndStatus;
                }

                return new List<OriginalPaymentInformationAndStatus>();
            }
        }

        private void uiApplyBt_Click(object sender, RoutedEventArgs e)
        {
            // Ends the ShowDialog call with true. Cancel below closes without setting it, so
            // ShowDialog then returns false.
            this.DialogResult = true;
        }

        private void uiCancelBt_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void uiExpander_Expanded(object sender, RoutedEventArgs e)
        {
            (sender as Expander).Header = Language.Translate(DictionaryAreas.GC, 43788, "Ocultar detalhe");
        }

        private void uiExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            (sender as Expander).Header = Language.Translate(DictionaryAreas.GC, 43789, "Mostrar detalhe");
        }

        /// <summary>
        /// Handles the Click event of the uiSeeDetails control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void uiSeeDetails_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected the click does nothing.
            if (this.SelectedItems != null && this.SelectedItems.Count > 0) 
            {
                this.Hide();
                // The selected rows are copied into a new list, so changes to SelectedItems do not
                // alter the list the detail window holds.
                CustomerPaymentStatusDetailView detailWindow = new CustomerPaymentStatusDetailView(new List<TransactionInformationAndStatus>(this.SelectedItems));
                detailWindow.ShowDialog();
                // This window is shown modally again only after the detail dialog has returned.
                this.ShowDialog();
            }
        }

    }
}
