using System.Collections.ObjectModel;
using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A gift ticket of a sale: the items and quantities of the document (or of a part of it, when
    /// the items are split over several tickets), printed without prices.
    /// </summary>
    public class OfferTicketDocument : Document
    {
        public OfferTicketDocument()
        {
        }

        public OfferTicketDocument(ItemTransactionDocument document, bool keepEntityId)
        {
            Type = document.Type;
            TypeEntity = document.TypeEntity;
            Series = document.Series;
            SeriesEntity = document.SeriesEntity;
            Number = document.Number;
            CreateDate = document.CreateDate;
            if (keepEntityId)
                Account = document.Account;
            foreach (SalesDocumentDetail detail in document.Details.Where(x => x.Quantity > 0))
            {
                Details.Add(new OfferTicketDocumentDetail
                {
                    ItemKeyId = detail.ItemKeyId,
                    Description = detail.Description,
                    AttributeCode = detail.AttributesHolder,
                    Quantity = detail.Quantity
                });
            }
        }

        public override Account Account { get; set; }

        public ObservableCollection<OfferTicketDocumentDetail> Details { get; set; } = new ObservableCollection<OfferTicketDocumentDetail>();

        /// <summary>A copy with its own lines; without the customer unless asked.</summary>
        public OfferTicketDocument Clone(bool keepEntityId)
        {
            var copy = (OfferTicketDocument)MemberwiseClone();
            copy.Account = keepEntityId ? Account : null;
            copy.Details = new ObservableCollection<OfferTicketDocumentDetail>(Details.Select(x => x.Clone()));
            return copy;
        }
    }

    public class OfferTicketDocumentDetail
    {
        public string ItemKeyId { get; set; }
        public string Description { get; set; }
        public string AttributeCode { get; set; }
        public decimal Quantity { get; set; }

        public OfferTicketDocumentDetail Clone()
        {
            return (OfferTicketDocumentDetail)MemberwiseClone();
        }
    }
}
