/*
 * Records one document submission. The main constructor copies identity and numbering from a
 * DocumentSubmissionInfo, takes the request id and errors from the service response, and stamps
 * SynTimestamp and CreateDate with the current UTC time. The parameterless constructor leaves
 * every property at its default for code that fills them itself.
 */
using System;
using System.Linq;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
    public class AgtTransactionHistory
    {
        public int DocId { get; set; }
        public Guid DocumentGuid { get; set; }
        public Guid SubmissionId { get; set; }
        public string DocNumber { get; set; }
        public int SerieId { get; set; }
        public FiscalDocumentStatus DocStatus { get; set; }
        public AgtDocumentType DocType { get; set; }
        public string ErrorDescription { get; set; }
        public DateTime? SynTimestamp { get; set; }
        public string RequestId { get; set; }
        public DateTime CreateDate { get; set; }
        public InvoiceRegisterResponse InvoiceRegisterResponse { get; set; }

        public AgtTransactionHistory()
        {
        }

        /// <summary>
        /// DocId is not set here and stays 0. A null document throws NullReferenceException on its
        /// first read, while a null response is allowed and leaves RequestId null and
        /// ErrorDescription empty.
        /// </summary>
        public AgtTransactionHistory(Guid submissionId, DocumentSubmissionInfo document, InvoiceRegisterResponse response, 
                                     AgtDocumentType docType, FiscalDocumentStatus docStatus = FiscalDocumentStatus.P)
        {
            DocumentGuid = document.Guid;
            SubmissionId = submissionId;
            DocNumber = document.Number.ToString();
            SerieId = document.SerieId;
            DocStatus = docStatus; // O Estado é pendente, quando recebermos o processamento actualizamos os campos
            DocType = docType;
            SynTimestamp = DateTime.UtcNow;
            CreateDate = DateTime.UtcNow;
            RequestId = response?.RequestID;

            // Only errors with both a non-blank id and a non-blank description are kept, one per
            // line as "id: description". For example, (E1, Bad total) and (E2, blank) give just
            // "E1: Bad total". If every entry is dropped, the result is an empty string.
            if (response?.ResponseErrorList != null && response.ResponseErrorList.Any())
            {
                ErrorDescription = string.Join(Environment.NewLine,
                    response.ResponseErrorList
                        .Where(e => !string.IsNullOrWhiteSpace(e?.IdError) && !string.IsNullOrWhiteSpace(e?.DescriptionError))
                        .Select(e => e.IdError + ": " + e.DescriptionError)
                );
            }
            else
            {
                ErrorDescription = string.Empty;
            }
        }
    }
}
