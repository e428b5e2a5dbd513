/*
 * Runs a scheduled SAF-T export and then delivers the result. Execute calls SaftExportProcess,
 * which checks the output directory and then writes either one Angolan sales file (ExportSaftAO)
 * or one Portuguese file per selected application (ExportSaftPT). Each export also writes an
 * accountancy map. Only when every export succeeded does the Portugal or Angola send step run:
 * e-mail, submission and cloud upload. The export step fills the shared fields _allXmlFiles,
 * _saftFullPath and _accountancyMapFullPath, which the send steps then read, so this order of
 * calls is required.
 */
namespace RalnoRa.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using RalnoRa.Business;
    using RalnoRa.Business.SAFT;
    using RalnoRa.Business.Exportation;
    using RalnoRa.Business.SAFT.SAFTAO;
    using RalnoRa.Entities;
    using RalnoRa.GC.Core.ViewModel;
    using RalnoRa.Utils;
    using static RalnoRa.Utils.Localization;
    
    using System.Threading.Tasks;

    public class SendSaftTask : ScheduledTask
    {
        private readonly SendSaftSettings _saftSettings;
        private readonly bool _includeBankReceipts = false;
        private readonly string _companyIdGlobal = string.Empty;
        private readonly SendSaftHelper _sendSaftHelper = new SendSaftHelper();
        /// <summary>
        /// Created fresh at the start of each run in SaftExportProcess, so it must be set before
        /// any export appends to it. Each successful export adds its XML path, and e-mail sends the
        /// whole list.
        /// </summary>
        private List<string> _allXmlFiles;
        /// <summary>
        /// Each export overwrites this, so after a Portuguese run with several applications it
        /// holds only the last file's path. Submission and cloud upload read it.
        /// </summary>
        private string _saftFullPath;
        /// <summary>
        /// Set only by ExportAccountancyMap. While it is still null or empty, the cloud upload
        /// skips the map.
        /// </summary>
        private string _accountancyMapFullPath;
        public SendSaftTask() : base()
        {
        }

        public SendSaftTask(IConfig settings) : base(settings)
        {
            // The direct cast throws InvalidCastException if the settings are not
            // SendSaftSettings.
            _saftSettings = (SendSaftSettings)settings;
            // The company ID is trimmed, and it becomes an empty string when the global value is
            // null or empty.
            _companyIdGlobal = string.IsNullOrEmpty(RalnoRa.Utils.GlobalVars.GlobalXConfigBE.CompanyID) ? string.Empty : RalnoRa.Utils.GlobalVars.GlobalXConfigBE.CompanyID.Trim();
        }

        public override Guid TaskSchedulerId => TaskScheduleSAFT.SchedulerId;

        public override FunctionResponse Execute(DateTime executionContextDate)
        {
            return SaftExportProcess();
        }

        public override ScheduledTask Clone()
        {
            // Each setting is copied into a new SendSaftSettings, so the clone does not share its
            // settings object with this task. CopyFrom then copies the base task state.
            SendSaftTask sendSaftTask = new SendSaftTask((IConfig)new SendSaftSettings()
            {
                Directory = _saftSettings.Directory,
                XDGc = _saftSettings.XDGc,
                XDPos = _saftSettings.XDPos,
                XDRetail = _saftSettings.XDRetail,
                XDRest = _saftSettings.XDRest,
                IsCloudExportEnabled = _saftSettings.IsCloudExportEnabled,
                IsSendByEmailEnabled = _saftSettings.IsSendByEmailEnabled,
                IsSubmissionEnabled = _saftSettings.IsSubmissionEnabled
            });

            sendSaftTask.CopyFrom(this);

            return sendSaftTask;
        }
        /// <summary>
        /// Enabled steps run in a fixed order: e-mail, then submission, then cloud. Every enabled
        /// step runs, and Success stays false once any step has failed. .Result blocks until
        /// the upload finishes.
        /// </summary>
        private FunctionResponse SendOrSubmitForPortugal()
        {
            FunctionResponse fr = new FunctionResponse(true);

            try
            {
                if (_saftSettings.IsSendByEmailEnabled)
                    fr.Success = SendEmailSaft();

                if (_saftSettings.IsSubmissionEnabled)
                    fr.Success &= SubmitSaft();
                if (_saftSettings.IsCloudExportEnabled)
                    fr.Success &= ExportSaftToXDCloud().Result;
                return fr;
            }
            catch (InvalidOperationException ioException)
            {
                fr.AppendError(ioException.Message);
                return fr;
            }
            catch (AggregateException aggregateException)
            {
                // Waiting on .Result wraps upload failures in an AggregateException.
                // GetBaseException unwraps it to the innermost exception, whose message is
                // recorded.
                fr.AppendError(aggregateException.GetBaseException().Message);
                return fr;
            }
        }
        /// <summary>
        /// The Angolan variant has no submission step. E-mail and cloud upload are combined the
        /// same way as in the Portuguese variant.
        /// </summary>
        private FunctionResponse SendOrSubmitForAngola()
        {
            FunctionResponse fr = new FunctionResponse(true);

            try
            {
                if (_saftSettings.IsSendByEmailEnabled)
                    fr.Success = SendEmailSaft();

                if (_saftSettings.IsCloudExportEnabled)
                    fr.Success &= ExportSaftToXDCloud().Result;
                return fr;
            }
            catch (InvalidOperationException ioException)
            {
                fr.AppendError(ioException.Message);
                return fr;
            }
            catch (AggregateException aggregateException)
            {
                fr.AppendError(aggregateException.GetBaseException().Message);
                return fr;
            }
        }
        private FunctionResponse ExportSaftAO()
        {
            FunctionResponse fr = new FunctionResponse(true);


            try
            {
                // Every '0' character is removed from the yyyyMMddHHmmss UTC stamp, so the length
                // of the file name varies with the time of the run.
                string fileNameAO = $"SAFT_AO_VENDAS_{DateTime.UtcNow.ToString("yyyyMMddHHmmss").Replace("0", "")}";
                _saftFullPath = System.IO.Path.Combine(_saftSettings.Directory, $"{fileNameAO}.xml");
                // The Angolan file covers the span from the task's StartTime up to the current UTC
                // time.
                SaftAOExportationManager exportAO = new SaftAOExportationManager(StartTime, DateTime.UtcNow, _saftFullPath, _companyIdGlobal);
                bool exportDone = exportAO.ExportSalesAuditFile();
                // Validation only runs if the export succeeded. The ignoreValidation flag is
                // passed as true.
                bool validationDone = exportDone && exportAO.ValidateSAFT(_saftFullPath, ignoreValidation: true);

                if (exportDone && validationDone)
                {
                    // The map is exported before this file's path is added to _allXmlFiles, so the
                    // list passed with it holds only files from earlier exports.
                    ExportAccountancyMap(StartTime, DateTime.UtcNow, fileNameAO);
                    _allXmlFiles.Add(_saftFullPath);
                    return fr;
                }
                else
                {
                    fr.AppendError(Language.Translate(30658));
                    return fr;
                }
            }
            catch(InvalidOperationException ioException)
            {
                fr.AppendError(ioException.Message);
                return fr;
            }
        }
        private FunctionResponse SaftExportProcess()
        {
            FunctionResponse fr = new FunctionResponse(true);

            try
            {
                // Directory.Exists already returns false for null or empty paths, so the first
                // test alone covers those cases.
                if (!System.IO.Directory.Exists(_saftSettings.Directory) || string.IsNullOrEmpty(_saftSettings.Directory))
                {
                    fr.AppendError(Language.Translate(41281));
                    return fr;
                }

                _allXmlFiles = new List<string>();
                // Any country code other than 351 (Portugal) takes the Angolan export path.
                if (SolroMex.ClientCountryCode != 351)
                {
                    fr = ExportSaftAO();
                }
                else
                {
                    // Each selected application writes its own file. fr keeps the first failed
                    // export's response, and _saftFullPath ends up pointing at the last file.
                    // Submission and cloud upload use that path, while e-mail uses every file in
                    // _allXmlFiles.
                    if (_saftSettings.XDGc)
                        fr = ExportSaftPT(optionSuffix: "_XDGC", optionCode: "2123");
                    // The argument runs first, so later applications are still exported after an
                    // earlier one fails. Example: if the XDGC export fails and the XDRETAIL export
                    // succeeds, the XDGC response is kept.
                    if (_saftSettings.XDRetail)
                        fr = KeepFailure(fr, ExportSaftPT(optionSuffix: "_XDRETAIL", optionCode: "2611"));
                    if (_saftSettings.XDRest)
                        fr = KeepFailure(fr, ExportSaftPT(optionSuffix: "_XDREST", optionCode: "1522"));
                    if (_saftSettings.XDPos)
                        fr = KeepFailure(fr, ExportSaftPT(optionSuffix: "_XDPOS", optionCode: "1523"));
                }

                // If no application flag is set in the Portuguese branch, fr stays the initial
                // successful response, and the send step still runs.
                if (fr.Success)
                    fr = SolroMex.ClientCountryCode == 351 ? SendOrSubmitForPortugal() : SendOrSubmitForAngola();

                return fr;

            }
            catch (InvalidOperationException ioException)
            {
                // Only InvalidOperationException is caught here. Other exception types, such as
                // those re-thrown by SendEmailSaft, leave Execute.
                fr.AppendError(ioException.Message);

                return fr;
            }
        }
        public void ExportAccountancyMap(DateTime initialDate, DateTime finalDate, string fileNameBase)
        {
            // The path depends only on the directory and fileNameBase, not on the option suffix.
            // Every Portuguese export in one run therefore computes the same map path.
            _accountancyMapFullPath = $"{_saftSettings.Directory}{Path.DirectorySeparatorChar}{fileNameBase}_MapaContabilidade_XDGC.pdf";
            SaftViewModel.ExportAccountancyMap(_accountancyMapFullPath, initialDate, finalDate, _saftSettings.IsCloudExportEnabled, _saftSettings.IsSendByEmailEnabled, _allXmlFiles);
        }

        private FunctionResponse ExportSaftPT(string optionSuffix, string optionCode)
        {
            FunctionResponse fr = new FunctionResponse(true);

            try
            {
                // The period bounds and the base file name all come from the helper, based on
                // StartTime.
                var periodSaft = _sendSaftHelper.GetSaftSubmissionPeriodAndName(StartTime, isSimplified: true, isAoSales: false);
                DateTime initialDate = periodSaft.InitialYearMonth;
                DateTime finalDate = periodSaft.FinalYearMonth;
                string fileNameBase = periodSaft.SaftFileName;
                SaftPTVersion saftVersion = SaftPTVersion.Version_1_04;
                SaftExportationManager exporter = new SaftExportationManager(true, saftVersion, false, null, initialDate, finalDate, _saftSettings.Directory, _companyIdGlobal);
                _saftFullPath = Path.Combine(_saftSettings.Directory, $"{fileNameBase}{optionSuffix}.xml");

                // ValidationPT short-circuits the export when the option code's application is not
                // enabled.
                var exportDone = ValidationPT(optionCode) && exporter.Export(optionCode, _saftFullPath);
                var validationDone = exportDone && exporter.ValidateSAFT(_saftFullPath);

                if (exportDone && validationDone)
                {
                    // As in the Angolan export, the map is written before this file is appended to
                    // _allXmlFiles.
                    ExportAccountancyMap(initialDate, finalDate, fileNameBase);
                    _allXmlFiles.Add(_saftFullPath);
                    return fr;
                }
                else
                {
                    fr.AppendError(Language.Translate(30658));
                    return fr;
                }

            }
            catch (Exception e)
            {
                fr.AppendError(e.Message);
                return fr;
            }
        }

        private bool ValidationPT(string optionCode)
        {
            // These option codes match the certification numbers that TaskScheduleSAFT uses to
            // decide which application checkboxes to show. An unknown code returns false.
            switch (optionCode)
            {
                case "2123": return _saftSettings.XDGc;
                case "2611": return _saftSettings.XDRetail;
                case "1522": return _saftSettings.XDRest;
                case "1523": return _saftSettings.XDPos;
                default: return false;
            }
        }

        private static FunctionResponse KeepFailure(FunctionResponse current, FunctionResponse next)
        {
            return current.Success ? next : current;
        }

        private bool SubmitSaft()
        {
            try
            {
                // Year and month are sent as plain integer strings, for example month 3 becomes
                // "3". Only _saftFullPath, the last exported file, is submitted.
                var resultSubmit = _sendSaftHelper.SubmitSaft(StartTime.Year.ToString(), StartTime.Month.ToString(), _saftFullPath);
                return resultSubmit.Success;
            }
            catch (InvalidOperationException ex)
            {
                // The new exception carries only the message. The callers'
                // InvalidOperationException handlers turn it into an error entry.
                throw new InvalidOperationException(ex.Message);
            }
        }

        private bool SendEmailSaft()
        {
            try
            {
                return _sendSaftHelper.SendEmail(_allXmlFiles, true);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // Any exception is logged and re-thrown. Only InvalidOperationException is caught
                // by the send steps above.
                throw;
            }
        }
        private async Task<bool> ExportSaftToXDCloud()
        {
            var cloudRequestManager = new CloudRequestManager();
            var dateNow = DateTime.UtcNow;
            // StartTime is passed together with the same UTC timestamp for both of the remaining
            // date arguments.
            var uploadSaft = await cloudRequestManager.UploadSaftFile(StartTime, dateNow, dateNow, _saftFullPath);
            if (!uploadSaft)
            {
                return false;
            }
            // The map is uploaded only after the SAF-T file upload succeeded, and its upload
            // result then becomes the method's result.
            if (!string.IsNullOrEmpty(_accountancyMapFullPath))
            {
                return await SaftViewModel.ExportFileToXDCloud(_accountancyMapFullPath, dateNow, dateNow);
            }
            return uploadSaft;
        }
    }
}
