using System;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.BulkPayment
{
    /// <summary>
    /// The setup choices the preview step builds the supplier payments with.
    /// </summary>
    public class BulkPaymentPreviewArgs
    {
        public DateTime CreateDate { get; set; }

        public XConfigDocumentsTypesBE DocumentType { get; set; }

        public PaymentTypeBE PaymentType { get; set; }

        public XConfigDocumentsSeriesBE Series { get; set; }
    }
}
