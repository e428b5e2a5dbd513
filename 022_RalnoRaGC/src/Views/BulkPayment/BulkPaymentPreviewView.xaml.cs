using System;
using System.Collections.Generic;
using System.Windows.Controls;
using RalnoRa.GC.Views.Wizard;

namespace RalnoRa.GC.Views.BulkPayment
{
    /// <summary>
    /// The payments the wizard will save, one row per supplier with its total; the rows are read
    /// again each time the step shows.
    /// </summary>
    public partial class BulkPaymentPreviewView : UserControl, IWizardSlide
    {
        private readonly BulkPaymentPreviewObject _dataContext;

        public BulkPaymentPreviewView(string keyId, BulkPaymentPreviewObject dataContext)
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

        public object Result => _dataContext.ReceiptDocuments;

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
            uiPayments.ItemsSource = _dataContext.ReceiptDocuments;
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide()
        {
            return true;
        }

        public bool CanNavigateNextSlide()
        {
            return _dataContext.ReceiptDocuments.Count > 0;
        }
    }
}
