using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using XRest;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// A table order sent to the kitchen as the POS sends it (ItemsSelectionWT.ENVIA): the lines
    /// waiting on the terminal go to the table, and each production printer (an ESC/POS printer
    /// whose port is a file) gets the ticket of the items it makes, one line a portion.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class KitchenJobTests : IDisposable
    {
        private readonly SalesDatabase _database = new SalesDatabase();
        private readonly string _folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "kitchen-" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly string _layoutPath = Constant.PathDocLayout;
        private readonly List<XConfigDocumentsPrintersBE> _printers = GlobalVars.GlobalListPrintersENVIA;
        private readonly string _images = Constant.PathImage;

        public KitchenJobTests()
        {
            Constant.PathDocLayout = _folder + Path.DirectorySeparatorChar;
            File.WriteAllText(Path.Combine(_folder, "envia.dok"), "<<DBVAL=BEGIN>>\n[#ItemDescription,10][#NewQuantity,6]\n<<DBVAL=END>>\n");
            DbContexts.PrinterOrder = _database.Context;
            // The POS's own images (the main window loads its table pictures when first used).
            Constant.PathImage = Path.Combine(SalesDatabase.PartFolder("036_XRest"), "images") + Path.DirectorySeparatorChar;
            Gtk.Application.Init();
            IniFile.TerminalConfiguration = IniFile.TerminalConfiguration ?? new TerminalBE();
        }

        public void Dispose()
        {
            GlobalVars.GlobalListPrintersENVIA = _printers;
            Constant.PathDocLayout = _layoutPath;
            Constant.PathImage = _images;
            DbContexts.PrinterOrder = null;
            _database.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public void TableOrderTicketsReachThePrintersThatMakeTheItemsAPortionALine()
        {
            string kitchen = Path.Combine(_folder, "kitchen");
            string bar = Path.Combine(_folder, "bar");
            File.WriteAllBytes(kitchen, new byte[0]);
            File.WriteAllBytes(bar, new byte[0]);
            GlobalVars.GlobalListPrintersENVIA = new List<XConfigDocumentsPrintersBE>
            {
                new XConfigDocumentsPrintersBE { PrinterId = 1, TerminalId = 0, PrinterDriver = "EPSONTM", PrinterPort = kitchen, Report = "envia.dok" },
                new XConfigDocumentsPrintersBE { PrinterId = 2, TerminalId = 0, PrinterDriver = "EPSONTM", PrinterPort = bar, Report = "envia.dok" }
            };
            ItemBE soup = new ItemProvider(_database.Context).Get("A");
            soup.Printer1 = true;
            soup.GroupOnKitchen = false;
            ItemBE drink = new ItemProvider(_database.Context).Get("B");
            drink.Printer2 = true;
            foreach (ItemBE item in new[] { soup, drink })
                new ItemProvider(_database.Context).Save(item, false);
            foreach (DocumentBodyBE line in new[] { new DocumentBodyBO(_database.Context).GetDocumentBody(5, soup, 2.5m, 10m, GlobalVars.GlobalEmployeeNumber),
                new DocumentBodyBO(_database.Context).GetDocumentBody(5, drink, 1m, 5m, GlobalVars.GlobalEmployeeNumber) })
                new SalesDocumentProvider(_database.Context).DocumentBodyInsert(line, "TmpDocumentsBodys" + IniFile.Terminal);

            ItemsSelectionWT.GetInstance().ENVIA(_database.Context, 5, GlobalVars.GlobalEmployeeNumber);
            PrintJobQueueService.Instance.EnqueueTask(() => { }).Wait();

            string ticket = Encoding.GetEncoding(850).GetString(File.ReadAllBytes(kitchen));
            Assert.Contains("Item A      1.00\nItem A      1.00\nItem A      0.50\n", ticket);
            Assert.DoesNotContain("Item B", ticket);
            string barTicket = Encoding.GetEncoding(850).GetString(File.ReadAllBytes(bar));
            Assert.Contains("Item B      1.00\n", barTicket);
            Assert.DoesNotContain("Item A", barTicket);
            Assert.Equal(3.5m, Convert.ToDecimal(_database.Context.ExecuteScalarCommand("SELECT SUM(Quantity) FROM TmpDocumentsTables WHERE SaleZoneAreaObjectId = 5;")));
        }
    }
}
