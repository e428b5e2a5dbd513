using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Printing settings of a sale zone object (table): which of the 20 production printers it
    /// sends to, and the printers of its first and second bills.
    /// </summary>
    public class SaleZoneAreaObjectConfigBE
    {
        public int Id { get; set; }
        public bool XPrinter1 { get; set; }
        public bool XPrinter2 { get; set; }
        public bool XPrinter3 { get; set; }
        public bool XPrinter4 { get; set; }
        public bool XPrinter5 { get; set; }
        public bool XPrinter6 { get; set; }
        public bool XPrinter7 { get; set; }
        public bool XPrinter8 { get; set; }
        public bool XPrinter9 { get; set; }
        public bool XPrinter10 { get; set; }
        public bool XPrinter11 { get; set; }
        public bool XPrinter12 { get; set; }
        public bool XPrinter13 { get; set; }
        public bool XPrinter14 { get; set; }
        public bool XPrinter15 { get; set; }
        public bool XPrinter16 { get; set; }
        public bool XPrinter17 { get; set; }
        public bool XPrinter18 { get; set; }
        public bool XPrinter19 { get; set; }
        public bool XPrinter20 { get; set; }
        public int FContaPrinterId { get; set; }
        public int SContaPrinterId { get; set; }
    }
}
