/*
 * Gathers Brazilian fiscal document XML folders (NFCe, NFe, NFSe and SAT) for a date range, adds
 * optional PDF extract reports, zips them and emails the zip to accounting; it also sends an
 * already prepared email to customers. Both jobs run as registered background processes built by
 * CreateBackgroundProcess, which gives them one shared completion handler. The accounting entry
 * point with the window flag packs its arguments into an args object. The DoWork handler unpacks
 * that object and calls the synchronous overload, which runs each selected type's Process method,
 * builds the zip and sends it. Temporary PDFs are deleted in a finally block, whatever the
 * outcome.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.IdentityModel.Tokens;

using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Framework;
using RalnoRa.Utils.BackgroundProcess;
using RalnoRa.Entities.Brazil;
using RalnoRa.Data.Providers;
using RalnoRa.Data;
using RalnoRa.Interfaces;
using BackgroundProcess = RalnoRa.Utils.BackgroundProcess.BackgroundProcess;
using Ionic.Zip;

namespace RalnoRa.Business.Brazil
{
    public class BRFiscalDocumentEmailService
    {
        /// <summary>
        /// Static initializers give each process id a new value once per application run. The
        /// completion handler uses the id to find and unregister the process, and it is also the id
        /// the process is created with.
        /// </summary>
        public static Guid SendDocumentsToAccoutingProcessId { get; } = Guid.NewGuid();
        public static Guid SendFiscalDocumentsFilesToCustomersProcessId { get; } = Guid.NewGuid();

        /// <summary>
        /// DoWork handler for the accounting process. The argument must be a
        /// SendFiscalDocumentsToAccountingArgs, otherwise it throws before any work is done.
        /// </summary>
        private void SendFiscalDocumentsFilesToAccounting(object sender, ProcessEventArgs e)
        {
            if (!(e.Argument is SendFiscalDocumentsToAccountingArgs args))
            {
                throw new InvalidOperationException("Argumentos inválidos para o processo");
            }
            SendFiscalDocumentsFilesToAccounting(args.BrDocumentTypes, args.InitialDate, args.FinalDate, args.ExtractPDFGenerators);
        }

        /// <summary>
        /// Settings bundle that lets both public entry points share one process setup in
        /// CreateBackgroundProcess.
        /// </summary>
        private class BackgroundProcessConfig
        {
            public Guid ProcessId { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string LogFileNamePrefix { get; set; }
            public BackgroundProcess.ProcessDelegate DoWork { get; set; }
            public Action RunWorkerCompleted { get; set; }
        }

        /// <summary>
        /// For each document type, holds the root backup path and the set of month folders found
        /// under it. The root is kept so CreateZipFile can strip it from folder paths when naming
        /// zip entries.
        /// </summary>
        private class DocumentPathsCollection
        {
            public string XmlPathSAT { get; set; }
            public string XmlPathNFe { get; set; }
            public string XmlPathNFCe { get; set; }
            public string XmlPathNFSe { get; set; }

            public HashSet<string> PathsSAT { get; set; } = new HashSet<string>();
            public HashSet<string> PathsNFe { get; set; } = new HashSet<string>();
            public HashSet<string> PathsNFCe { get; set; } = new HashSet<string>();
            public HashSet<string> PathsNFSe { get; set; } = new HashSet<string>();

            /// <summary>
            /// Only folders count here, not PDF reports, so the caller still throws when reports
            /// were produced but no XML folders exist.
            /// </summary>
            public bool HasAnyPaths()
            {
                return PathsSAT.Count > 0 || PathsNFe.Count > 0 || PathsNFCe.Count > 0 || PathsNFSe.Count > 0;
            }
        }

        /// <summary>
        /// Files that no longer exist are skipped, so this can run from a finally block after a run
        /// that failed partway.
        /// </summary>
        private void DeleteTempPdfFiles(HashSet<string> pdfFilesPath)
        {
            foreach (var file in pdfFilesPath)
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        /// <summary>
        /// Walks month by month from the first day of the initial month up to finalDate and keeps
        /// only existing folders. Example: an initial date in mid March and a final date early in
        /// May give March, April and May (May 1 is not after the final date). A final date earlier
        /// than the first of the initial month gives an empty set.
        /// </summary>
        private HashSet<string> SearchPaths(string basePath, DateTime initialDate, DateTime finalDate)
        {
            var paths = new HashSet<string>();
            for (var d = new DateTime(initialDate.Year, initialDate.Month, 1); d <= finalDate; d = d.AddMonths(1))
            {
                // Folder names are the year and then the unpadded month number, such as <year>\3
                // for March.
                var path = Path.Combine(basePath, d.Year.ToString(), d.Month.ToString());
                if (Directory.Exists(path))
                {
                    paths.Add(path);
                }
            }
            return paths;
        }

        /// <summary>
        /// Asks the path finder for the save location and has the generator export a PDF there. A
        /// failed lookup or an empty returned path adds nothing. Exceptions are logged and
        /// swallowed, so one failed report does not stop the zip. Added paths go into the caller's
        /// set, which later goes into the zip and is deleted in the caller's finally block.
        /// </summary>
        private void GeneratePdfReportForDocumentType(
                BRDocumentType documentType,
                DateTime initialDate,
                DateTime finalDate,
                IBRExtractPDFGenerator pdfGenerator,
                ref HashSet<string> pdfFilePaths
            )
        {
            try
            {
                var savePathResponse = new BRExtractXMLPathFinder().GetXmlSaveLocationPath(documentType);
                if (!savePathResponse.Success)
                {
                    return;
                }
                string savePath = savePathResponse.ResponseData;
                // Only documents with the Sent status go into the report.
                var pdfFilePath = pdfGenerator.ExportToPDF(initialDate, finalDate, savePath, BRExtractDocumentStatus.Sent);
                if (string.IsNullOrEmpty(pdfFilePath))
                {
                    return;
                }
                pdfFilePaths.Add(pdfFilePath);
            }
            catch (Exception ex)
            {
                Log.Write($"Failed to export the {documentType} PDF file.\n{ex}");
            }
        }

        /// <summary>
        /// A missing NFCe configuration or backup location throws, which aborts the whole run, not
        /// just this type. The first generator in the list whose type is NFCe is used, and no
        /// report is made when none matches.
        /// </summary>
        private void ProcessNFCeDocuments(
                DateTime initialDate,
                DateTime finalDate,
                List<IBRExtractPDFGenerator> extractPDFGenerators,
                DocumentPathsCollection pathsCollection,
                ref HashSet<string> pdfFilesPath
            )
        {
            if (GlobalVars.GlobalNfceConfig == null || string.IsNullOrEmpty(GlobalVars.GlobalNfceConfig.BackupLocation))
            {
                throw new InvalidDataException("Esta funcionalidade utiliza o local de backup das NFCe's para reunir mais convenientemente as notas. Por favor configure-o e tente mais tarde.");
            }

            pathsCollection.XmlPathNFCe = GlobalVars.GlobalNfceConfig.BackupLocation;
            pathsCollection.PathsNFCe = SearchPaths(pathsCollection.XmlPathNFCe, initialDate, finalDate);

            var generator = extractPDFGenerators.FirstOrDefault(g => g.DocumentType == BRDocumentType.NFCe);
            if (generator != null)
            {
                GeneratePdfReportForDocumentType(BRDocumentType.NFCe, initialDate, finalDate, generator, ref pdfFilesPath);
            }
        }

        /// <summary>
        /// Same steps as ProcessNFCeDocuments, using the NFe configuration and generator.
        /// </summary>
        private void ProcessNFeDocuments(
                DateTime initialDate,
                DateTime finalDate,
                List<IBRExtractPDFGenerator> extractPDFGenerators,
                DocumentPathsCollection pathsCollection,
                ref HashSet<string> pdfFilesPath
            )
        {
            if (GlobalVars.GlobalNfeConfig == null || string.IsNullOrEmpty(GlobalVars.GlobalNfeConfig.BackupLocation))
            {
                throw new InvalidDataException("Esta funcionalidade utiliza o local de backup das NFe's para reunir mais convenientemente as notas. Por favor configure-o e tente mais tarde.");
            }

            pathsCollection.XmlPathNFe = GlobalVars.GlobalNfeConfig.BackupLocation;
            pathsCollection.PathsNFe = SearchPaths(pathsCollection.XmlPathNFe, initialDate, finalDate);

            var generator = extractPDFGenerators.FirstOrDefault(g => g.DocumentType == BRDocumentType.NFe);
            if (generator != null)
            {
                GeneratePdfReportForDocumentType(BRDocumentType.NFe, initialDate, finalDate, generator, ref pdfFilesPath);
            }
        }

        /// <summary>
        /// NFSe gets only its XML folders; no PDF report is generated for it.
        /// </summary>
        private void ProcessNFSeDocuments(DateTime initialDate, DateTime finalDate, DocumentPathsCollection pathsCollection)
        {
            if (GlobalVars.GlobalNfseConfig == null || string.IsNullOrEmpty(GlobalVars.GlobalNfseConfig.BackupLocation))
            {
                throw new InvalidDataException("Esta funcionalidade utiliza o local de backup das NFSe's para reunir mais convenientemente as notas. Por favor configure-o e tente mais tarde.");
            }

            pathsCollection.XmlPathNFSe = GlobalVars.GlobalNfseConfig.BackupLocation;
            pathsCollection.PathsNFSe = SearchPaths(pathsCollection.XmlPathNFSe, initialDate, finalDate);
        }

        /// <summary>
        /// The SAT settings are loaded through ConfigProvider into a new SatConfigBE, and folders
        /// are searched under XmlPath\SAT_CONTADOR instead of the root itself.
        /// </summary>
        private void ProcessSATDocuments(
                DateTime initialDate,
                DateTime finalDate,
                List<IBRExtractPDFGenerator> extractPDFGenerators,
                DocumentPathsCollection pathsCollection,
                ref HashSet<string> pdfFilesPath
            )
        {
            var config = new SatConfigBE();
            new ConfigProvider().Get(config);

            // An empty XmlPath means SAT backup is not configured, and the run is aborted.
            if (config == null || string.IsNullOrEmpty(config.XmlPath))
            {
                throw new InvalidDataException("Esta funcionalidade utiliza o local de backup do SAT para reunir mais convenientemente os xmls. Por favor configure-o e tente mais tarde.");
            }

            pathsCollection.XmlPathSAT = Path.Combine(config.XmlPath, "SAT_CONTADOR");
            pathsCollection.PathsSAT = SearchPaths(pathsCollection.XmlPathSAT, initialDate, finalDate);

            var generator = extractPDFGenerators.FirstOrDefault(g => g.DocumentType == BRDocumentType.SAT);
            if (generator != null)
            {
                GeneratePdfReportForDocumentType(BRDocumentType.SAT, initialDate, finalDate, generator, ref pdfFilesPath);
            }
        }

        /// <summary>
        /// Writes the zip under a "Zips" folder in the current working directory, creating the
        /// folder if needed. Example: a March to May range saved at some moment gives
        /// "3.&lt;year&gt;-5.&lt;year&gt;_&lt;yyyyMMdd_HHmmss&gt;.zip". A file with the same name
        /// is deleted before saving. The zip is left in place after sending.
        /// </summary>
        private string CreateZipFile(DateTime initialDate, DateTime finalDate, DocumentPathsCollection pathsCollection, HashSet<string> pdfFilesPath)
        {
            var zipBasePath = Path.Combine(Directory.GetCurrentDirectory(), "Zips");
            Directory.CreateDirectory(zipBasePath);

            var dateTimeNow = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            var zipFilePath = Path.Combine(zipBasePath, $"{initialDate.Month}.{initialDate.Year}-{finalDate.Month}.{finalDate.Year}_{dateTimeNow}.zip");

            using (var zip = new ZipFile())
            {
                // UTF-8 is set for entry names so non-ASCII names, such as the "Relatório PDF"
                // folder, are stored correctly.
                zip.AlternateEncoding = Encoding.UTF8;
                if (pathsCollection.PathsSAT.Count > 0)
                {
                    // Each entry folder is the type prefix plus the folder path with the root
                    // removed. Example: root R and folder R\<year>\3 become "SAT\<year>\3".
                    pathsCollection.PathsSAT.ToList().ForEach(p => zip.AddDirectory(p, "SAT" + p.Replace(pathsCollection.XmlPathSAT, "")));
                }
                if (pathsCollection.PathsNFCe.Count > 0)
                {
                    pathsCollection.PathsNFCe.ToList().ForEach(p => zip.AddDirectory(p, "NFCe" + p.Replace(pathsCollection.XmlPathNFCe, "")));
                }
                if (pathsCollection.PathsNFe.Count > 0)
                {
                    pathsCollection.PathsNFe.ToList().ForEach(p => zip.AddDirectory(p, "NFe" + p.Replace(pathsCollection.XmlPathNFe, "")));
                }
                if (pathsCollection.PathsNFSe.Count > 0)
                {
                    pathsCollection.PathsNFSe.ToList().ForEach(p => zip.AddDirectory(p, "NFSe" + p.Replace(pathsCollection.XmlPathNFSe, "")));
                }
                if (pdfFilesPath.Count > 0)
                {
                    // The false argument drops the PDFs' own directory paths, so every report
                    // lands flat in the "Relatório PDF" folder.
                    zip.AddFiles(pdfFilesPath, false, "Relatório PDF");
                }
                zip.Comment = "Gerado em " + DateTime.Now.ToString("G");
                if (File.Exists(zipFilePath))
                {
                    File.Delete(zipFilePath);
                }
                zip.Save(zipFilePath);
            }

            return zipFilePath;
        }

        /// <summary>
        /// Uses the mailing engine configured for FunctionsMailling.Saft and the recipients from
        /// its current configuration. It throws if email is not configured or if Send reports
        /// failure, and that exception ends the accounting run.
        /// </summary>
        private void SendZipFileByEmail(string zipFilePath)
        {
            var mailer = new HtmlMailingEngine(FunctionsMailling.Saft, null);
            if (!mailer.IsEmailConfigured())
            {
                throw new BRFiscalDocumentException("Erro no envio - Configuração de email não encontrada, verifique se as configurações de email para a contabilidade estão configuradas.");
            }

            MessageEntity entity = new MessageEntity(mailer.GetCurrentConfigUsage(null), RecipientType.Recipients);
            entity.AddFileAttachment(zipFilePath);
            var success = mailer.Send(entity);
            if (!success)
            {
                throw new BRFiscalDocumentException("Erro no envio - Verifique se as configurações de email para a contabilidade estão configuradas correctamente.");
            }
        }

        /// <summary>
        /// Wraps the caller's engine and message in an args object. It always shows the process
        /// window and passes the optional callback for the completion handler to call last.
        /// </summary>
        public void SendFiscalDocumentsFilesToCustomers(HtmlMailingEngine mailingEngine, MessageEntity entity, Action runWorkerCompleted = null)
        {
            var args = new SendDocumentsToCustomerAccountArgs
            {
                HtmlMailingEngine = mailingEngine,
                Entity = entity
            };

            var backgroundConfig = new BackgroundProcessConfig
            {
                ProcessId = SendFiscalDocumentsFilesToCustomersProcessId,
                Name = "Envio de Documentos Fiscais para Clientes",
                Description = "Processando e enviando documentos fiscais (NFe, NFCe, NFSe, SAT) para clientes via e-mail",
                LogFileNamePrefix = "SendFiscalDocumentsFilesToCustomers",
                DoWork = SendFiscalDocumentsFilesToCustomers,
                RunWorkerCompleted = runWorkerCompleted
            };

            var process = CreateBackgroundProcess(backgroundConfig);
            BackgroundProcessManager.Register(process);
            process.Start(args, true);
        }

        /// <summary>
        /// Rejects an unexpected argument type and turns a false result from Send into a
        /// BRFiscalDocumentException.
        /// </summary>
        private void SendFiscalDocumentsFilesToCustomers(object sender, ProcessEventArgs e)
        {
            if (!(e.Argument is SendDocumentsToCustomerAccountArgs args))
            {
                throw new InvalidOperationException("Argumentos inválidos para o processo");
            }
            var hasSent = args.HtmlMailingEngine.Send(args.Entity);
            if (!hasSent)
            {
                throw new BRFiscalDocumentException("Falha no envio de e-mail para os clientes.");
            }
        }

        /// <summary>
        /// Every process is created with MaxProgress 1, cancellation allowed and logging on. On
        /// completion the handler writes the detail log, logs any error, unregisters the process by
        /// its id, notifies the terminal and then calls the optional callback, in that order.
        /// </summary>
        private BackgroundProcess CreateBackgroundProcess(BackgroundProcessConfig config)
        {
            return new BackgroundProcess(config.ProcessId)
            {
                Name = config.Name,
                Description = config.Description,
                MaxProgress = 1,
                AllowCancelation = true,
                AllowLog = true,
                DoWork = config.DoWork,
                RunWorkerCompleted = new BackgroundProcess.ProcessCompletedDelegate((sender, e) => {
                    var hasError = !(e.Error is null);
                    var process = sender as BackgroundProcess;

                    if (process != null)
                    {
                        // Example: prefix "SendDocumentsToAccounting" with a start time of
                        // 14:05:09 gives "SendDocumentsToAccounting_<yyyy-MM-dd>_14-05-09.log"
                        // under Constant.PathLog.
                        string logFilename = $"{config.LogFileNamePrefix}_{process.StartDateTime:yyyy-MM-dd_HH-mm-ss}.log";
                        Log.WriteToFile("\n" + string.Join("\n", process.DetailLogList.Select(d => d.Message)), Constant.PathLog + logFilename);
                    }

                    if (hasError)
                    {
                        Log.Write(e.Error);
                    }

                    // Cancellation is checked first, so a cancelled run is reported as "cancelado"
                    // even when it also carries an error.
                    string completionMessage = e.Cancelled ? "cancelado" : (hasError ? "concluído com erros" : "concluído com sucesso");
                    BackgroundProcessManager.Remove(BackgroundProcessManager.GetProcessItem(config.ProcessId));
                    MessageDispatcher.Notify(config.Name, $"O processo de envio de documentos fiscais foi {completionMessage}.", MessageImage.Information, NotificationTarget.Terminal);
                    config.RunWorkerCompleted?.Invoke();
                })
            };
        }

        /// <summary>
        /// Selected types are processed in a fixed order: NFCe, NFe, NFSe, SAT. A missing
        /// configuration for any selected type throws before the zip is built. The finally block
        /// deletes the generated PDFs whether the run succeeds or fails.
        /// </summary>
        public void SendFiscalDocumentsFilesToAccounting(BRDocumentTypeFlags brDocumentTypes, DateTime initialDate, DateTime finalDate, List<IBRExtractPDFGenerator> extractPDFGenerators)
        {
            var pathsCollection = new DocumentPathsCollection();
            var pdfFilesPath = new HashSet<string>();

            try
            {
                // These are independent flag checks, so every selected type is processed, not just
                // the first match.
                if (brDocumentTypes.HasFlag(BRDocumentTypeFlags.NFCe))
                {
                    ProcessNFCeDocuments(initialDate, finalDate, extractPDFGenerators, pathsCollection, ref pdfFilesPath);
                }

                if (brDocumentTypes.HasFlag(BRDocumentTypeFlags.NFe))
                {
                    ProcessNFeDocuments(initialDate, finalDate, extractPDFGenerators, pathsCollection, ref pdfFilesPath);
                }

                if (brDocumentTypes.HasFlag(BRDocumentTypeFlags.NFSe))
                {
                    ProcessNFSeDocuments(initialDate, finalDate, pathsCollection);
                }

                if (brDocumentTypes.HasFlag(BRDocumentTypeFlags.SAT))
                {
                    ProcessSATDocuments(initialDate, finalDate, extractPDFGenerators, pathsCollection, ref pdfFilesPath);
                }

                // Thrown when no month folders were found for any selected type, even if PDF
                // reports were generated.
                if (!pathsCollection.HasAnyPaths())
                {
                    throw new InvalidDataException("Não foram encontradas notas para importar.");
                }

                var zipFilePath = CreateZipFile(initialDate, finalDate, pathsCollection, pdfFilesPath);
                SendZipFileByEmail(zipFilePath);
            }
            finally
            {
                DeleteTempPdfFiles(pdfFilesPath);
            }
        }

        /// <summary>
        /// Background variant: the caller chooses whether the process window is shown. No
        /// completion callback is passed, so the shared handler only logs, unregisters and
        /// notifies.
        /// </summary>
        public void SendFiscalDocumentsFilesToAccounting(BRDocumentTypeFlags brDocumentTypes, DateTime initialDate, DateTime finalDate, List<IBRExtractPDFGenerator> extractPDFGenerators, bool showBackgroundProcessWindow)
        {
            var args = new SendFiscalDocumentsToAccountingArgs
            {
                BrDocumentTypes = brDocumentTypes,
                InitialDate = initialDate,
                FinalDate = finalDate,
                ExtractPDFGenerators = extractPDFGenerators
            };

            var backgroundConfig = new BackgroundProcessConfig
            {
                ProcessId = SendDocumentsToAccoutingProcessId,
                Name = "Envio de Documentos Fiscais para Contabilidade",
                Description = "Processando e enviando documentos fiscais (NFe, NFCe, NFSe, SAT) para contabilidade via e-mail",
                LogFileNamePrefix = "SendDocumentsToAccounting",
                DoWork = SendFiscalDocumentsFilesToAccounting
            };

            var process = CreateBackgroundProcess(backgroundConfig);
            BackgroundProcessManager.Register(process);
            process.Start(args, showBackgroundProcessWindow);
        }
    }
}
