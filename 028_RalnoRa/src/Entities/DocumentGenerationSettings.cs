/*
 * Groups a SalesDocumentManager, a CovenantsAgreement and the creation, shipment, process and
 * last-process dates into one settings object with no logic of its own.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Business;

namespace RalnoRa.Entities
{
    public class DocumentGenerationSettings
    {
        public DocumentGenerationSettings() { }

        public SalesDocumentManager Manager { get; set; }
        public CovenantsAgreement Agreement { get; set; }

        public DateTime CreationDate { get; set; }
        public DateTime ShipmentDate { get; set; }
        public DateTime ProcessDate { get; set; }
        public DateTime LastProcessDate { get; set; }
    }
}
