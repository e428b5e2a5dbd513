using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Business.Document
{
    /// <summary>
    /// Contains generation informations of a cash registry document.
    /// </summary>
    public class CashierDocumentGenerationRequest
    {
        /// <summary>
        /// Header of a cash registry document.
        /// </summary>
        public DocumentHeaderBE InvoiceHeader { get; set; }
        /// <summary>
        /// Listing of the cash registry invoice body.
        /// </summary>
        public List<DocumentBodyBE> InvoiceDocumentBodies { get; set; }
        /// <summary>
        /// Information about the cashier account.
        /// </summary>
        public BusinessAccount CashierAccount{ get; set; }
        /// <summary>
        /// Listing of the cash registry cashier body.
        /// </summary>
        public List<DocumentBodyBE> CashierDetails { get; set; }

        public int SalesManId { get; set; }
        /// <summary>
        /// Internal utilization of the creation date.
        /// </summary>
        public DateTime CreationDate { get; set; } = DateTime.Now;
    }
}
