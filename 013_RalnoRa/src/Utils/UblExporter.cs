using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RalnoRa.Entities;
using RalnoRa.Business;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Writes a sales document as a UBL 2.1 invoice (credit note for a rectifying document) in the
    /// CIUS-PT form that public entities receive: the seller (the licensed company), the buyer,
    /// the lines with their VAT, the VAT totals and the amounts; the document's PDF goes with it
    /// as an embedded attachment when given.
    /// </summary>
    public static class UblExporter
    {
        private static readonly XNamespace Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        private static readonly XNamespace Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        private const string CustomizationId = "urn:cen.eu:en16931:2017#compliant#urn:feap.gov.pt:CIUS-PT:2.1.1";

        public static FunctionResponse<string> Export(SalesDocument document, string attachedPdf)
        {
            var response = new FunctionResponse<string>();
            try
            {
                bool creditNote = document.TypeEntity != null && document.TypeEntity.IsRectifyingFiscalDocument() && document.TypeEntity.InvoiceType == "NC";
                XNamespace root = creditNote ? "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2" : "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
                string currency = document.Currency?.KeyId ?? GlobalVars.GlobalCurrency?.KeyId ?? "EUR";

                var ubl = new XElement(root + (creditNote ? "CreditNote" : "Invoice"),
                    new XAttribute(XNamespace.Xmlns + "cbc", Cbc), new XAttribute(XNamespace.Xmlns + "cac", Cac),
                    new XElement(Cbc + "CustomizationID", CustomizationId),
                    new XElement(Cbc + "ID", document.DocumentIdentifier),
                    new XElement(Cbc + "IssueDate", document.CreateDate.ToString("yyyy-MM-dd")),
                    document.DueDate > DateTime.MinValue && !creditNote ? new XElement(Cbc + "DueDate", document.DueDate.ToString("yyyy-MM-dd")) : null,
                    new XElement(Cbc + (creditNote ? "CreditNoteTypeCode" : "InvoiceTypeCode"), creditNote ? "381" : "380"),
                    string.IsNullOrEmpty(document.ATCUD) ? null : new XElement(Cbc + "Note", "ATCUD:" + document.ATCUD),
                    new XElement(Cbc + "DocumentCurrencyCode", currency),
                    Attachment(attachedPdf),
                    new XElement(Cac + "AccountingSupplierParty", Party(SolroMex.ClientFiscalName, SolroMex.ClientVat, SolroMex.ClientAddress, SolroMex.ClientCity, SolroMex.ClientPostalCode, "PT")),
                    new XElement(Cac + "AccountingCustomerParty", Party(document.Entity?.Name, document.Entity?.Vat, document.Entity?.Address, document.Entity?.City, document.Entity?.PostalCode, "PT")),
                    TaxTotal(document, currency),
                    new XElement(Cac + "LegalMonetaryTotal",
                        Amount("LineExtensionAmount", document.TotalNetAmount, currency),
                        Amount("TaxExclusiveAmount", document.TotalNetAmount, currency),
                        Amount("TaxInclusiveAmount", document.TotalAmount, currency),
                        Amount("PayableAmount", document.TotalAmount, currency)),
                    document.Details.Select((line, i) => new XElement(Cac + (creditNote ? "CreditNoteLine" : "InvoiceLine"),
                        new XElement(Cbc + "ID", i + 1),
                        new XElement(Cbc + (creditNote ? "CreditedQuantity" : "InvoicedQuantity"), new XAttribute("unitCode", "C62"), Number(Math.Abs(line.Quantity))),
                        Amount("LineExtensionAmount", Math.Abs(line.TotalNetAmount), currency),
                        new XElement(Cac + "Item",
                            new XElement(Cbc + "Name", line.Description),
                            new XElement(Cac + "SellersItemIdentification", new XElement(Cbc + "ID", line.ItemKeyId)),
                            TaxCategory(line.DefaultTaxRate)),
                        new XElement(Cac + "Price", Amount("PriceAmount", line.Quantity == 0 ? 0 : Math.Abs(line.TotalNetAmount / line.Quantity), currency)))));

                response.ResponseData = new XDocument(new XDeclaration("1.0", "UTF-8", null), ubl).ToString();
                response.Success = true;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.AppendError(e.Message);
            }
            return response;
        }

        private static XElement Attachment(string pdf)
        {
            if (string.IsNullOrEmpty(pdf) || !File.Exists(pdf))
                return null;
            return new XElement(Cac + "AdditionalDocumentReference",
                new XElement(Cbc + "ID", Path.GetFileName(pdf)),
                new XElement(Cac + "Attachment", new XElement(Cbc + "EmbeddedDocumentBinaryObject",
                    new XAttribute("mimeCode", "application/pdf"), new XAttribute("filename", Path.GetFileName(pdf)), Convert.ToBase64String(File.ReadAllBytes(pdf)))));
        }

        private static XElement Party(string name, string vat, string address, string city, string postalCode, string country)
        {
            return new XElement(Cac + "Party",
                new XElement(Cac + "PostalAddress",
                    new XElement(Cbc + "StreetName", address ?? string.Empty),
                    new XElement(Cbc + "CityName", city ?? string.Empty),
                    new XElement(Cbc + "PostalZone", postalCode ?? string.Empty),
                    new XElement(Cac + "Country", new XElement(Cbc + "IdentificationCode", country))),
                new XElement(Cac + "PartyTaxScheme", new XElement(Cbc + "CompanyID", country + vat), new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT"))),
                new XElement(Cac + "PartyLegalEntity", new XElement(Cbc + "RegistrationName", name ?? string.Empty)));
        }

        private static XElement TaxTotal(SalesDocument document, string currency)
        {
            var byRate = document.Details.GroupBy(x => x.DefaultTaxRate).Select(g => new XElement(Cac + "TaxSubtotal",
                Amount("TaxableAmount", Math.Abs(g.Sum(x => x.TotalNetAmount)), currency),
                Amount("TaxAmount", Math.Abs(g.Sum(x => x.TotalTaxAmount)), currency),
                TaxCategory(g.Key, "TaxCategory")));
            return new XElement(Cac + "TaxTotal", Amount("TaxAmount", Math.Abs(document.TotalTaxAmount), currency), byRate);
        }

        private static XElement TaxCategory(decimal rate, string element = "ClassifiedTaxCategory")
        {
            return new XElement(Cac + element,
                new XElement(Cbc + "ID", rate == 0 ? "E" : "S"),
                new XElement(Cbc + "Percent", Number(rate)),
                new XElement(Cac + "TaxScheme", new XElement(Cbc + "ID", "VAT")));
        }

        private static XElement Amount(string name, decimal value, string currency)
        {
            return new XElement(Cbc + name, new XAttribute("currencyID", currency), Number(Math.Round(value, 2)));
        }

        private static string Number(decimal value)
        {
            return value.ToString("0.00##", CultureInfo.InvariantCulture);
        }
    }
}
