using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Entities
{
    public static class DocumentDetailExtensions
    {
        /// <summary>
        /// The other line that a new line of the same item groups with: same key, attributes, unit
        /// price and discount. With withoutReferences, lines tied to another document are left
        /// alone. Null when there is none.
        /// </summary>
        public static SalesDocumentDetail FindForGroup(this IEnumerable<SalesDocumentDetail> details, SalesDocumentDetail detail, bool withoutReferences)
        {
            return details.FirstOrDefault(x => x.Guid != detail.Guid && !string.IsNullOrEmpty(x.ItemKeyId)
                && x.ItemKeyId.Equals(detail.ItemKeyId, StringComparison.InvariantCultureIgnoreCase)
                && x.DiscountPercent.TotalPercentage == detail.DiscountPercent.TotalPercentage
                && x.UnitPrice == detail.UnitPrice
                && (!withoutReferences || x.DetailReferences == null || x.DetailReferences.Count == 0)
                && x.AttributesHolder == detail.AttributesHolder);
        }

        /// <summary>
        /// The table's header discount (percentage) the lines carry: the DiscountValue of the last
        /// line that is not a shipment cost (10) or type 23, as the header reading takes it; 0 when
        /// there is none.
        /// </summary>
        public static decimal GetDiscountValue(this List<DocumentBodyBE> bodys)
        {
            if (bodys == null)
                return 0;
            DocumentBodyBE last = bodys.LastOrDefault(b => b != null && b.ItemType != (int)RalnoRa.Utils.ItemType.ShipmentCosts && b.ItemType != 23);
            return last == null ? 0 : last.DiscountValue;
        }

        /// <summary>
        /// The origin lines, in their order, that still hold quantity of the destination line's
        /// item and attribute combination.
        /// </summary>
        public static List<DocumentBodyBE> FindForReference(this List<DocumentBodyBE> origins, SalesDocumentDetail destination)
        {
            string attributes = destination.AttributesHolder ?? string.Empty;
            return origins.Where(x => x.Quantity > 0 && !string.IsNullOrEmpty(x.ItemKeyId)
                    && x.ItemKeyId.Equals(destination.ItemKeyId, StringComparison.InvariantCultureIgnoreCase)
                    && string.Equals(x.AttributesCode ?? string.Empty, attributes, StringComparison.InvariantCultureIgnoreCase))
                .ToList();
        }
    }
}
