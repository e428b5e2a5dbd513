using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using RalnoRa.GC.Core;
using RalnoRa.Utils;

namespace RalnoRa.GC.Views.Wizard
{
    /// <summary>
    /// Runs the import on a worker with the wizard's settings (customers, suppliers and items of
    /// the pages left on) through SaftDataImporter, each record a line of its TasksProcessLog; the
    /// navigation is off meanwhile and the wizard cannot close. When done it asks for the next
    /// page, which shows the log.
    /// </summary>
    public partial class SaftImportProcessSlide : UserControl, IWizardSlide
    {
        private readonly SaftImportProcessObject _obj;
        private BackgroundWorker _worker;
        private TasksProcessLog _log;

        public SaftImportProcessSlide(SaftImportProcessObject obj)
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

        public string NextButtonText => null;

        public object Result => _log;

        public List<Button> ExtraButtons => null;

        private bool Busy => _worker != null && _worker.IsBusy;

        public void SlideLoaded()
        {
            if (Busy)
                return;
            ImportSaftDataWizardManager manager = _obj.Manager;
            AuditFile saft = manager.Saft;
            var clients = manager.ClientsSettings;
            var suppliers = manager.SuppliersSettings;
            var items = manager.ItemsSettings;
            _log = new TasksProcessLog("ImportSaft_" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            manager.IsNavigationPanelEnabled = false;

            _worker = new BackgroundWorker { WorkerReportsProgress = true };
            _worker.DoWork += (s, e) =>
            {
                var importer = new SaftDataImporter((operation, status, key, message) =>
                {
                    _log.Add(new TasksProcessLogLine("SAF-T", operation, status, key, message));
                    _worker.ReportProgress(0, operation + " " + key);
                });
                if (clients != null)
                    _log.LogResume.Add("Clientes importados: " + importer.ImportCustomers(saft, clients.Value.Key, clients.Value.Value.Key));
                if (suppliers != null)
                    _log.LogResume.Add("Fornecedores importados: " + importer.ImportSuppliers(saft, suppliers.Value.Key, suppliers.Value.Value.Key));
                if (items != null)
                    _log.LogResume.Add("Artigos importados: " + importer.ImportItems(saft, items.Value.Key, items.Value.Value.Key));
                _log.LogResume.Add("Erros: " + _log.LogDetailed.Count(x => x.Status == SaftDataImporter.StatusError));
                _log.WriteResume();
            };
            _worker.ProgressChanged += (s, e) => Current.Text = (string)e.UserState;
            _worker.RunWorkerCompleted += (s, e) =>
            {
                if (e.Error != null)
                {
                    Log.Write(e.Error);
                    _log.LogResume.Add(e.Error.Message);
                }
                manager.IsNavigationPanelEnabled = true;
                RequestNextSlide?.Invoke(this, EventArgs.Empty);
            };
            _worker.RunWorkerAsync();
        }

        public void SlideUnLoaded()
        {
        }

        public bool CanNavigatePreviousSlide() => !Busy;

        public bool CanNavigateNextSlide() => !Busy;

        /// <summary>The wizard closes only when no import runs.</summary>
        public bool CancelRequest(bool cancelButton) => !Busy;
    }
}
