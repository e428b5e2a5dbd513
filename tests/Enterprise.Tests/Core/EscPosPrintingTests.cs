using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using RalnoRa.Business;
using RalnoRa.CupponPrinting;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// A receipt layout printed by the ESC/POS driver on a port that is a file (as a printer's
    /// device file is), straight or through the print queue of the terminal that prints it.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class EscPosPrintingTests : IDisposable
    {
        private const string Layout =
            "<<ALIGN=MIDDLE>>\n" +
            "<<FONTBOLD=TRUE>>\n" +
            "[$SHOP]\n" +
            "<<FONTBOLD=FALSE>>\n" +
            "<<IF=[$COPY]|EQ|1>>\n" +
            "COPY\n" +
            "<<ENDIF>>\n" +
            "<<DBVAL=BEGIN>>\n" +
            "[#Item,10][#Qty,4]\n" +
            "<<DBVAL=END>>\n" +
            "<<PAPERCUT>>\n";

        private readonly SalesDatabase _database = new SalesDatabase();
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "escpos-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string _layoutPath = Constant.PathDocLayout;

        public EscPosPrintingTests()
        {
            Constant.PathDocLayout = _folder + Path.DirectorySeparatorChar;
            File.WriteAllText(Path.Combine(_folder, "receipt.dok"), Layout);
        }

        private DCPrinterEpsonTm Printer(string port, bool printNow, int orderId)
        {
            var printer = new DCPrinterEpsonTm(new PrinterOrderBE { Id = orderId, PrinterId = 7, TerminalId = 2 })
            {
                PrinterPort = port,
                PrintToPrinter = printNow,
                PrintToDb = !printNow
            };
            printer.PrintingVars.Add(new PrinterVars("SHOP", "Café Central"));
            printer.PrintingVars.Add(new PrinterVars("COPY", "0"));
            var lines = new DataTable();
            lines.Columns.Add("Item");
            lines.Columns.Add("Qty", typeof(int));
            lines.Rows.Add("Soup", 2);
            lines.Rows.Add("Bread", 1);
            printer.AddDataTable(lines);
            return printer;
        }

        private static byte[] Bytes(params byte[] bytes) => bytes;

        private static bool Contains(byte[] data, byte[] part)
        {
            for (int i = 0; i + part.Length <= data.Length; i++)
                if (data.Skip(i).Take(part.Length).SequenceEqual(part))
                    return true;
            return false;
        }

        [Fact]
        public void ReceiptReachesTheDeviceFileAsEscPos()
        {
            string port = Path.Combine(_folder, "lp0");
            File.WriteAllBytes(port, new byte[0]);
            using (DCPrinterEpsonTm printer = Printer(port, true, 1))
            {
                Assert.True(printer.IsValid());
                printer.PrintFromFile(Constant.PathDocLayout + "receipt.dok");
            }

            byte[] data = File.ReadAllBytes(port);
            Encoding pc850 = Encoding.GetEncoding(850);
            // Initialised, character table PC850, centred, bold shop name, then the table rows.
            Assert.True(data.Take(5).SequenceEqual(Bytes(0x1B, (byte)'@', 0x1B, (byte)'t', 2)));
            Assert.True(Contains(data, Bytes(0x1B, (byte)'a', 1)));
            Assert.True(Contains(data, Bytes(0x1B, (byte)'E', 1).Concat(pc850.GetBytes("Café Central\n")).ToArray()));
            Assert.True(Contains(data, pc850.GetBytes("Soup         2\nBread        1\n")));
            // The IF that does not hold prints nothing; the cut ends the job.
            Assert.False(Contains(data, pc850.GetBytes("COPY")));
            Assert.True(data.Skip(data.Length - 4).SequenceEqual(Bytes(0x1D, (byte)'V', 66, 3)));
        }

        [Fact]
        public void QueuedJobPrintsTheSameOnTheTerminalThatPrintsIt()
        {
            string direct = Path.Combine(_folder, "direct");
            string later = Path.Combine(_folder, "later");
            File.WriteAllBytes(direct, new byte[0]);
            File.WriteAllBytes(later, new byte[0]);
            using (DCPrinterEpsonTm printer = Printer(direct, true, 1))
                printer.PrintFromFile(Constant.PathDocLayout + "receipt.dok");

            var order = new PrinterOrderBE { PrinterId = 7, TerminalId = 2, ToPrint = true };
            new PrinterOrderProvider(_database.Context).InsertAndFillId(order);
            using (DCPrinterEpsonTm printer = Printer(later, false, order.Id))
                printer.PrintFromFile(Constant.PathDocLayout + "receipt.dok");
            Assert.Empty(File.ReadAllBytes(later));

            // The print server of terminal 2 reads the job back and sends it to the device.
            PrinterOrderBE queued = Assert.Single(new PrinterManagerBO().GetActivePrinterOrders(7));
            string text = new PrinterManagerProvider(_database.Context).GetQueueText(queued.Id);
            Assert.Contains("Bread        1", text);
            using (var server = new DCPrinterEpsonTm(queued) { PrinterPort = later })
                server.Print(text);

            Assert.Equal(File.ReadAllBytes(direct), File.ReadAllBytes(later));
        }

        public void Dispose()
        {
            Constant.PathDocLayout = _layoutPath;
            _database.Dispose();
            Directory.Delete(_folder, true);
        }
    }
}
