using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.BulkPayment
{
    /// <summary>
    /// What the process step saves: the payments the preview built (Documents), the lines they
    /// came from, the setup choices, the bank account paid from and, for SEPA, each supplier's
    /// account (null when no matching was asked).
    /// </summary>
    public class BulkPaymentProcessArgs
    {
        public List<AccountMatching> AccountMatching { get; set; }

        public DateTime CreateDate { get; set; }

        public XConfigDocumentsTypesBE DocumentType { get; set; }

        public PaymentTypeBE PaymentType { get; set; }

        public List<ReceiptDocumentDetail> ReceiptDetails { get; set; }

        public List<ReceiptDocument> Documents { get; set; }

        public XConfigDocumentsSeriesBE Series { get; set; }

        public BankAccount DebtorAccount { get; set; }
    }
}
