using System;
using System.Collections.Generic;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The bank data of a cheque or transfer payment line (PaymentBankDetails table), with the
    /// scanned documents filed for it.
    /// </summary>
    public class PaymentBankDetail
    {
        public Guid Guid { get; set; }

        public int Number { get; set; }

        public int SerieId { get; set; }

        public int DocumentTypeId { get; set; }

        public int PaymenTypeId { get; set; }

        /// <summary>
        /// CH (cheque) or TB (bank transfer).
        /// </summary>
        public string PaymentMechanism { get; set; }

        public DateTime DeferredDate { get; set; }

        public string AccountNumber { get; set; }

        public string CheckSequenceNumber { get; set; }

        public decimal Amount { get; set; }

        public string Observation { get; set; }

        public Guid ImageGuid { get; set; }

        public string BankKeyId { get; set; }

        public string BankDescription { get; set; }

        public int BusinessAccountId { get; set; }

        /// <summary>The payee's bank account (BankAccounts Id) a transfer is made to; kept with the payment in memory (the SEPA export reads it).</summary>
        public int EntityBusinessAccountId { get; set; }

        /// <summary>
        /// The folder and the files of the digital archive that go with the payment.
        /// </summary>
        public Tuple<DigitalArchiveDirectory, List<DigitalArchive>> DigitalArchive { get; set; }
    }
}
