using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalnoRa.GC.Core;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Lists the invoice types of the wizard's file (with their counts), all ticked; read again when
    /// shown after the file changed (or after SlideUnLoaded). A file that cannot be read sends the
    /// wizard back to the file page. When the wizard skips the page (ImportDocument false) or no
    /// list was read its result is null.
    /// </summary>
    public partial class SaftDocumentImportSettingsSlide : UserControl, IWizardSlide
    {
        private readonly SaftDocumentImportSettingsObject _obj;
        private List<InvoiceTypeChoice> _choices;

        public SaftDocumentImportSettingsSlide(SaftDocumentImportSettingsObject obj)
        {
            _obj = obj;
            KeyId = obj.KeyId;
            InitializeComponent();
        }

        public event EventHandler RequestPreviousSlide;
        public event EventHandler RequestNextSlide;
        public event EventHandler RequestFinishWizard;
        public event EventHandler RequestNextButtonFocus;

        public string KeyId { get; set; }

        public bool ImportDocument { get; set; }

        public string NextButtonText => null;

        public object Result
        {
            get
            {
                if (!ImportDocument || _choices == null)
                    return null;
                return new SaftDocumentImportSettings { InvoiceTypes = _choices.Where(x => x.Selected).Select(x => x.InvoiceType).ToList() };
            }
        }

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
            if (_choices != null && !_obj.Manager.FilePathChanged)
                return;
            AuditFile saft = _obj.Manager.Saft;
            if (saft == null)
            {
                MessageBox.Show("Não foi possível ler o ficheiro SAF-T.");
                _obj.Manager.RequestFilePathSlide?.Invoke(this, EventArgs.Empty);
                return;
            }
            var invoices = saft.SourceDocuments?.SalesInvoices?.Invoice ?? new List<RalnoRa.GC.Core.Saft.Invoice>();
            _choices = invoices.GroupBy(x => x.InvoiceType)
                .Select(x => new InvoiceTypeChoice { InvoiceType = x.Key, Caption = x.Key + " (" + x.Count() + ")", Selected = true })
                .ToList();
            InvoiceTypes.ItemsSource = _choices;
        }

        public void SlideUnLoaded()
        {
            if (_obj.Manager.FilePathChanged)
                _choices = null;
        }

        public bool CanNavigatePreviousSlide() => true;

        public bool CanNavigateNextSlide() => true;

        private class InvoiceTypeChoice
        {
            public string InvoiceType { get; set; }
            public string Caption { get; set; }
            public bool Selected { get; set; }
        }
    }
}
