/*
 * Async client for an invoice-import service. Registration, login and token creation take user
 * credentials. Per customer, it uploads invoice images, generates a unique id or processes a PDF,
 * each cancellable through the token passed as cts. The caller picks each response's payload type
 * T, and InitializeHubConnectionAsync takes no arguments.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using RalnoRa.Entities;
using Newtonsoft.Json;
using System.Runtime;
using System.Net.NetworkInformation;
using System.Threading;
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using RalnoRa.Entities.IAInvoiceImporter;
using IAInvoiceImporter = RalnoRa.Entities.IAInvoiceImporter;

namespace RalnoRa.Business
{
    public interface IIAimporter    
    {
        Task<IAInvoiceImporter.Response<T>> RegisterUserAsync<T>(UserCredentialsRequest user);
        
        Task<IAInvoiceImporter.Response<T>> LoginAsync<T>(UserCredentialsRequest user);

        Task<IAInvoiceImporter.Response<T>> CreateTokenAsync<T>(UserCredentialsRequest user);

        Task<Response<T>> UploadInvoiceImageAsync<T>(List<IFormFile> request, Customer customer, CancellationToken cts);

        Task<Response<T>> GenerateUniqueIdAsync<T>(Customer customer, CancellationToken cts);

        Task<Response<T>> ProcessInvoicePdfAsync<T>(IFormFile request, Customer customer, CancellationToken cts);

        Task InitializeHubConnectionAsync();
    }
}
