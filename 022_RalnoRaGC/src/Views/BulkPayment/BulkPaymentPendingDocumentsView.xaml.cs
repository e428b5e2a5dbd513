using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RalnoRa.GC.Views.Wizard;

namespace RalnoRa.GC.Views.BulkPayment
{
    /// <summary>
    /// The supplier documents still owed, one row each, with a box to mark the ones paid; the step
    /// is left only with at least one marked.
    /// </summary>
    public partial class BulkPaymentPendingDocumentsView : UserControl, IWizardSlide
    {
        private readonly BulkPaymentPendingDocumentsObject _dataContext;

        public BulkPaymentPendingDocumentsView(string keyId, BulkPaymentPendingDocumentsObject dataContext)
        {
            KeyId = keyId;
            DataContext = _dataContext = dataContext;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public string NextButtonText => null;

        /// <summary>The lines marked to be paid.</summary>
        public object Result => _dataContext.ReceiptDocuments;

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
        }

        public void SlideUnLoaded()
        {
            uiDocuments.CommitEdit(DataGridEditingUnit.Row, true);
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            uiDocuments.CommitEdit(DataGridEditingUnit.Row, true);
            return _dataContext.PendingDocuments.Any(x => x.MarkedForPayment);
        }
    }
}
