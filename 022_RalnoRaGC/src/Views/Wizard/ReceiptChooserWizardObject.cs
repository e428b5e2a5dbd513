using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The first step of the matching-accounts wizard: the series, the customer receipt (RE) and
    /// supplier payment (PF) types and the payment types offered for the two receipts each
    /// matched entity gets.
    /// </summary>
    public class ReceiptChooserWizardObject : IWizardObject
    {
        public ReceiptChooserWizardObject(WizardBarItem barItem)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public List<XConfigDocumentsSeriesBE> ReceiptDocumentSeries { get; set; }

        public List<XConfigDocumentsTypesBE> ReceiptDocumentsRE { get; set; }

        public List<XConfigDocumentsTypesBE> ReceiptDocumentsPF { get; set; }

        public List<PaymentTypeBE> PaymentTypes { get; set; }

        public IWizardSlide CreateNew()
        {
            return new ReceiptChooserWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(ReceiptChooserWizardSlide);
        }
    }
}
