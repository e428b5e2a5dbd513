/*
 * Plain data holder for a series record: series code and description, invoice type description and
 * key, numeric series id and creation date.
 */
using System;

namespace RalnoRa.Entities
{
    public class AGTSeriesRequested
    {
        public string Serie { get; set; }
        public string InvoiceTypeDescription { get; set; }
        public string InvoiceTypeKeyId { get; set; }
        public string SeriesDescription { get; set; }
        public int SeriesId { get; set; }
        public DateTime CreationDate { get; set; }
    }
}
