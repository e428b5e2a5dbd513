using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// An entity's answer to a GDPR consent batch: which questions it agreed to (a bit per
    /// question), how the answer arrived, when, and the signed document kept for it.
    /// </summary>
    public class GDPREntityConsentmentResponse
    {
        /// <summary>The consent batch answered (GDPRSettings.GenerateBatchId: database id and month).</summary>
        public string BatchId { get; set; }

        /// <summary>Guid (or key) of the entity that answered.</summary>
        public string EntityId { get; set; }

        /// <summary>The entity's type (customer, supplier, contact...).</summary>
        public Type EntityTypeHolder { get; set; }

        public GDPRConsentPaths Type { get; set; }

        /// <summary>How the answer arrived, as text.</summary>
        public string TypeHolder => Type.ToString();

        /// <summary>Sum of the bits of the questions agreed to.</summary>
        public int Answers { get; set; }

        public DateTime ResponseDate { get; set; }

        /// <summary>The archived consent document, when there is one.</summary>
        public Guid DigitalArchiveId { get; set; }

        /// <summary>True when the question with the given bit was agreed to.</summary>
        public bool HasAnswer(int questionBit)
        {
            return questionBit != 0 && (Answers & questionBit) == questionBit;
        }
    }
}
