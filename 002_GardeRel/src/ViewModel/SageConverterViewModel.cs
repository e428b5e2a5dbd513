using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Text;
using GardeRel.Data;
using GardeRel.Entities;
using GardeRel.Utils;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace GardeRel.ViewModel
{
    /// <summary>
    /// One Sage code and the product's value it is imported as (a document type, series or tax), as the
    /// mapping slides show them.
    /// </summary>
    public class SageMapping<TKey>
    {
        public TKey SageKey { get; set; }
        public string Description { get; set; }
        public int XDId { get; set; }
    }

    /// <summary>
    /// The Sage converter's state, shared by every slide of the wizard: the source database, what is
    /// imported (tables, movements, documents) and how Sage's codes map onto the product's, and the
    /// import itself, which runs in the background step by step and tells its progress.
    /// </summary>
    public class SageConverterViewModel : BindableBase
    {
        private readonly SageConfig _config = new SageConfig(new DatabaseParams());
        private string _testedConnection;
        private ImportTables _importTablesValue;
        private ImportMovements _importMovementsValue;
        private ImportDocuments _importDocumentsValue;
        private SageProvider _provider;
        private BackgroundWorker _worker;
        private int _sizeId;
        private int _colorId;
        private readonly StringBuilder _importDetails = new StringBuilder();

        public SageConverterViewModel()
        {
            _config.ExtConnection = new ExternalConnectionConfig { ConnType = ExtConnType.SQLServer };
            ErrorList = new List<string>();
            Companies = new List<ExternalConnectionConfig>();
            Years = new List<int>();
            DocumentsMapping = new List<SageMapping<string>>();
            SeriesMapping = new List<SageMapping<string>>();
            TaxesMapping = new List<SageMapping<int>>();
        }

        public event EventHandler RefreshCompanyData;
        public event EventHandler RefreshDocumentsData;
        public event EventHandler RefreshSeriesData;
        public event EventHandler RefreshTaxesData;
        /// <summary>No company can be chosen: the wizard moves on to the database setup.</summary>
        public event EventHandler OnCompanyError;
        public event ProgressChangedEventHandler GeneralProgressChanged;
        public event ProgressChangedEventHandler DetailProgressChanged;
        public event EventHandler ImportCompleted;

        /// <summary>The Sage source: its kind, server, database (or Access file), user and password.</summary>
        public ExternalConnectionConfig Connection
        {
            get { return _config.ExtConnection; }
        }

        public ExtConnType ConnectionType
        {
            get { return Connection.ConnType; }
            set { Connection.ConnType = value; RaisePropertyChanged("ConnectionType"); }
        }

        public string ConnectionDBName
        {
            get { return Connection.DbName; }
            set { Connection.DbName = value; RaisePropertyChanged("ConnectionDBName"); }
        }

        /// <summary>The Sage companies known to the converter (each a source connection) and the one chosen.</summary>
        public List<ExternalConnectionConfig> Companies { get; private set; }
        public ExternalConnectionConfig SelectedCompany { get; set; }

        public ImportTables ImportTablesValue
        {
            get { return _importTablesValue; }
            set { SetProperty(ref _importTablesValue, value, "ImportTablesValue"); }
        }

        public ImportMovements ImportMovementsValue
        {
            get { return _importMovementsValue; }
            set { SetProperty(ref _importMovementsValue, value, "ImportMovementsValue"); }
        }

        public ImportDocuments ImportDocumentsValue
        {
            get { return _importDocumentsValue; }
            set { SetProperty(ref _importDocumentsValue, value, "ImportDocumentsValue"); }
        }

        public bool IsImportDocuments
        {
            get { return ImportDocumentsValue != ImportDocuments.None; }
        }

        public bool ImportCovenants
        {
            get { return (ImportTablesValue & ImportTables.ConvenantAgreement) != 0; }
        }

        public bool ImportItems
        {
            get { return (ImportTablesValue & ImportTables.Item) != 0; }
        }

        /// <summary>The years the source holds documents of, the one imported and the product's series its documents take.</summary>
        public List<int> Years { get; private set; }
        public int Year { get; set; }
        public int SeriesId { get; set; }

        public List<SageMapping<string>> DocumentsMapping { get; private set; }
        public List<SageMapping<string>> SeriesMapping { get; private set; }
        public List<SageMapping<int>> TaxesMapping { get; private set; }

        public List<string> ErrorList { get; private set; }

        /// <summary>What each import step did, one line a step.</summary>
        public string ImportDetails
        {
            get { return _importDetails.ToString(); }
        }

        public void LoadCompanys()
        {
            RefreshCompanyData?.Invoke(this, EventArgs.Empty);
            if (Companies.Count == 0)
                OnCompanyError?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The chosen company's database becomes the source; false (with the reason) when none is chosen.</summary>
        public bool GetDBConfig(out string companyError)
        {
            companyError = string.Empty;
            if (SelectedCompany == null)
            {
                companyError = "Nenhuma empresa selecionada";
                return false;
            }
            _config.ExtConnection = SelectedCompany;
            return true;
        }

        /// <summary>Opens the source once; the connection that opened is the tested one.</summary>
        public bool TestConnection()
        {
            DbConnection connection = Connection.CreateConnection();
            if (connection == null)
                return false;
            try
            {
                connection.Open();
                connection.Close();
                _testedConnection = Connection.GetConnectionString();
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return false;
            }
            finally
            {
                connection.Dispose();
            }
        }

        /// <summary>True while the source is the one the last successful test opened.</summary>
        public bool HasConnectionChanged()
        {
            return _testedConnection != null && _testedConnection == Connection.GetConnectionString();
        }

        public void LoadDates()
        {
            Years = Provider.GetDocumentDates();
            if (Years.Count > 0 && !Years.Contains(Year))
                Year = Years[0];
            RaisePropertyChanged("Years");
        }

        /// <summary>Documents are imported for one year into one series of the product.</summary>
        public bool CheckDocumentsImport()
        {
            if (!IsImportDocuments)
                return true;
            if (Year == 0 || SeriesId == 0)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Warning, "Aviso", "Necessário selecionar o ano e a série dos documentos a importar");
                return false;
            }
            return true;
        }

        /// <summary>The item stock is kept by Sage's size and colour: their attributes are made in the product when the source has colours.</summary>
        public void CheckItemStock()
        {
            if ((ImportMovementsValue & ImportMovements.ItemStock) != 0 && Provider.ExistColorSize())
                Provider.InsertBasicAttributeTypes(out _colorId, out _sizeId);
        }

        /// <summary>The Sage tax groups the documents use, each waiting for a tax of the product; their count.</summary>
        public int LoadSageTaxes()
        {
            TaxesMapping = Provider.GetSageTaxGroups().Select(x => new SageMapping<int> { SageKey = x.Item1, Description = x.Item2 }).ToList();
            return TaxesMapping.Count;
        }

        public void LoadTaxes()
        {
            RaisePropertyChanged("TaxesMapping");
            RefreshTaxesData?.Invoke(this, EventArgs.Empty);
        }

        public bool TaxesSelected()
        {
            return TaxesMapping.All(x => x.XDId > 0);
        }

        /// <summary>The Sage document types to map: the covenants' documents, and the sales (with the customers' receipts), purchase (with the payments to suppliers) and stock types imported.</summary>
        public void LoadDocuments()
        {
            var types = new Dictionary<string, string>();
            if (ImportCovenants)
                Add(types, Provider.GetSageContractsDocumentsTypes());
            if ((ImportDocumentsValue & ImportDocuments.Sales) != 0)
            {
                Add(types, Provider.GetSageSaleDocTypes());
                Add(types, Provider.GetReceiptsDocTypes(EDocumentType.Sales));
            }
            if ((ImportDocumentsValue & ImportDocuments.Purchases) != 0)
            {
                Add(types, Provider.GetSagePurchaseDocTypes());
                Add(types, Provider.GetReceiptsDocTypes(EDocumentType.Purchase));
            }
            if ((ImportDocumentsValue & ImportDocuments.Stocks) != 0)
                Add(types, Provider.GetSageStockDocTypes());
            DocumentsMapping = types.Select(x => new SageMapping<string> { SageKey = x.Key, Description = x.Value }).ToList();
            RaisePropertyChanged("DocumentsMapping");
            RefreshDocumentsData?.Invoke(this, EventArgs.Empty);
        }

        public bool DocumentsSelected()
        {
            return DocumentsMapping.All(x => x.XDId > 0);
        }

        /// <summary>The series of the covenants' documents.</summary>
        public void LoadSeries()
        {
            SeriesMapping = Provider.GetSageContractsDocumentsSeries().Select(x => new SageMapping<string> { SageKey = x.Key, Description = x.Key }).ToList();
            RaisePropertyChanged("SeriesMapping");
            RefreshSeriesData?.Invoke(this, EventArgs.Empty);
        }

        public bool SeriesSelected()
        {
            return SeriesMapping.All(x => x.XDId > 0);
        }

        /// <summary>
        /// Runs the chosen steps in the background, in order: the tables, the movements, then the
        /// documents; each step's errors join ErrorList and ImportCompleted tells the end (also of a cancel).
        /// </summary>
        public void BeginImport()
        {
            ErrorList.Clear();
            _importDetails.Clear();
            var steps = ImportSteps();
            _worker = new BackgroundWorker { WorkerReportsProgress = true };
            _worker.ProgressChanged += (sender, e) => GeneralProgressChanged?.Invoke(this, e);
            _worker.DoWork += (sender, e) =>
            {
                for (int i = 0; i < steps.Count && !_cancelled; i++)
                {
                    List<string> errors;
                    try
                    {
                        int count = steps[i].Item2(out errors);
                        _importDetails.AppendLine(steps[i].Item1 + ": " + count);
                    }
                    catch (Exception ex)
                    {
                        errors = new List<string> { steps[i].Item1 + ": " + ex.Message };
                    }
                    lock (ErrorList)
                        ErrorList.AddRange(errors);
                    _worker.ReportProgress((i + 1) * 100 / steps.Count);
                }
            };
            _worker.RunWorkerCompleted += (sender, e) => ImportCompleted?.Invoke(this, EventArgs.Empty);
            _cancelled = false;
            _worker.RunWorkerAsync();
        }

        private bool _cancelled;

        public void CancelImport()
        {
            _cancelled = true;
            Provider.CancelImport();
        }

        private delegate int ImportStep(out List<string> errors);

        private List<Tuple<string, ImportStep>> ImportSteps()
        {
            var documentTypes = DocumentsMapping.ToDictionary(x => x.SageKey, x => x.XDId);
            var taxes = TaxesMapping.ToDictionary(x => x.SageKey, x => x.XDId);
            var steps = new List<Tuple<string, ImportStep>>();
            Action<bool, string, ImportStep> add = (chosen, name, step) => { if (chosen) steps.Add(Tuple.Create(name, step)); };
            add((ImportTablesValue & ImportTables.Warehouses) != 0, "Armazéns", Provider.InsertXDWarehouses);
            add((ImportTablesValue & ImportTables.OtherEntities) != 0, "Outros devedores/credores", Provider.InsertXDOtherEntities);
            add((ImportTablesValue & ImportTables.Banks) != 0, "Bancos", Provider.InsertXDBanks);
            add(ImportCovenants, "Avenças", (out List<string> e) => Provider.InsertXDCovenantsAgreement(documentTypes, SeriesMapping.ToDictionary(x => x.SageKey, x => x.XDId), _sizeId, _colorId, out e));
            add((ImportMovementsValue & ImportMovements.CustomerBalance) != 0, "Pendentes de clientes", Provider.InsertCustomerBalance);
            add((ImportMovementsValue & ImportMovements.SupplierBalance) != 0, "Pendentes de fornecedores", Provider.InsertSupplierBalance);
            add((ImportMovementsValue & ImportMovements.ItemStock) != 0, "Stock inicial de artigos", (out List<string> e) => Provider.InsertItemStock(_sizeId, _colorId, out e));
            add((ImportDocumentsValue & ImportDocuments.Sales) != 0, "Documentos de venda", (out List<string> e) => Provider.ImportSalesDocuments(documentTypes, taxes, SeriesId, Year, _sizeId, _colorId, out e));
            add((ImportDocumentsValue & ImportDocuments.Sales) != 0, "Recibos de clientes", (out List<string> e) => Provider.ImportReceiptDocuments(EntityBaseType.Customer, documentTypes, SeriesId, Year, out e));
            add((ImportDocumentsValue & ImportDocuments.Purchases) != 0, "Documentos de compra", (out List<string> e) => Provider.ImportPurchaseDocuments(documentTypes, taxes, SeriesId, Year, _sizeId, _colorId, out e));
            // The suppliers' open balances are set right after their payments, which they leave out.
            add((ImportDocumentsValue & ImportDocuments.Purchases) != 0, "Pagamentos a fornecedores", (out List<string> e) => Provider.ImportReceiptDocuments(EntityBaseType.Supplier, documentTypes, SeriesId, Year, out e));
            add((ImportDocumentsValue & ImportDocuments.Purchases) != 0, "Pendentes de fornecedores anteriores", (out List<string> e) => Provider.RectifySupplierCheckingAccount(documentTypes, SeriesId, Year, out e));
            return steps;
        }

        private SageProvider Provider
        {
            get
            {
                if (_provider == null)
                {
                    _provider = new SageProvider(_config);
                    _provider.ProgressChanged += (sender, e) => DetailProgressChanged?.Invoke(this, e);
                }
                return _provider;
            }
        }

        private static void Add(Dictionary<string, string> types, Dictionary<string, string> more)
        {
            foreach (var type in more)
                if (!types.ContainsKey(type.Key))
                    types.Add(type.Key, type.Value);
        }
    }
}
