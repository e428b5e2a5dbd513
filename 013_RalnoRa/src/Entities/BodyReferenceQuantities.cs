/*
 * Data record tying quantities to an origin document and body line by GUID.
 */
using System;

namespace RalnoRa.Entities
{
    public class BodyReferenceQuantities
    {
        public Guid OriginDocumentGuid { get; set; }
        public Guid OriginBodyGuid { get; set; }
        public decimal OriginalQuantity { get; set; }
        public decimal TotalQuantity { get; set; }
    }
}
