using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Data.Providers;
using RalnoRa.Entities;
using RalnoRa.PosDevices;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// Rules the POS's printing rests on: which printer, layout and number of copies a document
    /// prints with, how a coupon groups its lines, and the print queue that sends jobs to the
    /// devices one after the other.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PrintingRulesTests
    {
        /// <summary>
        /// Invoices (FCONTA_N) of document type 1 on terminal 2 print on that terminal's printer
        /// code 32 (2 + 10 per terminal after the first + 20). Two identical rows are one entry
        /// of two copies that takes the printer's driver and port (it has none of its own) and
        /// keeps its documents; a row with a driver of its own is an entry of its own, with its own
        /// setting. Another document type prints nothing; removing an entry removes its copies and
        /// leaves the other entry.
        /// </summary>
        [Theory]
        [InlineData(DatabaseType.SQLite)]
        [InlineData(DatabaseType.MySql)]
        public void DocumentPrintsWithTheTerminalsEntriesAndCopies(int type)
        {
            if (type == DatabaseType.MySql && !SalesDatabase.MySqlConfigured())
                return;
            using (var database = new SalesDatabase(type))
            {
                GlobalVars.LoadListDrivers();
                Assert.Equal(32, PrinterUtils.GetPrinterCode(2, "FCONTA_N"));
                // The terminal's printer as the printers screen saves it.
                database.Context.ExecuteCommand("insert into XConfigPrinters (Id, ConfigId, Driver, Port, ReportConfiguration, Redirected, UsePrinter, InvertPrinting, Terminal, DriverId) " +
                    "values (32, 1, 'EPSONTM', '/dev/usb/lp0', '', NULL, 1, 0, 2, " + (int)Constant.DriversId.EPSONTM + ");");

                var provider = new DocumentsPrintersProvider(database.Context);
                XConfigDocumentsPrintersBE Row(string driver, int driverId, string port) => new XConfigDocumentsPrintersBE
                {
                    FunctionName = "FCONTA_N", FunctionParameter = "1", PrinterId = 32, TerminalId = 2, Report = "invoice.dok",
                    PrinterDriver = driver, PrinterDriverId = driverId, PrinterPort = port, SaveDocuments = driver == ""
                };
                provider.Insert(Row("", 0, ""));
                provider.Insert(Row("", 0, ""));
                provider.Insert(Row("OSPRINTER", (int)Constant.DriversId.OSPRINTER, "Office"));

                List<XConfigDocumentsPrintersBE> entries = provider.GetDocumentsPrinters("FCONTA_N", "1", 2).OrderBy(e => e.PrinterDriver).ToList();
                Assert.Equal(2, entries.Count);
                XConfigDocumentsPrintersBE counter = entries[0];
                Assert.Equal(("EPSONTM", "/dev/usb/lp0", 2, true), (counter.PrinterDriver, counter.PrinterPort, counter.NumberCopiesHolder, counter.SaveDocuments));
                Assert.Equal("EPSONTM", counter.PrinterDriverDescriptionHolder);
                XConfigDocumentsPrintersBE office = entries[1];
                Assert.Equal(("OSPRINTER", "Office", 1, false), (office.PrinterDriver, office.PrinterPort, office.NumberCopiesHolder, office.SaveDocuments));
                Assert.Empty(provider.GetDocumentsPrinters("FCONTA_N", "2", 2));

                Assert.Equal(2, provider.DeletePrinterConfig(counter));
                Assert.Equal("OSPRINTER", Assert.Single(provider.GetDocumentsPrinters("FCONTA_N", "1", 2)).PrinterDriver);
            }
        }

        /// <summary>
        /// Saving a terminal's closure printer (code 3) that two tables also use as their bill
        /// printer keeps its document rows and updates each one for its own function: the day
        /// close (FDIA) takes the printer's layout and the cashier report (CAIXA) its own.
        /// </summary>
        [Fact]
        public void SharedClosurePrinterKeepsOneRowPerFunction()
        {
            using (var database = new SalesDatabase())
            {
                database.Context.ExecuteCommand("insert into XConfigPrinters (Id, ConfigId, Driver, Port, ReportConfiguration, UsePrinter, InvertPrinting, Terminal, DriverId, NumberCopies) " +
                    "values (40, 1, 'EPSONTM', '/dev/usb/lp0', '', 1, 0, 1, " + (int)Constant.DriversId.EPSONTM + ", 1);");
                database.Context.ExecuteCommand("insert into XConfigDocumentsPrinters (FunctionName, PrinterID, TerminalId, Report) values ('FDIA', 40, 1, 'old.dok');");
                database.Context.ExecuteCommand("insert into XConfigDocumentsPrinters (FunctionName, PrinterID, TerminalId, Report) values ('CAIXA', 40, 1, 'old.dok');");
                database.Context.ExecuteCommand("insert into XConfigSaleZonesAreaObjects (Id, Description, SContaPrinterId) values (901, 'T1', 40);");
                database.Context.ExecuteCommand("insert into XConfigSaleZonesAreaObjects (Id, Description, SContaPrinterId) values (902, 'T2', 40);");

                new PrinterFixedBO(database.Context).SavePrintingInformation(new PrinterFixedBE
                {
                    Id = 40, TerminalId = 1, Driver = "EPSONTM", DriverId = (int)Constant.DriversId.EPSONTM, Port = "/dev/usb/lp0", PrinterMap = "day.dok", NumberCopies = 1
                }, 3);

                var rows = database.Context.GetDataTable("select FunctionName, Report from XConfigDocumentsPrinters where PrinterID = 40 order by FunctionName;").Rows;
                Assert.Equal(new[] { "CAIXA " + Constant.DOKCashierOperation, "FDIA day.dok" }, rows.Cast<System.Data.DataRow>().Select(r => r[0] + " " + r[1]).ToArray());
            }
        }

        /// <summary>
        /// A coupon prints the lines of an item that groups on the account once per price,
        /// discount and tax, with quantities and amounts added, in the place of the first; lines of
        /// other items, and a grouping item's line at another discount, are printed as they are.
        /// </summary>
        [Fact]
        public void CouponGroupsTheLinesOfItemsThatGroupOnTheAccount()
        {
            using (new SalesDatabase())
            {
                GlobalVars.GlobalDictionaryItems["A"].GroupOnAccount = true;
                GlobalVars.GlobalDictionaryItems["B"].GroupOnAccount = false;
                DocumentBodyBE Line(string item, decimal quantity, decimal discount, decimal total) => new DocumentBodyBE
                {
                    Guid = Guid.NewGuid(), ItemKeyId = item, SortLevel = 1, RetailPrice = total / quantity, Discount = discount.ToString(System.Globalization.CultureInfo.InvariantCulture), TaxId = 1,
                    Quantity = quantity, Total = total, TotalIncome = total / 1.23m, TotalTaxes = total - total / 1.23m
                };
                var lines = new List<DocumentBodyBE>
                {
                    Line("A", 1, 0, 10m), Line("B", 1, 0, 5m), Line("A", 2, 0, 20m), Line("A", 1, 10, 9m), Line("B", 1, 0, 5m)
                };

                List<DocumentBodyBE> printed = lines.ToCuponPrintBodyList(new DocumentHeaderBE());

                Assert.Equal(new[] { "A", "B", "A", "B" }, printed.Select(l => l.ItemKeyId));
                Assert.Equal(new[] { 3m, 1m, 1m, 1m }, printed.Select(l => l.Quantity));
                Assert.Equal(new[] { 30m, 5m, 9m, 5m }, printed.Select(l => l.Total));
                // The document's own lines are left as they were.
                Assert.Equal(1m, lines[0].Quantity);
                Assert.Equal(5, lines.Count);
            }
        }

        /// <summary>
        /// The print queue runs its jobs one at a time, in the order they came; a job that fails
        /// is answered with its error (and handed to its error logger) and the next jobs still run.
        /// </summary>
        [Fact]
        public void PrintQueueRunsJobsInOrderAndGoesOnAfterAFailure()
        {
            var done = new List<int>();
            int running = 0, overlaps = 0;
            FunctionResponse logged = null;
            void Job(int n)
            {
                if (Interlocked.Increment(ref running) > 1)
                    Interlocked.Increment(ref overlaps);
                Thread.Sleep(20);
                lock (done)
                    done.Add(n);
                Interlocked.Decrement(ref running);
            }

            var first = PrintJobQueueService.Instance.EnqueueTask(() => Job(1));
            var failing = PrintJobQueueService.Instance.EnqueueTask(() => throw new InvalidOperationException("paper out"), r => logged = r);
            var third = PrintJobQueueService.Instance.EnqueueTask(() => Job(3));

            Assert.True(third.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(first.Result.Success);
            Assert.False(failing.Result.Success);
            Assert.Contains("paper out", failing.Result.GetErrorMessage());
            Assert.Same(failing.Result, logged);
            Assert.True(third.Result.Success);
            Assert.Equal(new[] { 1, 3 }, done);
            Assert.Equal(0, overlaps);
        }
    }
}
