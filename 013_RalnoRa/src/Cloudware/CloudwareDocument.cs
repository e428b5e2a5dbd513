/*
 * Plain data holder for a document passed to Cloudware: header values such as type, series and
 * number, the issuing entity, the detail lines and the payments. Guids can carry several document
 * identifiers alongside the single Guid.
 */
using System.Collections.Generic;

using RalnoRa.Entities;

namespace RalnoRa.Cloudware
{
    public class CloudwareDocument
    {
        public string Guid { get; set; }

        public IEnumerable<string> Guids { get; set; }

        public int DocumentId { get; set; }
        public string InvoiceType { get; set; }
        public string DocType { get; set; }
        public int Serie { get; set; }

        internal string SerieId { get; set; }

        public int Number { get; set;  }
        public Entity Entity { get; set; }

        public string TaxRegion { get; set; }
        public IList<CloudwareDocumentDetail> Details { get; set; }
        public IList<CloudwareReceipt> Payments { get; set; }
    }
}
