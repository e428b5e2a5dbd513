using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The settings step of the MB references receipts wizard: the payment type of the documents
    /// made and, for each kind the references need (ShowReceiptSettings, ShowFrSettings), its
    /// document type and series. The first of each list is chosen to start with.
    /// </summary>
    public class ReceiptSettingsWizardObject : IWizardObject
    {
        private List<XConfigDocumentsSeriesBE> _documentSeries;
        private List<PaymentTypeBE> _paymentTypes;
        private List<XConfigDocumentsTypesBE> _receiptDocuments;
        private List<XConfigDocumentsTypesBE> _frDocuments;

        public ReceiptSettingsWizardObject(WizardBarItem barItem)
        {
            KeyId = barItem.KeyId;
            BarItem = barItem;
        }

        public string KeyId { get; set; }

        public WizardBarItem BarItem { get; set; }

        public List<XConfigDocumentsSeriesBE> DocumentSeries
        {
            get => _documentSeries;
            set
            {
                _documentSeries = value;
                ReceiptDocumentSerie = FrDocumentSerie = value != null && value.Count > 0 ? value[0] : null;
            }
        }

        public List<PaymentTypeBE> PaymentTypes
        {
            get => _paymentTypes;
            set
            {
                _paymentTypes = value;
                ReceiptPaymentType = value != null && value.Count > 0 ? value[0] : null;
            }
        }

        public bool ShowReceiptSettings { get; set; }

        public List<XConfigDocumentsTypesBE> ReceiptDocuments
        {
            get => _receiptDocuments;
            set
            {
                _receiptDocuments = value;
                ReceiptDocument = value != null && value.Count > 0 ? value[0] : null;
            }
        }

        public bool ShowFrSettings { get; set; }

        public List<XConfigDocumentsTypesBE> FrDocuments
        {
            get => _frDocuments;
            set
            {
                _frDocuments = value;
                FrDocument = value != null && value.Count > 0 ? value[0] : null;
            }
        }

        public XConfigDocumentsSeriesBE ReceiptDocumentSerie { get; set; }

        public XConfigDocumentsTypesBE ReceiptDocument { get; set; }

        /// <summary>The payment type of every document made (receipts and invoice-receipts).</summary>
        public PaymentTypeBE ReceiptPaymentType { get; set; }

        public XConfigDocumentsSeriesBE FrDocumentSerie { get; set; }

        public XConfigDocumentsTypesBE FrDocument { get; set; }

        /// <summary>A payment type and, for each kind shown, its type and series are chosen.</summary>
        public bool IsValid()
        {
            return ReceiptPaymentType != null
                && (!ShowReceiptSettings || (ReceiptDocument != null && ReceiptDocumentSerie != null))
                && (!ShowFrSettings || (FrDocument != null && FrDocumentSerie != null));
        }

        public IWizardSlide CreateNew()
        {
            return new ReceiptSettingsWizardSlide(this);
        }

        public Type GetSlideType()
        {
            return typeof(ReceiptSettingsWizardSlide);
        }
    }
}
