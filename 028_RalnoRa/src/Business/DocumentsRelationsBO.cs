/*
 * Business-layer wrapper for document relation records. Every data method forwards its arguments
 * to the matching static Db method and returns that result unchanged. A DocumentsRelationsBE can
 * be stored on an instance through the second constructor or the DocumentsRelations property, but
 * no method in this class reads it.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class DocumentsRelationsBO
    {

        #region Declarations

        private static DocumentsRelationsBO _instance;
        private DocumentsRelationsBE _documentsRelation;
        #endregion

        #region Constructors

        public DocumentsRelationsBO()
        {
        }

        public DocumentsRelationsBO(DocumentsRelationsBE documentsRelation)
        {
            _documentsRelation = documentsRelation;
        }

        #endregion

        #region Class Methods

        /// <summary>
        /// Creates one shared instance on the first call and returns it afterwards. The public
        /// constructors still allow separate instances.
        /// </summary>
        public static DocumentsRelationsBO GetInstance()
        {
            if (_instance == null)
                _instance = new DocumentsRelationsBO();
            return _instance;
        }

        public DocumentsRelationsBE DocumentsRelations
        {
            get { return _documentsRelation; }
            set { _documentsRelation = value; }
        }
        #endregion

        #region Data Methods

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
        /// Both dates go to Db as given, so whether the range ends are included is decided there.
        /// </summary>
        public List<DocumentsRelationsBE> GetDocumentsRelationBetween(DateTime initialDate, DateTime finalDate)
        {
            return Db.GetDocumentsRelationBetween(initialDate, finalDate);
        }
        /// <summary>
        /// Filters by document number, series id and document type id together, all passed straight
        /// to Db.
        /// </summary>
        public List<DocumentsRelationsBE> GetHeaderDocumentRelationList(int number, int serieId, int documentTypeId)
        {
            return Db.GetHeaderDocumentRelationList(number, serieId, documentTypeId);
        }
        #endregion
    }
}
