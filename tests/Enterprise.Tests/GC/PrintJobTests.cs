using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Enterprise.Tests.Core;
using evrilix.ListLabel25;
using RalnoRa.Data;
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
    }
}
