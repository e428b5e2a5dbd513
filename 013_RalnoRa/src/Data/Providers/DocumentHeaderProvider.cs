using System;
using System.Collections.Generic;
using System.Data;
using RalnoRa.Entities;

namespace RalnoRa.Data.Providers
{
    /// <summary>
    /// Reads the stored document headers (documentsheaders and the tables of the same layout:
    /// DocumentsHeadersSub, DocHeadersCanceled, SuspendedDocumentsHeaders, ...).
    /// </summary>
    public class DocumentHeaderProvider
    {
        /// <summary>
        /// The table of the issued documents.
        /// </summary>
        public const string DocumentsHeaders = "DocumentsHeaders";

        /// <summary>
        /// The table of the issued documents' lines.
        /// </summary>
        public const string DocumentsBodys = "DocumentsBodys";

        private readonly DbUniversal _currentDb;

        public DocumentHeaderProvider()
        {
            _currentDb = Db.CurrentDatabase;
        }

        public DocumentHeaderProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// The header with this guid in the table, or null.
        /// </summary>
        public DocumentHeaderBE Get(Guid documentGuid, string dataTable)
        {
            return _currentDb.DocumentHeaderSelect(documentGuid, dataTable);
        }

        /// <summary>
        /// The saved (closed) document's header with this guid (table DocumentsHeaders), or null.
        /// </summary>
        public DocumentHeaderBE Get(Guid documentGuid)
        {
            return Get(documentGuid, "DocumentsHeaders");
        }

        /// <summary>
        /// Whether the header table holds a document with this guid.
        /// </summary>
        public bool Exists(Guid documentGuid, string dataTable)
        {
            return Get(documentGuid, dataTable) != null;
        }

        /// <summary>
        /// The header of the document of this type, series and number in the table, or null.
        /// </summary>
        public DocumentHeaderBE Get(int number, int serieId, int documentTypeId, string dataTable)
        {
            return _currentDb.DocumentHeaderSelect(number, serieId, documentTypeId, dataTable);
        }

        /// <summary>
        /// The header with this id in the table, or null.
        /// </summary>
        public DocumentHeaderBE Get(int documentHeaderId, string dataTable)
        {
            return _currentDb.DocumentHeaderSelect(documentHeaderId, dataTable);
        }

        /// <summary>
        /// The issued and manual headers created between the two days.
        /// </summary>
        public List<DocumentHeaderBE> GetAllHeaders(DateTime initialDate, DateTime finalDate)
        {
            return new SalesDocumentProvider(_currentDb).GetAllHeaders(initialDate, finalDate, true);
        }

        /// <summary>
        /// The issued and manual headers that meet the criteria, one page of them when a limit is
        /// given.
        /// </summary>
        public List<DocumentHeaderBE> GetAllHeaders(DocumentSelectionCriteria criteria, LimitSelectionCriteria limitCriteria = null)
        {
            return new SalesDocumentProvider(_currentDb).GetAllHeaders(criteria, false, limitCriteria);
        }

        /// <summary>
        /// The issued headers between the dates, filtered by type, series and entity when given.
        /// </summary>
        public List<DocumentHeaderBE> GetAllHeaders(DateTime initialDate, DateTime finalDate, int documentTypeId, int serieId, string entityKeyId)
        {
            return _currentDb.GetAllHeaders(initialDate, finalDate, documentTypeId, serieId, entityKeyId);
        }

        /// <summary>
        /// The issued headers between the dates (filterDate false: all of them).
        /// </summary>
        public List<DocumentHeaderBE> GetAllHeaders(DateTime initialDate, DateTime finalDate, bool filterDate)
        {
            return _currentDb.GetAllHeaders(initialDate, finalDate, filterDate);
        }

        /// <summary>
        /// Stores the number of printed copies of the document.
        /// </summary>
        public int UpdateNumberCopies(DocumentHeaderBE documentHeader, string dataTable)
        {
            return _currentDb.DocumentHeaderUpdateNumberCopies(documentHeader, dataTable);
        }

        /// <summary>
        /// Stores how many people the saved document (table DocumentsHeaders) served.
        /// </summary>
        public int UpdateNumberOfPeopleForDocGuid(Guid documentGuid, int numberPersons)
        {
            return _currentDb.ExecuteCommand("UPDATE DocumentsHeaders SET NumberPersons = @p_numberPersons WHERE Guid = @p_guid;",
                new IDbDataParameter[] { _currentDb.CreateParameter("@p_numberPersons", numberPersons), _currentDb.CreateParameter("@p_guid", documentGuid.ToString()) });
        }

        /// <summary>
        /// The header held by a row of a header table; with loadPaymentDetails the document's
        /// payment lines are read too.
        /// </summary>
        public DocumentHeaderBE GetFromDataRow(DataRow row, bool loadPaymentDetails)
        {
            DocumentHeaderBE header = MySqlDA.GetFromDataRow(row);
            if (loadPaymentDetails)
            {
                header.InvoicePaymentDetailsList = new InvoicePaymentDetailProvider(_currentDb).GetAllForDocument(header.Number, header.SerieId, header.DocumentTypeId);
            }
            return header;
        }

        public int Insert(DocumentHeaderBE documentHeader, string dataTable)
        {
            return _currentDb.DocumentHeaderInsert(documentHeader, dataTable);
        }

        public int Update(DocumentHeaderBE documentHeader, string dataTable)
        {
            return _currentDb.DocumentHeaderUpdate(documentHeader, dataTable);
        }
    }
}
