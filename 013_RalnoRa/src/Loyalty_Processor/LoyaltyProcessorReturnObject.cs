using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Loyalty_Processor
{
    /// <summary>
    /// One document whose loyalty movement must be returned (credit note or void). Either the
    /// document model (<see cref="Document"/>) or the stored header, lines and customer are given;
    /// <see cref="DocumentReferences"/> are the discount documents the points paid for, voided
    /// with the refund when <see cref="IsVoid"/>.
    /// </summary>
    public class LoyaltyProcessorReturnObject
    {
        public ItemTransactionDocument Document { get; set; }

        public Entity Customer { get; set; }

        public DocumentHeaderBE Header { get; set; }

        public List<DocumentBodyBE> DocumentBodyList { get; set; }

        public List<DocumentReferenceBE> DocumentReferences { get; set; }

        /// <summary>The whole document is voided (not a partial credit).</summary>
        public bool IsVoid { get; set; }

        /// <summary>Identifier the loyalty service knows the returned movement by.</summary>
        public string OriginalDocIdentifier { get; set; }

        public LoyaltyProcessorReturnObject(ItemTransactionDocument document, List<DocumentReferenceBE> documentReferences, bool isVoid, string originalDocIdentifier)
        {
            Document = document;
            DocumentReferences = documentReferences;
            IsVoid = isVoid;
            OriginalDocIdentifier = originalDocIdentifier;
        }

        public LoyaltyProcessorReturnObject(Entity customer, DocumentHeaderBE header, List<DocumentBodyBE> documentBodyList, List<DocumentReferenceBE> documentReferences, bool isVoid, string originalDocIdentifier)
        {
            Customer = customer;
            Header = header;
            DocumentBodyList = documentBodyList;
            DocumentReferences = documentReferences;
            IsVoid = isVoid;
            OriginalDocIdentifier = originalDocIdentifier;
        }
    }
}
