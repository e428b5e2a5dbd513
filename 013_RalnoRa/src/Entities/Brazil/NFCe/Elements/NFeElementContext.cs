using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using Ionic.Zlib;
using RalnoRa.Business.Brazil.NFe.Base.Services;
using RalnoRa.Entities.Brazil.NFCe.Services.ServiceBase;
using RalnoRa.Entities.Brazil.NFe;
using RalnoRa.Entities.Brazil.NFe.Base.SchemaClasses.v4;

namespace RalnoRa.Entities.Brazil.NFCe.Elements
{
    /// <summary>
    /// Adds the certificate, environment, state, layout version and timeout needed to sign the
    /// message and send it to a web service.
    /// </summary>
    public abstract class NFeElementContext<T> : NFCeElement<T>
    {
        public virtual X509Certificate2 Certificate { get; set; }
        public TAmb AmbientType;
        public TCodUfIBGE UFCode;
        public NFCeVersion Version;
        public int Timeout;

        public abstract string DestinationAddress { get; }

        /// <summary>
        /// The tax authority service that receives this message.
        /// </summary>
        public virtual NfeService? ServiceType
        {
            get { return null; }
        }

        /// <summary>
        /// Metodo Send realiza a comunicacao com o webservice e recebe a resposta em um objeto XmlNode
        /// </summary>
        /// <returns>Retorna XmlDocument com a resposta do servidor</returns>
        public virtual string Send()
        {
            Console.WriteLine("Sending to " + DestinationAddress + ".");

            XmlNode response;
            var doc = new XmlDocument();
            doc.LoadXml(ToXMLString());
            try
            {
                var service = NFeServiceFactory.CreateService(ServiceType.Value, DestinationAddress, Certificate, Timeout);

                // Only the authorization service takes a zipped payload; the other messages go
                // as they are.
                if (service is INFeAuthorizationService authorizationService)
                {
                    // The gzip bytes are sent as Base64; a null reply is taken to mean the zipped
                    // call is unsupported.
                    response = authorizationService.ExecuteZip(Convert.ToBase64String(Zip(doc.OuterXml)));
                    //If the state does not support Zip, then just send it raw.
                    if (response == null)
                    {
                        response = service.Execute(doc);
                    }
                }
                else
                {
                    response = service.Execute(doc);
                }
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                throw;
            }
            Console.WriteLine("\nSent:\n" + doc.OuterXml);

            if (response == null)
            {
                return null;
            }

            Console.WriteLine("\nResponse:\n" + response.OuterXml);
            return response.OuterXml;
        }

        /// <summary>
        /// Signs the element whose Id attribute is <paramref name="id"/> (enveloped, C14N, RSA-SHA1
        /// with the context certificate) and returns the signature as its schema object.
        /// </summary>
        public SignatureType Sign(string id)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(ToXMLString());

            XmlElement target = null;
            foreach (XmlElement element in doc.GetElementsByTagName("*"))
            {
                if (element.GetAttribute("Id") == id)
                {
                    target = element;
                    break;
                }
            }

            if (target == null)
            {
                throw new Exception("Não foi encontrado o elemento com a Id " + id + " para assinar.");
            }

            var signedXml = new SignedXml(doc) { SigningKey = Certificate.PrivateKey };
            signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            signedXml.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigC14NTransformUrl;

            var reference = new Reference("#" + id) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());
            signedXml.AddReference(reference);

            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(Certificate));
            signedXml.KeyInfo = keyInfo;

            signedXml.ComputeSignature();

            using (var reader = new XmlNodeReader(signedXml.GetXml()))
            {
                return (SignatureType)new XmlSerializer(typeof(SignatureType)).Deserialize(reader);
            }
        }

        /// <summary>
        /// GZip-compresses the UTF-8 bytes of the string; the stream must be disposed before
        /// ToArray so the trailer is flushed.
        /// </summary>
        public static byte[] Zip(string str)
        {
            var bytes = Encoding.UTF8.GetBytes(str);

            using (var msi = new MemoryStream(bytes))
            using (var mso = new MemoryStream())
            {
                using (var gs = new GZipStream(mso, CompressionMode.Compress))
                {
                    CopiarPara(msi, gs);
                }

                return mso.ToArray();
            }
        }

        private static void CopiarPara(Stream src, Stream dest)
        {
            byte[] bytes = new byte[4096];

            int cnt;

            while ((cnt = src.Read(bytes, 0, bytes.Length)) != 0)
            {
                dest.Write(bytes, 0, cnt);
            }
        }
    }
}
