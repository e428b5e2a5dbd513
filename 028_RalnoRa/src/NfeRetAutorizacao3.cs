using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services;
using System.Web.Services.Description;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using System.Net.Security;
using RalnoRa.Entities.NFCe.Services;
namespace RalnoRa
{
	[WebServiceBinding (Name = "NfeRetAutorizacaoSoap12", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao3")]
	public class NfeRetAutorizacao3 : SoapHttpClientProtocol, INFCeService
	{
		/// <summary>
		/// The certificate is presented during the TLS handshake, so the endpoint can only be
		/// reached with the issuer's client certificate.
		/// </summary>
		public
		NfeRetAutorizacao3 (string url, X509Certificate certificado, int timeOut )
		{
			// SOAP 1.2 matches the Soap12 binding named above; the header and action are built for
			// that binding.
			SoapVersion = SoapProtocolVersion.Soap12;
			this.Url = url;
			this.Timeout = timeOut;
			this.ClientCertificates.Add(certificado);
		}

		[XmlAttribute (Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao3")]
		public nfeCabecMsg nfeCabecMsg { get; set; }

		/// <summary>
		/// The nfeCabecMsg property is sent as the SOAP header and, being InOut, is overwritten
		/// with the header from the reply.
		/// </summary>
		[SoapHeaderAttribute ("nfeCabecMsg", Direction = SoapHeaderDirection.InOut)]
		[SoapDocumentMethod ("http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao3/NfeRetAutorizacaoLote", Use = SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Bare)]
		[return: XmlElement (Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao3")]
		[WebMethod (MessageName = "nfeRetAutorizacao")]
		public XmlNode Execute ([XmlElement (Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetAutorizacao3")] XmlNode nfeDadosMsg)
		{
			// Bare parameter style means nfeDadosMsg is the whole message body, and the single
			// result is the returned body element.
			object[] results = this.Invoke ("nfeRetAutorizacao", new object[]{nfeDadosMsg});
			return (XmlNode)results [0];
		}
	}
}
