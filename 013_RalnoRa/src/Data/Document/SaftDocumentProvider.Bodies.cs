using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data.Document
{
    public partial class SaftDocumentProvider
    {
        /// <summary>
        /// The lines of the certified documents closed between the two dates whose nature is one of
        /// natures (the sales-invoice natures or the movement-of-goods natures), for each of the
        /// certification numbers, of the given series only (all when series is null).
        /// </summary>
        private List<DocumentBodyBE> GetDocumentsBodys(DateTime startDate, DateTime endDate, List<string> natures, List<string> certificationNumbers, List<int> series)
        {
            bool invoices = natures.Intersect(DocumentNature.GetSalesInvoicesNatures(), StringComparer.InvariantCultureIgnoreCase).Any();
            var bodies = new List<DocumentBodyBE>();
            foreach (string certificationNumber in certificationNumbers.Distinct())
            {
                List<DocumentBodyBE> certified = GetMovementOfGoodsBodys(startDate, endDate, invoices, certificationNumber);
                if (certified != null)
                {
                    bodies.AddRange(certified);
                }
            }

            return bodies.Where(body => (series == null || series.Contains(body.SerieId)) && HasNature(body.DocumentTypeId, natures)).ToList();
        }

        private static bool HasNature(int documentTypeId, List<string> natures)
        {
            XConfigDocumentsTypesBE documentType = GlobalVars.GlobalListXConfigDocumentsTypes?.FirstOrDefault(x => x.Id == documentTypeId);
            return documentType == null || natures.Any(nature => string.Equals(nature, documentType.InvoiceType, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
