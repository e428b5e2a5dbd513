using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using RalnoRa.Business.Exportation;
using RalnoRa.Data.Document;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business.SAFT.SAFTAO
{
    /// <summary>
    /// Angola's SAF-T files (AO_1.01_01) of a period. The sales file is the audit file the
    /// Portuguese exporter writes, with the same sections, under Angola's namespace, version,
    /// country and currency. The purchase file (tax accounting basis A, acquisitions) lists the
    /// purchase documents of the period with their suppliers and totals. Both are refused as the
    /// other fiscal exports are (expired protection, offline, demo, foreign document counters).
    /// </summary>
    public class SaftAOExportationManager : SaftExportationManager
    {
        private bool _isSalesFile = true;

        public SaftAOExportationManager(DateTime initialDate, DateTime finalDate, string fullPath, string companyId)
            : base(false, SaftPTVersion.Version_1_04, false, null, initialDate, finalDate, fullPath, companyId)
        {
            AuditFileNamespace = SaftBO.AngolaNamespace;
            AuditFileVersion = "1.01_01";
            AuditFileCountry = "AO";
            AuditFileCurrency = "AOA";
        }

        public bool ExportSalesAuditFile()
        {
            _isSalesFile = true;
            return Export(Constant.SoftwareCertificateNumber, _fullPath);
        }

        public bool ExportPurchaseAuditFile()
        {
            _isSalesFile = false;
            CheckExportAllowed("SAF-T (AO)");
            Report("Loading Documents");
            List<DocumentHeaderBE> purchases = new SaftDocumentProvider().GetAODocumentsBetween(_initialDate, _finalDate, null).Where(d => d.EntityIsSupplier()).ToList();

            using (XmlWriter = new XmlTextWriter(_fullPath, new UTF8Encoding(false)))
            {
                XmlWriter.Formatting = Formatting.Indented;
                XmlWriter.WriteStartDocument();
                XmlWriter.WriteStartElement("AuditFile", AuditFileNamespace);
                WriteHeader(Constant.SoftwareCertificateNumber, "A");

                Report("Exporting Master Files");
                XmlWriter.WriteStartElement("MasterFiles");
                foreach (DocumentHeaderBE supplier in purchases.GroupBy(d => d.EntityKeyId).Select(g => g.First()))
                {
                    XmlWriter.WriteStartElement("Supplier");
                    XmlWriter.WriteElementString("SupplierID", Cut(supplier.EntityKeyId, 30));
                    XmlWriter.WriteElementString("AccountID", "Desconhecido");
                    XmlWriter.WriteElementString("SupplierTaxID", string.IsNullOrWhiteSpace(supplier.EntityVat) ? "999999999" : Cut(GetCleanVAT(supplier.EntityVat), 30));
                    XmlWriter.WriteElementString("CompanyName", Cut(supplier.EntityDescription, 100));
                    XmlWriter.WriteStartElement("BillingAddress");
                    XmlWriter.WriteElementString("AddressDetail", string.IsNullOrWhiteSpace(supplier.EntityAddress) ? "Desconhecido" : Cut(supplier.EntityAddress, 210));
                    XmlWriter.WriteElementString("City", string.IsNullOrWhiteSpace(supplier.EntityCity) ? "Desconhecido" : Cut(supplier.EntityCity, 50));
                    XmlWriter.WriteElementString("Country", string.IsNullOrWhiteSpace(supplier.EntityCountry) ? "Desconhecido" : Cut(supplier.EntityCountry, 2));
                    XmlWriter.WriteEndElement();
                    XmlWriter.WriteElementString("SelfBillingIndicator", "0");
                    XmlWriter.WriteEndElement();
                }
                XmlWriter.WriteEndElement();

                // Credit notes (NC...) count on the credit side, the other documents on the debit side.
                Report("Exporting Purchases");
                XmlWriter.WriteStartElement("SourceDocuments");
                XmlWriter.WriteStartElement("PurchaseInvoices");
                XmlWriter.WriteElementString("NumberOfEntries", purchases.Count.ToString());
                XmlWriter.WriteElementString("TotalDebit", Amount(purchases.Where(d => !IsCredit(d)).Sum(d => d.TotalNetAmount)));
                XmlWriter.WriteElementString("TotalCredit", Amount(purchases.Where(IsCredit).Sum(d => d.TotalNetAmount)));
                foreach (DocumentHeaderBE purchase in purchases)
                {
                    XmlWriter.WriteStartElement("Invoice");
                    XmlWriter.WriteElementString("InvoiceNo", string.IsNullOrWhiteSpace(purchase.DocReference) ? purchase.DocumentIdentifier : Cut(purchase.DocReference, 60));
                    XmlWriter.WriteElementString("SourceID", purchase.CreationUserId.ToString());
                    XmlWriter.WriteElementString("Period", purchase.CreationDate.Month.ToString());
                    XmlWriter.WriteElementString("InvoiceDate", purchase.CreationDate.ToString("yyyy-MM-dd"));
                    XmlWriter.WriteElementString("InvoiceType", purchase.InvoiceType);
                    XmlWriter.WriteElementString("SupplierID", Cut(purchase.EntityKeyId, 30));
                    XmlWriter.WriteStartElement("DocumentTotals");
                    XmlWriter.WriteElementString("InputTax", Amount(purchase.TotalTaxAmount));
                    XmlWriter.WriteElementString("TaxPayable", Amount(purchase.TotalTaxAmount));
                    XmlWriter.WriteElementString("NetTotal", Amount(purchase.TotalNetAmount));
                    XmlWriter.WriteElementString("GrossTotal", Amount(purchase.Total));
                    XmlWriter.WriteEndElement();
                    XmlWriter.WriteEndElement();
                }
                XmlWriter.WriteEndElement();
                XmlWriter.WriteEndElement();
                XmlWriter.WriteEndElement();
                XmlWriter.WriteEndDocument();
            }
            return true;
        }

        /// <summary>
        /// Checks the file as Angola's (a sales file must carry its invoices): true when it passes;
        /// otherwise the problems are thrown, or only logged with ignoreValidation.
        /// </summary>
        public bool ValidateSAFT(string fullPath, bool ignoreValidation)
        {
            if (!File.Exists(fullPath))
                throw new Exception("Verifique o Directorio Final");
            Report("Validating");
            string errors = new SaftBO().ValidateSaftAO(fullPath, _isSalesFile);
            if (errors.Length == 0)
                return true;
            if (!ignoreValidation)
                throw new Exception(errors);
            Log.Write("SAF-T (AO) " + fullPath + ": " + errors);
            return true;
        }

        private static bool IsCredit(DocumentHeaderBE document)
        {
            return (document.InvoiceType ?? string.Empty).StartsWith("NC", StringComparison.OrdinalIgnoreCase);
        }

        private static string Amount(decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
