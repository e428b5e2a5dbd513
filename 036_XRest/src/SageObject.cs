using System;
namespace XRest
{
    /// <summary>
    /// One flattened row holding both the header fields and a single line's fields. Header values
    /// repeat on every row of the same document.
    /// </summary>
    public class SageObject
    {
        public SageObject()
        {
        }

        /// <summary>
        /// Gets or sets the document type.
        /// </summary>
        /// <value>The type of the document.</value>
        public string DocumentType { get; set; }
        /// <summary>
        /// Gets or sets the number.
        /// </summary>
        /// <value>The number.</value>
        public int Number { get; set; }
        /// <summary>
        /// Gets or sets the customer id.
        /// </summary>
        /// <value>The customer id.</value>
        public string CustomerId { get; set; }
        /// <summary>
        /// Gets or sets the date of the document.
        /// </summary>
        /// <value>The date of the document.</value>
        public DateTime CloseDate { get; set; }
        /// <summary>
        /// Gets or sets the total income.
        /// </summary>
        /// <value>The total income.</value>
        public decimal TotalIncome { get; set; }
        /// <summary>
        /// Gets or sets the total.
        /// </summary>
        /// <value>The total.</value>
        public decimal Total { get; set; }
        /// <summary>
        /// Gets or sets the total taxes.
        /// </summary>
        /// <value>The total taxes.</value>
        public decimal TotalTaxes { get; set; }
        /// <summary>
        /// Gets or sets the serie id.
        /// </summary>
        /// <value>The serie id.</value>
        public int SerieId { get; set; }
        /// <summary>
        /// Gets or sets the item key id.
        /// </summary>
        /// <value>The item key id.</value>
        public string ItemKeyId { get; set; }
        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }
        /// <summary>
        /// Gets or sets the quantity.
        /// </summary>
        /// <value>The quantity.</value>
        public decimal Quantity { get; set; }
        /// <summary>
        /// Gets or sets the retail price.
        /// </summary>
        /// <value>The retail price.</value>
        public decimal RetailPrice { get; set; }
        /// <summary>
        /// Gets or sets the body taxes.
        /// </summary>
        /// <value>The body taxes.</value>
        public decimal BodyTaxes { get; set; }
        /// <summary>
        /// Gets or sets the body total.
        /// </summary>
        /// <value>The body total.</value>
        public decimal BodyTotal { get; set; }


    }
}
