/*
 * Logs a document header's identifying and signature fields, then stops invoicing by throwing an
 * InvoicingAnomalyException with a translated message.
 */
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace XRest.LR_Business.InvoiceGeneration
{
    public class InvoicingEngineExceptions
    {
        public static void LogAndThrowFcontaAnomaly(DocumentHeaderBE documentHeader)
        {
            Log.Write("ANOMALIA NO FECHO:");

            // Fields are joined with dashes and prefixed with the current local time, so one log
            // line identifies the document that raised the anomaly.
            Log.Write($"{System.DateTime.Now}-{documentHeader.CreationDate}-{documentHeader.Number}-{documentHeader.Total}" +
                            $"-{documentHeader.SignatureStampPT}   -   {documentHeader.SignatureHashPT}" +
                            $"      -      {documentHeader.DocumentTypeDescriptionHolder}{documentHeader.SerieId}");

            // The throw is unconditional, so callers never get control back from this method
            // normally.
            throw new InvoicingAnomalyException(Language.Translate(14025));
        }
    }
}
