using System;
using System.Collections.Generic;
using System.IO;
using RalnoRa.Business.Exportation;
using RalnoRa.Entities.SAFT;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    public class SaftValidationTests
    {
        private const string Header =
            "<Header><AuditFileVersion>1.04_01</AuditFileVersion><CompanyID>500000000</CompanyID>" +
            "<TaxRegistrationNumber>500000000</TaxRegistrationNumber><TaxAccountingBasis>F</TaxAccountingBasis>" +
            "<CompanyName>Loja</CompanyName><CompanyAddress><AddressDetail>Rua 1</AddressDetail><City>Braga</City>" +
            "<PostalCode>4700-000</PostalCode><Country>PT</Country></CompanyAddress><FiscalYear>2026</FiscalYear>" +
            "<StartDate>2026-01-01</StartDate><EndDate>2026-01-31</EndDate><CurrencyCode>EUR</CurrencyCode>" +
            "<DateCreated>2026-02-01</DateCreated><TaxEntity>Global</TaxEntity><ProductCompanyTaxID>500000001</ProductCompanyTaxID>" +
            "<SoftwareCertificateNumber>1</SoftwareCertificateNumber><ProductID>POS/Maker</ProductID><ProductVersion>1</ProductVersion></Header>";

        private static string AuditFile(int entries, string totalCredit)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><AuditFile xmlns=\"urn:OECD:StandardAuditFile-Tax:PT_1.04_01\">" + Header +
                "<MasterFiles/><SourceDocuments><SalesInvoices><NumberOfEntries>" + entries + "</NumberOfEntries>" +
                "<TotalDebit>0.00</TotalDebit><TotalCredit>" + totalCredit + "</TotalCredit>" +
                Invoice("FT 1/1", "N", "10.00") + Invoice("FT 1/2", "A", "5.00") +
                "</SalesInvoices></SourceDocuments></AuditFile>";
        }

        private static string Invoice(string number, string status, string credit)
        {
            return "<Invoice><InvoiceNo>" + number + "</InvoiceNo><DocumentStatus><InvoiceStatus>" + status +
                "</InvoiceStatus></DocumentStatus><Line><LineNumber>1</LineNumber><CreditAmount>" + credit + "</CreditAmount></Line></Invoice>";
        }

        [Fact]
        public void ExportedFileIsRefusedWhenItsControlTotalsDoNotMatchItsDocuments()
        {
            string path = Path.GetTempFileName();
            try
            {
                var manager = new SaftExportationManager();

                // The cancelled invoice counts as an entry but not in the credit total.
                File.WriteAllText(path, AuditFile(2, "10.00"));
                Assert.True(manager.ValidateSAFT(path));

                File.WriteAllText(path, AuditFile(3, "15.00"));
                Exception refused = Assert.Throws<Exception>(() => manager.ValidateSAFT(path));
                Assert.Contains("SalesInvoices/NumberOfEntries", refused.Message);
                Assert.Contains("SalesInvoices/TotalCredit", refused.Message);
            }
            finally { File.Delete(path); }
        }

        [Fact]
        public void StockFileIsRefusedWhenAProductCodeRepeats()
        {
            // The program loads its phrases at start; the enum display names read them.
            if (Localization.Language == null)
                Localization.Language = new Languages();
            string path = Path.GetTempFileName() + ".xml";
            try
            {
                var file = new StockFile
                {
                    StockHeader = new StockHeader { FileVersion = "1_02", TaxRegistrationNumber = "500000000", FiscalYear = 2026, EndDate = new DateTime(2026, 12, 31) },
                    Stock = new List<Stock> { Item("A1"), Item("B2") }
                };
                Assert.True(file.Serialize(path));
                Assert.True(new SaftExportationManager().ValidateStock(path));

                file.Stock.Add(Item("A1"));
                Assert.True(file.Serialize(path));
                Exception refused = Assert.Throws<Exception>(() => new SaftExportationManager().ValidateStock(path));
                Assert.Contains("A1", refused.Message);
            }
            finally { File.Delete(path); }
        }

        private static Stock Item(string code)
        {
            return new Stock { ProductCategory = ProductCategory.M, ProductCode = code, ProductDescription = "Item " + code, ProductNumberCode = code, ClosingStockQuantity = 3, UnitOfMeasure = "UN" };
        }
    }
}
