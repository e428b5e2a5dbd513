/*
 * Describes one row of a grid of electronic invoicing statuses; attributes give each column its
 * localized caption, width and visibility.
 */
using System;
using System.ComponentModel;
using RalnoRa.Business;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Representa informações sobre o estado de faturação electrónica dum documento em particular.
    /// </summary>
    public class InvoiceStatusData
    {
        /// <summary>
        /// The link template names DocumentKeyId and DocumentGuid as its sources, so those hidden
        /// properties travel with the row even though they are not shown.
        /// </summary>
        [DisplayNameLocalized(35268)]
        [EntityLinkCellTemplate("DocumentKeyId", DocTypeField.KeyId, "DocumentGuid")]
        [ColumnWidth(150)]
        public string Document { get; set; }

        [DisplayNameLocalized(35002)]
        [ColumnWidth(100)]
        public string Number { get; set; }

        [DisplayNameLocalized(32176)]
        [ColumnWidth(100)]
        public string DocumentType { get; set; }

        [DisplayNameLocalized(35000)]
        [ColumnWidth(100)]
        [Browsable(false)]
        public string DocumentKeyId { get; set; }

        /// <summary>
        /// Rendered as a link to the XConfigDocumentsSeriesBE entity.
        /// </summary>
        [DisplayNameLocalized(35003)]
        [ColumnWidth(100)]
        [EntityLinkCellTemplate(typeof(XConfigDocumentsSeriesBE), null)]
        public string Serie { get; set; }

        /// <summary>
        /// Unlike its neighbours, it has no localized caption attribute.
        /// </summary>
        [ColumnWidth(200)]
        public string RequestId { get; set; }

        [DisplayNameLocalized(37398)]
        [ColumnWidth(150)]
        public string Status { get; set; }

        [DisplayNameLocalized(8514)]
        [ColumnWidth(900)]
        public string Message { get; set; }

        /// <summary>
        /// Browsable(false) hides DocumentGuid, DocType and Signed from the grid, though they
        /// remain part of the row.
        /// </summary>
        [Browsable(false)]
        public string DocumentGuid { get; set; }

        [Browsable(false)]
        public AgtDocumentType DocType { get; set; }

        [DisplayNameLocalized(46586)]
        [ColumnWidth(100)]
        public DateTime CreationDate { get; set; }

        [DisplayNameLocalized(30892)]
        [ColumnWidth(100)]
        public int Terminal { get; set; }

        [Browsable(false)]
        public bool Signed { get; set; }
    }
}
