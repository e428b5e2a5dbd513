using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;

namespace RalnoRa.CupponPrinting
{
    /// <summary>
    /// Prints a coupon layout (a .dok text, such as a card terminal receipt) on one printer through
    /// the core's printer layer. Besides the printer's own variables (PRINTERTYPE) the layout reads
    /// [$PRINTERDRIVER], [$PRINTERDRIVERID] and [$VALUE], the text given to Print. As for the
    /// documents, a printer of this terminal, or of no terminal, prints at once unless the print
    /// spooler is on; otherwise the job is queued (PrinterOrder, PrinterQueue) for the terminal
    /// that prints it.
    /// </summary>
    public class CupponPrinter
    {
        private readonly int _printerId;
        private readonly int _terminalId;
        private readonly string _driver;
        private readonly int _driverId;
        private readonly string _port;
        private readonly string _description;

        public CupponPrinter(DokPrinter printer)
        {
            _printerId = printer.Id;
            _terminalId = printer.TerminalId;
            _driver = PrinterFixedBO.GetInstance().GetPrinterDriverString(printer.DriverId);
            _driverId = printer.DriverId;
            _port = printer.Port;
            _description = printer.Description;
        }

        public CupponPrinter(XConfigDocumentsPrintersBE printer)
        {
            _printerId = printer.PrinterId;
            _terminalId = printer.TerminalId;
            _driver = printer.PrinterDriver;
            _driverId = printer.PrinterDriverId;
            _port = printer.PrinterPort;
            _description = printer.FunctionName;
        }

        public void Print(string template, MessageLine values)
        {
            bool printNow = (_terminalId == IniFile.Terminal || _terminalId == 0) && !IniFile.PrintSpooler;
            var order = new PrinterOrderBE { PrinterId = _printerId, TerminalId = _terminalId, Copies = 1 };
            var orders = new PrinterOrderBO();
            if (!printNow)
            {
                orders.DbInsert(orders.GetNewId(order));
            }

            using (var printer = new OSPrinter(order, _port))
            {
                printer.PrintToPrinter = printNow;
                printer.PrintToDb = !printNow;
                printer.PrintingVars.Add(new PrinterVars("PRINTERDRIVER", _driver));
                printer.PrintingVars.Add(new PrinterVars("PRINTERDRIVERID", _driverId.ToString()));
                printer.PrintingVars.Add(new PrinterVars("VALUE", values.Value));
                printer.Print(template);
            }

            // The queued job is handed to the terminal that prints it.
            if (!printNow)
            {
                order.ToPrint = true;
                orders.DbUpdate(order);
            }
        }

        /// <summary>
        /// Prints the printer's name and port.
        /// </summary>
        public void TestPrint()
        {
            Print("[$VALUE]", new MessageLine { Value = _description + " (" + _port + ")" });
        }
    }
}
