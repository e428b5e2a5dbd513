using System;
using System.Security.Cryptography.X509Certificates;
using RalnoRa.Business.Brazil.NFe.Base.Services; 
using RalnoRa.Business.Brazil.NFe.Base;
using RalnoRa.Entities.Brazil.NFe;
using RalnoRa.Entities.Brazil.NFSe.Services;

namespace RalnoRa.Entities.Brazil.NFCe.Services.ServiceBase
{
    /// <summary>
    /// A factory class that provides methods to create instances of different types of NFe services.
    /// </summary>
    public static class NFeServiceFactory
    {
        /// <summary>
        /// Creates an instance of a specific NFe service based on the provided parameters.
        /// </summary>
        /// <param name="serviceType">The type of NFe service to create.</param>
        /// <param name="url">The URL of the service.</param>
        /// <param name="certificado">The certificate to use for authentication.</param>
        /// <param name="timeOut">The timeout value for the service.</param>
        /// <returns>An instance of the specified NFe service.</returns>
        /// <exception cref="NotSupportedException">Thrown when the specified service type is not supported.</exception>
        public static INFeService CreateService(NfeService serviceType, string url, X509Certificate certificado, int timeOut)
        {
            // Maps each service kind to its client. All get the same url, certificate and timeout,
            // so the url must belong to the service chosen. Kinds not listed throw
            // NotSupportedException.
            return serviceType switch
            {
                NfeService.Autorizacao => new NFeAutorizacao4(url, certificado, timeOut),
                NfeService.RetAutorizacao => new NfeRetAutorizacao4(url, certificado, timeOut),
                NfeService.ConsultaProtocolo => new NfeConsulta4(url, certificado, timeOut),
                NfeService.StatusServico => new NfeStatusServico4(url, certificado, timeOut),
                NfeService.Inutilizacao => new NFeInutilizacao4(url, certificado, timeOut),
                NfeService.RecepcaoEvento => new RecepcaoEvento4(url, certificado, timeOut),
                _ => throw new NotSupportedException($"Unsupported service type: {serviceType}"),
            };
        }
        /// <summary>
        /// Unlike CreateService, this always builds an NFSe client. The SOAP action and tag names
        /// come from the caller.
        /// </summary>
        public static INFeService CreateNFSeService(string url, X509Certificate certificado, int timeOut, string action, string tag, string responseTag)
        {
            return new NFSeService(url, certificado, timeOut, action, tag, responseTag);
        }
    }
}
