/*
 * Finds the AT key for a document's invoice type by looking it up in global configuration lists.
 * It also fetches document bodies for a date range, filtered by certification numbers and optional
 * series, for movement-of-goods and sales-invoice natures. The public methods only pick a nature
 * set and delegate to GetDocumentsBodys.
 */
using Dapper;
using Dapper.Contrib.Extensions;

using System;
using System.Collections.Generic;
using System.Linq;

using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Document
{
    public partial class SaftDocumentProvider
    {
        private static string GetDocumentInvoiceTypeAT(string documentInvoiceType, int documentTypeId)
        {
            // Returns the input unchanged whenever any of the three lookups below finds no match.
            var result = documentInvoiceType;

            var documentType = GlobalVars.GlobalListXConfigDocumentsTypes.FirstOrDefault(x => x.Id == documentTypeId);
            if (documentType != null)
            {
                // Links the configured document type to its entry in the second list by casting
                // that entry's Id to int.
                var documentTypeSaftPt = GlobalVars.GlobalListDocumentTypes2.FirstOrDefault(x => (int)x.Id == documentType.DocumentType);
                if (documentTypeSaftPt != null)
                {
                    // Matches the invoice type against nature keys without regard to case, using
                    // invariant culture.
                    var documentNature = documentTypeSaftPt.DocumentNatures.FirstOrDefault(x => x.KeyId.Equals(documentInvoiceType, StringComparison.InvariantCultureIgnoreCase));
                    // An empty ATKeyId counts as absent and keeps the original type.
                    if (documentNature != null && !string.IsNullOrEmpty(documentNature.ATKeyId))
                    {
                        result = documentNature.ATKeyId;
                    }
                }
            }

            return result;
        }

        public List<DocumentBodyBE> GetMovementOfGoodsBodys(DateTime startDate, DateTime endDate, string certificationNumber, List<int> series = null)
        {
            // Wraps the single certification number so this call reuses the list overload.
            var listCertificationNumber = new List<string>(1) { certificationNumber };
            return GetMovementOfGoodsBodys(startDate, endDate, listCertificationNumber, series);
        }

        public List<DocumentBodyBE> GetMovementOfGoodsBodys(DateTime startDate, DateTime endDate, List<string> certificationNumbers, List<int> series = null)
        {
            return GetDocumentsBodys(startDate, endDate, DocumentNature.GetMovementOfGoodsNatures(), certificationNumbers, series);
        }

        public List<DocumentBodyBE> GetSalesInvoicesBodies(DateTime startDate, DateTime endDate, List<string> certificationNumbers, List<int> series = null)
        {
            return GetDocumentsBodys(startDate, endDate, DocumentNature.GetSalesInvoicesNatures(), certificationNumbers, series);
        }
    }
}
