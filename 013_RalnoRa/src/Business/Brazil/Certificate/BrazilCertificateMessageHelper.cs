/*
 * Builds the certificate expiry warning shown at Brazilian installations. It looks only at fiscal
 * document types whose manager is active and takes each one's loaded certificate. The remaining
 * days become a message, or an error text when no certificate is loaded. Empty messages are
 * dropped, and the rest are shown in one dialog, separated by blank lines.
 * GetCertificateValidationMessage separately formats the certificate type and expiry date for
 * display.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using RalnoRa.Entities.Brazil;
using RalnoRa.Framework;
using RalnoRa.Utils;

namespace RalnoRa.Business.Brazil.Certificate;

public static class BrazilCertificateMessageHelper
{
    public static void ShowCertificateWarning()
    {
        if (!GlobalVars.GlobalIsBrazil)
        {
            return;
        }

        string message = string.Empty;
        var warningMessages = new[] {
            (IsActive: NFCeManager.IsActive, Certificate: BrazilCertificateHelper.GetCertificateByDocumentType(documentType: BRDocumentType.NFCe), Name: "NFCe"),
            (IsActive: NFeManager.IsActive, Certificate: BrazilCertificateHelper.GetCertificateByDocumentType(documentType: BRDocumentType.NFe), Name: "NFe"),
            (IsActive: NFSeManager.IsActive, Certificate: BrazilCertificateHelper.GetCertificateByDocumentType(BRDocumentType.NFSe), Name: "NFSe")
        }
        .Where(cert => cert.IsActive)
        .Select(cert => GenerateCertificateExpirationMessage(cert.Certificate, cert.Name))
        .Where(msg => !string.IsNullOrEmpty(msg))
        .ToList();

        // When no active type produced a warning, no dialog is shown.
        if (warningMessages is { Count: 0 })
        {
            return;
        }

        message = string.Join($"{Environment.NewLine}{Environment.NewLine}", warningMessages);

        if (!string.IsNullOrEmpty(message))
        {
            MessageDispatcher.Show(message, "Atenção", MessageButton.OK, MessageImage.Exclamation);
        }
    }

    private static string GenerateCertificateExpirationMessage(X509Certificate2 certificate, string certificateName)
    {
        if (certificate == null)
        {
            return $"Ocorreu um erro ao tentar validar o certificado {certificateName}. Por favor, verifique se o certificado está válido nas configurações fiscais.";
        }

        // The cast truncates toward zero, so 0.9 days left gives 0. A certificate that expired
        // twelve hours ago (-0.5 days) also gives 0, which lands in the "< 1" arm rather than the
        // expired one.
        int daysRemaining = (int)(certificate.NotAfter - DateTime.Now).TotalDays;
        return GetExpirationWarningMessage(daysRemaining, certificateName);
    }

    private static string GetExpirationWarningMessage(int daysRemaining, string certificateName)
    {
        // The arms are tested in order. For example, -3 gives the expired text, 0 gives the
        // imminent-expiry text, and 5 gives "vence em 5 dias". A value of 10 or more gives an
        // empty string, which the caller filters out.
        return daysRemaining switch
        {
            < 0 => $"O certificado {certificateName} está vencido. A emissão de notas fiscais foi interrompida.",
            < 1 => $"A validade do certificado de {certificateName} está próxima do fim. Caso expire, a emissão de notas fiscais será interrompida.",
            < 10 => $"O certificado de {certificateName} vence em {daysRemaining} dias.",
            _ => string.Empty //se for +10
        };
    }

    public static string GetCertificateValidationMessage(IBrazilCertificateConfig config, X509Certificate2 certificate)
    {
        if (certificate == null)
        {
            return string.Empty;
        }

        DateTime expiration = certificate.NotAfter;
        return $"{config.CertificateType} - Válido até {expiration:dd/MM/yyyy}.";
    }
}
