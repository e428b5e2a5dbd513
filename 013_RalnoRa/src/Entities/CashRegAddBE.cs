using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A manual cash register movement (money in or out) of a terminal.
    /// </summary>
    public class CashRegAddBE
    {
        public int Id { get; set; }
        public int MovNDOCCX { get; set; }
        public int MovTerminal { get; set; }
        public DateTime Date { get; set; }
        public string Time { get; set; }
        public int MovUser { get; set; }
        public int MovType { get; set; }
        public string MovObs { get; set; }
        public double MovValue { get; set; }
        public int PaymentId { get; set; }
        public int Shift { get; set; }
        public int CurrencyId { get; set; }
        public decimal CurrencyRate { get; set; }
    }
}
