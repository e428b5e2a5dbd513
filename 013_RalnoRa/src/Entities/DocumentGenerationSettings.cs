/*
 * Bundles a sales document manager, a covenants agreement and four dates into one object with no
 * logic; unset dates stay DateTime.MinValue and unset references null.
 */
using System;

namespace RalnoRa.Entities
{
    public class DocumentGenerationSettings
    {
        public RalnoRa.Business.SalesDocumentManager Manager { get; set; }
        public CovenantsAgreement Agreement { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime ShipmentDate { get; set; }
        public DateTime ProcessDate { get; set; }
        public DateTime LastProcessDate { get; set; }
    }
}
