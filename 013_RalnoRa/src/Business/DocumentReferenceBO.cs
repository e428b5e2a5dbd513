/*
 * Forwards document-reference insert, update and delete to Db through a lazily created shared
 * instance, and fetches references by the origin document's Guid and a DocumentRelationType.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    public class DocumentReferenceBO
    {
        private static DocumentReferenceBO _instance;

        public static DocumentReferenceBO GetInstance()
        {
            if (_instance == null)
            {
                _instance = new DocumentReferenceBO();
            }
            return _instance;
        }

        
        public DocumentReferenceBO()
        {
        }


        public int DbInsert(DocumentReferenceBE doc)
        {
            return Db.DocumentReferenceInsert(doc);
        }

        public int DbUpdate(DocumentReferenceBE doc)
        {
            return Db.DocumentReferenceUpdate(doc);
        }

        public int DbDelete(DocumentReferenceBE doc)
        {
            return Db.DocumentReferenceDelete(doc);
        }

        /// <summary>
        /// Returns, unchanged, the list that Db.DocumentReferenceSelect builds for this origin Guid
        /// and relation type.
        /// </summary>
        public List<DocumentReferenceBE> DbSelect(Guid originDocumentGuid, DocumentRelationType relationType)
        {
            return Db.DocumentReferenceSelect(originDocumentGuid, relationType);
        }

    }
}
