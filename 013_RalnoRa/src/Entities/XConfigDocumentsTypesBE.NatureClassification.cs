using System;
using System.Linq;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// What a document type is, read from its nature (InvoiceType), document type and flows:
    /// invoices FT/FS/FR, rectifying NC/ND, shipments GR/GT/GA/GC/GD, and the Brazilian NF-e
    /// (NFE), NFC-e (NFC) and NFS-e (NFS).
    /// </summary>
    public partial class XConfigDocumentsTypesBE
    {
        /// <summary>
        /// After a purchase of this type is saved, the cost changes it made are shown (not stored
        /// with the type: set by the screens that offer it).
        /// </summary>
        [RalnoRa.Utils.DBField(false)]
        public bool ShowCostChanges { get; set; }

        private static readonly string[] InvoiceNatures = { "FT", "FS", "FR" };
        private static readonly string[] RectifyingNatures = { "NC", "ND" };
        private static readonly string[] ShipmentNatures = { "GR", "GT", "GA", "GC", "GD" };
        private static readonly string[] SettlementNatures = { "RC", "RG", "REC" };
        private static readonly string[] WorkingNatures = { "CM", "CC", "FC", "FO", "NE", "OU", "OR", "PF", "DC", "RP", "RE", "CS", "LD", "RA" };

        /// <summary>
        /// Business account a document of this type goes to by default (0: none).
        /// </summary>
        public int DefaultAccountId { get; set; }

        public DocumentsFlags DocumentsFlags { get; set; }

        /// <summary>
        /// Position of the type in the lists of document types (1 is the first).
        /// </summary>
        public int DocumentOrder { get; set; }

        /// <summary>
        /// The type a sale of this type becomes when its net total passes LimitValue (0: none).
        /// </summary>
        public int ReplacementDocumentTypeId { get; set; }

        /// <summary>
        /// Batches are asked on every line, whatever the warehouse setting.
        /// </summary>
        public bool ForceAskBatches { get; set; }

        /// <summary>
        /// The documents of this type printed on A4 are kept as files.
        /// </summary>
        public bool SaveDocuments { get; set; }

        public bool HasStockMovement => StockFlow != (int)Entities.StockFlow.none;

        /// <summary>
        /// The stage of a sale the type's documents belong to: DocumentStageOpen for working documents
        /// (quotes ORC, orders, pro formas FPF), DocumentStageProcessed for invoices, DocumentStageConference for
        /// shipments; empty for the others.
        /// </summary>
        [RalnoRa.Utils.DBField(false)]
        public string Group => IsWorkingDocument() || IsNature("ORC") || IsNature("FPF") ? "DocumentStageOpen" : IsInvoice() ? "DocumentStageProcessed" : IsShipmentDocument() ? "DocumentStageConference" : string.Empty;

        public bool IsNFe => IsNature("NFE");

        public bool IsNFCe => IsNature("NFC");

        public bool IsNFSe => IsNature("NFS");

        public bool IsInvoice()
        {
            return InvoiceNatures.Any(IsNature);
        }

        public bool IsRectifyingFiscalDocument()
        {
            return RectifyingNatures.Any(IsNature);
        }

        public bool IsShipmentDocument()
        {
            return ShipmentNatures.Any(IsNature);
        }

        /// <summary>
        /// A working document of the SAF-T (orders, quotes, pro formas, consignment invoices...).
        /// </summary>
        public bool IsWorkingDocument()
        {
            return WorkingNatures.Any(IsNature);
        }

        /// <summary>
        /// A sales invoice, or with includeRectifying also a credit or debit note, and with allowSettlement also a
        /// receipt that settles invoices.
        /// </summary>
        public bool IsFiscalSaleDocument(bool includeRectifying = true, bool allowSettlement = false)
        {
            return DocumentType == (int)EDocumentType.Sales
                && (IsInvoice() || (includeRectifying && IsRectifyingFiscalDocument()) || (allowSettlement && SettlementNatures.Any(IsNature)));
        }

        /// <summary>
        /// Documents of certified types are signed.
        /// </summary>
        public bool IsSignedDocument()
        {
            return CertificationPT;
        }

        /// <summary>
        /// Signed documents carry an ATCUD.
        /// </summary>
        public bool IsATCUDDocument()
        {
            return IsSignedDocument() && !string.IsNullOrEmpty(InvoiceType);
        }

        public bool HasLoadPlace()
        {
            return IsShipmentDocument();
        }

        public bool HasUnloadPlace()
        {
            return IsShipmentDocument();
        }

        /// <summary>
        /// Purchases that bring stock in set the item cost price.
        /// </summary>
        public bool CanChangeCostPrice()
        {
            return DocumentType == (int)EDocumentType.Purchase && StockFlow == (int)Entities.StockFlow.ingoing;
        }

        private bool IsNature(string nature)
        {
            return string.Equals(InvoiceType, nature, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
