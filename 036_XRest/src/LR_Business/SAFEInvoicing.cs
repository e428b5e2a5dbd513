/*
 * Previews a generated PDF and, once the user confirms, signs it through SafeManager, reporting
 * early exits back to the invoicing engine. Submit waits for the file, opens a temporary copy,
 * checks the account, asks for confirmation and then signs the original path. DeletePreview
 * removes the copy in each branch that follows the copy.
 */
using Gtk;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RalnoRa.Business.EInvoicing;
using RalnoRa.Framework;
using RalnoRa.Service.FA;
using RalnoRa.Utils;
using XRest.LR_Business.InvoiceGeneration;

namespace XRest.LR_Business
{
    public static class SAFEInvoicing
    {
        /// <summary>
        /// Static, so overlapping Submit calls share one engine reference and the latest call's
        /// engine is the one used.
        /// </summary>
        private static IInvoicingEngine _engine;

        public static void Submit(IInvoicingEngine engine, string documentPath)
        {
            _engine = engine;
            Thread.Sleep(100);

            var cancelTokenSource = MessageDispatcher.ShowWaitingDialog("A gerar documento...", true);

            // Polls every 100 ms and runs one GTK main-loop iteration each time, so the waiting
            // dialog keeps being drawn while the file is still being written.
            while (!RalnoRa.Utils.Utils.IsFileReady(documentPath))
            {
                Thread.Sleep(100);
                Application.RunIteration();
            }

            // The preview is a copy in the temp folder under the same file name, so the viewer
            // never holds the file that gets signed.
            var tmpDoc = Path.Combine(Path.GetTempPath(), Path.GetFileName(documentPath));
            File.Copy(documentPath, tmpDoc);

            cancelTokenSource.Cancel();

            var safeClient = new SafeManager();

            // An account that is not set up (no token) ends the engine with a warning; nothing is
            // shown or signed.
            if (safeClient.ValidateAccount() == SafeAccountStatus.NoAccount)
            {
                var result = new InvoiceValidationResult
                {
                    MessageSeverity = MessageImage.Warning,
                    MessageTitle = Constant.ApplicationName,
                    Message = "A conta SAFE está num estado inválido. Impossivel assinar documento. Por favor tente reconfigurar a sua conta SAFE"
                };

                _engine.ExitWithResult(result);
                DeletePreview(tmpDoc);
                return;
            }

            try
            {
                var openedDoc = Process.Start(tmpDoc);

                if (MessageDispatcher.Show("Por favor confirme que o documento aberto corresponde à informação que deseja assinar. Deseja continuar com a assinatura?", Constant.ApplicationName, MessageButton.YesNo, MessageImage.Question)
                                     == MessageResult.Yes)
                {
                    // The viewer is killed before deletion because DeletePreview keeps waiting
                    // until the file is released. Process.Start can return null, hence the
                    // null-conditional call.
                    openedDoc?.Kill();
                    DeletePreview(tmpDoc);
                    var cancelDispatcher = MessageDispatcher.ShowWaitingDialog("A assinar documento...", true);

                    // Signing runs on a task, but Wait blocks the calling thread until SignPdf
                    // ends; the engine is not called on this branch.
                    Task.Factory
                        .StartNew(() => { safeClient.SignPdf(documentPath); })
                        .Wait();

                    cancelDispatcher.Cancel();
                }
                else
                {
                    openedDoc?.Kill();
                    DeletePreview(tmpDoc);
                    _engine.ExitWithResult();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                DeletePreview(tmpDoc);
            }
        }

        /// <summary>
        /// Returns at once if the file is gone. Otherwise it polls every 100 ms, without pumping
        /// the GTK loop, until the file is free, then deletes it.
        /// </summary>
        private static void DeletePreview(string tmpDoc)
        {
            if (!File.Exists(tmpDoc))
            {
                return;
            }

            while (!RalnoRa.Utils.Utils.IsFileReady(tmpDoc))
            {
                Thread.Sleep(100);
            }

            File.Delete(tmpDoc);
        }
    }
}
