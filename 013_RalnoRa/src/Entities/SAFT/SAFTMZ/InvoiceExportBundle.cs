/*
 * XML export root: each list entry becomes a Document element directly under Documents, followed
 * by one Totais element.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace RalnoRa.Entities.SAFT.SAFTMZ
{
    [XmlRoot("Documents")]
    public class InvoiceExportBundle
    {
        [XmlElement("Document")]
        public List<InvoiceExportDocument> Documents { set; get; }
        [XmlElement("Totais")]
        public InvoiceExportData Totals { set; get; }
    }
}
