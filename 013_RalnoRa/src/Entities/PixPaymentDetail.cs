using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Represents the detail related with a PIX payment.
    /// </summary>
    public class PixPaymentDetail
    {
        /// <summary>
        /// Guid of the PixPaymentDetail.
        /// </summary>
        public Guid Guid { get; set; }

        /// <summary>
        /// Reference to the PixTransaction Guid.
        /// </summary>
        public Guid PixTransactionGuid { get; set; }

        /// <summary>
        /// References to the PIX Transaction exchanged.
        /// </summary>
        public RalnoRa.Entities.Brazil.Pix.PixTransactionBE PixTransaction { get; set; }

        /// <summary>
        /// Type of Document.
        /// </summary>
        public int DocumentTypeId { get; set; }

        /// <summary>
        /// The serie of the document.
        /// </summary>
        public int DocumentSerieId { get; set; }

        /// <summary>
        /// The number of the document.
        /// </summary>
        public int DocumentNumber { get; set; }

        /// <summary>
        /// The value associated.
        /// </summary>
        public decimal Amount { get; set; }
    }
}
