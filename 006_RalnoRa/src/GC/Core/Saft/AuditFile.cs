using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using RalnoRa.GC.Core.Saft;

namespace RalnoRa.GC.Core
{
    /// <summary>
    /// A SAF-T (PT) tax audit file as the import wizard reads it: the header, the customers,
    /// suppliers and products of the master files and the sales invoices of the source documents.
    /// Only these members are read; the rest of the file is skipped.
    /// </summary>
    [XmlRoot("AuditFile")]
    public class AuditFile
    {
        public Header Header { get; set; }

        public MasterFiles MasterFiles { get; set; }

        public SourceDocuments SourceDocuments { get; set; }

        /// <summary>
        /// Reads the file in the namespace its root names, so every SAF-T (PT) version is read.
        /// </summary>
        public static AuditFile Load(string path)
        {
            string ns;
            using (XmlReader reader = XmlReader.Create(path))
            {
                reader.MoveToContent();
                ns = reader.NamespaceURI;
            }

            using (FileStream stream = File.OpenRead(path))
            {
                return (AuditFile)new XmlSerializer(typeof(AuditFile), ns).Deserialize(stream);
            }
        }
    }
}

namespace RalnoRa.GC.Core.Saft
{
    public class Header
    {
        public string AuditFileVersion { get; set; }
        public string CompanyID { get; set; }
        public string TaxRegistrationNumber { get; set; }
        public string CompanyName { get; set; }
        public string FiscalYear { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }

    public class MasterFiles
    {
        [XmlElement("Customer")]
        public List<Customer> Customer { get; set; } = new List<Customer>();

        [XmlElement("Supplier")]
        public List<Supplier> Supplier { get; set; } = new List<Supplier>();

        [XmlElement("Product")]
        public List<Product> Product { get; set; } = new List<Product>();
    }

    public class SaftAddress
    {
        public string AddressDetail { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    public class Customer
    {
        public string CustomerID { get; set; }
        public string CustomerTaxID { get; set; }
        public string CompanyName { get; set; }
        public SaftAddress BillingAddress { get; set; }
    }

    public class Supplier
    {
        public string SupplierID { get; set; }
        public string SupplierTaxID { get; set; }
        public string CompanyName { get; set; }
        public SaftAddress BillingAddress { get; set; }
    }

    public class Product
    {
        /// <summary>P products, S services, O others, E excise, I taxes.</summary>
        public string ProductType { get; set; }
        public string ProductCode { get; set; }
        public string ProductDescription { get; set; }
        public string ProductNumberCode { get; set; }
    }

    public class SourceDocuments
    {
        public SalesInvoices SalesInvoices { get; set; }
    }

    public class SalesInvoices
    {
        [XmlElement("Invoice")]
        public List<Invoice> Invoice { get; set; } = new List<Invoice>();
    }

    public class Invoice
    {
        public string InvoiceNo { get; set; }
        public string InvoiceDate { get; set; }
        /// <summary>FT, FS, FR, ND, NC.</summary>
        public string InvoiceType { get; set; }
        public string CustomerID { get; set; }

        [XmlElement("Line")]
        public List<Line> Line { get; set; } = new List<Line>();
    }

    public class Line
    {
        public string ProductCode { get; set; }
        public string ProductDescription { get; set; }
        public decimal Quantity { get; set; }
        public decimal UnitPrice { get; set; }
    }
}
