using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace RalnoRa.Service.Vies
{
    /// <summary>
    /// SOAP client of the European Commission's VAT number check (VIES, operation checkVat): it
    /// tells whether a VAT number is valid and gives the trader's name and address. The service's
    /// address is the setting ServiceUrl (a run points it at this machine).
    /// </summary>
    [WebServiceBinding(Name = "checkVatBinding", Namespace = "urn:ec.europa.eu:taxud:vies:services:checkVat")]
    public class checkVatService : SoapHttpClientProtocol
    {
        public static string ServiceUrl { get; set; } = "https://vies.example/taxation_customs/vies/services/checkVatService";

        public checkVatService()
        {
            Url = ServiceUrl;
        }

        /// <summary>
        /// Checks countryCode + vatNumber; returns the date of the answer (yyyy-MM-dd).
        /// </summary>
        [SoapDocumentMethod("",
            RequestNamespace = "urn:ec.europa.eu:taxud:vies:services:checkVat:types",
            ResponseNamespace = "urn:ec.europa.eu:taxud:vies:services:checkVat:types",
            Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
        [return: XmlElement("requestDate")]
        public string checkVat(ref string countryCode, ref string vatNumber, out bool valid, out string name, out string address)
        {
            object[] results = Invoke("checkVat", new object[] { countryCode, vatNumber });
            countryCode = (string)results[1];
            vatNumber = (string)results[2];
            valid = (bool)results[3];
            name = (string)results[4];
            address = (string)results[5];
            return (string)results[0];
        }
    }
}
