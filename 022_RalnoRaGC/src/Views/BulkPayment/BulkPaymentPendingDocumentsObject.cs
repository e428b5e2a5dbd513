using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.GC.Core.Presenter;
using RalnoRa.GC.Views.Wizard;

namespace RalnoRa.GC.Views.BulkPayment
{
    /// <summary>
    /// The first step of the bulk payments wizard: what the suppliers are owed (their pending
    /// documents, read when the step is made) and which of them are paid (the lines marked).
    /// </summary>
    public class BulkPaymentPendingDocumentsObject : IWizardObject
    {
        public BulkPaymentPendingDocumentsObject(WizardBarItem barItem)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
            PendingDocuments = new ReceiptDocumentPresenter("PF").GetAllSupplierPendingDocuments();
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        /// <summary>Every pending supplier document, as a payment line.</summary>
        public List<ReceiptDocumentDetail> PendingDocuments { get; private set; }

        /// <summary>The lines chosen to be paid (marked), each paid whole.</summary>
        public List<ReceiptDocumentDetail> ReceiptDocuments
        {
            get
            {
                List<ReceiptDocumentDetail> chosen = PendingDocuments.Where(x => x.MarkedForPayment).ToList();
                chosen.ForEach(x => x.PaidAmount = x.DueValue);
                return chosen;
            }
        }

        public IWizardSlide CreateNew()
        {
            return new BulkPaymentPendingDocumentsView(KeyId, this);
        }

        public Type GetSlideType()
        {
            return typeof(BulkPaymentPendingDocumentsView);
        }
    }
}
