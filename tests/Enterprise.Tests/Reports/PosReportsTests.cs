using System;
using System.Data;
using System.IO;
using System.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using XRest;
using Xunit;

namespace Enterprise.Tests.Reports
{
    /// <summary>
    /// The POS's reports (036 SyvoVanBase, and the back office's reports its report screen lists) on a SQLite sales
    /// database: sales saved as the POS saves them, then the report run with its period parameters as the report
    /// screen runs it.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PosReportsTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        /// <summary>A closed document's header as the POS's invoicing writes it (type 2 a simplified invoice, 4 a credit note).</summary>
        private void Document(int type, int number, DateTime closed, decimal total, string customer = "0")
        {
            Assert.Equal(0, new DocumentHeaderBO(_db.Context).DbInsert(new DocumentHeaderBE
            {
                Guid = Guid.NewGuid(), DocumentTypeId = type, InvoiceType = type == 4 ? "NC" : "FS", DocumentKeyId = type == 4 ? "NC" : "FS",
                CashierFlow = type == 4 ? 2 : 1, SerieId = 1, Number = number, Terminal = 1, CloseUserId = 1, CreationUserId = 1,
                CreationDate = closed, CloseDate = closed, EntityKeyId = customer, PaymentType = 1, CurrencyId = 1, CurrencyRate = 1,
                Total = total, PaidAmount = total
            }, "DocumentsHeaders"));
        }

        /// <summary>
        /// The sales of the day less its credit notes are the day's row; the sale of the day before is outside the
        /// period; a period without documents has no row.
        /// </summary>
        [Fact]
        public void TotalsPerDayGiveTheDaysSalesLessItsReturns()
        {
            Document(2, 1, DateTime.Today.AddHours(9), 25m);
            Document(2, 2, DateTime.Today.AddHours(13), 10m);
            Document(4, 1, DateTime.Today.AddHours(14), 5m);
            Document(2, 3, DateTime.Today.AddDays(-1).AddHours(20), 40m);

            var report = new TotalPerDaySyvoVan();
            report.VerifyParameters();
            report.Refresh();

            DataRow day = Assert.Single(report.ValuesTable.Rows.Cast<DataRow>());
            Assert.Equal(DateTime.Today.ToString("yyyy-MM-dd"), day["Date"].ToString());
            Assert.Equal(30m, Convert.ToDecimal(day["Total"]));
            Assert.Equal(30m, Convert.ToDecimal(day["SubTotal"]));

            var period = report.ParameterGroups.SelectMany(g => g.Parameters).Where(p => p.ParamHolder == "@initialDate" || p.ParamHolder == "@finalDate").ToList();
            foreach (var parameter in period)
                parameter.SetParameterValue(DateTime.Today.AddDays(-2), true);
            report.Refresh();
            Assert.Empty(report.ValuesTable.Rows);
        }

        /// <summary>
        /// The report screen's chart (the report's Chart, drawn by the served ZedGraph): the terminals' totals as the
        /// bars of an image.
        /// </summary>
        [Fact]
        public void ReportChartDrawsTheTotalsPerTerminal()
        {
            Document(2, 1, DateTime.Today.AddHours(9), 25m);
            var report = new TotalByTerminalSyvoVan();
            report.VerifyParameters();
            report.Refresh();
            Assert.Equal(25m, Convert.ToDecimal(Assert.Single(report.ValuesTable.Rows.Cast<DataRow>())["Total"]));
            using (System.Drawing.Image chart = report.Chart)
                Assert.True(chart.Width > 0 && chart.Height > 0);
        }

        /// <summary>
        /// The month's quantities per item (PLUTotalByMonthSyvoVan): items A and B of the same description, sold the same
        /// day, keep their own quantities (2 and 3), each under its key.
        /// </summary>
        [Fact]
        public void MonthlyQuantitiesKeepItemsOfTheSameDescriptionApart()
        {
            foreach (var (key, quantity) in new[] { ("A", 2m), ("B", 3m) })
                _db.Context.ExecuteCommand("INSERT INTO DocumentsBodys (Guid, DocumentTypeId, SerieId, Number, CloseDate, ItemKeyId, ItemDescription, ItemType, Quantity, Deleted) VALUES (@g, 2, 1, 1, @d, @k, 'Coffee', 1, @q, 0);",
                    new IDbDataParameter[] { _db.Context.CreateParameter("@g", Guid.NewGuid().ToString()), _db.Context.CreateParameter("@d", DateTime.Today.AddHours(9)), _db.Context.CreateParameter("@k", key), _db.Context.CreateParameter("@q", quantity) });

            var report = new PLUTotalByMonthSyvoVan();
            report.VerifyParameters();
            report.Refresh();

            Assert.Equal(new[] { "A 2", "B 3" },
                report.ValuesTable.Rows.Cast<DataRow>().Select(r => r["ItemKeyId"] + " " + Convert.ToDecimal(r["Total"]).ToString("0")).OrderBy(r => r));
        }

        /// <summary>
        /// The customers' totals (CustomerTotalSummarySyvoVan) over a limit of 0 count their sales only, the highest
        /// total first: a purchase document of the period for one of them is left out.
        /// </summary>
        [Fact]
        public void CustomerTotalsCountTheirSalesOnlyHighestFirst()
        {
            _db.Context.ExecuteCommand("INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, DocumentType, CashierFlow, InvoiceType) VALUES (904, 'TP', 'Purchase', 1, 1, 'FT');");
            Document(2, 1, DateTime.Today.AddHours(9), 100m, "1");
            Document(2, 2, DateTime.Today.AddHours(10), 300m, "2");
            Document(904, 1, DateTime.Today.AddHours(11), 999m, "1");

            var report = new CustomerTotalSummarySyvoVan();
            report.VerifyParameters();
            report.ParameterGroups.SelectMany(g => g.Parameters).Single(p => p.ParamHolder == "@limitValue").SetParameterValue(0m, true);
            report.Refresh();

            Assert.Equal(new[] { "2 300", "1 100" },
                report.ValuesTable.Rows.Cast<DataRow>().Select(r => r["EntityKeyId"] + " " + Convert.ToDecimal(r["Total"]).ToString("0")));
        }

        /// <summary>
        /// Sales saved as the POS saves them (SalesDocumentManager in POS mode): each item's quantity and total of the
        /// period add up over the sales, after the line and document discounts, with the net and the tax of its rate.
        /// </summary>
        /// <summary>
        /// The A4 invoice PDF of a stored sale as the POS exports it (SyvoVansUtil.ExportToPDF, with the template that
        /// ships with the program in doclayout/A4): the file holds the document's number, its lines and its total.
        /// </summary>
        [Fact]
        public void InvoicePdfOfAStoredSaleHoldsItsNumberLinesAndTotal()
        {
            SalesDocumentManager sale = Core.SalesJobsTests.NewSale(_db.Context);
            Core.SalesJobsTests.AddLine(sale, "A", 3, 0m);
            sale.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
            sale.Calculate();
            Assert.True(sale.Save());

            // The POS runs it with Gtk started, its printing database set and its skin loaded (the default one here).
            Gtk.Application.Init();
            DbContexts.PrinterOrder = _db.Context;
            if (SkinUtilsUI.LoadedSkin == null)
                SkinUtilsUI.LoadedSkin = SkinBO.GetInstance().SkinBE = new SkinBE();
            string previous = Directory.GetCurrentDirectory(), previousImages = Constant.PathImage;
            // The skin's spinner (the program's images folder), blank here.
            Constant.PathImage = Directory.CreateDirectory(Path.Combine(Constant.PathDatabase, "images")).FullName + Path.DirectorySeparatorChar;
            using (var blank = new Gdk.Pixbuf(Gdk.Colorspace.Rgb, true, 8, 4, 4))
                blank.Save(Path.Combine(Directory.CreateDirectory(Constant.PathImageControls).FullName, "spinner.gif"), "png");
            // The program's folder is two above its working folder; the template ships in the tests' output.
            Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin", "debug")).FullName);
            Constant.GlobalApplicationBinaryFolder = Constant.PathDatabase;
            IniFile.MonoSafePrint = true;
            string pdf;
            try
            {
                DocumentHeaderBE header = new RalnoRa.Data.Providers.DocumentHeaderProvider(_db.Context).Get(sale.CurrentDocument.Guid);
                pdf = SyvoVansUtil.ExportToPDF(_db.Context, header, new SalesDocumentProvider(_db.Context).GetAllDocumentBodyOf(header.Guid),
                    Function.GetDocumentTypeById(header.DocumentTypeId), Function.GetDocumentSeriesById(header.SerieId));
            }
            finally
            {
                Directory.SetCurrentDirectory(previous);
                Constant.PathImage = previousImages;
                DbContexts.PrinterOrder = null;
            }

            string text;
            using (var reader = new iTextSharp.text.pdf.PdfReader(pdf))
                text = System.Text.Encoding.GetEncoding(1252).GetString(reader.GetPageContent(1));
            Assert.Contains("(" + sale.CurrentDocument.DocumentKeyId + " 1/1)", text);
            Assert.Contains("(Item A)", text);
            Assert.Contains("(" + 30m.ToString("N2") + ")", text);
        }

        /// <summary>
        /// The report screen's grid (SyvoVansViewUI: the report's columns, then its rows, in an XDctrGridViewReport) exported to a
        /// spreadsheet (ExportGridToFile.ToExcel) and read back: the captions on the first row, each row's values under them.
        /// </summary>
        [Fact]
        public void ReportGridExportedToSpreadsheetReadsBack()
        {
            Document(2, 1, DateTime.Today.AddHours(9), 25m);
            var report = new TotalPerDaySyvoVan();
            var viewModel = new SyvoVanViewModel(report);
            Gtk.Application.Init();
            var grid = new XDctrGridViewReport(new XDctrGridView.settings { Title = report.Title });
            grid.SetSource(viewModel.GridViewColumns);
            report.VerifyParameters();
            report.Refresh();
            grid.SetSource(report.ValuesTable, new System.Collections.Generic.Dictionary<string, RalnoRa.Framework.PresenterBase>(),
                viewModel.VerifyColumns() ? viewModel.GridViewColumns : null, report.MasterDetail);
            string file = Path.Combine(Constant.PathDatabase, "grid.xls");
            ExportGridToFile.ToExcel(grid, file);

            NPOI.SS.UserModel.ISheet sheet;
            using (var stream = File.OpenRead(file))
                sheet = new NPOI.HSSF.UserModel.HSSFWorkbook(stream).GetSheetAt(0);
            var captions = Enumerable.Range(0, grid.Columns.Count).Select(c => sheet.GetRow(0).GetCell(c).StringCellValue).ToList();
            Assert.Equal(grid.Columns.Select(c => c.Caption), captions);
            var day = Enumerable.Range(0, grid.Columns.Count).ToDictionary(c => grid.Columns[c].GridField, c => sheet.GetRow(1).GetCell(c).ToString());
            Assert.Equal(new[] { DateTime.Today.ToString("yyyy-MM-dd"), 25m.ToString("0.00") }, new[] { day["Date"], day["Total"] });
            Assert.Null(sheet.GetRow(2));
        }

        [Fact]
        public void TotalsPerItemAddUpTheSavedSalesLines()
        {
            foreach (var lines in new[] { new[] { ("A", 2m, 10m), ("B", 1m, 0m) }, new[] { ("A", 1m, 0m) } })
            {
                SalesDocumentManager sale = Core.SalesJobsTests.NewSale(_db.Context);
                foreach (var (item, quantity, discount) in lines)
                    Core.SalesJobsTests.AddLine(sale, item, quantity, discount);
                sale.SetHeaderDiscountPercentage(lines.Length > 1 ? 5m : 0m);
                sale.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
                sale.Calculate();
                Assert.True(sale.Save());
            }

            var report = new TotalPLUSyvoVan();
            foreach (var day in report.ParameterGroups.SelectMany(g => g.Parameters).Where(p => p.ParamHolder == "@initialDate" || p.ParamHolder == "@finalDate"))
                day.SetParameterValue(DateTime.Today, true);
            report.VerifyParameters();
            report.Refresh();

            var rows = report.ValuesTable.Rows.Cast<DataRow>().ToDictionary(r => r["ItemKeyId"].ToString());
            Assert.Equal(new[] { "A", "B" }, rows.Keys.OrderBy(k => k));
            Assert.Equal(new[] { 3m, 27.1m, 0.23m }, new[] { (decimal)rows["A"]["Qnt"], (decimal)rows["A"]["Total"], (decimal)rows["A"]["TaxValue"] });
            Assert.Equal(new[] { 1m, 4.75m }, new[] { (decimal)rows["B"]["Qnt"], (decimal)rows["B"]["Total"] });
            Assert.Equal(27.1m, (decimal)rows["A"]["TotalIncome"] + (decimal)rows["A"]["TotalTaxes"]);
        }
    
        /// <summary>
        /// The online platforms' reports (shown by the POS too): the documents of the orders kept in DeliveryStatus
        /// with their platform count by platform and by hour of the day; an order without a platform (a phone
        /// delivery) and a document outside the period are left out.
        /// </summary>
        [Fact]
        public void OnlinePlatformReportsCountThePlatformsOrdersByPlatformAndHour()
        {
            var orders = new RalnoRa.DeliveryProvider(_db.Context);
            void Order(string platform, int number, DateTime made, decimal total)
            {
                var guid = Guid.NewGuid();
                Assert.Equal(0, new DocumentHeaderBO(_db.Context).DbInsert(new DocumentHeaderBE
                {
                    Guid = guid, DocumentTypeId = 2, InvoiceType = "FS", DocumentKeyId = "FS", CashierFlow = 1, SerieId = 1, Number = number, Terminal = 1,
                    CreationDate = made, CloseDate = made, EntityKeyId = "0", PaymentType = 1, CurrencyId = 1, CurrencyRate = 1, Total = total, PaidAmount = total
                }, "DocumentsHeaders"));
                orders.Insert(new DeliveryStatusBE(platform, platform)
                {
                    HeaderGuid = guid, ExternalOrderDisplayId = "EXT" + number, OrderDate = made, SessionDate = made.Date, CustomerPhone = "", PaymentTypeId = "", PaymentTypeValue = ""
                });
            }
            Order("IFood", 1, DateTime.Today.AddHours(12.5), 20m);
            Order("IFood", 2, DateTime.Today.AddHours(13.25), 10m);
            Order("Keeta", 3, DateTime.Today.AddHours(12.75), 15m);
            Order(null, 4, DateTime.Today.AddHours(12), 50m);
            Order("IFood", 5, DateTime.Today.AddDays(-1).AddHours(12), 40m);

            void Today(RalnoRa.GC.Reports.Model.ReportBase report)
            {
                foreach (var day in report.ParameterGroups.SelectMany(g => g.Parameters).Where(p => p.ParamHolder == "@initialDate" || p.ParamHolder == "@finalDate"))
                    day.SetParameterValue(DateTime.Today, true);
                report.Refresh();
            }

            var totals = new RalnoRa.GC.Reports.Reports.TotalPerOnlinePlatformReport();
            Today(totals);
            var byPlatform = totals.Values.Cast<RalnoRa.GC.Reports.Model.OnlinePlatformTotalData>().ToList();
            Assert.Equal(new[] { "IFood", "Keeta" }, byPlatform.Select(x => x.Platform));
            Assert.Equal(new[] { 2, 1 }, byPlatform.Select(x => x.Documents));
            Assert.Equal(new[] { 30m, 15m }, byPlatform.Select(x => x.Total));

            var byHour = new RalnoRa.GC.Reports.Model.OnlinePlatformSalesByTimeReport();
            Today(byHour);
            Assert.Equal(new[] { "IFood 12 20", "IFood 13 10", "Keeta 12 15" },
                byHour.Values.Cast<RalnoRa.GC.Reports.Model.OnlinePlatformSalesByTimeData>().Select(x => $"{x.Platform} {x.Hour} {x.Total:0.##}"));
        }
    }
}
