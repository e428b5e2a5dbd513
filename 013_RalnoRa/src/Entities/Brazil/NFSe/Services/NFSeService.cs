using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using RalnoRa.Business.Brazil.NFe.Base.Services;
using RalnoRa.Entities.Brazil.NFCe.Services;

namespace RalnoRa.Entities.Brazil.NFSe.Services
{
    /// <summary>
    /// SOAP 1.1 client of a city's NFS-e web service. The message is sent inside the request tag,
    /// with the given SOAP action, and the first element named as the response tag is returned.
    /// The client certificate is presented during the TLS handshake.
    /// </summary>
    public class NFSeService : INFeService, INFCeService
    {
        private readonly string _url;
        private readonly X509Certificate _certificate;
        private readonly int _timeout;
        private readonly string _action;
        private readonly string _tag;
        private readonly string _responseTag;

        public NFSeService(string url, X509Certificate certificado, int timeOut, string action, string tag, string responseTag)
        {
            _url = url;
            _certificate = certificado;
            _timeout = timeOut;
            _action = action;
            _tag = tag;
            _responseTag = responseTag;
        }

        public XmlNode Execute(XmlNode nfeDadosMsg)
        {
            var envelope = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<" + _tag + ">" + nfeDadosMsg.OuterXml + "</" + _tag + ">"
                + "</soap:Body></soap:Envelope>";

            var request = (HttpWebRequest)WebRequest.Create(_url);
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", _action);
            request.Timeout = _timeout;
            if (_certificate != null)
            {
                request.ClientCertificates.Add(_certificate);
            }

            var body = Encoding.UTF8.GetBytes(envelope);
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            var reply = new XmlDocument();
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                reply.LoadXml(reader.ReadToEnd());
            }

            foreach (XmlNode node in reply.GetElementsByTagName("*"))
            {
                if (node.LocalName == _responseTag)
                {
                    return node;
                }
            }
            return null;
        }
    }
}
