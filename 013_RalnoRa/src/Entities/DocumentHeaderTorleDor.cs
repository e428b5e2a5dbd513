/*
 * A document as plain data: type, status, payment method, currency, series and number, the entity
 * it is issued to, totals and discounts, and its lines as a list of DocumentBodyTorleDor. It has
 * no behaviour, so callers set and read every value.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    public class DocumentHeaderTorleDor
    {
        public int BoardId { get; set; }
        public string TypeOfDocument { get; set; }
        public string Status { get; set; }
        public string PaymentMethod { get; set; }
        /// <summary>
        /// No initializer, so this is null until a caller assigns a list; code reading lines must
        /// handle that.
        /// </summary>
        public List<DocumentBodyTorleDor> Content { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// Not derived from the line totals in Content; nothing here sums them.
        /// </summary>
        public decimal Total { get; set; }
        public decimal GlobalDiscount { get; set; }
        public decimal ServiceTaxRatio { get; set; }
        public DateTime CreationDate { get; set; }
        public string DocumentKeyId { get; set; }
        public int DocumentSerieId { get; set; }
        public int DocumentNumber { get; set; }
        public string EntityKeyId { get; set; }
        public string EntityDescription { get; set; }
        public string EntityVAT { get; set; }
        /// <summary>
        /// LocalFeeAmount and TorleDorFeeAmount are kept apart from Total and GlobalDiscount.
        /// </summary>
        public decimal LocalFeeAmount { get; set; }
        public decimal TorleDorFeeAmount { get; set; }
    }
}
