using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using Ionic.Zlib;
using RalnoRa.Entities.NFCe.SchemaClasses;
using RalnoRa.Entities.NFCe.Services;

namespace RalnoRa.Entities.NFCe
{
    /// <summary>
    /// Adds the certificate, environment, state and layout version needed to send the message to a
    /// web service.
    /// </summary>
    public abstract class NFCeElementContext<T> : NFCeElement<T>
    {
        public virtual X509Certificate2 Certificate { get; set; }
        public TAmb AmbientType;
        public TCodUfIBGE UFCode;
        public string Version;

        public abstract string DestinationAddress { get; set; }

        //GetService creates the service instance that will use the stored Certificate.
        public abstract INFCeService GetService();

        /// <summary>
        /// Metodo Send realiza a comunicacao com o webservice e recebe a resposta em um objeto XmlNode
        /// </summary>
        /// <returns>Retorna XmlDocument com a resposta do servidor</returns>
        public string Send()
        {
            Console.WriteLine("Sending to " + DestinationAddress + ".");

            XmlNode response;
            var doc = new XmlDocument();
            doc.LoadXml(ToXMLString());
            try
            {
                // Only NFCeDelivery goes through the authorization service with a zipped payload;
                // every other message uses GetService.
                if (GetType() == typeof(RalnoRa.Entities.NFCe.Messages.NFCeDelivery))
                {
                    INFCeAuthorizationService service;
                    if (UFCode == TCodUfIBGE.Item41)//If is Parana
                    {
                        // State code Item41 needs its own authorization client; both clients use a
                        // 10000 timeout.
                        service = new NfeAutorizacao3(DestinationAddress, Certificate, 10000);
                    }
                    else
                    {
                        service = new NfeAutorizacao(DestinationAddress, Certificate, 10000);
                    }
                    service.nfeCabecMsg = new nfeCabecMsg { cUF = UFCode, versaoDados = Version };
                    var xml = ToXMLString();

                    if (UFCode == TCodUfIBGE.Item41)
                    {
                        // For this state the NFe element must carry the portal namespace
                        // explicitly before zipping.
                        xml = xml.Replace("<NFe>", "<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\">");
                    }

                    // The gzip bytes are sent as Base64; a null reply is taken to mean the zipped
                    // call is unsupported.
                    response = service.ExecuteZip(Convert.ToBase64String(NFCeElementContext<T>.Zip(xml)));
                    //If the state does not support Zip, then just send it raw.
                    if (response == null)
                    {
                        response = service.Execute(doc);
                    }
                }
                else
                {
                    response = GetService().Execute(doc);
                }
            }
            catch (Exception ex)
            {
                Utils.Log.Write(ex);
                // Rethrowing with "throw ex" resets the stack trace; the original is kept only in
                // the logged exception.
                throw ex;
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
