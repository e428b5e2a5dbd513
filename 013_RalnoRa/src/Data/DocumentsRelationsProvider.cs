using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the links from a document to the documents it was made from (table
    /// DocumentsRelations: the document, then the Related* origin).
    /// </summary>
    public class DocumentsRelationsProvider
    {
        private readonly DbUniversal _currentDb;

        public DocumentsRelationsProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public DocumentsRelationsProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The relations of this document to its origins.
        /// </summary>
        public List<DocumentsRelationsBE> GetAllForDocument(int number, int serieId, int documentTypeId)
        {
            return _currentDb.GetHeaderDocumentRelationList(number, serieId, documentTypeId);
        }

        public bool Save(DocumentsRelationsBE relation, bool isNew)
        {
            return (isNew ? _currentDb.DocumentsRelationsInsert(relation) : _currentDb.DocumentsRelationsUpdate(relation)) > 0;
        }

        public bool Delete(DocumentsRelationsBE relation)
        {
            return _currentDb.DocumentsRelationsDelete(relation) > 0;
        }

        /// <summary>
        /// True when another document was made from this one.
        /// </summary>
        public bool DocumentIsRelated(int documentTypeId, int serieId, int number)
        {
            object count = _currentDb.ExecuteScalarCommand(@"SELECT COUNT(*) FROM DocumentsRelations
                WHERE RelatedDocumentTypeId = @p_type AND RelatedSerieId = @p_serie AND RelatedNumber = @p_number;",
                _currentDb.CreateParameter("@p_type", documentTypeId),
                _currentDb.CreateParameter("@p_serie", serieId),
                _currentDb.CreateParameter("@p_number", number));

            return count != null && System.Convert.ToInt64(count) > 0;
        }

        /// <summary>
        /// The NFC-e access keys of the documents this one was made from.
        /// </summary>
        public List<string> GetRelatedNFCeDocumentsAccessKey(int number, int serieId, int documentTypeId)
        {
            return GetAccessKeys(@"SELECT SalesNFCe.AccessKey FROM DocumentsRelations
                INNER JOIN DocumentsHeaders ON DocumentsHeaders.DocumentTypeId = DocumentsRelations.RelatedDocumentTypeId
                    AND DocumentsHeaders.SerieId = DocumentsRelations.RelatedSerieId AND DocumentsHeaders.Number = DocumentsRelations.RelatedNumber
                INNER JOIN SalesNFCe ON SalesNFCe.DocumentGuid = DocumentsHeaders.Guid
                WHERE DocumentsRelations.Number = @p_number AND DocumentsRelations.SerieId = @p_serie AND DocumentsRelations.DocumentTypeId = @p_type;",
                number, serieId, documentTypeId);
        }

        /// <summary>
        /// The SAT access keys of the documents this one was made from.
        /// </summary>
        public List<string> GetRelatedSATDocumentsAccessKey(int number, int serieId, int documentTypeId)
        {
            return GetAccessKeys(@"SELECT SalesSat.AccessKey FROM DocumentsRelations
                INNER JOIN DocumentsHeaders ON DocumentsHeaders.DocumentTypeId = DocumentsRelations.RelatedDocumentTypeId
                    AND DocumentsHeaders.SerieId = DocumentsRelations.RelatedSerieId AND DocumentsHeaders.Number = DocumentsRelations.RelatedNumber
                INNER JOIN SalesSat ON SalesSat.HeaderGuid = DocumentsHeaders.Guid
                WHERE DocumentsRelations.Number = @p_number AND DocumentsRelations.SerieId = @p_serie AND DocumentsRelations.DocumentTypeId = @p_type;",
                number, serieId, documentTypeId);
        }

        private List<string> GetAccessKeys(string sql, int number, int serieId, int documentTypeId)
        {
            List<string> keys = new List<string>();
            DataTable table = _currentDb.GetDataTable(sql,
                _currentDb.CreateParameter("@p_number", number),
                _currentDb.CreateParameter("@p_serie", serieId),
                _currentDb.CreateParameter("@p_type", documentTypeId));

            if (table != null)
            {
                foreach (DataRow row in table.Rows)
                {
                    keys.Add(row[0].ToString());
                }
            }

            return keys;
        }
    }
}
