/*
 * Records one B2B document operation: local and external document ids, operation, status, entity
 * key, user and terminal.
 */
using System;

namespace RalnoRa.Entities.B2B
{
    public class B2BDocumentOperationHistory
    {
        public int Id { get; set; }
        public string DocumentGuid { get; set; }
        public string ExternalDocumentGuid { get; set; }
        public string ExternalDocumentIdentifier { get; set; }
        public DateTime OperationDate { get; set; }
        public B2BDocumentOperationType OperationId { get; set; }
        public B2BDocumentOperationStatus StatusId { get; set; }
        public string EntityKeyId { get; set; }
        public int UserId { get; set; }
        public int TerminalId { get; set; }

        /// <summary>
        /// New records start as Pending, stamped with local DateTime.Now rather than UTC; set
        /// OperationDate afterwards for another time.
        /// </summary>
        public B2BDocumentOperationHistory()
        {
            OperationDate = DateTime.Now;
            StatusId = B2BDocumentOperationStatus.Pending;
        }
    }
}
