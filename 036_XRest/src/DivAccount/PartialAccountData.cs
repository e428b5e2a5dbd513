/*
 * Holds one part's data. PartialDocumentManager hands it back unchanged in each
 * SavedPartialDocument, and both lists start empty rather than null.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace XRest.DivAccount
{
    sealed class PartialAccountData
    {
        public List<DocumentBodyBE> Details { get; set; } = new List<DocumentBodyBE>();
        public Entity Entity { get; set; }
        public List<InvoicePaymentDetailsBE> PaymentDetails { get; set; } = new List<InvoicePaymentDetailsBE>();
        public int AccountIndex { get; set; }
        public int PaymentModeId { get; set; }
        public decimal RoundingValue { get; set; }
    }
}
