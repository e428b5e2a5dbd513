using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;

namespace RalnoRa.Business
{
    /// <summary>
    /// SOAP client of the tax authority's (AT) web services (series communication, transport
    /// documents). Each request carries the user's credentials in a WS-Security UsernameToken: a
    /// new AES key encrypts the password and the creation time, and the AT's public key
    /// (PublicKeyCertificatePath) encrypts that key, sent as the Nonce. The producer's client
    /// certificate, when set, is presented to the server. The services are reached at BaseUrl,
    /// this machine unless set.
    /// </summary>
    public class ATWebServiceClient
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Wss = "http://schemas.xmlsoap.org/ws/2002/12/secext";

        public static string BaseUrl { get; set; } = "https://localhost:8722";

        /// <summary>The AT's public key certificate (.cer).</summary>
        public static string PublicKeyCertificatePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Certificates", "ATPublicKey.cer");

        /// <summary>The software producer's client certificate (.pfx) and its password; none when empty.</summary>
        public static string ClientCertificatePath { get; set; }

        public static string ClientCertificatePassword { get; set; }

        public static int TimeoutMilliseconds { get; set; } = 60000;

        private readonly string _username;
        private readonly string _password;

        /// <param name="username">"NIF/user number" of the taxpayer's sub-user.</param>
        /// <param name="password">The plain password.</param>
        public ATWebServiceClient(string username, string password)
        {
            _username = username ?? string.Empty;
            _password = password ?? string.Empty;
        }

        /// <summary>
        /// Posts the operation element to the service and gives back the first element of the
        /// answer's body. A SOAP fault is thrown with its text; a timeout is a WebException.
        /// </summary>
        public XElement Call(string servicePath, string soapAction, XElement operation)
        {
            var envelope = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soapenv", Soap.NamespaceName),
                new XElement(Soap + "Header", SecurityHeader()),
                new XElement(Soap + "Body", operation));

            var request = (HttpWebRequest)WebRequest.Create(BaseUrl.TrimEnd('/') + "/" + servicePath.TrimStart('/'));
            request.Method = "POST";
            request.ContentType = "text/xml; charset=utf-8";
            request.Headers.Add("SOAPAction", "\"" + soapAction + "\"");
            request.Timeout = TimeoutMilliseconds;
            if (!string.IsNullOrEmpty(ClientCertificatePath))
                request.ClientCertificates.Add(new X509Certificate2(ClientCertificatePath, ClientCertificatePassword));

            byte[] payload = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            request.ContentLength = payload.Length;
            using (Stream stream = request.GetRequestStream())
                stream.Write(payload, 0, payload.Length);

            string answer;
            try
            {
                using (WebResponse response = request.GetResponse())
                    answer = Read(response);
            }
            catch (WebException ex) when (ex.Status == WebExceptionStatus.ProtocolError && ex.Response != null)
            {
                // A SOAP fault comes with an error status: its text is the error.
                answer = Read(ex.Response);
                if (answer.IndexOf("Fault", StringComparison.Ordinal) < 0)
                    throw;
            }

            XElement body = XDocument.Parse(answer).Root?.Element(Soap + "Body");
            if (body == null)
                throw new InvalidOperationException("The AT service answered without a SOAP body.");
            XElement fault = body.Element(Soap + "Fault");
            if (fault != null)
                throw new InvalidOperationException(fault.Element("faultstring")?.Value ?? fault.Value);
            return body.Elements().FirstOrDefault();
        }

        private XElement SecurityHeader()
        {
            byte[] key = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                random.GetBytes(key);

            string created = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);
            return new XElement(Wss + "Security",
                new XAttribute(XNamespace.Xmlns + "wss", Wss.NamespaceName),
                new XElement(Wss + "UsernameToken",
                    new XElement(Wss + "Username", _username),
                    new XElement(Wss + "Password", Encrypt(key, _password)),
                    new XElement(Wss + "Nonce", Convert.ToBase64String(EncryptKey(key))),
                    new XElement(Wss + "Created", Encrypt(key, created))));
        }

        private static string Encrypt(byte[] key, string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(text);
                    return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
                }
            }
        }

        private static byte[] EncryptKey(byte[] key)
        {
            if (!File.Exists(PublicKeyCertificatePath))
                throw new InvalidOperationException("The AT public key certificate was not found: " + PublicKeyCertificatePath);
            using (var certificate = new X509Certificate2(PublicKeyCertificatePath))
            using (RSA rsa = certificate.GetRSAPublicKey())
                return rsa.Encrypt(key, RSAEncryptionPadding.Pkcs1);
        }

        private static string Read(WebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }
    }
}
