using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>
    /// Sends a transport document (GR, GT, GA, GC, GD) to the AT's transport documents service
    /// before the goods leave, with the company, the customer (or supplier), the load and unload
    /// places, the start of the transport and the lines, under the AT user of the configuration.
    /// </summary>
    public class TransportationWebService
    {
        public const string ServicePath = "sgdtws/documentosTransporte";
        private static readonly XNamespace Dt = "https://servicos.portaldasfinancas.gov.pt/sgdtws/documentosTransporte/";
        private readonly ItemTransactionDocument _document;

        public TransportationWebService(ItemTransactionDocument document)
        {
            _document = document;
        }

        /// <summary>
        /// For a document saved as header and lines (the POS's DocumentsHeaders/DocumentsBodys).
        /// </summary>
        public TransportationWebService(DocumentHeaderBE header, List<DocumentBodyBE> bodies)
            : this(new SalesDocumentProvider().BuildFromOldEntities<SalesDocument>(header, bodies))
        {
        }

        /// <summary>
        /// The AT's answer as [status, return code, message, document number, AT code]: status "OK"
        /// when accepted (code 0), "NOK" when refused, "TIMEOUT: ..." or "ERROR: ..." when the
        /// call failed; null when the service answered nothing.
        /// </summary>
        public List<string> ValidaEnvio()
        {
            try
            {
                XConfigBE config = GlobalVars.GlobalXConfigBE;
                var client = new ATWebServiceClient(config.UsernameAT, TransportationDocumentManager.Decrypt(config.PasswordAT, config.UsernameAT));
                XElement answer = client.Call(ServicePath, Dt.NamespaceName, Request());
                if (answer == null)
                    return null;

                string code = Value(answer, "ReturnCode");
                return new List<string> { code == "0" ? "OK" : "NOK", code, Value(answer, "ReturnMessage"), Value(answer, "DocumentNumber"), Value(answer, "ATDocCodeID") };
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.Timeout)
            {
                Log.Write(ex);
                return new List<string> { "TIMEOUT: " + ex.Message, string.Empty, ex.Message, string.Empty, string.Empty };
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                return new List<string> { "ERROR: " + ex.Message, string.Empty, ex.Message, string.Empty, string.Empty };
            }
        }

        private XElement Request()
        {
            ItemTransactionDocument document = _document;
            Entity entity = document.Entity;
            bool supplier = document is PurchaseDocument;
            Address address = document.Address != null && !string.IsNullOrWhiteSpace(document.Address.Line1)
                ? document.Address
                : new Address { Line1 = entity.Address, City = entity.City, PostalCode = entity.PostalCode, Country = entity.Country };

            return new XElement(Dt + "envioDocumentoTransporteRequestElem",
                new XAttribute(XNamespace.Xmlns + "dt", Dt.NamespaceName),
                new XElement("TaxRegistrationNumber", SolroMex.ClientVat?.Trim()),
                new XElement("CompanyName", SolroMex.ClientFiscalName),
                AddressElement("CompanyAddress", new Address { Line1 = SolroMex.ClientAddress, City = SolroMex.ClientCity, PostalCode = SolroMex.ClientPostalCode, Country = "PT" }),
                new XElement("DocumentNumber", document.DocumentIdentifier),
                new XElement("MovementStatus", MovementStatus.N.ToString()),
                new XElement("MovementDate", document.CreateDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)),
                new XElement("MovementType", document.TypeEntity.InvoiceType),
                new XElement(supplier ? ItemChoiceType.SupplierTaxID.ToString() : ItemChoiceType.CustomerTaxID.ToString(), entity.Vat),
                AddressElement("CustomerAddress", address),
                new XElement("CustomerName", entity.Name),
                AddressElement("AddressTo", document.UnloadPlace),
                AddressElement("AddressFrom", document.LoadPlace),
                new XElement("MovementStartTime", document.LoadPlaceDate.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture)),
                document.Details.Where(x => x.Item != null).Select(x => new XElement("Line",
                    new XElement("ProductDescription", string.IsNullOrEmpty(x.Description) ? x.Item.Description : x.Description),
                    new XElement("Quantity", Math.Abs(x.Quantity).ToString("0.######", CultureInfo.InvariantCulture)),
                    new XElement("UnitOfMeasure", string.IsNullOrEmpty(x.Item.UnitOfSaleShortName) ? "UN" : x.Item.UnitOfSaleShortName),
                    new XElement("UnitPrice", Math.Abs(x.NetPrice(false)).ToString("0.######", CultureInfo.InvariantCulture)))));
        }

        private static XElement AddressElement(string name, Address address)
        {
            if (address == null)
                return null;
            return new XElement(name,
                new XElement("Addressdetail", address.Line1),
                new XElement("City", address.City),
                new XElement("PostalCode", address.PostalCode),
                new XElement("Country", string.IsNullOrEmpty(address.Country) ? "PT" : address.Country));
        }

        private static string Value(XElement answer, string name)
        {
            return answer.Descendants().FirstOrDefault(x => x.Name.LocalName == name)?.Value ?? string.Empty;
        }
    }
}
