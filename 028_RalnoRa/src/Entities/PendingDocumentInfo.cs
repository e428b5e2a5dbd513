/*
 * Plain data holder for one pending document: its identifier, creation and due dates, document
 * value and a DueValue amount.
 */
using System;

namespace RalnoRa.Entities
{
    public class PendingDocumentInfo
    {
        public PendingDocumentInfo()
        {
            
        }
        public DocumentIdentifier DocId { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime DueDate { get; set; }
        public decimal DocumentValue { get; set; }
        public decimal DueValue { get; set; }
    }
}
