/*
 * Maps a terminal and a printer slot or function name to a numeric printer code, with each
 * terminal getting a block of ten codes above 20.
 */
using System;

namespace RalnoRa.Utils
{
    public static class PrinterUtils
    {
        public static int GetPrinterCode(int terminalId, int printerCode)
        {
            // For example, terminal 2 with code 3 gives 3 + 10 + 20 = 33, while terminal 1 gives
            // 21 to 23 for codes 1 to 3.
            return printerCode + (10 * (terminalId - 1)) + 20;
        }

        public static int GetPrinterCode(int terminalId, string functionName)
        {
            String s = functionName.Trim().ToUpper();
            switch (s)
            {
                // Matching ignores case and surrounding spaces; ENVIA gives 0 for every terminal.
                case "ENVIA":
                    return 0;
                case "SCONTA":
                    return GetPrinterCode(terminalId, 1);
                case "FCONTA_N":
                case "FCONTA":
                    return GetPrinterCode(terminalId, 2);
                // Unknown names fall back to slot 3.
                default:
                    return GetPrinterCode(terminalId, 3);
            }

        }

        public static int GetTablePrinterId(int terminalId, int printerCode, int tableId)
        {
            // Terminal 0 yields printerCode + 10; for example, table 5 with code 2 gives 12 +
            // 2000000 + 5000 = 2005012.
            return GetPrinterCode(0, printerCode) + 2000000 + (1000 * tableId);
        }
    }
}
