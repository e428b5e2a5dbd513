/*
 * Shows the movement history of one bank receipt in a window. The constructor stores the receipt,
 * builds the grid column definitions, asks the presenter for every history entry keyed by the
 * receipt document's Guid, then makes the window its own DataContext so the XAML can read the
 * read-only properties. Nothing is reloaded after construction, so the window shows the history as
 * it was when opened.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Utils;
using RalnoRa.UI;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for BankReceiptHistoryView.xaml
    /// </summary>
    public partial class BankReceiptHistoryView : DXWindow
    {
        #region Variables

        /// <summary>
        /// Created with the window and used only once, in the constructor, to load the history.
        /// </summary>
        private readonly BankReceiptHistoryPresenter _presenter = new BankReceiptHistoryPresenter();
        /// <summary>
        /// Both the history query and TitleHist read Document from this receipt, so a null receipt
        /// or document throws inside the constructor.
        /// </summary>
        private BankReceipt _bankReceipt;
        private List<BankReceiptHistory> _listHistory;
        private ObservableCollection<Column> _receiptBankingHistoryColumns;

        #endregion Variables

        #region Constructor

        public BankReceiptHistoryView(BankReceipt bankReceipt)
        {
            new DXToolWindow(this, new DXToolWindowStyle { IconPath = "pack://application:,,,/RalnoRa.Resources;component/Images/16x16/history.png", IconPathType = UriKind.Absolute });
            InitializeComponent();
            _bankReceipt = bankReceipt;
            FillColumns();
            // Runs after FillColumns, so both collections are filled before DataContext is set
            // below.
            _listHistory = _presenter.GetAllHistory(_bankReceipt.Document.Guid);
            // The XAML binds ItemsSource to ListHistory with no source of its own, so it resolves
            // against this window's properties; they raise no change, so it is set once they hold
            // the history and columns.
            DataContext = this;
            // Read once here, so a later change to the receipt's identifier does not update the
            // caption.
            Title = TitleHist;
        }

        #endregion Constructor

        #region Public Properties

        /// <summary>
        /// Joins the translated text, the literal " RB " and the identifier, so an identifier of
        /// 123 gives "&lt;translated text&gt; RB 123".
        /// </summary>
        public string TitleHist { get { return Language.Translate(43734) + " RB " + _bankReceipt.Document.DocumentIdentifier; } }
        
        public BankReceipt BankReceipt { get { return _bankReceipt; } }
        
        public List<BankReceiptHistory> ListHistory { get { return _listHistory; } }
        
        public ObservableCollection<Column> ReceiptBankingHistoryColumns { get { return _receiptBankingHistoryColumns; } }

        #endregion Public Properties


        /// <summary>
        /// Both status columns show BankReceiptStatus values through an enum cell template, and
        /// UserId uses the salesman template.
        /// </summary>
        private void FillColumns()
        {
            _receiptBankingHistoryColumns = new ObservableCollection<Column>
            {
                new Column("MovimentationDate", Language.Translate(36103), false, null, 0, true, true) {Width=100},
                new Column("MovimentationHour", Language.Translate(36104), false, null, 0, true, true) {Width=100},
                new Column("Status", Language.Translate(36105), false, new EnumCellTemplateAttribute(typeof(BankReceiptStatus), false, false), 0, true, true){Width=100},
                new Column("NewStatus", Language.Translate(36106), false, new EnumCellTemplateAttribute(typeof(BankReceiptStatus), false, false), 0, true, true){Width=100},
                new Column("RemittanceDocumentIdentidier", Language.Translate(36107), false, null, 0, true, true){Width=150},
                new Column("UserId", Language.Translate(6006), false, new SalesmansCellTemplateAttribute(), 0, true, true) {Width=100},
                new Column("Observations", Language.Translate(827), false, null, 0, true, true){Width=200},
                new Column("FileName", Language.Translate(325), false, null, 0, true, true){Width=100}
            };
        }
    }
}
