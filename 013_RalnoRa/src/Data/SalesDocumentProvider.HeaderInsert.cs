using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public partial class SalesDocumentProvider
    {
        /// <summary>
        /// Writes the header into the given header table (DocumentsHeaders, DocHeadersCanceled, ...)
        /// through the engine of this provider's database; returns the rows written.
        /// </summary>
        public int DocumentHeaderInsert(DocumentHeaderBE documentHeader, string dataTable)
        {
            return _currentDb.DocumentHeaderInsert(documentHeader, dataTable);
        }
    }
}
