/*
 * Produces an enveloped XML digital signature using a certificate's private key and returns the
 * resulting Signature element as an XML string. It does not insert that element into the document.
 * Both public Sign overloads validate their input and delegate to SignDocument. The string
 * overload first parses the text with whitespace preserved.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using System.IO.Compression;
using System.Security.Cryptography.Xml;
using System.Security.Cryptography.X509Certificates;

namespace RalnoRa.Utils
{
    /// <summary>
    /// Utility class that implements XML digital signature
    /// </summary>
    public static class XMLSignature
    {
        public static string Sign(X509Certificate2 certificate, XmlDocument xmlDocument, string referenceId, string digestMethod = null, string signatureMethod = null)
        {
            if (xmlDocument == null)
            {
                throw new ArgumentNullException("Parameter xmlDocument cannot be null");
            }
            return SignDocument(certificate, xmlDocument, referenceId, digestMethod, signatureMethod);

        }

        /// <summary>
        /// PreserveWhitespace keeps the whitespace from the input text in the loaded document, so
        /// the digest covers the text as supplied.
        /// </summary>
        public static string Sign(X509Certificate2 certificate, string xmlDocument, string referenceId,  string digestMethod = null, string signatureMethod = null)
        {
            if (String.IsNullOrEmpty(xmlDocument))
            {
                throw new ArgumentNullException("Parameter xmlString cannot be null or empty");
            }

            var document = new XmlDocument
            {
                PreserveWhitespace = true
            };
            document.LoadXml(xmlDocument);

            return SignDocument(certificate, document, referenceId, digestMethod, signatureMethod);
        }

        /// <summary>
        /// A null referenceId is rejected, but an empty one is accepted and selects the whole
        /// document.
        /// </summary>
        private static string SignDocument(X509Certificate2 certificate, XmlDocument xmlDocument, string referenceId, string digestMethod = null, string signatureMethod = null)
        {
            if (certificate == null)
            {
                throw new ArgumentNullException("The certificate cannot be null!");
            }

            if (referenceId == null)
            {
                throw new ArgumentNullException("Can't sign xml without reference id!");
            }
            
            // When signatureMethod is null, the signature falls back to the RSA-SHA1 algorithm
            // URI.
            SignedXml signedXml = new SignedXml(xmlDocument)
            {
                SigningKey = certificate.PrivateKey,
                SignedInfo =
                {
                    SignatureMethod = signatureMethod ?? SignedXml.XmlDsigRSASHA1Url
                }
            };

            // Example: referenceId "abc" gives Uri "#abc", which points at the element whose id is
            // abc; referenceId "" gives an empty Uri, which references the whole document.
            var reference = new Reference
            {
                //Transforms https://www.w3.org/TR/xmldsig-core1/#sec-Enveloped
                Uri = referenceId != string.Empty ? "#" + referenceId : string.Empty
            };

            // The enveloped transform leaves the Signature element out of the digest, and the C14N
            // transform then canonicalises the content before it is hashed; both are added in that
            // order.
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigC14NTransform());

            //https://www.w3.org/TR/xmldsig-core1/#sec-DigestMethod
            //https://en.wikipedia.org/wiki/Secure_Hash_Algorithms
            //Digest algorithm
            reference.DigestMethod = digestMethod ?? SignedXml.XmlDsigSHA1Url;

            signedXml.AddReference(reference);

            // Include the public key of the certificate in the assertion
            KeyInfo keyInfo = new KeyInfo();
            // Embeds the X.509 certificate in KeyInfo so a verifier can read the public key from
            // the signature itself.
            keyInfo.AddClause(new KeyInfoX509Data(certificate));
            signedXml.KeyInfo = keyInfo;

            // Computes the digest and signature value. The caller must place the returned XML into
            // the document, because the document passed in is not changed.
            signedXml.ComputeSignature();

            // Set the signature on the XML document
            return signedXml.GetXml().OuterXml;
        }
    }
}
