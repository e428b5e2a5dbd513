/*
 * Event data holding a list of document identifiers and one document type, both read-only after
 * construction.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public class BulkPrintEventArgs : EventArgs
    {
        public List<DocumentIdentifier> Documents { get; private set; }
        public EDocumentType DocumentType { get; private set; }

        public BulkPrintEventArgs(List<DocumentIdentifier> documents, EDocumentType documentType)
        {
            // Stores the caller's list reference, not a copy.
            Documents = documents;
            DocumentType = documentType;
        }
    }
}
