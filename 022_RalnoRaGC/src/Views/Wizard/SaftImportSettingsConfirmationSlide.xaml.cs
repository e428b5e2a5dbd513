using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using RalnoRa.GC.Core;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Shows what the import will do (the file, its company and, per page left on, how many
    /// records of the file it covers) before Next starts it.
    /// </summary>
    public partial class SaftImportSettingsConfirmationSlide : UserControl, IWizardSlide
    {
        private readonly SaftImportSettingsConfirmationObject _obj;

        public SaftImportSettingsConfirmationSlide(SaftImportSettingsConfirmationObject obj)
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

        public string NextButtonText => "Importar";

        public object Result => null;

        public List<Button> ExtraButtons => null;

        public void SlideLoaded()
        {
            AuditFile saft = _obj.Saft;
            var lines = new List<string> { "Ficheiro: " + _obj.FilePath };
            if (saft == null)
                lines.Add("Não foi possível ler o ficheiro SAF-T.");
            else
            {
                lines.Add("Empresa: " + saft.Header?.CompanyName + " (" + saft.Header?.TaxRegistrationNumber + ")");
                if (_obj.ClientsSettings != null)
                    lines.Add("Clientes: " + (saft.MasterFiles?.Customer.Count ?? 0));
                if (_obj.SuppliersSettings != null)
                    lines.Add("Fornecedores: " + (saft.MasterFiles?.Supplier.Count ?? 0));
                if (_obj.ItemsSettings != null)
                    lines.Add("Artigos: " + (saft.MasterFiles?.Product.Count ?? 0));
                if (_obj.DocumentsSettings != null)
                    lines.Add("Documentos: " + (saft.SourceDocuments?.SalesInvoices?.Invoice.Count(x => _obj.DocumentsSettings.InvoiceTypes.Contains(x.InvoiceType)) ?? 0));
            }
            Summary.Text = string.Join(Environment.NewLine, lines);
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide() => true;

        public bool CanNavigateNextSlide() => _obj.Saft != null;
    }
}
