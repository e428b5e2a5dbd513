using System;
using RalnoRa.Entities.Brazil;

namespace RalnoRa.Framework.Objects
{
    /// <summary>
    /// Writes the PDF report of the fiscal documents of one kind issued in a period; the program
    /// hands in one per document kind.
    /// </summary>
    public interface IBRExtractPDFGenerator
    {
        BRDocumentType DocumentType { get; }

        /// <summary>
        /// Returns the path of the PDF written under destinationPath.
        /// </summary>
        string ExportToPDF(DateTime initialDate, DateTime finalDate, string destinationPath, BRExtractDocumentStatus bRExtractDocumentStatus);
    }
}
