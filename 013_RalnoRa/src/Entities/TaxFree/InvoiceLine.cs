using System.Collections.Generic;

namespace RalnoRa.Entities.TaxFree
{
    /// <summary>
    /// A line of a tax free invoice: the goods' class, description, quantity, taxable amount and serial numbers.
    /// </summary>
    public class InvoiceLine
    {
        public string ProductClass { get; set; }

        public string ProductDescription { get; set; }

        public decimal Quantity { get; set; }

        public decimal TaxBaseTotal { get; set; }

        public List<string> SerialNumber { get; set; }
    }
}
