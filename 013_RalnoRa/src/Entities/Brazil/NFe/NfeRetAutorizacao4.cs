using System.Xml;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using RalnoRa.Business.Brazil.NFe.Base.Services;
using RalnoRa.Entities.Brazil.NFCe.Services;

namespace RalnoRa.Entities.Brazil.NFe
{
	/// <summary>
	/// SOAP 1.2 client of the NF-e/NFC-e 4.00 web service NFeRetAutorizacao4. The certificate is presented during
	/// the TLS handshake, so the endpoint can only be reached with the issuer's client certificate.
	/// </summary>
	[WebServiceBinding (Name = "NFeRetAutorizacao4Soap12", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4")]
	public class NfeRetAutorizacao4 : SoapHttpClientProtocol, INFeService, INFCeService
	{
		public NfeRetAutorizacao4 (string url, X509Certificate certificado, int timeOut)
		{
			SoapVersion = SoapProtocolVersion.Soap12;
			this.Url = url;
			this.Timeout = timeOut;
			this.ClientCertificates.Add(certificado);
		}

		/// <summary>
		/// Bare parameter style means nfeDadosMsg is the whole message body, and the single result
		/// is the returned body element.
		/// </summary>
		[SoapDocumentMethod ("http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4/nfeRetAutorizacaoLote", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement ("nfeResultMsg", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4")]
		public XmlNode nfeRetAutorizacaoLote ([XmlElement (Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeRetAutorizacao4")] XmlNode nfeDadosMsg)
		{
			object[] results = this.Invoke ("nfeRetAutorizacaoLote", new object[]{nfeDadosMsg});
			return (XmlNode)results [0];
		}

		public XmlNode Execute (XmlNode nfeDadosMsg)
		{
			return nfeRetAutorizacaoLote(nfeDadosMsg);
		}
	}
}
