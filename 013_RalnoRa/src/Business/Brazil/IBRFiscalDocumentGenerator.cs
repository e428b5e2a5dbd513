/*
 * Contract for issuing and voiding one Brazilian fiscal document type, named by DocumentType. A
 * document is issued either from a header and its lines or from a SalesDocument.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Business.Brazil;

public interface IBRFiscalDocumentGenerator
{
    BRDocumentType DocumentType { get; }
    FunctionResponse<BRFiscalDocumentInfo> IssueDocument(DocumentHeaderBE invoiceHeader, List<DocumentBodyBE> invoiceDetails);
    FunctionResponse<BRFiscalDocumentInfo> IssueDocument(SalesDocument salesDocument);
    FunctionResponse VoidDocument(DocumentHeaderBE invoiceHeader);
}
