/*
 * One line item of a DocumentHeaderTorleDor's Content list: item identity and type, quantity, line
 * total and line discount, plus employee and string identifiers.
 */
using System;

namespace RalnoRa.Entities
{
    public class DocumentBodyTorleDor
    {
        public int Employee { get; set; }
        public string Guid { get; set; }
        public string ItemId { get; set; }
        public int ItemType { get; set; }
        public string ItemDescription { get; set; }
        public decimal Quantity { get; set; }
        public decimal Total { get; set; }
        public decimal LineDiscount { get; set; }
    }
}
