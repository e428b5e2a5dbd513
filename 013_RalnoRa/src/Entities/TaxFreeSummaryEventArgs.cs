using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Shows the tax free summary of a sale before it is issued: the eligible lines and the VAT to
    /// refund. Cancelling stops the tax free issue.
    /// </summary>
    public class TaxFreeSummaryEventArgs : CancelEventArgs
    {
        public ItemTransactionDocument SaleTransaction { get; set; }

        public ObservableCollection<SalesDocumentDetail> EligibleDetails { get; set; }

        /// <summary>Total VAT of the eligible lines (before the refundable share).</summary>
        public decimal TotalRefund { get; set; }

        public TaxFreeSettings Settings { get; set; }
    }
}
