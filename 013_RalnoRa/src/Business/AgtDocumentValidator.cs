/*
 * Static checks and lookups used around AGT submissions: whether a batch may be sent, whether an
 * invalidated invoice may be rectified, whether a customer's VAT number belongs to an active
 * taxpayer, and how a status reply maps to a stored fiscal status. Each validator returns a
 * FunctionResponse, adds a message and returns at the first failed check, so the order of checks
 * decides which message the user sees.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Threading.Tasks;
using DocumentHeaderProvider = RalnoRa.Data.Providers.DocumentHeaderProvider;
using ErrorMessages = RalnoRa.Entities.ErrorMessages;

namespace RalnoRa.Business
{
    public class AgtDocumentValidator
    {
        public AgtDocumentValidator()
        {
        }

        /// <summary>
        /// Checks in order: the list is not empty, at least one document still lacks a RequestId,
        /// and the history provider reports no pending document before the start date. The date it
        /// returns is shown in the message as the last communication.
        /// </summary>
        public static FunctionResponse ValidateDocumentsForSending(IEnumerable<InvoiceStatusData> documents, DateTime inicialData)
        {
            FunctionResponse response = new FunctionResponse(true);
            var provider = new AgtTransactionHistoryProvider();

            if (documents == null || !documents.Any())
            {
                response.AppendError("Nenhum documento informado para validação.");
                return response;
            }

            if (!documents.Any(x => string.IsNullOrEmpty(x.RequestId)))
            {
                response.AppendError("Todos documentos já foram comunicados!");
                return response;
            }

            DateTime? lastPendentDoc = provider.HasPendingDocumentsBeforeDate(inicialData);
            if (lastPendentDoc != null)
            {
                response.AppendError($"Existem documentos pendentes antes da data inicial selecionada: {inicialData:dd/MM/yyyy HH:mm:ss}.\n Última comunicação: {lastPendentDoc.Value:dd/MM/yyyy HH:mm:ss}");
                return response;
            }

            return response;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure: type FT or FR, last AGT status I,
        /// not a cancelled document, a free board, and not already included in a receipt. With no
        /// history record the status is null, which fails the status check.
        /// </summary>
        public static FunctionResponse ValidateDocumentCanBeRectified(Guid documentGuid, int documentType, int series, int number, string invoiceType, int boardId = 0)
        {
            FunctionResponse response = new FunctionResponse(true);
            var agtTable = new AgtTransactionHistoryProvider().GetDocumentGuid(documentGuid);
            bool right = invoiceType == "FT" || invoiceType == "FR";
            if (!right)
            {
                response.AppendError("Apenas documentos do tipo FT ou FR e que não sejam novos podem ser retificados.");
                return response;
            }

            if (agtTable?.DocStatus != FiscalDocumentStatus.I)
            {
                response.AppendError("Apenas documentos invalidados pela AGT podem ser retificados.");
                return response;
            }

            if (agtTable?.DocType == AgtDocumentType.Cancelled)
            {
                response.AppendError("Não é possível retificar documentos anulados que já foram comunicados à AGT");
                return response;
            }

            // The board's temporary documents are read even when boardId is 0, but only a non-zero
            // board can fail this check.
            if (new SalesDocumentProvider().GetAllTableDocuments(ProviderSchemas.TmpDocumentsTables, boardId, false).Count > 0 && boardId != 0)
            {
                response.AppendError($"A mesa {boardId} está ocupada. Por favor, selecione uma mesa vazia para prosseguir com a retificação.");
                return response;
            }

            if (new ReceiptDocumentProvider().ReceiptContainsDocument(documentType, series, number))
            {
                response.AppendError(Language.Translate(ErrorMessages.DOCUMENTIDALREADYEXISTS));
                return response;
            }

            return response;
        }

        /// <summary>
        /// Blank VAT numbers and the two final-consumer numbers skip the lookup and pass. Otherwise
        /// the taxpayer lookup runs on the thread pool and this thread blocks until it finishes.
        /// </summary>
        public static FunctionResponse AngolaVatValidator(string vat, bool showMessage)
        {
            FunctionResponse functionResponse = new FunctionResponse(true);
            if (string.IsNullOrWhiteSpace(vat) || vat == "999999999" || vat == "999999990")
            {
                return functionResponse;
            }

            var apiResponse = Task.Run(() => new AgtManager().GetTaxpayerDetailAsync(vat), CancellationToken.None).Result;

            var taxpayer = apiResponse?.Data?.GetTaxpayer?.Taxpayer;

            // A missing response, a server error or a missing taxpayer counts as the lookup being
            // unavailable.
            if (apiResponse?.StatusCode == System.Net.HttpStatusCode.InternalServerError || taxpayer == null)
            {
                // With showMessage set, the user only sees an error and the result stays
                // successful; without it, the user decides, and only Yes keeps success.
                if (showMessage)
                {
                    MessageDispatcher.Show(Language.Translate(ErrorMessages.AOAGTCOMUNICATIONERROR), Language.Translate(ErrorMessages.MESSAGEBOXTITLE), MessageButton.OK, MessageImage.Question, MessageResult.OK);
                    return functionResponse;
                }

                functionResponse.Success = MessageDispatcher.Show($"Consulta de Contribuinte indisponível. Continuar?", Language.Translate(ErrorMessages.HEADERBODYWARNING), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes;
                return functionResponse;
            }

            // Any taxpayer status other than A asks the user, and the result succeeds only if the
            // answer is Yes.
            if (taxpayer.TaxpayerStatus != "A")
            {
                functionResponse.Success = MessageDispatcher.Show(Language.Translate(ErrorMessages.AOTAXPAYERNOTACTIVE), Language.Translate(ErrorMessages.HEADERBODYWARNING), MessageButton.YesNo, MessageImage.Question, MessageResult.No) == MessageResult.Yes;
            }

            return functionResponse;
        }

        public static FiscalDocumentStatus SetStatusInInvoice(InvoiceGetStatusResponse response)
        {
            if (response?.ResponseErrorList != null)
            {
                if (response?.ResponseErrorList.FirstOrDefault() != null)
                {
                    return FiscalDocumentStatus.I;
                }
            }

            if (string.IsNullOrEmpty(response.DocumentStatusList?.FirstOrDefault()?.DocumentStatus))
            {
                return FiscalDocumentStatus.P; //desconhecido
            }
            else
            {
                return response.DocumentStatusList?.FirstOrDefault()?.DocumentStatus == "I" ? FiscalDocumentStatus.I : FiscalDocumentStatus.V;
            }
        }

        /// <summary>
        /// Only 999999990 is changed, to 999999999; every other value, null included, is returned
        /// as it is.
        /// </summary>
        public static string SetFinalConsumerVat(string vat)
        {
            if (vat == "999999990")
            {
                return "999999999";
            }
            else
            {
                return vat;
            }
        }

        public static bool IsElectronicInvoiceAO(string invoiceType)
        {
            return DocumentNature.IsAngolaElectronicInvoice(invoiceType);
        }
    }
}
