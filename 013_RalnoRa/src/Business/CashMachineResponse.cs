/*
 * Event payload carrying an operation's identifier and the money taken in and paid out.
 */
using System;

namespace RalnoRa.Business
{
    public class CashMachineResponse : EventArgs
    {
        public string OperationId { get; set; }
        public decimal MoneyIn { get; set; }
        public decimal MoneyOut { get; set; }
    }
}
