using System;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A movement of a business account: an amount into (debit) or out of (credit) the account,
    /// from a document payment or entered by hand, with the document it comes from.
    /// </summary>
    public class BusinessAccountLedgerBE
    {
        public BusinessAccountLedgerBE()
        {
            CurrencyId = 1;
            CurrencyRate = 1;
        }

        public int Id { get; set; }
        public int BusinessAccountId { get; set; }
        public decimal Amount { get; set; }
        public BalanceTypes BalanceType { get; set; }
        public CashierMovementType MovementType { get; set; }
        public int AccountHeadingId { get; set; }
        public int AccountCategoryId { get; set; }
        public string Comments { get; set; }
        public string DocReferences { get; set; }

        public DateTime CreationDate { get; set; }
        public int CreationUserId { get; set; }
        public string CreatedBy { get; set; }
        public DateTime PaymentDate { get; set; }
        public DateTime ApplicationSessionDate { get; set; }

        /// <summary>
        /// The session day of the movement at the time of day it was made (ApplicationSessionDate
        /// holds the day only), as the sale's session date and time are put together.
        /// </summary>
        public DateTime CompleteApplicationSessionDate
        {
            get { return ApplicationSessionDate.Date + CreationDate.TimeOfDay; }
        }
        public int Terminal { get; set; }
        public int Shift { get; set; }

        public int CurrencyId { get; set; }
        public decimal CurrencyRate { get; set; }
        public int PaymentTypeId { get; set; }
        public Guid PaymentDetailGuid { get; set; }

        public Guid DocumentGuid { get; set; }
        public int DocumentTypeId { get; set; }
        public int DocumentSerieId { get; set; }
        public int DocumentNumber { get; set; }
        public bool DocumentIsDeposited { get; set; }
        public string EntityKeyId { get; set; }
        public int EntityType { get; set; }

        public bool IsManual { get; set; }
        public bool IsPending { get; set; }
        public bool IsReconciled { get; set; }

        /// <summary>
        /// The movement this one transfers or reverses.
        /// </summary>
        public int OriginalTransferId { get; set; }

        /// <summary>
        /// The amount in the base currency, positive into the account (debit) and negative out of
        /// it (credit), so that a movement and its compensation add up to zero.
        /// </summary>
        /// <summary>The payment type of the movement (PaymentTypeId in the loaded payment types).</summary>
        public PaymentTypeBE Payment
        {
            get { return GlobalVars.GlobalListPaymentType?.Find(x => x.Id == PaymentTypeId) ?? new PaymentTypeBE(); }
        }

        public BusinessAccountLedgerBE Clone()
        {
            return (BusinessAccountLedgerBE)MemberwiseClone();
        }

        public decimal GetConvertedAmount()
        {
            decimal amount = CurrencyRate != 0 ? Amount / CurrencyRate : Amount;
            return BalanceType == BalanceTypes.credit ? -amount : amount;
        }
    }
}
