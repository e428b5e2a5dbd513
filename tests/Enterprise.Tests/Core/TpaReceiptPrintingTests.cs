using System;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// A card terminal receipt printed through TpaMachinePrinter.PrintCuppon (the POS, not the back
    /// office) reaches the invoice printers of its document type; they are on another terminal, so
    /// the jobs wait in the print queue (SQLite) for it, read back as the terminal that prints them
    /// reads them.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class TpaReceiptPrintingTests : IDisposable
    {
        private readonly SalesDatabase _database = new SalesDatabase();

        [Fact]
        public void ReceiptReachesTheDocumentTypePrintersAndOnlyDriverThreeCuts()
        {
            GlobalVars.GlobalListPrintersFCONTA = new List<XConfigDocumentsPrintersBE>
            {
                Printer(31, "OSPRINTER", 2, "3"),
                Printer(32, "EPSONFB", 3, "3"),
                Printer(33, "OSPRINTER", 2, "")
            };

            TpaMachinePrinter.PrintCuppon(0, TpaMachinePrinter.ReplaceTPASpecialChars("VISA\r\nTOTAL 10,00 €"), 3);

            string osPrinter = QueuedText(31);
            string driverThree = QueuedText(32);
            foreach (string text in new[] { osPrinter, driverThree })
            {
                Assert.StartsWith("<<FONTBOLD=TRUE>>", text);
                Assert.Contains("VISA", text);
                Assert.Contains("TOTAL 10,00EUR", text);
                Assert.DoesNotContain("<<!", text);
                Assert.DoesNotContain("[$", text);
            }
            // The OS printer is of type G: it never cuts. Driver 3 cuts once, after the receipt.
            Assert.DoesNotContain("PAPERCUT", osPrinter);
            Assert.Equal(1, driverThree.Split(new[] { "<<PAPERCUT>>" }, StringSplitOptions.None).Length - 1);
            Assert.True(driverThree.IndexOf("<<PAPERCUT>>") > driverThree.IndexOf("TOTAL 10,00EUR"));
            // The printer without a document type is only the fallback.
            Assert.Empty(new PrinterManagerBO().GetActivePrinterOrders(33));
        }

        private static XConfigDocumentsPrintersBE Printer(int id, string driver, int driverId, string documentType)
        {
            return new XConfigDocumentsPrintersBE
            {
                FunctionName = "FCONTA_N",
                PrinterId = id,
                TerminalId = 2,
                PrinterDriver = driver,
                PrinterDriverId = driverId,
                PrinterPort = "Printer " + id,
                FunctionParameter = documentType
            };
        }

        private static string QueuedText(int printerId)
        {
            var printers = new PrinterManagerBO();
            PrinterOrderBE order = Assert.Single(printers.GetActivePrinterOrders(printerId));
            return printers.GetPrintQueueText(order.Id);
        }

        public void Dispose()
        {
            GlobalVars.GlobalListPrintersFCONTA = null;
            _database.Dispose();
        }
    }
}
