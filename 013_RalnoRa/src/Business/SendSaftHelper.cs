/*
 * Handles submission of SAF-T files to a remote service and sending those files by email. The
 * constructor loads the submission configuration and the mailing engine once, and the enabled
 * flags and every later call rely on that state. SubmitSaft uploads through AutoSendSaft, whose
 * static response event is handled here by throwing on any code other than 200. Exceptions inside
 * its try become errors on the returned FunctionResponse. GetSaftSubmissionPeriodAndName derives
 * the covered period and the base file name from a reference date.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class SendSaftHelper
    {
        private SAFTSubmissionConfig _saftSubmissionConfig;
        private HtmlMailingEngine _mailingEngine;

        /// <summary>
        /// Both flags are set only in the constructor, so later configuration changes are not seen
        /// by an existing instance.
        /// </summary>
        private bool _isSubmissionEnabled;
        private bool _isSendEmailEnabled;

        public bool IsSubmissionEnabled
        {
            get { return _isSubmissionEnabled; }
        }

        public bool IsSendEmailEnabled
        {
            get { return _isSendEmailEnabled; }
        }

        public SendSaftHelper()
        {
            LoadSubmissionSaftConfig();
            LoadEmailSettings();
        }

        private void LoadSubmissionSaftConfig()
        {
            _saftSubmissionConfig = new SAFTSubmissionConfig();
            ConfigProvider configProvider = new ConfigProvider();
            configProvider.Get(_saftSubmissionConfig);

            _isSubmissionEnabled = _saftSubmissionConfig.Active;
        }

        private void LoadEmailSettings()
        {
            _mailingEngine = new HtmlMailingEngine(FunctionsMailling.Saft);

            // The email flag stays false unless the engine reports a configuration.
            if (_mailingEngine.IsEmailConfigured())
            {
                _isSendEmailEnabled = true;
            }
        }

        public bool IsEmailConfiguredForSchedulerService()
        {
            return _mailingEngine.IsEmailConfigured() && _mailingEngine.GetCurrentConfig().ClientType == EmailClientType.XD;
        }

        /// <summary>
        /// Starts from a successful FunctionResponse and appends an error when username, password
        /// or the active flag is missing, or when the upload throws. The handler is removed before
        /// it is added, so repeated calls do not attach it twice to the static event.
        /// </summary>
        public FunctionResponse SubmitSaft(string saftYear, string saftMonth, string saftFullPath)
        {
            FunctionResponse functionResponse = new FunctionResponse(true);

            if (!IsSaftSubmissionConfigValid())
            {
                functionResponse.AppendError("Erro a submeter: Não existe nenhum utilizador configurado para a submissão do SAF-T");
            }
            else
            {
                try
                {
                    AutoSendSaft autoSendSaft = new AutoSendSaft(_saftSubmissionConfig.Username, _saftSubmissionConfig.Password);
                    AutoSendSaft.SaftResponse -= AutoSendSaft_SaftResponse;
                    AutoSendSaft.SaftResponse += AutoSendSaft_SaftResponse;

                    autoSendSaft.SendSaft(saftYear, saftMonth, saftFullPath);
                }
                catch (Exception ex)
                {
                    functionResponse.AppendError(ex.Message);
                }
            }

            return functionResponse;
        }

        public bool IsSaftSubmissionConfigValid()
        {
            return !string.IsNullOrEmpty(_saftSubmissionConfig.Username) && !string.IsNullOrEmpty(_saftSubmissionConfig.Password) && _saftSubmissionConfig.Active;
        }

        /// <summary>
        /// Throws when email is not configured, or when exclusiveForXDClient is set and the client
        /// type is not XD. Each path that exists is zipped and attached, and missing paths are
        /// skipped, so an all-missing list still sends a message without attachments. Returns the
        /// engine's send result.
        /// </summary>
        public bool SendEmail(List<string> allFiles, bool exclusiveForXDClient = false)
        {
            if (!_mailingEngine.IsEmailConfigured())
            {
                throw new InvalidOperationException(Localization.Language.Translate(45051));
            }

            if (exclusiveForXDClient && _mailingEngine.GetCurrentConfig().ClientType != EmailClientType.XD)
            {
                throw new InvalidOperationException(Localization.Language.Translate(45051));
            }

            List<string> zippedAttachments = new List<string>();
            foreach (string file in allFiles)
            {
                if (File.Exists(file))
                {
                    ZipUtils zipUtils = new ZipUtils();
                    string zippedFileName = zipUtils.ZipFile(file);

                    zippedAttachments.Add(zippedFileName);
                }
            }

            MessageEntity messageEntity = new MessageEntity(_mailingEngine.GetCurrentConfigUsage(), RecipientType.Recipients);
            messageEntity.AddFileAttachment(zippedAttachments.ToArray());

            return _mailingEngine.Send(messageEntity);
        }

        /// <summary>
        /// The reference month is the one before contextDate. Simplified mode covers that whole
        /// month, and otherwise the whole calendar year containing it. For a January context date,
        /// the month before is December of the prior year, so a non-simplified run spans that prior
        /// year from 1 January to 31 December.
        /// </summary>
        public (DateTime InitialYearMonth, DateTime FinalYearMonth, string SaftFileName) GetSaftSubmissionPeriodAndName(DateTime contextDate, bool isSimplified, bool isAoSales)
        {
            DateTime initialDate = contextDate.AddMonths(-1);
            DateTime finalDate;

            if (isSimplified)
            {
                initialDate = new DateTime(initialDate.Year, initialDate.Month, 1);
                finalDate = new DateTime(initialDate.Year, initialDate.Month, DateTime.DaysInMonth(initialDate.Year, initialDate.Month));
            }
            else
            {
                initialDate = new DateTime(initialDate.Year, 1, 1);
                finalDate = new DateTime(initialDate.Year, 12, 31);
            }

            string newZipFileName = SetFileName(isSimplified, initialDate, isAoSales);

            return (initialDate, finalDate, newZipFileName);
        }

        /// <summary>
        /// Country code 244 gives SAFT_AO_ and 258 gives SAFT_MZ_, each followed by VENDAS_ or
        /// COMPRAS_ depending on isAoSales. Any other code gives SAFT_PT_ and ignores isAoSales.
        /// The year follows, and simplified runs add an underscore and the month without zero
        /// padding, so month 7 adds _7.
        /// </summary>
        private static string SetFileName(bool isSimplified, DateTime initialDate, bool isAoSales)
        {
            string newZipFileName;
            if (SolroMex.ClientCountryCode == 244 || SolroMex.ClientCountryCode == 258)
            {
                newZipFileName = SolroMex.ClientCountryCode == 244 ? "SAFT_AO_" : "SAFT_MZ_";
                if (isAoSales)
                {
                    newZipFileName += "VENDAS_";
                }
                else
                {
                    newZipFileName += "COMPRAS_";
                }
            }
            else
            {
                newZipFileName = "SAFT_PT_";
            }

            newZipFileName += initialDate.Year.ToString();
            if (isSimplified)
            {
                newZipFileName += "_" + initialDate.Month.ToString();
            }

            return newZipFileName;
        }

        /// <summary>
        /// Any response code other than 200 becomes an InvalidOperationException. Messages are
        /// gathered line by line, but when one reports an expired credential the loop stops and a
        /// clock-synchronization message replaces the gathered text.
        /// </summary>
        private static void AutoSendSaft_SaftResponse(object sender, AutoSaftResponseArgs e)
        {
            if (e.ResponseCode != 200)
            {
                StringBuilder errorMessage = new StringBuilder();

                bool isCredentialExpired = false;
                foreach (string message in e.MessageList)
                {
                    errorMessage.AppendLine(message);

                    if (message.Contains("Validade da credencial expirada"))
                    {
                        isCredentialExpired = true;
                        break;
                    }
                }

                if (isCredentialExpired)
                {
                    throw new InvalidOperationException("Erro a submeter: A AT requer que a hora do seu sistema esteja sinconizada com a hora do Observatório Astronómico de Lisboa para utilização desta funcionalidade.\nPor favor sincronize a hora do seu sistema de acordo com as instruções no site: http://oal.ul.pt/hora-legal/como-acertar/");
                }
                else
                {
                    throw new InvalidOperationException("Erro a submeter" + errorMessage);
                }
            }
        }
    }
}
