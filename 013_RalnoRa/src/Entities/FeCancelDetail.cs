/*
 * Pairs a document Guid with an original document Guid under a numeric Id.
 */
using System;

namespace RalnoRa.Entities
{
    public class FeCancelDetail
    {
        public int Id { get; set; }
        public Guid DocumentGuid { get; set; }
        public Guid OriginalDocumentGuid { get; set; }
    }
}
