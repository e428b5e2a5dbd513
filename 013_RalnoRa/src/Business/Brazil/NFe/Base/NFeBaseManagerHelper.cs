/*
 * Static helpers for Brazilian fiscal document managers. ValidateBySeriesConflict builds a
 * DocumentCounterProvider on the given database context and asks whether another Brazilian
 * document already uses the sales document's series. If one does, it hands off to
 * ThrowNFeSeriesConflictException, which raises a BRFiscalDocumentException with a Portuguese
 * message naming the series, the counter codes that must stay apart and the settings screen where
 * a dedicated series is assigned. LogModuleUsage separately limits module-usage logging to once
 * per calendar day.
 */
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;
using System;
using System.Linq;
using System.Text;

namespace RalnoRa.Business.Brazil.NFe.Base
{
    public static class NFeBaseManagerHelper
    {
        public static void ValidateBySeriesConflict(BRDocumentType documentType, SalesDocument document, DbUniversal dbContext)
        {
            var counterProvider = new DocumentCounterProvider(dbContext);

            // The document's own type id is passed in, so the check looks at other document types
            // using the same series. A conflict only stops NFe and NFCe, because the thrower
            // returns without error for any other type.
            if (counterProvider.HasSeriesConflictWithOtherBRDocument(documentType, document.Series, document.TypeEntity.Id))
            {
                ThrowNFeSeriesConflictException(documentType, document);
            }

        }

        /// <summary>
        /// lastSyncDate is passed by ref so the caller's stored value moves forward. With it at
        /// yesterday 23:50 and a call today at 09:00, the module is written and the date becomes
        /// today 09:00, so later calls on the same day write nothing.
        /// </summary>
        public static void LogModuleUsage(ref DateTime lastSyncDate, TorveVoModuleLogger.Module module)
        {
            // Only the date parts are compared, so the time of day never causes or prevents a
            // write.
            if (lastSyncDate.Date < DateTime.Now.Date)
            {
                TorveVoModuleLogger.Write(module);
                lastSyncDate = DateTime.Now;
            }
        }

        private static void ThrowNFeSeriesConflictException(BRDocumentType documentType, SalesDocument document)
        {
            if (!(documentType == BRDocumentType.NFe || documentType == BRDocumentType.NFCe))
            {
                return;
            }

            throw new BRFiscalDocumentException(GetNFeSeriesConflictErrorMessage(documentType, document));
        }

        private static string GetNFeSeriesConflictErrorMessage(BRDocumentType documentType, SalesDocument document)
        {
            // Callers reach this only after the same NFe/NFCe check, so the null branch is not hit
            // from here.
            if (!(documentType == BRDocumentType.NFe || documentType == BRDocumentType.NFCe))
            {
                return null;
            }

            var messageBuilder = new StringBuilder();

            // The counter codes shown depend on the type: NFe lists NFE, NFV, NC and ND, and NFCe
            // lists FT, FR and FS.
            string documentCountersText = documentType == BRDocumentType.NFe ? "NFE, NFV, NC ou ND" : "FT, FR ou FS";

            messageBuilder.AppendLine($"A Série {document.Series} já está sendo utilizada por outro documento {documentType}.");
            messageBuilder.AppendLine($"Para garantir a consistência dos contadores, cada tipo de documento {documentType} ({documentCountersText}) deve utilizar uma Série exclusiva.");
            messageBuilder.Append("Para emitir o documento " + document.TypeEntity.Description + ", crie uma nova Série e acesse: ");
            messageBuilder.AppendLine("'Configurações > Terminais > Configurar > Série por Documento'. Em seguida, associe o documento à nova Série criada.");
            messageBuilder.Append("Se o problema continuar, entre em contato com o suporte.");

            return messageBuilder.ToString();
        }
    }
}
