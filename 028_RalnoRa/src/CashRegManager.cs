/*
 * Event argument types that carry to event handlers an operation's outcome and money totals, an
 * exception, or a cash-register operation record. They hold data only.
 */
using System;

using RalnoRa.Entities;

namespace RalnoRa
{
    public class ResponseArgs : EventArgs
    {
        public ResponseArgs() { }

        public bool SuccessfullOperation { get; set; }
        public string OperationIdentifier { get; set; }
        public string ExtraData { get; set; }
        public decimal TotalInserted { get; set; }
        public decimal TotalOwed { get; set; }
        public decimal TotalChange { get; set; }
        public decimal TotalPaidOut { get; set; }
        /// <summary>
        /// Marks whether the totals above belong to a sale (0) or a payment (1).
        /// </summary>
        public TransactionType Type { get; set; }

        public enum TransactionType
        {
            Sale = 0,
            Payment = 1,
        }
    }

    public class ExceptionArgs : EventArgs
    {
        public ExceptionArgs() { }
        public Exception Exception { get; set; }
    }

    public class CROperationArgs : EventArgs
    {
        public CROperationArgs() { }

        public CashRegAddBE Operation { get; set; }
    }
}
