/*
 * Holds a certificate's settings: Base64 file content or a store serial number, its password, the
 * loaded certificate and its type label.
 */
using System.Security.Cryptography.X509Certificates;

namespace RalnoRa.Business.Brazil.Certificate;

public interface IBrazilCertificateConfig
{
    X509Certificate2 Certificate { get; }
    string CertificateBase64 { get; set; }
    string CertificateKey { get; set; }
    string CertificateSerialNumber { get; set; }
    string CertificateType { get; }

}
