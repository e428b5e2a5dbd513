using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A row of BankReceipt: a sales document collected by bank transfer or direct debit, its
    /// remittance and its collection status.
    /// </summary>
    public class BankReceipt
    {
        public SalesDocument Document { get; set; } = new SalesDocument();

        public Guid Remittance { get; set; }

        public string RemittanceDocumentIdentidier { get; set; }

        public BankReceiptStatus Status { get; set; }

        /// <summary>
        /// Status the receipt moves to, and the message that goes with the change.
        /// </summary>
        public BankReceiptStatus NewStatus { get; set; }

        public string NewStatusMessage { get; set; }

        /// <summary>
        /// Company bank account the amount is collected into.
        /// </summary>
        public int BankAccount { get; set; }

        public BankAccount EntityBankAccount { get; set; }

        public string DirectDebitId { get; set; }

        public CustomerDirectDebit DirectDebit { get; set; }

        public DateTime CreateDateHolder { get; set; }

        /// <summary>The identifier of the document the receipt collects ("FT A/15").</summary>
        public string DocumentIdentifierHolder => Document?.DocumentIdentifier ?? string.Empty;

        public DateTime DueDateHolder { get; set; }

        public bool IsChecked { get; set; }
    }
}
