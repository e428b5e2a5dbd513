using System;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Business
{
    /// <summary>
    /// Detects invoices that correct an earlier AGT-registered document, and voids the original in
    /// a single transaction.
    /// </summary>
    public class AgtCorrectionProcessor
    {
        private readonly DbUniversal _context;
        private readonly AgtTransactionHistoryProvider _transactionHistoryProvider = new AgtTransactionHistoryProvider();
        public bool IsRectification { get; set; }

        public AgtCorrectionProcessor()
        {
            // Bound to whichever database is current at construction, and used for every
            // transaction of this instance.
            _context = Db.CurrentDatabase;
        }

        public CorrectionResult ProcessDocument(DocumentHeaderBE document)
        {
            // Only FT and FR invoices count here. Any other type is never treated as a correction.
            var isRefundOrRectification = document.InvoiceType == "FT" ||
                                          document.InvoiceType == "FR";

            // Early guard: without a reference there is no original document to correct.
            if (!isRefundOrRectification ||
                string.IsNullOrWhiteSpace(document.ExtraDocReference))
            {
                return new CorrectionResult { IsCorrection = false, ReferenceInfo = null };
            }

            var isInFeCancelDetail = new FeCancelDetailProvider().GetDocumentGuid(document.ExtraDocReference, true);
            // Both are required: the reference must resolve to a cancel-detail GUID, and that GUID
            // must have AGT transaction history. Otherwise the document is handled as a normal
            // invoice.
            if (isInFeCancelDetail == Guid.Empty || _transactionHistoryProvider.GetDocumentGuid(isInFeCancelDetail) == null)
            {
                return new CorrectionResult { IsCorrection = false, ReferenceInfo = null };
            }

            var refInfo = ReferenceInfo.Create(
                document.ExtraDocReference,
                Language.Translate(42309),
                0,
                isInFeCancelDetail
            );

            return new CorrectionResult { IsCorrection = true, ReferenceInfo = refInfo };
        }

        public bool FinalizeCorrection(ReferenceInfo referenceInfo, string documentIdentifier)
        {
            if (referenceInfo == null || !referenceInfo.IsCorrection)
            {
                return false;
            }

            var originalGuid = referenceInfo.ReferencedDocumentGuid;

            // The void and the status change are committed together, so an original is never
            // voided without its history marked A, nor the reverse.
            _context.StartTransaction();
            try
            {
                // 1. Anula o documento original (o pai) que está na tabela SalesDocument
                if (!SalesDocumentProvider.VoidSalesDocument(originalGuid))
                {
                    // A failed void rolls back without a log entry or notice. Only exceptions are
                    // logged and reported.
                    _context.RollbackTransaction();
                    return false;
                }

                // 2. Atualiza o estado no histórico de transações
                _transactionHistoryProvider.UpdateDocStatus(originalGuid, FiscalDocumentStatus.A);

                _context.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                _context.RollbackTransaction();
                Log.Write(ex);
                MessageDispatcher.Notify(Language.Translate(44877), $"{documentIdentifier} - {Language.Translate(47425)}", MessageImage.Error, NotificationTarget.Terminal, 0);
                return false;
            }
        }

        public class CorrectionResult
        {
            public bool IsCorrection { get; set; }
            public ReferenceInfo ReferenceInfo { get; set; }
        }

        /// <summary>
        /// Gets the original document header for a credit note being processed for electronic invoice.
        /// Resolves the document GUID in this order:
        /// 1. Already registered as a cancel detail (DocumentGuid → OriginalDocumentGuid).
        /// 2. Fallback: new credit note not yet registered — the referenced document
        ///    (ExtraDocReference) is resolved by reference and saved as a new cancel detail entry.
        /// </summary>
        public DocumentHeaderBE GetOriginalHeader(System.Guid documentGuid)
        {
            var provider = new FeCancelDetailProvider(_context);
            // A credit note already registered goes straight to its stored original, and nothing
            // is saved.
            var cancelEntry = provider.GetDocumentGuid(documentGuid);

            if (cancelEntry != null)
            {
                return provider.GetOriginalDocumentHeaderBE(cancelEntry.OriginalDocumentGuid);
            }

            // No header for the GUID means nothing is resolved and no cancel-detail entry is
            // written.
            var header = provider.GetOriginalDocumentHeaderBE(documentGuid);
            if (header == null) return null;

            // Fallback: new credit note not yet registered — resolve the referenced document
            // directly by reference, following the chain (reference → GUID → original).
            var originalGuid = documentGuid;
            // With no reference or an unknown one, originalGuid stays documentGuid, so the saved
            // entry points the document at itself.
            if (!string.IsNullOrWhiteSpace(header.ExtraDocReference))
            {
                var intermediateGuid = provider.GetDocumentGuid(header.ExtraDocReference, false);
                if (intermediateGuid != System.Guid.Empty)
                {
                    // The referenced doc may itself already be registered (chain: A→B→C).
                    var intermediateEntry = provider.GetDocumentGuid(intermediateGuid);
                    // Following one registered link sends C's entry to A, not to B, provided B was
                    // already recorded against A.
                    originalGuid = intermediateEntry?.OriginalDocumentGuid ?? intermediateGuid;
                }
            }

            var newEntry = new FeCancelDetail
            {
                DocumentGuid = documentGuid,
                OriginalDocumentGuid = originalGuid
            };
            // Saving here makes later calls take the registered path above, so the fallback runs
            // at most once per document.
            provider.Save(newEntry, true);

            return provider.GetOriginalDocumentHeaderBE(originalGuid);
        }
    }
}
