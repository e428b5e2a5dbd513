using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// The sales documents of a customer's CRM tab (CrmSalesViewModel): the customer's issued
    /// documents of the sales types, and the lines of one of them.
    /// </summary>
    public class CrmSalesPresenter
    {
        public List<SalesDocument> GetSalesForCustomer(Entity customer)
        {
            var provider = new SalesDocumentProvider();
            return new DocumentHeaderProvider().GetAllHeaders(new DocumentSelectionCriteria { InitialEntity = customer.KeyId, FinalEntity = customer.KeyId })
                .Where(h => GlobalVars.GlobalListXConfigDocumentsTypes.Any(t => t.Id == h.DocumentTypeId && t.DocumentType == (int)EDocumentType.Sales))
                .Select(h => provider.Get<SalesDocument>(h.DocumentTypeId, h.SerieId, h.Number)).Where(d => d != null).ToList();
        }

        /// <summary>None when the document isn't stored.</summary>
        public ObservableCollection<SalesDocumentDetail> GetSimpleDetailsForDoc(int type, int series, int number)
        {
            SalesDocument document = new SalesDocumentProvider().Get<SalesDocument>(type, series, number);
            return document == null ? new ObservableCollection<SalesDocumentDetail>() : document.Details;
        }
    }
}
