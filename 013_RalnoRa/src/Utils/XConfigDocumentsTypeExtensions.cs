/*
 * Extension methods on a document-type configuration entity that classify it by its InvoiceType
 * code and DocumentType, and resolve its default account heading. Code comparisons upper-case
 * InvoiceType or ignore case, so stored codes may be in any case. The two conversion checks are
 * independent: CanAskForConversion uses one fixed code list regardless of DocumentType, while
 * CanBeConverted picks a sale or purchase list by DocumentType.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    public static class XConfigDocumentsTypeExtensions
    {
        public static bool CanAskForConversion(this XConfigDocumentsTypesBE doc)
        {
            try
            {
                // Any exception, such as a null InvoiceType failing on ToUpper, is caught and
                // gives false.
                switch (doc.InvoiceType.ToUpper())
                {
                    case "GT":
                    case "FT":
                    case "GR":
                    case "FR":
                    case "NR":
                    case "GC":
                    case "NE":
                    case "FS":
                    case "VD":
                    case "GD":
                    case "DI":
                    case "ORC":
                    case "FRF":
                    case "GRF":
                    case "ORF":
                    case "FPF":
                    case "FTF":
                    case "GTF":
                    case "FSF":
                    case "NGT":
                    case "GAF":
                    case "GCF":
                    case "FCF":
                    case "NCF":
                    case "GDF":
                    case "NEF":
                    case "FFF":
                    case "DIF":
                        return true;
                    default:
                        return false;
                }
            }
            catch
            {
                return false;
            }
        }

        private static readonly List<string> _convertablePurchaseDocs = new List<string>(16) { "FTF", "FSF", "FRF", "NDF", "NCF", "GTF", "NGT", "GRF", "GAF", "GCF", "GDF", "FCF", "NEF", "FFF", "ORF", "DIF" };

        private static readonly List<string> _convertableSaleDocs = new List<string>(11) { "GT", "GR", "GA", "GC", "GD", "NE", "FPF", "DI", "ORC", "NR", "FC" };

        public static bool CanBeConverted(this XConfigDocumentsTypesBE doc)
        {
            // DocumentType 0 uses the sale list, 1 the purchase list, any other value gives false.
            // For example, InvoiceType "gt" gives true with 0 but false with 1. There is no catch
            // here, so exceptions propagate.
            if (doc.DocumentType == 0)
                return _convertableSaleDocs.Contains(doc.InvoiceType.ToUpper());
            else if (doc.DocumentType == 1)
                return _convertablePurchaseDocs.Contains(doc.InvoiceType.ToUpper());

            return false;
        }

        public static AccountHeadingBE GetDefaultAccountHeading(this XConfigDocumentsTypesBE doc, DbUniversal dbContext = null)
        {
            // A null context falls back to the current database for both providers.
            if (dbContext == null)
                dbContext = Db.CurrentDatabase;

            var configProvider = new ConfigProvider(dbContext);
            var accountHeadingProvider = new AccountHeadingProvider(dbContext);
            var cfg = new XConfigTreasury();
            configProvider.Get(cfg);

            // CashierFlow 1 selects the sell heading; every other value selects the buy heading.
            var defaultAccHeadingCode = (doc.CashierFlow == 1) ? cfg.DocumentsSellHeading : cfg.DocumentsBuyHeading;
            var defaultAccountHeading = accountHeadingProvider.Get(defaultAccHeadingCode);

            return defaultAccountHeading;
        }

        public static bool IsCashierDocument(this XConfigDocumentsTypesBE doc)
        {
            // Compared with invariant culture, ignoring case, so "cas" also matches.
            return doc.InvoiceType.Equals("CAS", StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
