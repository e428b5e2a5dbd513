using System;
using RalnoRa.Business.Brazil;
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Interfaces
{
    /// <summary>
    /// Exports the extract (list) of one kind of Brazilian fiscal document of a period to a PDF, for
    /// the accounting mail.
    /// </summary>
    public interface IBRExtractPDFGenerator
    {
        BRDocumentType DocumentType { get; }

        /// <summary>
        /// Writes the PDF of the documents of the period in the given status under destinationPath;
        /// returns its path, or null/empty when there is nothing to export.
        /// </summary>
        string ExportToPDF(DateTime initialDate, DateTime finalDate, string destinationPath, BRExtractDocumentStatus bRExtractDocumentStatus);

        /// <summary>Writes the PDF of one document from its XML under destinationPath; the answer holds its path.</summary>
        BRExtractXMLPathFinderResponse Generate(BRExtractBE brExtract, string xmlPath, string destinationPath);
    }
}
