using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using RalnoRa.Entities.SAFT;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Checks of an exported SAF-T file (Portugal, Angola) and of the stock file before they are
    /// handed in: the schema, when the official XSD of the file's namespace is in SchemaFolder;
    /// the header's mandatory fields; the control totals of the source documents (number of
    /// documents; debit and credit of the lines, without cancelled documents, nor invoiced ones for
    /// invoices and working documents). Each check returns the problems found, one per line, or
    /// an empty text when the file passes.
    /// </summary>
    public partial class SaftBO
    {
        public const string PortugalNamespace = "urn:OECD:StandardAuditFile-Tax:PT_1.04_01";
        public const string AngolaNamespace = "urn:OECD:StandardAuditFile-Tax:AO_1.01_01";
        public const string StockNamespace = "urn:StockFile:PT_1_02";

        private static readonly string[] HeaderElements =
        {
            "AuditFileVersion", "CompanyID", "TaxRegistrationNumber", "TaxAccountingBasis", "CompanyName",
            "CompanyAddress", "FiscalYear", "StartDate", "EndDate", "CurrencyCode", "DateCreated", "TaxEntity",
            "ProductCompanyTaxID", "SoftwareCertificateNumber", "ProductID", "ProductVersion"
        };

        /// <summary>The folder of the official schemas (*.xsd), matched to a file by target namespace.</summary>
        public static string SchemaFolder { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schemas", "SAFT");

        public string ValidateSaft(string fullPath)
        {
            return ValidateAuditFile(fullPath, PortugalNamespace, false);
        }

        /// <summary>The Angolan file; a sales file must carry its invoices.</summary>
        public string ValidateSaftAO(string fullPath, bool isSalesFile)
        {
            return ValidateAuditFile(fullPath, AngolaNamespace, isSalesFile);
        }

        /// <summary>
        /// The stock file (XML or CSV): header (XML only) and lines: product code, description,
        /// number code and unit present, no code twice, no negative closing quantity.
        /// </summary>
        public string ValidateStock(string fullPath)
        {
            if (!File.Exists(fullPath))
                return "File not found: " + fullPath;

            var errors = new List<string>();
            StockFile file;
            try
            {
                if (string.Equals(Path.GetExtension(fullPath), ".csv", StringComparison.OrdinalIgnoreCase))
                {
                    file = StockFile.DeserializeFromCsv(fullPath);
                }
                else
                {
                    errors.AddRange(SchemaErrors(fullPath, StockNamespace));
                    file = StockFile.Deserialize(fullPath);
                    CheckStockHeader(file?.StockHeader, errors);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                errors.Add(ex.InnerException?.Message ?? ex.Message);
                return string.Join(Environment.NewLine, errors);
            }

            if (file == null)
            {
                errors.Add("The stock file could not be read.");
                return string.Join(Environment.NewLine, errors);
            }

            var codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            int number = 0;
            foreach (Stock stock in file.Stock ?? new List<Stock>())
            {
                number++;
                string where = "Stock " + number + " (" + stock.ProductCode + ")";
                if (string.IsNullOrWhiteSpace(stock.ProductCode))
                    errors.Add(where + ": ProductCode is empty.");
                else if (!codes.Add(stock.ProductCode))
                    errors.Add(where + ": ProductCode appears more than once.");
                if (string.IsNullOrWhiteSpace(stock.ProductDescription))
                    errors.Add(where + ": ProductDescription is empty.");
                if (string.IsNullOrWhiteSpace(stock.ProductNumberCode))
                    errors.Add(where + ": ProductNumberCode is empty.");
                if (string.IsNullOrWhiteSpace(stock.UnitOfMeasure))
                    errors.Add(where + ": UnitOfMeasure is empty.");
                if (stock.ClosingStockQuantity < 0)
                    errors.Add(where + ": ClosingStockQuantity is negative.");
            }
            return string.Join(Environment.NewLine, errors);
        }

        private static void CheckStockHeader(StockHeader header, List<string> errors)
        {
            if (header == null)
            {
                errors.Add("StockHeader is missing.");
                return;
            }
            if (string.IsNullOrWhiteSpace(header.FileVersion))
                errors.Add("StockHeader/FileVersion is empty.");
            if (!IsPortugueseVat(header.TaxRegistrationNumber))
                errors.Add("StockHeader/TaxRegistrationNumber is not a 9-digit number.");
            if (header.FiscalYear != header.EndDate.Year)
                errors.Add("StockHeader/FiscalYear is not the year of EndDate.");
        }

        private string ValidateAuditFile(string fullPath, string expectedNamespace, bool requireSales)
        {
            if (!File.Exists(fullPath))
                return "File not found: " + fullPath;

            XDocument document;
            try
            {
                document = XDocument.Load(fullPath, LoadOptions.SetLineInfo);
            }
            catch (XmlException ex)
            {
                return "Line " + ex.LineNumber + ": " + ex.Message;
            }

            var errors = new List<string>();
            XElement root = document.Root;
            XNamespace ns = root.Name.Namespace;
            if (root.Name.LocalName != "AuditFile")
                errors.Add("The root element is " + root.Name.LocalName + ", not AuditFile.");
            if (ns.NamespaceName != expectedNamespace)
                errors.Add("The namespace is '" + ns.NamespaceName + "', not '" + expectedNamespace + "'.");
            errors.AddRange(SchemaErrors(fullPath, ns.NamespaceName));

            CheckHeader(root.Element(ns + "Header"), ns, expectedNamespace == PortugalNamespace, errors);
            if (root.Element(ns + "MasterFiles") == null)
                errors.Add("MasterFiles is missing.");

            XElement sources = root.Element(ns + "SourceDocuments");
            XElement sales = sources?.Element(ns + "SalesInvoices");
            if (sales != null)
                CheckTotals(sales, ns, "Invoice", "InvoiceStatus", true, errors);
            else if (requireSales)
                errors.Add("SourceDocuments/SalesInvoices is missing.");

            XElement working = sources?.Element(ns + "WorkingDocuments");
            if (working != null)
                CheckTotals(working, ns, "WorkDocument", "WorkStatus", true, errors);

            XElement payments = sources?.Element(ns + "Payments");
            if (payments != null)
                CheckTotals(payments, ns, "Payment", "PaymentStatus", false, errors);

            return string.Join(Environment.NewLine, errors);
        }

        private static void CheckHeader(XElement header, XNamespace ns, bool portugal, List<string> errors)
        {
            if (header == null)
            {
                errors.Add("Header is missing.");
                return;
            }
            foreach (string name in HeaderElements)
            {
                XElement element = header.Element(ns + name);
                if (element == null || (!element.HasElements && string.IsNullOrWhiteSpace(element.Value)))
                    errors.Add("Header/" + name + " is missing or empty." + LineOf(header));
            }
            if (portugal && header.Element(ns + "TaxRegistrationNumber") != null && !IsPortugueseVat(header.Element(ns + "TaxRegistrationNumber").Value))
                errors.Add("Header/TaxRegistrationNumber is not a 9-digit number.");

            if (DateTime.TryParse(header.Element(ns + "StartDate")?.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime start)
                && DateTime.TryParse(header.Element(ns + "EndDate")?.Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime end)
                && start > end)
                errors.Add("Header/StartDate is after EndDate.");
        }

        /// <summary>
        /// NumberOfEntries counts every document; TotalDebit and TotalCredit add the lines of the
        /// documents not cancelled ("A") nor, when excludeInvoiced, invoiced ("F").
        /// </summary>
        private static void CheckTotals(XElement section, XNamespace ns, string documentName, string statusName, bool excludeInvoiced, List<string> errors)
        {
            List<XElement> documents = section.Elements(ns + documentName).ToList();
            string sectionName = section.Name.LocalName;

            if (int.TryParse(section.Element(ns + "NumberOfEntries")?.Value, out int entries) && entries != documents.Count)
                errors.Add(sectionName + "/NumberOfEntries is " + entries + " but the file has " + documents.Count + " " + documentName + " elements.");

            decimal debit = 0, credit = 0;
            foreach (XElement document in documents)
            {
                string status = document.Element(ns + "DocumentStatus")?.Element(ns + statusName)?.Value;
                if (status == "A" || (excludeInvoiced && status == "F"))
                    continue;
                foreach (XElement line in document.Elements(ns + "Line"))
                {
                    debit += Amount(line.Element(ns + "DebitAmount"));
                    credit += Amount(line.Element(ns + "CreditAmount"));
                }
            }

            CompareTotal(section.Element(ns + "TotalDebit"), debit, sectionName + "/TotalDebit", errors);
            CompareTotal(section.Element(ns + "TotalCredit"), credit, sectionName + "/TotalCredit", errors);
        }

        private static void CompareTotal(XElement element, decimal sum, string name, List<string> errors)
        {
            if (element == null)
            {
                errors.Add(name + " is missing.");
                return;
            }
            decimal declared = Amount(element);
            if (Math.Abs(declared - sum) > 0.01m)
                errors.Add(name + " is " + declared.ToString(CultureInfo.InvariantCulture) + " but the lines add up to " + sum.ToString(CultureInfo.InvariantCulture) + "." + LineOf(element));
        }

        private static decimal Amount(XElement element)
        {
            return element != null && decimal.TryParse(element.Value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal value) ? value : 0;
        }

        private static bool IsPortugueseVat(string vat)
        {
            return vat != null && vat.Trim().Length == 9 && vat.Trim().All(char.IsDigit);
        }

        private static string LineOf(XElement element)
        {
            return element is IXmlLineInfo info && info.HasLineInfo() ? " (line " + info.LineNumber + ")" : string.Empty;
        }

        /// <summary>The schema errors of the file, when a schema of that namespace is in SchemaFolder.</summary>
        private static IEnumerable<string> SchemaErrors(string fullPath, string targetNamespace)
        {
            var errors = new List<string>();
            if (string.IsNullOrEmpty(SchemaFolder) || !Directory.Exists(SchemaFolder))
                return errors;

            var schemas = new XmlSchemaSet();
            foreach (string file in Directory.GetFiles(SchemaFolder, "*.xsd"))
            {
                try
                {
                    using (XmlReader reader = XmlReader.Create(file, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                    {
                        XmlSchema schema = XmlSchema.Read(reader, null);
                        if (schema.TargetNamespace == targetNamespace)
                            schemas.Add(schema);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write("SAF-T schema " + file + " could not be read", ex);
                }
            }
            if (schemas.Count == 0)
                return errors;

            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema, Schemas = schemas };
            settings.ValidationEventHandler += (sender, e) =>
                errors.Add("Line " + e.Exception?.LineNumber + ": " + e.Message);
            using (XmlReader reader = XmlReader.Create(fullPath, settings))
            {
                while (reader.Read())
                {
                }
            }
            return errors;
        }
    }
}
