using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Terminal device settings kept in preconfig.xml: the printers (driver, port, layout, copies)
    /// of subtotals, totals and closures, and the drawer, display, scanner and scale ports.
    /// </summary>
    public class PreConfigBE
    {
        public int SubTotalTerminalId { get; set; }
        public int SubTotalDriverId { get; set; }
        public string SubTotalPort { get; set; }
        public string SubTotalDok { get; set; }
        public int SubTotalCopies { get; set; }
        public int TotalTerminalId { get; set; }
        public int TotalDriverId { get; set; }
        public string TotalPort { get; set; }
        public string TotalDok { get; set; }
        public int TotalCopies { get; set; }
        public int ClosureTerminalId { get; set; }
        public int ClosureDriverId { get; set; }
        public string ClosurePort { get; set; }
        public string ClosureDok { get; set; }
        public int ClosureCopies { get; set; }
        public int DrawerDriverId { get; set; }
        public string DrawerPort { get; set; }
        public int DisplayDriverId { get; set; }
        public string DisplayPort { get; set; }
        public string DisplayWelcomeMessage { get; set; }
        public string DisplayComeBackMessage { get; set; }
        public int DisplayTimeout { get; set; }
        public bool DisplayShowCompanyName { get; set; }
        public int TradeBalanceDriverId { get; set; }
        public string TradeBalancePort { get; set; }
        public string ScannerPort { get; set; }
        public string VideoSurveillancePort { get; set; }
    }
}
