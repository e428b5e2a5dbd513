/*
 * Sends a finished document to the external platform of the broker set on the customer, then tells
 * the user the outcome in a message. Submission can be skipped by the broker id, by a broker
 * missing from the known list, or by the user declining the optional prompt. While the submission
 * runs, a waiting dialog is shown, and any PDF path given is waited on before it is handed to the
 * submission manager.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.LR_Business
{
    public class FEAPInvoicing
    {
        internal static void Submit(Entity customer, DocumentHeaderBE documentHeader, List<DocumentBodyBE> listDocumentTable, string documentPath)
        {
            // Broker ids of 1 or less mean the document is not submitted at all.
            if (customer.FEAPBroker <= 1)
                return;

            var confirm = true;
            // The broker is looked up in the manager's static list. An unknown id shows an error
            // and stops here.
            var feapBroker = PublicEntitiesDocumentSubmissionManager.FEAPBrokers.FirstOrDefault(x => x.Id == customer.FEAPBroker);

            if (feapBroker == null)
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Submissão de documento", $"Não foi encontrado o broker com id {customer.FEAPBroker}");
                
                return;
            }

            // confirm starts as true, so the user is asked only when the configuration requests
            // it.
            if (PublicEntitiesDocumentSubmissionManager.Config.AskBeforeSubmitting)
            {
                confirm = MessageDispatcher.Show("Pretende submeter o documento para a plataforma " + feapBroker.Name + "?", "Submissão de documento",
                                                 MessageButton.YesNo, MessageImage.Question) == MessageResult.Yes;
            }

            if (confirm)
            {
                // The waiting dialog's token is cancelled on both the result path and the
                // exception path, so the dialog closes either way.
                var waitingCancelationToken = MessageDispatcher.ShowWaitingDialog($"A submeter o documento para plataforma {feapBroker.Name}", true);
                try
                {
                    // Waits for the PDF to be ready before attaching it, for 30 seconds at most; a file
                    // still held then is submitted as it is, and one that cannot be read fails below.
                    if (!string.IsNullOrWhiteSpace(documentPath) && !PublicEntitiesDocumentSubmissionManager.Config.DoNotAttachPdfFile)
                    {
                        var readyBy = System.DateTime.Now.AddSeconds(30);
                        while (!Utils.IsFileReady(documentPath) && System.DateTime.Now < readyBy)
                        {
                            Thread.Sleep(100);
                        }
                    }

                    // The path is passed on even when the wait above ran out or the configuration
                    // says not to attach the PDF.
                    var result = new PublicEntitiesDocumentSubmissionManager().SubmitDocument(documentHeader, listDocumentTable, customer, documentPath);
                    waitingCancelationToken.Cancel();
                    if (result.Success)
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Information, "Submissão de documento", $"Documento integrado na plataforma {feapBroker.Name} com sucesso!");
                    }
                    else
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Submissão de documento", $"Erro ao integrar com {feapBroker.Name}:\n" + result.GetErrorMessage());
                    }
                }
                catch (System.Exception ex)
                {
                    // Exceptions are logged and shown to the user but not rethrown, so the caller
                    // carries on as if submission had ended.
                    Log.Write(ex);
                    waitingCancelationToken.Cancel();
                    MessageDispatcher.ViewMessage(ViewMessageImage.Error, "Submissão de documento", $"Erro ao integrar com {feapBroker.Name}:\n" + ex.Message);
                }
            }
        }
    }
}
