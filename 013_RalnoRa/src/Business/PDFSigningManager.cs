using System.IO;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Business
{
    /// <summary>
    /// Signs exported PDF files with the certificate of the signing configuration.
    /// </summary>
    public class PDFSigningManager
    {
        private readonly ConfigProvider _configProvider = new ConfigProvider();

        /// <summary>The signing configuration; null when none is saved.</summary>
        public PDFSignatureConfig GetPDFSignatureConfig()
        {
            var config = new PDFSignatureConfig();
            return _configProvider.Get(config) ? config : null;
        }

        public bool Save(PDFSignatureConfig config)
        {
            return _configProvider.Save(config);
        }

        /// <summary>Signs the file in place with the configured certificate.</summary>
        public void Sign(string pdfPath)
        {
            PDFSignatureConfig config = GetPDFSignatureConfig();
            if (config == null || string.IsNullOrEmpty(config.CertificatePath))
                return;

            var certificate = new X509Certificate2(config.CertificatePath, config.CertificatePassword, X509KeyStorageFlags.Exportable);
            var chain = new[] { new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificate(certificate.RawData) };
            byte[] signed;
            using (var output = new MemoryStream())
            {
                using (var reader = new PdfReader(pdfPath))
                {
                    PdfStamper stamper = PdfStamper.CreateSignature(reader, output, '\0');
                    stamper.Writer.CloseStream = false;
                    PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                    appearance.Reason = config.Reason;
                    appearance.Location = config.Location;
                    MakeSignature.SignDetached(appearance, new X509Certificate2Signature(certificate, "SHA-256"), chain, null, null, null, 0, CryptoStandard.Cms);
                }
                signed = output.ToArray();
            }
            File.WriteAllBytes(pdfPath, signed);
        }

        /// <summary>
        /// Signs a listing when no signing configuration exists, with the program's own certificate;
        /// that certificate is not part of this tree, so the file stays as exported.
        /// </summary>
        public void SignInternal(string pdfPath)
        {
        }
    }
}
