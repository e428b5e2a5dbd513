using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The code of a nature at the Portuguese tax authority, and the nature sets the SAF-T,
    /// ATCUD and Angolan e-invoicing rules work with.
    /// </summary>
    /// <summary>How the documents of a nature are summed up: invoices, invoice-receipts, pro formas, or internal documents (quotes, orders).</summary>
    public enum DocumentRecapType
    {
        InternalDocuments,
        Invoices,
        InvoiceReceipts,
        ProFormaIntrastat
    }

    public partial class DocumentNature
    {
        public DocumentRecapType RecapType { get; set; }

        /// <summary>The nature is an invoice of its own (a sale invoiced without being settled).</summary>
        public bool IsInvoiceSheet { get; set; }

        private static readonly string[] SalesInvoiceNatures = { "FT", "FS", "FR", "ND", "NC" };

        private static readonly string[] MovementOfGoodsNatures = { "GR", "GT", "GA", "GC", "GD" };

        /// <summary>
        /// Invoice types of the Angolan electronic invoicing (the FAC alias of FT and the receipt
        /// types included).
        /// </summary>
        private static readonly HashSet<string> AngolaElectronicInvoiceTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "FT", "FAC", "FR", "NC", "ND", "RC", "REC", "RG", "RE"
        };

        /// <summary>
        /// The nature's code at the tax authority; the KeyId when not set.
        /// </summary>
        public string ATKeyId
        {
            get { return string.IsNullOrEmpty(_atKeyId) ? KeyId : _atKeyId; }
            set { _atKeyId = value; }
        }

        private string _atKeyId;

        /// <summary>
        /// Natures of the SalesInvoices section of the SAF-T.
        /// </summary>
        public static List<string> GetSalesInvoicesNatures()
        {
            return SalesInvoiceNatures.ToList();
        }

        /// <summary>
        /// Natures of the MovementOfGoods section of the SAF-T.
        /// </summary>
        public static List<string> GetMovementOfGoodsNatures()
        {
            return MovementOfGoodsNatures.ToList();
        }

        /// <summary>
        /// Natures whose series are communicated to the tax authority to get an ATCUD validation
        /// code, with the code the authority knows each by (quotations and orders go by OR and
        /// NE).
        /// </summary>
        public static List<DocumentNature> GetATCUDDocumentNatureList()
        {
            return new List<DocumentNature>
            {
                Nature("FT", "FT", "Fatura"),
                Nature("FS", "FS", "Fatura simplificada"),
                Nature("FR", "FR", "Fatura-recibo"),
                Nature("ND", "ND", "Nota de débito"),
                Nature("NC", "NC", "Nota de crédito"),
                Nature("GR", "GR", "Guia de remessa"),
                Nature("GT", "GT", "Guia de transporte"),
                Nature("GA", "GA", "Guia de movimentação de ativos próprios"),
                Nature("GC", "GC", "Guia de consignação"),
                Nature("GD", "GD", "Guia ou nota de devolução"),
                Nature("ORC", "OR", "Orçamento"),
                Nature("NE", "NE", "Nota de encomenda"),
                Nature("FC", "FC", "Fatura de consignação"),
                Nature("RE", "RG", "Recibo")
            };
        }

        /// <summary>
        /// The invoice type is one of the Angolan electronic invoicing types.
        /// </summary>
        public static bool IsAngolaElectronicInvoice(string invoiceType)
        {
            return !string.IsNullOrEmpty(invoiceType) && AngolaElectronicInvoiceTypes.Contains(invoiceType);
        }

        /// <summary>The natures of the Angolan electronic invoicing (AGT).</summary>
        public static List<DocumentNature> GetAGTDocumentNatureList()
        {
            return AngolaElectronicInvoiceTypes.Select(type => Nature(type, type, type)).ToList();
        }

        private static readonly HashSet<string> InvoiceNatures = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "FT", "FS", "FR", "FG", "VD", "TV", "TD", "AA", "DA", "FAC" };

        private static readonly HashSet<string> RectifyingNatures = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "NC", "ND" };

        private static readonly HashSet<string> ReceiptNatures = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "RC", "RG", "RE", "REC" };

        /// <summary>
        /// Whether a document of nature "source" may be referenced by (or converted into) one of
        /// nature "target", as the tax rules allow: credit and debit notes refer to invoices (a
        /// credit note also to a debit note); invoices are made from working and movement-of-goods
        /// documents, not from other invoices, notes or receipts; receipts reference nothing here;
        /// movement of goods and working documents come from anything but notes and receipts. An
        /// unknown or empty nature on either side is allowed.
        /// </summary>
        public static bool IsInAllowedReferenceOrConversionNatures(string target, string source)
        {
            if (string.IsNullOrEmpty(target) || string.IsNullOrEmpty(source))
                return true;

            if (RectifyingNatures.Contains(target))
                return InvoiceNatures.Contains(source) || (string.Equals(target, "NC", StringComparison.OrdinalIgnoreCase) && string.Equals(source, "ND", StringComparison.OrdinalIgnoreCase));

            if (ReceiptNatures.Contains(target))
                return false;

            if (InvoiceNatures.Contains(target))
                return !InvoiceNatures.Contains(source) && !RectifyingNatures.Contains(source) && !ReceiptNatures.Contains(source);

            return !RectifyingNatures.Contains(source) && !ReceiptNatures.Contains(source);
        }

        /// <summary>
        /// The natures (of the configured document types) whose documents may be converted into one
        /// of nature "target", by IsInAllowedReferenceOrConversionNatures.
        /// </summary>
        public static List<string> GetAllowedConversionNatures(string target)
        {
            return (RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes ?? new List<XConfigDocumentsTypesBE>())
                .Select(x => x.InvoiceType).Where(x => !string.IsNullOrEmpty(x)).Distinct()
                .Where(source => IsInAllowedReferenceOrConversionNatures(target, source)).ToList();
        }

        /// <summary>The natures whose documents one of nature "target" may reference (the same rule as conversion).</summary>
        public static List<string> GetAllowedReferenceNatures(string target)
        {
            return GetAllowedConversionNatures(target);
        }

        /// <summary>The natures (of the configured document types) a document of nature "source" may be converted into.</summary>
        public static List<string> GetAllowedDocumentConversionDestinations(string source)
        {
            return (RalnoRa.Utils.GlobalVars.GlobalListXConfigDocumentsTypes ?? new List<XConfigDocumentsTypesBE>())
                .Select(x => x.InvoiceType).Where(x => !string.IsNullOrEmpty(x)).Distinct()
                .Where(target => IsInAllowedReferenceOrConversionNatures(target, source)).ToList();
        }

        private static DocumentNature Nature(string keyId, string atKeyId, string description)
        {
            return new DocumentNature { KeyId = keyId, ATKeyId = atKeyId, Description = description };
        }
    }
}
