using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// The choices of the matching-accounts wizard's first step (the slide itself is the result):
    /// series, RE and PF receipt types and payment type, the first of each list to start with; the
    /// step is left only with all four chosen.
    /// </summary>
    public partial class ReceiptChooserWizardSlide : UserControl, IWizardSlide, INotifyPropertyChanged
    {
        public ReceiptChooserWizardSlide(ReceiptChooserWizardObject obj)
        {
            Obj = obj;
            KeyId = obj.KeyId;
            ReceiptDocumentSerie = obj.ReceiptDocumentSeries?.FirstOrDefault();
            ReceiptDocumentRE = obj.ReceiptDocumentsRE?.FirstOrDefault();
            ReceiptDocumentPF = obj.ReceiptDocumentsPF?.FirstOrDefault();
            PaymentType = obj.PaymentTypes?.FirstOrDefault();
            DataContext = this;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;

        public event EventHandler RequestNextSlide;

        public event EventHandler RequestFinishWizard;

        public event EventHandler RequestNextButtonFocus;

        public event PropertyChangedEventHandler PropertyChanged;

        public ReceiptChooserWizardObject Obj { get; }

        public XConfigDocumentsSeriesBE ReceiptDocumentSerie { get; set; }

        public XConfigDocumentsTypesBE ReceiptDocumentRE { get; set; }

        public XConfigDocumentsTypesBE ReceiptDocumentPF { get; set; }

        public PaymentTypeBE PaymentType { get; set; }

        public string KeyId { get; set; }

        public string NextButtonText => null;

        public object Result => this;

        public List<Button> ExtraButtons => null;

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void SlideLoaded()
        {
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
            return ReceiptDocumentSerie != null && ReceiptDocumentRE != null && ReceiptDocumentPF != null && PaymentType != null;
        }
    }
}
