using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading.Tasks;
using RalnoRa.Business;
using RalnoRa.Business.Exportation;
using RalnoRa.Business.SAFT.SAFTAO;
using RalnoRa.Business.SAFT.SAFTMZ;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.GC.Core.ViewModel
{
    /// <summary>
    /// The back office's SAF-T screen (022 SaftView): the ribbon opens it with its action (simplified,
    /// global, stock, and Angola's simplifiedSalesAO/globalSalesAO/simplifiedPurchasesAO/
    /// globalPurchasesAO, Mozambique's globalSalesMZ), the transport documents screen with the
    /// documents it selected. It exports the file of the period, validates it, submits or e-mails it;
    /// the statics make and upload the accountancy map that goes with a file (also SendSaftTask's).
    /// </summary>
    public class SaftViewModel : ViewModelBase
    {
        private readonly bool _isSimplified;
        private readonly bool _isOnlyMovementOfGoods;
        private readonly bool _isPurchases;
        private int _progress;

        public SaftViewModel(string action) : this(action.StartsWith("simplified"), false, action == "stock")
        {
            _isPurchases = action.Contains("Purchases");
            FileName = new SendSaftHelper().GetSaftSubmissionPeriodAndName(DateTime.Today, _isSimplified, !_isPurchases).SaftFileName;
        }

        public SaftViewModel(bool isSimplified, bool isOnlyMovementOfGoods, bool isStock)
        {
            _isSimplified = isSimplified;
            _isOnlyMovementOfGoods = isOnlyMovementOfGoods;
            IsStock = isStock;
            // The period the tax authority asks for next: last month (simplified) or last year.
            var period = new SendSaftHelper().GetSaftSubmissionPeriodAndName(DateTime.Today, isSimplified, true);
            InitialDate = period.InitialYearMonth;
            FinalDate = period.FinalYearMonth;
            FileName = isStock ? "STOCK_" + FinalDate.ToString("yyyyMMdd") : period.SaftFileName;
            Directory = string.IsNullOrEmpty(IniFile.TerminalConfiguration.TerminalMisc.ExportSAFTPath) ? Environment.GetFolderPath(Environment.SpecialFolder.Desktop) : IniFile.TerminalConfiguration.TerminalMisc.ExportSAFTPath;
        }

        public event Action<string> FixSaftRequest;
        public event Action<string, string> SupportRequest;
        public event Action<DataTable> ValidationDataBaseRequest;

        public bool IsStock { get; }

        public bool IsSaft => !IsStock;

        /// <summary>A period of the user's choice; otherwise the month or year of FinalDate.</summary>
        public bool ShowMultipleDates => _isOnlyMovementOfGoods;

        public List<DocumentHeaderBE> MovementOfGoodsList { get; set; }

        public DateTime InitialDate { get; set; }

        public DateTime FinalDate { get; set; }

        public string Directory { get; set; }

        public string FileName { get; set; }

        public string FullPath => Path.Combine(Directory, FileName + (IsStock ? ".csv" : ".xml"));

        public int Progress
        {
            get { return _progress; }
            set { _progress = value; RaisePropertyChanged("Progress"); }
        }

        public override Type ModelType => typeof(SaftViewModel);

        public override string Title => Language.Translate(IsStock ? 35336 : 30099);

        public override MenuGroups Menu => null;

        protected override bool CanExecute(CommandParameter param) => true;

        public override PresenterBase BasePresenter => null;

        public override object BaseModel => null;

        public bool ExportSaftPT()
        {
            // The stock file is of the date chosen; a SAF-T file of the month or year of FinalDate.
            if (!ShowMultipleDates && !IsStock)
            {
                InitialDate = _isSimplified ? new DateTime(FinalDate.Year, FinalDate.Month, 1) : new DateTime(FinalDate.Year, 1, 1);
                FinalDate = _isSimplified ? InitialDate.AddMonths(1).AddDays(-1) : new DateTime(FinalDate.Year, 12, 31);
            }
            var manager = new SaftExportationManager(_isSimplified, SaftPTVersion.Version_1_04, _isOnlyMovementOfGoods, MovementOfGoodsList, InitialDate, FinalDate, FullPath, GlobalVars.GlobalXConfigBE.CompanyID);
            manager.SaftExportationProgress += (current, status) => Progress = current;
            if (IsStock)
                return Export(() => manager.ExportStock(FullPath, FinalDate, ExportStockFileVersion.csv) && manager.ValidateStock(FullPath), SaftExportation.SaftType.Inventory);
            return Export(() => manager.Export(Constant.SoftwareCertificateNumber, FullPath) && manager.ValidateSAFT(FullPath),
                _isOnlyMovementOfGoods ? SaftExportation.SaftType.GoodsInOutMovements : _isSimplified ? SaftExportation.SaftType.SimplifiedInvoicing : SaftExportation.SaftType.Invoicing);
        }

        public bool ExportSaftAO()
        {
            var manager = new SaftAOExportationManager(InitialDate, FinalDate, FullPath, GlobalVars.GlobalXConfigBE.CompanyID);
            return Export(() => (_isPurchases ? manager.ExportPurchaseAuditFile() : manager.ExportSalesAuditFile()) && manager.ValidateSAFT(FullPath, false), null);
        }

        public bool ExportSaftMZ()
        {
            return Export(() => new SaftMZExportationManager(InitialDate, FinalDate, FullPath).ExportSalesAuditFile(), null);
        }

        /// <summary>
        /// Runs an export: a refusal (SaftException) is only shown; another fault lists the
        /// documents the database holds wrongly, or else offers the file to support. A real SAF-T
        /// file is recorded and moves the date of the last submission forward.
        /// </summary>
        private bool Export(Func<bool> export, SaftExportation.SaftType? type)
        {
            try
            {
                if (!export())
                    return false;
                if (type.HasValue)
                    Record(type.Value);
                MessageDispatcher.Show(Language.Translate(47155));
                return true;
            }
            catch (SaftException ex)
            {
                MessageDispatcher.Show(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                List<string> errors = SaftBO.CheckAllDataBaseDocumentErrors();
                if (errors != null && errors.Count > 0)
                    ValidationDataBaseRequest?.Invoke(ErrorTable(errors));
                else if (File.Exists(FullPath))
                    FixSaftRequest?.Invoke(ex.Message);
                else
                    SupportRequest?.Invoke(FullPath, ex.Message);
            }
            return false;
        }

        private void Record(SaftExportation.SaftType type)
        {
            new SaftExportationProvider().Save(new SaftExportation(SystemSettings.CurrentUser?.Id ?? 0, IniFile.Terminal, SaftPTVersion.Version_1_04, type), true);
            if (type == SaftExportation.SaftType.Invoicing || type == SaftExportation.SaftType.SimplifiedInvoicing)
                ConfigureLastSaftExportDate();
        }

        /// <summary>The last date submitted moves forward to FinalDate (documents up to it are closed to changes).</summary>
        public void ConfigureLastSaftExportDate()
        {
            if (FinalDate <= GlobalVars.GlobalXConfigBE.OtherConfigurations.LastSaftSubmissionDate)
                return;
            GlobalVars.GlobalXConfigBE.OtherConfigurations.LastSaftSubmissionDate = FinalDate;
            if (new ConfigProvider().Save(GlobalVars.GlobalXConfigBE.OtherConfigurations))
                DataOperationsManager.OnUpdate(GlobalVars.GlobalXConfigBE);
        }

        public void SaftDataBaseValidation()
        {
            List<string> errors = SaftBO.CheckAllDataBaseDocumentErrors() ?? new List<string>();
            if (errors.Count == 0)
                MessageDispatcher.Show(Language.Translate(47142));
            else
                ValidationDataBaseRequest?.Invoke(ErrorTable(errors));
        }

        private static DataTable ErrorTable(List<string> errors)
        {
            var table = new DataTable("Errors");
            table.Columns.Add("Error");
            errors.ForEach(x => table.Rows.Add(x));
            return table;
        }

        public void SubmitSaft()
        {
            FunctionResponse response = new SendSaftHelper().SubmitSaft(FinalDate.Year.ToString(), FinalDate.Month.ToString(), FullPath);
            MessageDispatcher.Show(response.Success ? Language.Translate(47155) : response.GetErrorMessage());
        }

        public void SendEmail()
        {
            try
            {
                new SendSaftHelper().SendEmail(new List<string> { FullPath });
            }
            catch (InvalidOperationException ex)
            {
                MessageDispatcher.Show(ex.Message);
            }
        }

        /// <summary>Puts the file and the error in the support folder (beside the configuration) for the support team.</summary>
        public void SendToSupport(string fullPath, string error)
        {
            string folder = System.IO.Directory.CreateDirectory(Path.Combine(Constant.PathConfig, "support")).FullName;
            File.WriteAllText(Path.Combine(folder, "SAFT_error.txt"), error);
            if (File.Exists(fullPath))
                File.Copy(fullPath, Path.Combine(folder, Path.GetFileName(fullPath)), true);
        }

        /// <summary>
        /// The accountancy map of the period goes with the SAF-T file where the file is sent: it is
        /// made when it is uploaded or e-mailed, and joins the files to e-mail.
        /// </summary>
        public static void ExportAccountancyMap(string fullPath, DateTime initialDate, DateTime finalDate, bool isCloudExportEnabled, bool isSendByEmailEnabled, List<string> files)
        {
            if (!isCloudExportEnabled && !isSendByEmailEnabled)
                return;
            new GenerateAccountancyMapForSaft(fullPath, initialDate, finalDate).ExportAccountancyMap();
            if (isSendByEmailEnabled)
                files.Add(fullPath);
        }

        public static Task<bool> ExportFileToXDCloud(string fullPath, DateTime initialDate, DateTime finalDate)
        {
            return new CloudRequestManager().UploadFile(initialDate, finalDate, DateTime.UtcNow, fullPath);
        }
    }
}
