/*
 * Sends, voids and regenerates NFSe documents, with results held in SalesNFCeBE records, and
 * builds the variables used to print one.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Business.Brazil.NFSe;

public interface INFSeGenerator
{
    SalesNFCeBE Send(SalesDocument document, string serviceDescription);
    bool VoidDocument(SalesDocument document, SalesNFCeBE salesNFCe);
    bool ReGenerate(SalesNFCeBE sentSalesNFCe);
    Dictionary<string, object> GetDocumentPrintVars(DocumentHeaderBE documentHeader, SalesNFCeBE salesNFCe);
}
