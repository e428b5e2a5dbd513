/*
 * Creates Pix charges, reads one charge by its transaction id and lists charges by filter. The
 * constructor builds a single RestClient for the configured base URL. It wires in
 * AuthenticatorItau so each request carries a current token, adds the client certificate when
 * configured, and sets JSON serialization to camelCase names with null properties dropped. Each
 * method builds a request relative to that base URL and waits synchronously on ExecuteAsync. It
 * then converts the RestSharp result into a PixApiResponse through ToPixApiResponse.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using RalnoRa.Entities.Brazil.Pix;

namespace RalnoRa.Business.Brazil.Pix.Itau
{
    public class PixApiItau : IPixApi
    {
        private readonly RestClient _restClient;

        public PixApiItau(PixConfig config)
        {
            var configureRestClient = new ConfigureRestClient(options =>
            {
                options.Authenticator = new AuthenticatorItau(config);
                if (config.Certificate != null)
                {
                    // The same certificate is presented on API calls as well as on the token
                    // request.
                    options.ClientCertificates = new X509CertificateCollection { config.Certificate };    
                }
            });
            var configureSerialization = new ConfigureSerialization(serializerConfig =>
            {
                // Null properties are left out of the body, so optional charge parts such as
                // Devedor are absent when not set.
                serializerConfig.UseNewtonsoftJson(new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    NullValueHandling = NullValueHandling.Ignore
                });
            });

            _restClient = new RestClient(new Uri(config.BaseUrl), configureRestClient, null, configureSerialization);
        }

        public PixApiResponse<ChargeCreated> CreateCharge(Charge chargeRequest)
        {
            var request = new RestRequest("cob", Method.Post)
                .AddJsonBody(chargeRequest);
            var response = _restClient.ExecuteAsync<ChargeCreated>(request).Result;
            return response.ToPixApiResponse();
        }

        public PixApiResponse<ChargeComplete> GetCharge(string transactionId, int revision = 0)
        {
            var request = new RestRequest("cob/{transactionId}", Method.Get)
                .AddUrlSegment("transactionId", transactionId); 
            // A revision of 0, the default, or a negative value sends no revision parameter, while
            // GetCharge("abc", 2) requests cob/abc?revision=2.
            if (revision > 0)
            {
                request = request.AddQueryParameter("revision", revision.ToString());   
            }
            var response = _restClient.ExecuteAsync<ChargeComplete>(request).Result;
            return response.ToPixApiResponse();
        }
        public PixApiResponse<ChargeComplete> GetCharges(ChargeFilter chargeFilter)
        {
            // The start date is cut to midnight local time and the end date to the last second of
            // its day, then both are converted to UTC with an offset.
            var request = new RestRequest("cob", Method.Get)
                .AddQueryParameter("inicio", chargeFilter.StartDate.Date.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssK"), false)
                .AddQueryParameter("fim", chargeFilter.EndDate.Date.AddDays(1).AddSeconds(-1).ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssK"), false);
            // Each optional filter is added only when it is set. Unlike the dates, which pass
            // encode false to keep their colons literal, these values are URL-encoded.
            if (!string.IsNullOrEmpty(chargeFilter.Cpf))
            {
                request = request.AddQueryParameter("cpf", chargeFilter.Cpf, true);
            }
            if (!string.IsNullOrEmpty(chargeFilter.Cnpj))
            {
                request = request.AddQueryParameter("cnpj", chargeFilter.Cnpj, true);
            }
            if (chargeFilter.HasLocation != null)
            {
                request = request.AddQueryParameter("locationPresente", chargeFilter.HasLocation.ToString(), true);
            }
            if (!string.IsNullOrEmpty(chargeFilter.Status))
            {
                request = request.AddQueryParameter("status", chargeFilter.Status, true);
            }
            if (chargeFilter.Pagination != null)
            {
                // Pagination is sent as dotted query names: page 0 with 100 items gives
                // paginacao.paginaAtual=0 and paginacao.itensPorPagina=100.
                request = request.AddQueryParameter("paginacao.paginaAtual", chargeFilter.Pagination.Page.ToString(), true)
                    .AddQueryParameter("paginacao.itensPorPagina", chargeFilter.Pagination.ItemsPerPage.ToString(), true);
            }

            var response = _restClient.ExecuteAsync<ChargeComplete>(request).Result;
            return response.ToPixApiResponse();
        }
    }
}
