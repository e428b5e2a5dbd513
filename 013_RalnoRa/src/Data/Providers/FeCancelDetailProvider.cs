using System;
using System.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Pairs of a credit note (or correcting document) with the original document it cancels
    /// (table FeCancelDetail), for the electronic invoice communication.
    /// </summary>
    public class FeCancelDetailProvider
    {
        private readonly DbUniversal _currentDb;

        public FeCancelDetailProvider()
            : this(Db.CurrentDatabase)
        {
        }

        public FeCancelDetailProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The guid of the stored document a reference such as "FT 1/25" names; with
        /// <paramref name="onlyCancelled"/>, only when that document is the original of a cancel
        /// entry. Guid.Empty when there is none.
        /// </summary>
        public Guid GetDocumentGuid(string reference, bool onlyCancelled)
        {
            string type, serie;
            int number;
            try
            {
                DocumentIdentifier.FromString(reference.Trim(), out type, out serie, out number);
            }
            catch (FormatException)
            {
                return Guid.Empty;
            }
            if (type == null)
                return Guid.Empty;

            var row = _currentDb.GetDataRow(
                @"SELECT DH.Guid FROM DocumentsHeaders AS DH INNER JOIN XConfigDocumentsTypes AS DT ON DT.Id = DH.DocumentTypeId
                  WHERE DT.KeyId = @p_type AND DH.SerieId = @p_serie AND DH.Number = @p_number"
                  + (onlyCancelled ? " AND EXISTS (SELECT 1 FROM FeCancelDetail AS FC WHERE FC.OriginalDocumentGuid = DH.Guid)" : string.Empty) + ";",
                new IDbDataParameter[]
                {
                    _currentDb.CreateParameter("@p_type", type),
                    _currentDb.CreateParameter("@p_serie", serie),
                    _currentDb.CreateParameter("@p_number", number)
                });
            return row == null ? Guid.Empty : row.GetGuidOrFallback("Guid");
        }

        /// <summary>The cancel entry of a document, or null when it has none.</summary>
        public FeCancelDetail GetDocumentGuid(Guid documentGuid)
        {
            var row = _currentDb.GetDataRow("SELECT Id, DocumentGuid, OriginalDocumentGuid FROM FeCancelDetail WHERE DocumentGuid = @p_documentGuid;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_documentGuid", documentGuid.ToString()) });
            if (row == null)
                return null;

            return new FeCancelDetail
            {
                Id = row.GetValueOrFallback<int>("Id"),
                DocumentGuid = row.GetGuidOrFallback("DocumentGuid"),
                OriginalDocumentGuid = row.GetGuidOrFallback("OriginalDocumentGuid")
            };
        }

        public DocumentHeaderBE GetOriginalDocumentHeaderBE(Guid documentGuid)
        {
            return new DocumentHeaderProvider(_currentDb).Get(documentGuid, "DocumentsHeaders");
        }

        public bool Save(FeCancelDetail entry, bool isNew)
        {
            string command = isNew
                ? "INSERT INTO FeCancelDetail (DocumentGuid, OriginalDocumentGuid) VALUES (@p_documentGuid, @p_originalDocumentGuid);"
                : "UPDATE FeCancelDetail SET DocumentGuid = @p_documentGuid, OriginalDocumentGuid = @p_originalDocumentGuid WHERE Id = @p_id;";
            return _currentDb.ExecuteCommand(command, new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_id", entry.Id),
                _currentDb.CreateParameter("@p_documentGuid", entry.DocumentGuid.ToString()),
                _currentDb.CreateParameter("@p_originalDocumentGuid", entry.OriginalDocumentGuid.ToString())
            }) > 0;
        }
    }
}
