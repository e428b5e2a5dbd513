/*
 * Forwards document-relation insert, update, delete, select and queries to Db through a lazily
 * created shared instance. It can also carry one DocumentsRelationsBE, set through its constructor
 * or the DocumentsRelations property, which none of the Db calls read. The queries select
 * relations by date range or by a header document's number, series and type, or return the NFCe
 * access keys related to such a document.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Data;

namespace RalnoRa.Business
{
    public class DocumentsRelationsBO
    {
        private static DocumentsRelationsBO _instance;
        private DocumentsRelationsBE _documentsRelation;


        public static DocumentsRelationsBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DocumentsRelationsBO();
            }
            return _instance;
        }

        public DocumentsRelationsBO()
        {
        }

        public DocumentsRelationsBO(DocumentsRelationsBE documentsRelation)
        {
            _documentsRelation = documentsRelation;
        }

        public DocumentsRelationsBE DocumentsRelations
        {
            get { return _documentsRelation; }
            set { _documentsRelation = value; }
        }

        public int DbInsert(DocumentsRelationsBE documentsRelation)
        {
            return Db.DocumentsRelationsInsert(documentsRelation);
        }

        public int DbUpdate(DocumentsRelationsBE documentsRelation)
        {
            return Db.DocumentsRelationsUpdate(documentsRelation);
        }

        public int DbDelete(DocumentsRelationsBE documentsRelation)
        {
            return Db.DocumentsRelationsDelete(documentsRelation);
        }

        public DocumentsRelationsBE DbSelect(int documentsRelationId)
        {
            return Db.DocumentsRelationsSelect(documentsRelationId);
        }

        /// <summary>
        /// Both dates are passed unchanged to Db.GetDocumentsRelationBetween, which applies the
        /// range.
        /// </summary>
        public List<DocumentsRelationsBE> GetDocumentsRelationBetween(DateTime initialDate, DateTime finalDate)
        {
            return Db.GetDocumentsRelationBetween(initialDate, finalDate);

        }
        public List<DocumentsRelationsBE> GetHeaderDocumentRelationList(int number, int serieId, int documentTypeId)
        {
            return Db.GetHeaderDocumentRelationList(number, serieId, documentTypeId);
        }

        /// <summary>
        /// Identifies the document by the same number, series id and document type id as
        /// GetHeaderDocumentRelationList, but returns only the access-key strings.
        /// </summary>
        public List<string> GetRelatedNFCeDocumentsAccessKey(int number, int serieId, int documentTypeId)
        {
            return Db.GetRelatedNFCeDocumentsAccessKey(number, serieId, documentTypeId);
        }
    }
}
