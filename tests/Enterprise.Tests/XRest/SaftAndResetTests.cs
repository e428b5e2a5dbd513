using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Enterprise.Tests.Core;
using RalnoRa.Business;
using RalnoRa.Business.SAFT.SAFTAO;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.XRest
{
    /// <summary>
    /// What the POS's SAF-T export and its database reset rest on, on a SQLite sales database: the
    /// documents checked before the file is made, the record of the exports made, and the fiscal
    /// records kept in history tables before the reset clears them.
    /// </summary>
    [Collection(CoreSettingsCollection.Name)]
    public class SaftAndResetTests : IDisposable
    {
        private readonly SalesDatabase _db = new SalesDatabase();

        public void Dispose() => _db.Dispose();

        private void AddHeader(int number, DateTime close, string customer = "")
        {
            DbUniversal db = _db.Context;
            db.ExecuteCommand("INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, EntityKeyId, Total) VALUES (@g, 1, 1, @n, @d, @d, @c, 10);",
                new IDbDataParameter[] { db.CreateParameter("@g", Guid.NewGuid().ToString()), db.CreateParameter("@n", number), db.CreateParameter("@d", close), db.CreateParameter("@c", customer) });
        }

        private void AddLine(int number, DateTime close, string description, decimal quantity = 1)
        {
            DbUniversal db = _db.Context;
            db.ExecuteCommand("INSERT INTO DocumentsBodys (Guid, DocumentTypeId, SerieId, Number, CloseDate, ItemDescription, Quantity, RetailPrice, Deleted) VALUES (@g, 1, 1, @n, @d, @t, @q, 10, 0);",
                new IDbDataParameter[] { db.CreateParameter("@g", Guid.NewGuid().ToString()), db.CreateParameter("@n", number), db.CreateParameter("@d", close), db.CreateParameter("@t", description), db.CreateParameter("@q", quantity) });
        }

        private long Count(string table) => Convert.ToInt64(_db.Context.ExecuteScalarCommand($"SELECT COUNT(*) FROM {table};"));

        [Fact]
        public void DocumentChecksNameEachDocumentTheFileCannotTake()
        {
            var day = new DateTime(2025, 3, 1, 12, 0, 0);
            AddHeader(1, day);
            AddLine(1, day, "Bife");
            AddHeader(2, day);
            AddHeader(3, day);
            AddLine(3, day.AddDays(1), "Sopa");
            AddHeader(4, day, "C999");
            AddLine(4, day, "Vinho");
            AddHeader(5, day);
            AddLine(5, day, "Caf\u0001e");
            AddHeader(6, day);
            AddLine(6, day, "Agua", -1);

            Assert.True(SaftBO.IntegrityCheck());
            var errors = SaftBO.CheckAllDataBaseDocumentErrors();

            Assert.Equal(5, errors.Count);
            Assert.Contains(errors, e => e.Contains("sem linhas"));
            Assert.Contains(errors, e => e.Contains("outra data de fecho"));
            Assert.Contains(errors, e => e.Contains("C999"));
            Assert.Contains(errors, e => e.Contains("caracteres inválidos"));
            Assert.Contains(errors, e => e.Contains("linhas negativas"));
        }

        /// <summary>A negative line closed in the afternoon of the period's last day is among the export's negative lines.</summary>
        [Fact]
        public void NegativeLineClosedOnThePeriodsLastDayIsListed()
        {
            var day = new DateTime(2025, 3, 31);
            AddLine(7, day.AddHours(15), "Agua", -1);
            _db.Context.ExecuteCommand("UPDATE DocumentsBodys SET Total = -10;");
            Assert.Equal(7, Assert.Single(new RalnoRa.Data.Document.SaftDocumentProvider(_db.Context).GetNegativeLines(new DateTime(2025, 3, 1), day)).Number);
        }

        [Fact]
        public void OnlyAnInvoicingExportCountsAsTheDocumentsExported()
        {
            var provider = new SaftExportationProvider(_db.Context);
            Assert.False(provider.AlreadyExported());

            Assert.True(provider.Save(new SaftExportation(1, 1, default(SaftPTVersion), SaftExportation.SaftType.Inventory), true));
            Assert.False(provider.AlreadyExported());

            Assert.True(provider.Save(new SaftExportation(1, 1, default(SaftPTVersion), SaftExportation.SaftType.SimplifiedInvoicing), true));
            Assert.True(provider.AlreadyExported());
            Assert.Equal(2, provider.GetAll().Count);
        }

        [Fact]
        public void ResetKeepsEveryFiscalRecordInHistoryTablesAcrossResets()
        {
            var day = new DateTime(2025, 3, 1, 12, 0, 0);
            AddHeader(1, day);
            AddLine(1, day, "Bife");
            var history = new ClearAllDataHistoryProvider(_db.Context);

            Assert.True(history.MoveToHistoryTable());
            Assert.Equal(1, Count("DocumentsHeadersHistory"));
            Assert.Equal(1, Count("DocumentsBodysHistory"));

            // After the reset clears the documents, the next ones join the earlier ones in history.
            _db.Context.ExecuteCommand("DELETE FROM DocumentsHeaders;");
            _db.Context.ExecuteCommand("DELETE FROM DocumentsBodys;");
            AddHeader(1, day.AddDays(1));
            AddHeader(2, day.AddDays(1));
            Assert.True(history.MoveToHistoryTable());
            Assert.Equal(3, Count("DocumentsHeadersHistory"));
            Assert.Equal(1, Count("DocumentsBodysHistory"));
        }

        /// <summary>
        /// Angola's sales file as SaftUI exports it (SaftAOExportationManager): a stored invoice of
        /// two A (10.00, 23% tax included) exported for its day is read back under Angola's
        /// namespace with its number, totals and the control totals of its lines.
        /// </summary>
        [Fact]
        public void AngolanSalesFileCarriesTheStoredSaleAndItsTotals()
        {
            // The series carries the program's certification, as Angola's series wizard makes it.
            var series = new DocumentSeriesProvider(_db.Context);
            XConfigDocumentsSeriesBE serie = series.Get(1);
            serie.CertificationNumber = int.Parse(Constant.SoftwareCertificateNumber);
            Assert.True(series.Save(serie, false));
            SalesDocumentManager sale = SalesJobsTests.NewSale(_db.Context);
            SalesJobsTests.AddLine(sale, "A", 2, 0m);
            sale.SetPaymentType(GlobalVars.GlobalListPaymentType.Find(x => x.Id == 2));
            sale.Calculate();
            Assert.True(sale.Validate(false, false, true, false, false, false, false, true, false));
            Assert.True(sale.Save());
            ExportedBehindTheLicence(path =>
            {
                var exporter = new SaftAOExportationManager(DateTime.Today, DateTime.Today, path, "5417000000");
                Assert.True(exporter.ExportSalesAuditFile());

                XNamespace ns = SaftBO.AngolaNamespace;
                XElement file = XDocument.Load(path).Root;
                Assert.Equal("AO", file.Element(ns + "Header").Element(ns + "CompanyAddress").Element(ns + "Country").Value);
                XElement sales = file.Element(ns + "SourceDocuments").Element(ns + "SalesInvoices");
                XElement invoice = sales.Element(ns + "Invoice");
                Assert.Equal(new[] { "1", "16.260000" }, new[] { sales.Element(ns + "NumberOfEntries").Value, sales.Element(ns + "TotalCredit").Value });
                Assert.Equal(new[] { "FT 1/1", "123456789.C1.0" }, new[] { invoice.Element(ns + "InvoiceNo").Value, invoice.Element(ns + "CustomerID").Value });
                Assert.Equal(new[] { "16.26", "20.00" }, new[] { invoice.Element(ns + "DocumentTotals").Element(ns + "NetTotal").Value, invoice.Element(ns + "DocumentTotals").Element(ns + "GrossTotal").Value });
            });
        }

        /// <summary>
        /// Angola's purchase file (SaftUI's other AO export): the day's supplier invoice and credit
        /// note, under the supplier's own document number, with the supplier once in the master
        /// files; the credit note counts on the credit side.
        /// </summary>
        [Fact]
        public void AngolanPurchaseFileListsThePurchaseDocumentsAndTheirSupplier()
        {
            GlobalVars.GlobalListXConfigDocumentsTypes.Add(new XConfigDocumentsTypesBE { Id = 50, KeyId = "FTF", InvoiceType = "FTF", DocumentType = (int)EDocumentType.Purchase });
            GlobalVars.GlobalListXConfigDocumentsTypes.Add(new XConfigDocumentsTypesBE { Id = 51, KeyId = "NCF", InvoiceType = "NCF", DocumentType = (int)EDocumentType.Purchase });
            AddPurchase(50, "FTF", "FT 9/77", 100m);
            AddPurchase(51, "NCF", "NC 9/3", 10m);
            ExportedBehindTheLicence(path =>
            {
                Assert.True(new SaftAOExportationManager(DateTime.Today, DateTime.Today, path, "5417000000").ExportPurchaseAuditFile());

                XNamespace ns = SaftBO.AngolaNamespace;
                XElement file = XDocument.Load(path).Root;
                Assert.Equal("F1", file.Element(ns + "MasterFiles").Elements(ns + "Supplier").Single().Element(ns + "SupplierID").Value);
                XElement purchases = file.Element(ns + "SourceDocuments").Element(ns + "PurchaseInvoices");
                Assert.Equal(new[] { "2", "100.00", "10.00" }, new[] { purchases.Element(ns + "NumberOfEntries").Value, purchases.Element(ns + "TotalDebit").Value, purchases.Element(ns + "TotalCredit").Value });
                Assert.Equal(new[] { "FT 9/77", "NC 9/3" }, purchases.Elements(ns + "Invoice").Select(x => x.Element(ns + "InvoiceNo").Value));
            });
        }

        private void AddPurchase(int type, string invoiceType, string supplierNumber, decimal net)
        {
            DbUniversal db = _db.Context;
            db.ExecuteCommand("INSERT INTO DocumentsHeaders (Guid, DocumentTypeId, SerieId, Number, CreationDate, CloseDate, EntityKeyId, EntityDescription, InvoiceType, DocumentKeyId, DocReference, TotalNetAmount, TotalTaxAmount, Total) " +
                              "VALUES (@g, @t, 1, 1, @d, @d, 'F1', 'Supplier', @i, @i, @r, @n, 0, @n);",
                new IDbDataParameter[] { db.CreateParameter("@g", Guid.NewGuid().ToString()), db.CreateParameter("@t", type), db.CreateParameter("@d", DateTime.Now), db.CreateParameter("@i", invoiceType), db.CreateParameter("@r", supplierNumber), db.CreateParameter("@n", net) });
        }

        /// <summary>
        /// Runs an export to a file of its own, begun behind the licence check as a licensed (not
        /// demo) installation: a licence read by an earlier test may have left the process in demo mode.
        /// </summary>
        private static void ExportedBehindTheLicence(Action<string> export)
        {
            string path = Path.Combine(Path.GetTempPath(), "SAFT_AO_" + Guid.NewGuid().ToString("N") + ".xml");
            var demo = typeof(SolroMex).GetField("_isDemo", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            object wasDemo = demo.GetValue(null);
            demo.SetValue(null, false);
            try
            {
                export(path);
            }
            finally
            {
                demo.SetValue(null, wasDemo);
                File.Delete(path);
            }
        }

        [Fact]
        public void AngolanRegisterSendsTheDocumentStatusCode()
        {
            string normal = Newtonsoft.Json.JsonConvert.SerializeObject(new InvoiceDocument { DocumentStatus = AgtDocumentType.Normal });
            string cancelled = Newtonsoft.Json.JsonConvert.SerializeObject(new InvoiceDocument { DocumentStatus = AgtDocumentType.Cancelled });
            Assert.Contains("\"documentStatus\":\"N\"", normal);
            Assert.Contains("\"documentStatus\":\"A\"", cancelled);
        }
    }
}
