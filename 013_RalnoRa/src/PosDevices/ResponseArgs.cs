/*
 * Event data for the outcome of a sale or payment: whether it succeeded, an operation identifier,
 * extra data, and the inserted, owed, change and paid-out money totals. All are settable
 * properties that keep default values until assigned.
 */
using System;

namespace RalnoRa.PosDevices
{
    public class ResponseArgs : EventArgs
    {
        public enum TransactionType
        {
            Sale, Payment
        }


        public bool SuccessfullOperation
        {
            get;set;
        }
       
        public string OperationIdentifier
        {
            get;set;
            
        }
        public ExtraData ExtraData
        {
            get;set;
        }

        public decimal TotalInserted { get; set; }
        public decimal TotalOwed { get; set; }
        public decimal TotalChange { get; set; }
        public decimal TotalPaidOut { get; set; }

        public TransactionType Type { get; set; }

        public ResponseArgs()
        {
        }
    }
}
