/*
 * Extension methods that store a Brazilian fiscal certificate in an IBrazilCertificateConfig and
 * check it. An A1 certificate is kept as the Base64 bytes of a file, and an A3 certificate is kept
 * as the serial number of the certificate returned by X509CertificatesUtil.GetFromStore. Each
 * setter clears the other source, so a config holds only one source at a time. The password check
 * tries the Base64 source first and the serial number second. GetCertificateByDocumentType reads
 * the loaded certificate from the global NFe, NFCe or NFSe config.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using RalnoRa.Entities.Brazil;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.Certificate;
    
public static class BrazilCertificateHelper
{
    public static bool SetCertificateA1(
        this IBrazilCertificateConfig config,
        string filePath,
        string password
    )
    {
        // Returns false without touching the config when the path is empty or names no existing
        // file, so the previous certificate settings stay in place.
        if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
        {
            return false;
        }
        
        byte[] certificateBytes = File.ReadAllBytes(filePath);
        
        config.CertificateBase64 = Convert.ToBase64String(certificateBytes);
        config.CertificateKey = password;
        config.CertificateSerialNumber = null;

        return true;
    }

    public static bool SetCertificateA3(
        this IBrazilCertificateConfig config,
        string password
    )
    {
        // If no certificate comes back, the config is left unchanged and the method returns false.
        X509Certificate2 certificate = X509CertificatesUtil.GetFromStore();
        
        if (certificate == null)
        {
            return false;
        }
        
        config.CertificateSerialNumber = certificate.SerialNumber;
        config.CertificateKey = password;
        config.CertificateBase64 = null;
        
        return true;
    }

    public static bool IsCertificatePasswordValid(
        this IBrazilCertificateConfig config
    )
    {
        try
        {
            if (!string.IsNullOrEmpty(config.CertificateBase64))
            {
                // The password is only checked indirectly: a null certificate, or any exception
                // thrown while loading it, counts as invalid.
                return X509CertificatesUtil.GetFromBase64String(config.CertificateBase64, config.CertificateKey) != null;
            }

            if (!string.IsNullOrEmpty(config.CertificateSerialNumber))
            {
                return X509CertificatesUtil.GetFromStore(
                    serialNumber: config.CertificateSerialNumber,
                    password: config.CertificateKey
                ) != null;
            }

            // A config with neither source set, such as a fresh one, is reported as invalid.
            return false;
        }
        catch
        {
            return false;
        }
    }

    public static X509Certificate2 GetCertificateByDocumentType(BRDocumentType documentType)
    {
        try
        {
            return documentType switch
            {
                BRDocumentType.NFe => GlobalVars.GlobalNfeConfig?.Certificate,
                BRDocumentType.NFCe => GlobalVars.GlobalNfceConfig?.Certificate,
                BRDocumentType.NFSe => GlobalVars.GlobalNfseConfig?.Certificate,
                _ => null
            };
        }
        catch
        {
            return null;
        }
    }
}
