using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Model;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.GC
{
    /// <summary>
    /// The scheduled SAF-T export (TaskScheduleSAFT's task, as the task scheduler runs it) of a
    /// Portuguese licence with the back office's documents chosen: the month's file is written
    /// through the core's exporter, with the sale stored that month.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SaftTaskJobTests
    {
        [Fact]
        public void ScheduledExportWritesTheMonthsFile()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "saft-" + Guid.NewGuid().ToString("N"))).FullName;
            // Behind the licence: a Portuguese, licensed installation with its company.
            var licence = new[] { ("_clientCountryCode", (object)351), ("_isDemo", false), ("_clientVat", "503504505"), ("_clientFiscalName", "Empresa") }
                .Select(x => (Field: typeof(SolroMex).GetField(x.Item1, BindingFlags.Static | BindingFlags.NonPublic), Value: x.Item2)).ToList();
            var was = licence.Select(x => x.Field.GetValue(null)).ToList();
            licence.ForEach(x => x.Field.SetValue(null, x.Value));
            using (var database = new SalesDatabase())
            {
                try
                {
                    var series = new DocumentSeriesProvider(database.Context);
                    XConfigDocumentsSeriesBE serie = series.Get(1);
                    serie.CertificationNumber = 2123;
                    Assert.True(series.Save(serie, false));
                    SalesDocumentManager sale = SalesJobsTests.NewSale(database.Context);
                    SalesJobsTests.AddLine(sale, "A", 2, 0m);
                    sale.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
                    sale.Calculate();
                    Assert.True(sale.Validate(false, false, true, false, false, false, false, true, false));
                    Assert.True(sale.Save());

                    // The settings as the scheduler stores and reads them back.
                    var scheduler = new TaskScheduleSAFT();
                    IConfig settings = scheduler.CreateSettings();
                    Assert.True(settings.Deserialize(new SendSaftSettings { Directory = folder, XDGc = true }.Serialize()));
                    var task = scheduler.CreateTask(settings);
                    task.StartTime = DateTime.Today.AddMonths(1);
                    FunctionResponse response = task.Execute(DateTime.Now);

                    Assert.True(response.Success, response.GetErrorMessage());
                    string file = Path.Combine(folder, $"SAFT_PT_{DateTime.Today.Year}_{DateTime.Today.Month}_XDGC.xml");
                    XNamespace ns = SaftBO.PortugalNamespace;
                    XElement invoice = XDocument.Load(file).Root.Element(ns + "SourceDocuments").Element(ns + "SalesInvoices").Element(ns + "Invoice");
                    Assert.Equal(new[] { "FT 1/1", "20.00" }, new[] { invoice.Element(ns + "InvoiceNo").Value, invoice.Element(ns + "DocumentTotals").Element(ns + "GrossTotal").Value });
                }
                finally
                {
                    for (int i = 0; i < licence.Count; i++)
                        licence[i].Field.SetValue(null, was[i]);
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
