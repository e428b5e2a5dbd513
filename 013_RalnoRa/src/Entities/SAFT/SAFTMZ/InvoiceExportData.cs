/*
 * Holds the export's aggregate amounts, each written as its own element beside the others, plus a
 * nested list of the documents they cover.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RalnoRa.Entities.SAFT.SAFTMZ
{
    public class InvoiceExportData
    {
        [XmlElement("Total_Sem_IVA")]
        public decimal TotalAmountExcludingVAT { get; set; }
        [XmlElement("Total_Com_IVA")]
        public decimal TotalAmountIncludingVAT { get; set; }
        [XmlElement("Total_Geral")]
        public decimal OverallTotalAmount { get; set; }
        [XmlElement("Valor_Recebido")]
        public decimal TotalAmountReceived { get; set; }
        [XmlElement("Valor_IVA")]
        public decimal TotalVATAmount { get; set; }
        [XmlElement("Total_Liquido")]
        public decimal TotalNetAmount { get; set; }

        /// <summary>
        /// Unlike the bundle's flat list, these documents sit inside a Documents wrapper element
        /// with one Document child each; the list starts empty, so callers can add to it without
        /// creating one.
        /// </summary>
        [XmlArray("Documents"), XmlArrayItem("Document")]
        public List<InvoiceExportDocument> Documents { get; set; } = new List<InvoiceExportDocument>();
    }
}
