using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Serialization;
using RalnoRa.Entities.Brazil.NFCe.Elements;
using RalnoRa.Entities.Brazil.NFCe.Services.ServiceBase;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;
using RalnoRa.Entities.Brazil.NFSe.SchemaClasses.SP;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.NFSe.Messages
{
    /// <summary>
    /// A lot with one RPS for the São Paulo NFS-e service (PedidoEnvioLoteRPS): the header and the
    /// RPS, signed as a whole by the provider's certificate. The service address is the NFS-e
    /// setting ServiceUrl.
    /// </summary>
    public class NFSeDelivery : NFeElementContext<PedidoEnvioLoteRPS>
    {
        public PedidoEnvioLoteRPSCabecalho Header;
        public tpRPS Document;
        public SignatureType Signature;

        public override string DestinationAddress
        {
            get { return GlobalVars.GlobalNfseConfig?.ServiceUrl; }
        }

        /// <summary>
        /// Sends the lot to the city's lot service (EnvioLoteRPS) and returns its answer
        /// (RetornoEnvioLoteRPS), or null when none came.
        /// </summary>
        public override string Send()
        {
            var doc = new XmlDocument();
            doc.LoadXml(ToXMLString());
            var reply = NFeServiceFactory.CreateNFSeService(DestinationAddress, Certificate, Timeout,
                "http://www.prefeitura.sp.gov.br/nfe/ws/envioLoteRPS", "EnvioLoteRPSRequest", "RetornoXML").Execute(doc);
            if (reply == null)
            {
                return null;
            }
            return reply.FirstChild is XmlElement ? reply.InnerXml : reply.InnerText;
        }

        public override PedidoEnvioLoteRPS ToBasic()
        {
            return new PedidoEnvioLoteRPS
            {
                Cabecalho = Header,
                RPS = Document == null ? new tpRPS[0] : new[] { Document },
                Signature = Signature
            };
        }

        /// <summary>
        /// Signs the whole request (enveloped signature of the document, reference ""), as the
        /// lot layout asks; the signature is kept in Signature.
        /// </summary>
        public void Sign()
        {
            Signature = null;
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(ToXMLString());

            var signedXml = new SignedXml(doc) { SigningKey = Certificate.PrivateKey };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;

            var reference = new Reference(string.Empty) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            signedXml.AddReference(reference);

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(Certificate));
            signedXml.KeyInfo = keyInfo;

            signedXml.ComputeSignature();

            using (var reader = new XmlNodeReader(signedXml.GetXml()))
            {
                Signature = (SignatureType)new XmlSerializer(typeof(SignatureType)).Deserialize(reader);
            }
        }
    }
}
