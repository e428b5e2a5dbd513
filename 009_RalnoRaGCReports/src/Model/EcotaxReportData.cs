using System;

namespace RalnoRa.GC.Reports.Model
{
    /// <summary>One sold line with the eco-tax line charged on it (EcoTaxReport).</summary>
    public class EcotaxReportData
    {
        public DateTime CreateDate { get; set; }

        public string DocShortName { get; set; }

        public string EcoItemKeyId { get; set; }

        public string DocumentTypeKeyId { get; set; }

        public string SerieId { get; set; }

        public int Number { get; set; }

        public string ItemKeyId { get; set; }

        public decimal Quantity { get; set; }

        public decimal UnitPrice { get; set; }

        public decimal TotalNetAmount { get; set; }

        public decimal Capacity { get; set; }

        public decimal? ItemTax { get; set; }

        public decimal EcotaxValue { get; set; }

        public string DocumentGuid { get; set; }
    }
}
