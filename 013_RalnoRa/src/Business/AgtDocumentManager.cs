/*
 * Builds sales invoices and payment receipts in the shape the AGT tax service expects, sends them
 * through AgtManager, and records each submission in the transaction history. Both send methods
 * fill an InvoiceDocument and a DocumentSubmissionInfo and then start ExecuteSubmission without
 * awaiting it, so the caller returns before the service answers. ExecuteSubmission saves the
 * outcome through the shared history provider and shows a terminal notification. Batch methods
 * send documents that have no request id, via SendSalesOrReceiptDocument, or ask the service for
 * the status of pending ones and store it through UpdateInvoiceStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using ErrorMessages = RalnoRa.Entities.ErrorMessages;
using DocumentHeaderProvider = RalnoRa.Data.Providers.DocumentHeaderProvider;

namespace RalnoRa.Business
{
    public class AgtDocumentManager
    {
        /// <summary>
        /// Shared by the register call in ExecuteSubmission and the status query in
        /// ChecksInvoicetatusAsync.
        /// </summary>
        private readonly AgtManager _agtManager = new AgtManager();
        /// <summary>
        /// Every history record written by this class, after a submission or after a status query,
        /// goes through this one provider.
        /// </summary>
        private readonly AgtTransactionHistoryProvider _provider = new AgtTransactionHistoryProvider();
        /// <summary>
        /// Used twice for one correction: before sending, to get the reference being corrected, and
        /// after a successful send, to finalize it.
        /// </summary>
        private readonly AgtCorrectionProcessor _correctionProcessor = new AgtCorrectionProcessor();
        /// <summary>
        /// Written as CustomerCountry on both sales documents and receipts, whatever the customer's
        /// own country.
        /// </summary>
        private readonly string _countryCode = "AO";

        public AgtDocumentManager()
        {
        }

        #region Submit sales Document

        /// <summary>
        /// For a Correction, the correction processor is asked first; its reference number is sent
        /// as RejectedDocumentNo and its ReferenceInfo is carried in the submission so
        /// ExecuteSubmission can finalize the correction later. For other statuses both stay null.
        /// The method returns as soon as the submission starts, so an API failure shows up only as
        /// a notification and a history record, never to the caller.
        /// </summary>
        public void SendSalesDocument(DocumentHeaderBE documentHeader, List<DocumentBodyBE> documentBody, AgtDocumentType documentStatus, string documentReferences = null, bool isNew = true)
        {
            string validationError = null;
            ReferenceInfo refDoc = null;
            if (documentStatus == AgtDocumentType.Correction)
            {
                refDoc = _correctionProcessor.ProcessDocument(documentHeader).ReferenceInfo;
                validationError = refDoc?.Reference;
            }

            // The document number is the string form of the type, series and number identifier,
            // and dates are sent as yyyy-MM-dd. SetFinalConsumerVat turns 999999990 into 999999999
            // and passes any other VAT through unchanged.
            var invoiceDocument = new InvoiceDocument
            {
                DocumentNo = new DocumentIdentifier(documentHeader.DocumentTypeId, documentHeader.SerieId, documentHeader.Number).ToString(),
                DocumentType = AgtApiHelper.InternalDocumentType(documentHeader.DocumentKeyId),
                DocumentStatus = documentStatus,
                RejectedDocumentNo = validationError,
                DocumentDate = documentHeader.CreationDate.ToString("yyyy-MM-dd"),
                CustomerTaxID = AgtDocumentValidator.SetFinalConsumerVat(documentHeader.EntityVat),
                CustomerCountry = _countryCode,
                CompanyName = SolroMex.ClientFiscalName,
                EacCode = documentHeader?.EACCode,
                Lines = InvoiceItem.CreateLines(documentHeader, documentBody, documentReferences),
                DocumentTotals = DocumentTotals.CreateTotals(documentHeader.TotalNetAmount, documentHeader.TotalTaxAmount, documentHeader.Total, documentHeader.CurrencyId),
                WithholdingTaxList = WithholdingTax.Create(documentHeader.HoldingTaxValue)
            };

            var documentSubmission = new DocumentSubmissionInfo
            {
                Guid = documentHeader.Guid,
                Number = documentHeader.Number,
                SerieId = documentHeader.SerieId,
                IsNew = isNew,
                RefDoc = refDoc
            };

            // The task is discarded on purpose; ExecuteSubmission catches and logs its own
            // exceptions.
            _ = ExecuteSubmission(invoiceDocument, documentSubmission);
        }
        #endregion

        #region Submit Payment Receipt

        /// <summary>
        /// Submete o documento de recibo
        /// </summary>
        public void SendReceiptDocument(ReceiptHeaderBE header, List<SourceDocument> documentReferences, AgtDocumentType documentStatus = AgtDocumentType.Normal, bool isNew = true)
        {
            // The EAC code comes from the configured series that matches the receipt's series id.
            // If none matches, or the list is null, the code is null, and a blank code is also
            // sent as null.
            string eacCode = GlobalVars.GlobalListXConfigDocumentsSeries?.FirstOrDefault(x => x.Id == header.SerieId)?.EACCode;

            // Receipts are always sent as type RC, with no lines and no withholding list; the paid
            // documents travel in PaymentReceipt.SourceDocuments.
            var document = new InvoiceDocument
            {
                DocumentNo = new DocumentIdentifier(header.DocumentTypeId, header.SerieId, header.Number).ToString(),
                DocumentStatus = documentStatus,
                DocumentType = "RC",
                DocumentDate = header.CreationDate.ToString("yyyy-MM-dd"),
                CustomerTaxID = header.EntityVat,
                CustomerCountry = _countryCode,
                CompanyName = SolroMex.ClientFiscalName,
                EacCode = string.IsNullOrWhiteSpace(eacCode) ? null : eacCode,
                DocumentTotals = DocumentTotals.CreateTotals(header.TotalIncome, header.TotalTaxes, header.Total, header.CurrencyId),
                PaymentReceipt = new PaymentReceipt
                {
                    SourceDocuments = documentReferences
                }
            };

            var documentSubmission = new DocumentSubmissionInfo
            {
                Guid = header.Guid,
                Number = header.Number,
                SerieId = header.SerieId,
                IsNew = isNew
            };
            _ = ExecuteSubmission(document, documentSubmission);
        }

        #endregion

        #region Send invoice document

        /// <summary>
        /// Validation runs first, then only documents with an empty RequestId are sent, one by one,
        /// stopping at the first failure. A success here means the documents were loaded and
        /// submission started, not that the service accepted them, because each submission runs
        /// unawaited.
        /// </summary>
        public async Task<FunctionResponse> SendDocumentWithoutRequestID(IEnumerable<InvoiceStatusData> documents,DateTime inicialData)
        {
            FunctionResponse response = AgtDocumentValidator.ValidateDocumentsForSending(documents, inicialData);
            if (!response.Success)
            {
                return response;
            }

            documents = documents.Where(x => string.IsNullOrEmpty(x.RequestId));
            foreach (InvoiceStatusData model in documents)
            {
                response = SendSalesOrReceiptDocument(model);
                if (!response.Success)
                {
                    break;
                }
            }
            return response;
        }

        public async Task<FunctionResponse> ChecksInvoicetatusAsync(List<InvoiceStatusData> documents)
        {
            FunctionResponse response = new FunctionResponse(true);
            if (documents == null || documents.Any() == false)
            {
                response.AppendError("Nenhuma factura para obter estado!");
                return response;
            }

            // Because && binds tighter than ||, a document in status P is selected whether or not
            // it has a request id, while a document in status D is selected only when it has one.
            List<InvoiceStatusData> docToProcess = documents.Where(x => x.Status.Equals(AgtApiHelper.GetDocumentStatusDescription(FiscalDocumentStatus.P)) ||
            x.Status.Equals(AgtApiHelper.GetDocumentStatusDescription(FiscalDocumentStatus.D)) && !string.IsNullOrEmpty(x.RequestId)).ToList();

            if (!docToProcess.Any())
            {
                response.AppendError("Já foram obtidos os estados de todos os documentos deste filtro!");
                return response;
            }

            try
            {
                // The documents are queried one at a time. A non-OK reply adds an error and the
                // loop goes on, but an exception stops the loop for the remaining documents.
                foreach (var documentInfo in docToProcess)
                {
                    var getStatusRequest = new InvoiceGetStatusRequest(documentInfo.RequestId);
                    var apiResponse = await _agtManager.InvoiceGetStatusAsync(getStatusRequest);
                    if (apiResponse != null && apiResponse.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        UpdateInvoiceStatus(apiResponse.Data, documentInfo);
                    }
                    else
                    {
                        response.AppendError(AgtApiErrorMessageBuilder.GetErrorMessage(apiResponse));
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                response.AppendError(ex.Message);
            }
            return response;
        }

        /// <summary>
        /// Reloads the stored document by its GUID and sends it again as a resubmission (isNew
        /// false), so the history record is not saved as new. Every failure is returned as an error
        /// in the response instead of being thrown.
        /// </summary>
        private FunctionResponse SendSalesOrReceiptDocument(InvoiceStatusData docInfo)
        {
            var response = new FunctionResponse(true);
            List<SourceDocument> documentReferences = new List<SourceDocument>();
            int refCount = 1;
            try
            {
                if (string.IsNullOrEmpty(docInfo.DocumentGuid) || !Guid.TryParse(docInfo.DocumentGuid, out Guid guid))
                {
                    response.AppendError("Identificador do documento " + docInfo.Number + " inválido ou não informado");
                    return response;
                }

                // The receipt path is chosen when the configured type for this key has invoice
                // type RE, compared without regard to case; every other type is sent as a sales
                // document. If no configured type matches the key, the lookup throws, and the
                // catch below reports it.
                if (GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.KeyId == docInfo.DocumentKeyId).InvoiceType.Equals("RE", StringComparison.OrdinalIgnoreCase))
                {
                    ReceiptHeaderBE receiptHeader = new ReceiptDocumentProvider().ReceiptHeaderSelect(guid);
                    if (!receiptHeader.ReceiptBodyList.Any())
                    {
                        response.AppendError("Verifique os dados do Recibo: " + receiptHeader.DocumentIdentifier + " e tente novamente.");
                        return response;
                    }

                    // Each paid document becomes one numbered reference, in the order of the
                    // receipt lines; with two lines the references are numbered 1 and 2.
                    foreach (ReceiptBodyBE body in receiptHeader.ReceiptBodyList)
                    {
                        var documentIdentifier = new DocumentIdentifier(body.DocumentTypeId, body.SerieId, body.Number).ToString();
                        SourceDocument reference = new SourceDocument(refCount++, decimal.Zero, body.NetAmount, documentIdentifier, body.CreationDate.ToString("yyyy-MM-dd"));
                        documentReferences.Add(reference);
                    }
                    SendReceiptDocument(receiptHeader, documentReferences, docInfo.DocType, false);
                }
                else
                {
                    DocumentHeaderBE documentHeader = new DocumentHeaderProvider().Get(guid, ProviderSchemas.DocumentsHeaders);
                    List<DocumentBodyBE> documentBodyList = new SalesDocumentProvider().GetAllDocumentBodyOf(guid, ProviderSchemas.DocumentsBodys);
                    // The extra document reference takes precedence over the ordinary one when it
                    // is not blank.
                    if (!string.IsNullOrWhiteSpace(documentHeader.ExtraDocReference))
                    {
                        SendSalesDocument(documentHeader, documentBodyList, docInfo.DocType, documentHeader.ExtraDocReference, false);
                    }
                    else
                    {
                        SendSalesDocument(documentHeader, documentBodyList, docInfo.DocType, documentHeader.DocReference, false);
                    }
                }
                return response;
            }
            catch (Exception ex)
            {
                Log.Write("Erro ao enviar documento " + docInfo.Document + ": " + ex.Message);
                response.AppendError("Erro ao enviar documento " + docInfo.Document + ": " + ex.Message);
            }
            return response;
        }

        /// <summary>
        /// When the reply lists document statuses, errors are gathered from every entry, but only
        /// if the first entry has errors. When it lists none, request-level errors are used
        /// instead. The status to store is worked out by SetStatusInInvoice from the same reply.
        /// </summary>
        private void UpdateInvoiceStatus(InvoiceGetStatusResponse response, InvoiceStatusData invoice)
        {
            var submiteResponse = new InvoiceRegisterResponse();

            if (response.DocumentStatusList != null && response.DocumentStatusList.FirstOrDefault() != null)
            {
                if (response.DocumentStatusList[0].ErrorList?.FirstOrDefault() != null)
                {
                    var errors = response.DocumentStatusList
                        .Where(d => d.ErrorList != null && d.ErrorList.Any())
                        .SelectMany(d => d.ErrorList).ToList();

                    submiteResponse.ResponseErrorList = errors;
                }
            }
            else
            {
                if (response.RequestErrorList?.FirstOrDefault() != null)
                {
                    submiteResponse.ResponseErrorList = response.RequestErrorList;
                }
            }

            submiteResponse.RequestID = response.RequestID;
            // Guid.Parse and int.Parse throw on malformed values; the exception reaches the loop's
            // catch in ChecksInvoicetatusAsync.
            var documentInfo = new DocumentSubmissionInfo
            {
                Guid = Guid.Parse(invoice.DocumentGuid),
                Number = int.Parse(invoice.Number),
                SerieId = int.Parse(invoice.Serie)
            };

            AgtTransactionHistory transaction = new AgtTransactionHistory(Guid.NewGuid(), documentInfo, submiteResponse, invoice.DocType, AgtDocumentValidator.SetStatusInInvoice(response));
            // The false flag stores this status result without treating it as a new submission
            // record.
            _provider.Save(transaction, false);
        }

        private async Task ExecuteSubmission(InvoiceDocument invoiceDocument, DocumentSubmissionInfo documentSubmission)
        {
            void NotifyFailure()
            {
                MessageDispatcher.Notify(Language.Translate(ErrorMessages.AGTCOMUNICATIONTITLE), invoiceDocument.DocumentNo + " - " + Language.Translate(ErrorMessages.AGTERROR), MessageImage.Exclamation, NotificationTarget.Terminal, 0);
            }

            try
            {
                var request = new InvoiceRegisterRequest(new List<InvoiceDocument>(1) { invoiceDocument });
                // The request always carries exactly one document. Success needs both a successful
                // reply and a non-blank RequestID.
                AgtApiResponse<InvoiceRegisterResponse> response = await _agtManager.InvoiceRegisterAsync(request);

                bool success = response?.IsSuccessful == true && !string.IsNullOrWhiteSpace(response.Data?.RequestID);
                // The history record is written before success is checked, so a failed attempt is
                // kept as well, with status P and whatever reply data came back. Its id is the
                // submission UUID of the request.
                var transaction = new AgtTransactionHistory(Guid.Parse(request.SubmissionUUID), documentSubmission, response?.Data, invoiceDocument.DocumentStatus, FiscalDocumentStatus.P);
                _provider.Save(transaction, documentSubmission.IsNew);
                if (!success)
                {
                    NotifyFailure();
                    return;
                }

                //Se a factura for de correcção finaliza o processo de correcção
                if (invoiceDocument.DocumentStatus == AgtDocumentType.Correction)
                {
                    // A correction counts as complete only if finalizing it also succeeds;
                    // otherwise the failure notice is shown even though the service accepted the
                    // document.
                    if (!_correctionProcessor.FinalizeCorrection(documentSubmission.RefDoc, invoiceDocument.DocumentNo))
                    {
                        NotifyFailure();
                        return;
                    }
                }

                MessageDispatcher.Notify(Language.Translate(ErrorMessages.AGTCOMUNICATIONTITLE), invoiceDocument.DocumentNo + " - " + Language.Translate(ErrorMessages.AGTCOMUNICATIONSUCESS), MessageImage.Information, NotificationTarget.Terminal, 0);
            }
            catch (Exception ex)
            {
                // Exceptions are only logged; no notification is shown, and the history record is
                // not saved if the error came before the save.
                Log.Write(ex);
            }
        }
        #endregion

    }
}
