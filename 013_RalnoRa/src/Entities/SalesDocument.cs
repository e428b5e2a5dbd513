using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A sales document (invoice, receipt-invoice, credit note, order, shipment ...): an item
    /// transaction document, with the payment reference and the Brazilian emission kind a sale
    /// can carry.
    /// </summary>
    public class SalesDocument : ItemTransactionDocument
    {
        /// <summary>
        /// Multibanco payment reference issued for the document.
        /// </summary>
        public MBReference MBReference { get; set; }

        /// <summary>
        /// Amounts printed apart from the lines (filled for printing only).
        /// </summary>
        public List<InvoiceDeduction> InvoiceDeductions { get; set; }

        public List<InvoiceDeduction> InvoiceAdditions { get; set; }

        public List<FuelTaxDescriptor> FuelTaxes { get; set; }

        /// <summary>
        /// NF-e emitted as a return of goods, a credit note or a debit note (Brazil).
        /// </summary>
        public bool IsReturnOfGoods { get; set; }

        public bool IsCreditNoteEmission { get; set; }

        public bool IsDebitNoteEmission { get; set; }

        public bool IsNFe => TypeEntity != null && TypeEntity.IsNFe;

        /// <summary>
        /// Attaches to each line the reference held for its Guid (the references are keyed by
        /// body Guid), and to the document, each one once.
        /// </summary>
        public void AddDocumentReferencesToDetails(Dictionary<Guid, DocumentReferenceBE> references)
        {
            AddDocumentReferencesToDetails(references, null);
        }

        /// <summary>
        /// As above, with only the references that pass the filter (e.g. those of one relation type).
        /// </summary>
        public void AddDocumentReferencesToDetails(Dictionary<Guid, DocumentReferenceBE> references, Func<KeyValuePair<Guid, DocumentReferenceBE>, bool> filter)
        {
            if (references == null) {
                return;
            }
            foreach (var detail in Details) {
                DocumentReferenceBE reference;
                if (!references.TryGetValue(detail.Guid, out reference)
                    || (filter != null && !filter(new KeyValuePair<Guid, DocumentReferenceBE>(detail.Guid, reference)))) {
                    continue;
                }
                if (!detail.DetailReferences.Contains(reference)) {
                    detail.DetailReferences.Add(reference);
                }
                if (!DocumentReferences.Contains(reference)) {
                    DocumentReferences.Add(reference);
                }
            }
        }
    }
}
