using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using Org.BouncyCastle.Security;
using RalnoRa.Entities;
using RalnoRa.License;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Document signatures. Portuguese documents are signed as the tax authority asks: the text
    /// "date;system entry date;number;gross total;previous hash" signed with the program's RSA key
    /// (SHA-1), kept as Base64; the key of each program is read from the "keys" folder of the
    /// installation (a file named after the program, RSA in XML or PEM) and the certification number
    /// from Constant. No key ships with the product: without one nothing is signed or verified.
    /// Angolan (AGT) payloads are signed as JWS with RS256 and the keys the user set up.
    /// </summary>
    public class XDCrypt
    {
        private static XDCrypt _instance;

        public static XDCrypt GetInstance()
        {
            return _instance ?? (_instance = new XDCrypt());
        }

        /// <summary>
        /// Folder the programs' signing keys are read from.
        /// </summary>
        public static string KeysPath { get; set; } = Path.Combine(Path.GetDirectoryName(Constant.PathImage.TrimEnd(Path.DirectorySeparatorChar)), "keys");

        #region Portuguese document signature

        /// <summary>
        /// The signature of a document, chained to the previous document's signature. keyFactor is
        /// part of the call and does not change the signature.
        /// </summary>
        public string GetSignatureHash(DateTime createDate, DateTime systemEntryDate, int number, decimal grossTotal, string previousHash,
            string invoiceType, string series, decimal keyFactor)
        {
            return GetSignatureHash(createDate, systemEntryDate, number, grossTotal, previousHash, invoiceType, series, keyFactor, SolroMex.DefaultXDProg);
        }

        /// <summary>
        /// The same signature made with the key of the given program, e.g. to check a document
        /// that an earlier version of the program signed.
        /// </summary>
        public string GetSignatureHash(DateTime createDate, DateTime systemEntryDate, int number, decimal grossTotal, string previousHash,
            string invoiceType, string series, decimal keyFactor, XDProg program)
        {
            string message = BuildMessage(createDate, systemEntryDate, $"{invoiceType} {series}/{number}", grossTotal, previousHash);
            using (RSA key = ReadProgramKey(program, true))
            {
                if (key == null)
                {
                    throw new CryptographicException("There is no signing key for this program.");
                }

                return Convert.ToBase64String(key.SignData(Encoding.UTF8.GetBytes(message), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1));
            }
        }

        /// <summary>
        /// Version of the signing key in use: 1 when a key is present, 0 otherwise.
        /// </summary>
        public int GetKeyVersion()
        {
            return File.Exists(KeyFile(SolroMex.DefaultXDProg)) ? 1 : 0;
        }

        /// <summary>
        /// The four characters printed on the document: the 1st, 11th, 21st and 31st of the signature.
        /// </summary>
        public string GetSignatureStamp(string signatureHash)
        {
            if (string.IsNullOrEmpty(signatureHash) || signatureHash.Length < 31)
            {
                return string.Empty;
            }

            return new string(new[] { signatureHash[0], signatureHash[10], signatureHash[20], signatureHash[30] });
        }

        /// <summary>
        /// True when the document's signature was made with the given program's key over the document
        /// and the previous signature.
        /// </summary>
        public bool VerifyDocumentCertification(DocumentHeaderBE document, string previousSignature, XDProg program)
        {
            if (document == null || string.IsNullOrEmpty(document.SignatureHashPT))
            {
                return false;
            }

            using (RSA key = ReadProgramKey(program, false))
            {
                if (key == null)
                {
                    return false;
                }

                string message = BuildMessage(document.CreationDate, document.OsDate, document.DocumentIdentifier, document.Total, previousSignature);
                try
                {
                    return key.VerifyData(Encoding.UTF8.GetBytes(message), Convert.FromBase64String(document.SignatureHashPT), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
                }
                catch (FormatException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// The certification number of a program that has a key here, 0 for one that has none.
        /// </summary>
        public int GetProgramCertificationNumber(XDProg program)
        {
            int number;
            return File.Exists(KeyFile(program)) && int.TryParse(Constant.SoftwareCertificateNumber, out number) ? number : 0;
        }

        private static string BuildMessage(DateTime createDate, DateTime systemEntryDate, string documentNo, decimal grossTotal, string previousHash)
        {
            return string.Join(";", createDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), systemEntryDate.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture),
                documentNo, grossTotal.ToString("0.00", CultureInfo.InvariantCulture), previousHash ?? string.Empty);
        }

        private static string KeyFile(XDProg program)
        {
            return Path.Combine(KeysPath, program.ToString() + ".key");
        }

        private static RSA ReadProgramKey(XDProg program, bool needsPrivate)
        {
            string file = KeyFile(program);
            return File.Exists(file) ? ReadKey(File.ReadAllText(file), needsPrivate) : null;
        }

        #endregion

        #region JWS RS256

        /// <summary>
        /// The payload as a compact JWS (header.payload.signature, Base64url) signed with RS256.
        /// </summary>
        public string SignWithRS256(object payload, string privateKey)
        {
            string header = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"RS256\",\"typ\":\"JWT\"}"));
            string body = Base64Url(Encoding.UTF8.GetBytes(payload as string ?? JsonConvert.SerializeObject(payload)));
            using (RSA key = ReadKey(privateKey, true))
            {
                if (key == null)
                {
                    throw new CryptographicException("No private key.");
                }

                byte[] signature = key.SignData(Encoding.ASCII.GetBytes(header + "." + body), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return header + "." + body + "." + Base64Url(signature);
            }
        }

        /// <summary>
        /// The payload of a JWS whose RS256 signature the public key verifies; null otherwise.
        /// </summary>
        public JObject VerifyWithRS256(string jws, string publicKey)
        {
            string[] parts = (jws ?? string.Empty).Split('.');
            if (parts.Length != 3)
            {
                return null;
            }

            using (RSA key = ReadKey(publicKey, false))
            {
                if (key == null || !key.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromBase64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                {
                    return null;
                }
            }

            return JObject.Parse(Encoding.UTF8.GetString(FromBase64Url(parts[1])));
        }

        private static string Base64Url(byte[] data)
        {
            return Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        private static byte[] FromBase64Url(string text)
        {
            string base64 = text.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }

        #endregion

        /// <summary>
        /// An RSA key written as XML (RSAKeyValue) or PEM; null when there is none or it lacks the
        /// private part that is needed.
        /// </summary>
        private static RSA ReadKey(string text, bool needsPrivate)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            RSA rsa;
            if (text.TrimStart().StartsWith("<"))
            {
                rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString(text);
                if (needsPrivate && ((RSACryptoServiceProvider)rsa).PublicOnly)
                {
                    rsa.Dispose();
                    return null;
                }

                return rsa;
            }

            object pem = new PemReader(new StringReader(text)).ReadObject();
            AsymmetricKeyParameter parameter = pem is AsymmetricCipherKeyPair pair ? (needsPrivate ? pair.Private : pair.Public) : pem as AsymmetricKeyParameter;
            if (parameter is RsaPrivateCrtKeyParameters privateKey)
            {
                return DotNetUtilities.ToRSA(privateKey);
            }

            if (!needsPrivate && parameter is RsaKeyParameters publicKey)
            {
                rsa = new RSACryptoServiceProvider();
                rsa.ImportParameters(DotNetUtilities.ToRSAParameters(publicKey));
                return rsa;
            }

            return null;
        }
    }
}
