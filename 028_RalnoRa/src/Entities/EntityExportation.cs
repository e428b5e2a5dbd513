/*
 * Plain data for exportation: EntityExportation maps a typed source key, XDKey, to an export
 * account, ExportKey, and DocumentExportation records a document's type, series and number with
 * its exportation time.
 */
using System;

namespace RalnoRa.Entities
{
    public class EntityExportation
    {

        public EntityExportation()
        {
            AccountType = "";
        }

        public string Type { get; set; }
        public string AccountType { get; set; }
        public string XDKey { get; set; }
        public string ExportKey { get; set; }

    }

    public class DocumentExportation
    {
        public DocumentExportation()
        {
            ExportationDate = DateTime.Now;
        }

        public int Number { get; set; }
        public int DocumentTypeId { get; set; }
        public int SeriesId { get; set; }
        public DateTime ExportationDate { get; set; }
    }
}
