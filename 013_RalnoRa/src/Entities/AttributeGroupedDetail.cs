using System;
using System.Collections.Generic;
using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Lines of one item that share their first attribute value (e.g. the colour of a size
    /// grid), merged for printing: the summed quantity and amount, and each merged line's
    /// quantity with its attribute values.
    /// </summary>
    public class AttributeGroupedDetail
    {
        public AttributeGroupedDetail(SalesDocumentDetail detail)
        {
            ItemKeyId = detail.ItemKeyId;
            Description = detail.Description;
            Attribute = detail.ItemAttributes?.FirstOrDefault();
            GroupKey = ItemKeyId + "|" + (Attribute == null ? string.Empty : Attribute.ToString());
            AttributeInfos = new List<Tuple<decimal, ItemDocAttributeInfo>>();
            Merge(detail);
        }

        public string GroupKey { get; }

        public string ItemKeyId { get; }

        public string Description { get; }

        /// <summary>
        /// The attribute value the lines are grouped by; null for lines without attributes.
        /// </summary>
        public ItemAttributeElement Attribute { get; }

        public decimal Quantity { get; private set; }

        public decimal TotalAmount { get; private set; }

        public List<Tuple<decimal, ItemDocAttributeInfo>> AttributeInfos { get; }

        public void Merge(SalesDocumentDetail detail)
        {
            Quantity += detail.Quantity;
            TotalAmount += detail.TotalAmount;
            AttributeInfos.Add(Tuple.Create(detail.Quantity, detail.AttributesInfo ?? new ItemDocAttributeInfo()));
        }
    }
}
