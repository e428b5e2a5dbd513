using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Enterprise.Tests.Core;
using evrilix.ListLabel25;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Printing;
using RalnoRa.GC.Reports.Model;
using RalnoRa.Utils;
using RalnoRa.Utils.Printing;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// A report printed as the back office prints it: its layout saved and read back from the
    /// database, the report refreshed, and PrintEngine.Print sends it to the chosen printer, here
    /// the List &amp; Label stand-in's printer file, which holds the report's rows.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class PrintJobTests
    {
        [Fact]
        public void AReportIsPrintedWithItsStoredLayoutToThePrinter()
        {
            if (!SalesDatabase.MySqlConfigured())
                return;
            string printers = ListLabel.PrinterFolder;
            ListLabel.PrinterFolder = Path.Combine(Path.GetTempPath(), "ralnora-printers-" + Guid.NewGuid().ToString("N"));
            try
            {
                using (new SalesDatabase(DatabaseType.MySql))
                {
                    // The administrator is logged in, as in the back office.
                    SystemSettings.CurrentUser = new RalnoRa.Entities.UserBE { Id = 1, IsAdmin = true, Preferences = new RalnoRa.Entities.Preferences() };
                    var db = Db.CurrentDatabase;
                    int year = DateTime.Now.Year - 1;
                    db.ExecuteCommand("INSERT INTO XConfigDocumentsTypes (Id, KeyId, Description, DocumentType, CashierFlow, InvoiceType) VALUES (901, 'TS', 'Sale', 0, 1, 'FT');");
                    db.ExecuteCommand("INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, NumberPersons, Total, TotalNetAmount) " +
                                      "VALUES (@guid, 901, 1, 1, @date, @date, 4, 123.45, 100.37);",
                        db.CreateParameter("@guid", Guid.NewGuid().ToString()), db.CreateParameter("@date", new DateTime(year, 5, 10, 13, 0, 0)));
                    var report = new AverageConsumptionByHeadReport();
                    ReportParameter years = report.ParameterGroups.SelectMany(g => g.Parameters).Single(p => p.Name == "AnualTotals");
                    years.SetParameterValue(year, true);
                    years.SelectedChanged.Execute(new CommandParameter("SelectedChanged"));
                    report.Refresh();

                    var provider = new LayoutProvider();
                    provider.Insert(new Layout
                    {
                        Name = "Consumption per head", EntityType = typeof(AverageConsumptionByHeadReport), Path = "Reports.AverageConsumptionByHead",
                        ContentType = LayoutProjectType.List, LayoutType = LayoutTypes.ListAndLabel,
                        Content = new MemoryStream(Encoding.UTF8.GetBytes("<Project Copies=\"1\" />"))
                    });
                    Layout layout = provider.GetLayoutsForPath("Reports.AverageConsumptionByHead", true, false).Single();

                    Assert.True(PrintEngine.Print(report, layout, new PrintingSetting { PrintMode = PrintingMode.Print, PrinterName = "Office" }));

                    string printed = Directory.GetFiles(Path.Combine(ListLabel.PrinterFolder, "Office")).Single();
                    string text;
                    using (var reader = new iTextSharp.text.pdf.PdfReader(printed))
                        text = string.Concat(Enumerable.Range(1, reader.NumberOfPages).Select(p => Encoding.GetEncoding(1252).GetString(reader.GetPageContent(p))));
                    Assert.Contains("(" + 123.45m.ToString("#,##0.00##", CultureInfo.CurrentCulture) + ")", text);
                    Assert.Contains("(" + year + ")", text);
                }
            }
            finally
            {
                if (Directory.Exists(ListLabel.PrinterFolder))
                    Directory.Delete(ListLabel.PrinterFolder, true);
                ListLabel.PrinterFolder = printers;
            }
        }

        /// <summary>
        /// A Portuguese sale of A with a cash-in of B, printed on a text layout (with the ATCUD and
        /// QR code a signed document's layout needs) through the print queue: the cash-in is printed
        /// among the document's additions, and its lines are A's alone.
        /// </summary>
        [Fact]
        public void ACashInPrintsAsAnAdditionNotAsALine()
        {
            var country = typeof(SolroMex).GetField("_clientCountryCode", BindingFlags.Static | BindingFlags.NonPublic);
            object was = country.GetValue(null);
            country.SetValue(null, 351);
            using (var database = new SalesDatabase())
            {
                IniFile.PrintSpooler = true;
                try
                {
                    SalesDocumentManager sale = SalesJobsTests.NewSale(database.Context);
                    SalesJobsTests.AddLine(sale, "A", 1, 0m);
                    SalesJobsTests.AddLine(sale, "B", 1, 0m);
                    SalesDocumentDetail cashIn = sale.CurrentDocument.Details.Single(x => x.ItemKeyId == "B");
                    cashIn.Item = cashIn.Item.Clone();
                    cashIn.Item.ItemType = (int)ItemType.CashIn;
                    string blocks = "[$SalesDocument.ATCUD] [$SalesDocument.QRCode]\n" + string.Concat(Enumerable.Range(0, 60).Select(i => "<<DBVAL=BEGIN " + i + ">>\n[#ItemKeyId]=[#Description]\n<<DBVAL=END>>\n"));
                    var layout = new Layout { ContentType = LayoutProjectType.Document, LayoutType = LayoutTypes.ListAndLabel, EntityType = typeof(SalesDocument), Content = new MemoryStream(Encoding.UTF8.GetBytes(blocks)) };

                    Assert.True(PrintEngine.Print(sale.CurrentDocument, layout, new PrintingSetting { PrintMode = PrintingMode.Print, PrinterName = "Office" }));

                    string printed = string.Concat(database.Context.GetDataTable("SELECT PrintText FROM PrinterQueue").Rows.Cast<DataRow>().Select(r => r[0]));
                    Assert.Contains("A=Item A", printed);
                    Assert.Contains("[#ItemKeyId]=Item B", printed);
                    Assert.DoesNotContain("B=Item B", printed);
                }
                finally
                {
                    IniFile.PrintSpooler = false;
                    country.SetValue(null, was);
                }
            }
        }
    }
}
