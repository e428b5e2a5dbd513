/*
 * Creates a new client object for a requested NFe service kind, passing each one the same endpoint
 * URL, certificate and timeout, and returns it as INFCeService so callers can use any of them
 * alike. NFSe clients come from a separate method, which also passes through an action, a request
 * tag and a response tag.
 */
using System;
using RalnoRa.Entities.Brazil.NFCe.Services;
using RalnoRa.Entities.Brazil.NFe;
using RalnoRa.Entities.Brazil.NFSe.Services;
using System.Security.Cryptography.X509Certificates;

namespace RalnoRa.Entities.Brazil.NFCe.ServiceBase
{
    public static class NFeServiceFactory
    {
        public static INFCeService CreateService(NfeService serviceType, string url, X509Certificate certificado, int timeOut)
        {
            switch (serviceType)
            {
                case NfeService.Autorizacao: return new NFeAutorizacao4(url, certificado, timeOut);
                case NfeService.ConsultaProtocolo: return new NfeConsulta4(url, certificado, timeOut);
                case NfeService.Inutilizacao: return new NFeInutilizacao4(url, certificado, timeOut);
                case NfeService.RetAutorizacao: return new NfeRetAutorizacao4(url, certificado, timeOut);
                case NfeService.StatusServico: return new NfeStatusServico4(url, certificado, timeOut);
                case NfeService.RecepcaoEvento: return new RecepcaoEvento4(url, certificado, timeOut);
                // An enum value without a case here, such as an integer cast to NfeService, throws
                // NotSupportedException instead of returning null.
                default: throw new NotSupportedException($"Unsupported service type: {serviceType}");
            }
        }

        public static INFCeService CreateNFSeService(string url, X509Certificate certificado, int timeOut, string action, string tag, string responseTag)
        {
            return new NFSeService(url, certificado, timeOut, action, tag, responseTag);
        }
    }
}
