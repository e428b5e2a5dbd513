/*
 * Wraps the AGT REST endpoints for taxpayer lookup, series requests and electronic invoice
 * registration, status, listing, lookup and validation. Each instance builds one RestClient at
 * construction, with its base address picked from the global AGT settings and Newtonsoft JSON set
 * to camelCase names with null properties left out. Every endpoint method follows the same path:
 * build the request, let AgtApiHelper add headers, attach the body as JSON, execute it and convert
 * the raw response with AgtApiHelper.ToAgtApiResponse. The series-listing call also serves as a
 * health probe for the service.
 */
using System;
using System.Threading.Tasks;
using RestSharp;
using RestSharp.Serializers.NewtonsoftJson;
using RalnoRa.Entities;
using RalnoRa.Utils;
using RalnoRa.Business.AGT.Interfaces;
using RalnoRa.Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace RalnoRa.Business
{
    public class AgtManager : IApiManager
    {
        /// <summary>
        /// Built once in the constructor and reused by every endpoint call of this instance, so
        /// requests share its base address and serializer settings.
        /// </summary>
        private readonly RestClient _client;
        /// <summary>
        /// A field initializer runs once per instance, so changing IsBaseUrl later has no effect on
        /// an AgtManager that already exists; create a new one to switch environments.
        /// </summary>
        private readonly string _baseUrl = GlobalVars.GlobalAGTSettings.IsBaseUrl ? 
            "https://sifp.minfin.gov.ao/sigt" : 
            "https://sifphml.minfin.gov.ao/sigt";

        public AgtManager()
        {
            // Property names are sent in camelCase, and null properties are left out of the JSON
            // entirely rather than sent as null.
            var settings = new ConfigureSerialization(cfg => 
                cfg.UseNewtonsoftJson(new JsonSerializerSettings { 
                    ContractResolver = new CamelCasePropertyNamesContractResolver(), 
                    NullValueHandling = NullValueHandling.Ignore 
                }));
            _client = new RestClient(new Uri(_baseUrl), configureSerialization: settings);
        }

        /// <summary>
        /// Returns true only when a series listing for the current year with status "F" comes back
        /// non-null and successful. Any exception is logged and reported as false, so callers never
        /// see it.
        /// </summary>
        public async Task<bool> CheckAvailabilityFeAgtServiceAsync()
        {
            try
            {
                var request = new ListSeriesRequest
                {
                    SeriesYear = DateTime.Now.Year.ToString(),
                    SeriesStatus = "F"
                };

                var response = await ListSerieAsync(request);
                // A null response and an unsuccessful one both count as unavailable.
                return response?.IsSuccessful == true;
            }
            catch (Exception ex)
            {
                Log.Write($"Serviço de facturação electrónica indisponível: {ex}");
                return false;
            }
        }

        public async Task<AgtApiResponse<GetTaxpayerResponse>> GetTaxpayerDetailAsync(string vat)
        {
            // This is the only GET endpoint. The document type is fixed to NIF and the number goes
            // in the query string, so no JSON body is attached.
            var request = new RestRequest($"/contribuinte/consultarNIF/v5/obter?tipoDocumento=NIF&numeroDocumento={vat}", Method.Get) { RequestFormat = DataFormat.Json };
            // The header flag is false for the taxpayer and series endpoints and true for every
            // invoice endpoint below; it is passed to PrepareRequestHeaders unchanged.
            AgtApiHelper.PrepareRequestHeaders(request, false);
            var response = await _client.ExecuteAsync<GetTaxpayerResponse>(request);
            // The raw RestSharp response is not returned; every method hands it to
            // ToAgtApiResponse so callers inspect only the AgtApiResponse wrapper.
            return AgtApiHelper.ToAgtApiResponse(response);
        }

        public async Task<AgtApiResponse<SeriesResponse>> SerieRequestAsync(SeriesRequest requestBody)
        {
            var request = new RestRequest("/fe/v1/solicitarSerie", Method.Post) { RequestFormat = DataFormat.Json };
            AgtApiHelper.PrepareRequestHeaders(request, false);
            request.AddJsonBody(requestBody);
            var response = await _client.ExecuteAsync<SeriesResponse>(request);
            return AgtApiHelper.ToAgtApiResponse(response);
        }

        public async Task<AgtApiResponse<ListSeriesResponse>> ListSerieAsync(ListSeriesRequest requestBody)
        {
            var request = new RestRequest("/fe/v1/listarSeries", Method.Post) { RequestFormat = DataFormat.Json };
            AgtApiHelper.PrepareRequestHeaders(request, false);
            request.AddJsonBody(requestBody);
            var response = await _client.ExecuteAsync<ListSeriesResponse>(request);
            return AgtApiHelper.ToAgtApiResponse(response);
        }

        public async Task<AgtApiResponse<InvoiceRegisterResponse>> InvoiceRegisterAsync(InvoiceRegisterRequest requestBody)
        {
            var request = new RestRequest("/fe/v1/registarFactura", Method.Post) { RequestFormat = DataFormat.Json };
            // From here on the invoice endpoints pass true to PrepareRequestHeaders, unlike the
            // series and taxpayer calls above.
            AgtApiHelper.PrepareRequestHeaders(request, true);
            request.AddJsonBody(requestBody);
            var response = await _client.ExecuteAsync<InvoiceRegisterResponse>(request);
            return AgtApiHelper.ToAgtApiResponse(response);
        }

        public async Task<AgtApiResponse<InvoiceGetStatusResponse>> InvoiceGetStatusAsync(InvoiceGetStatusRequest requestBody)
        {
            var request = new RestRequest("/fe/v1/obterEstado", Method.Post) { RequestFormat = DataFormat.Json };
            AgtApiHelper.PrepareRequestHeaders(request, true);
            request.AddJsonBody(requestBody);
            var response = await _client.ExecuteAsync<InvoiceGetStatusResponse>(request);
            return AgtApiHelper.ToAgtApiResponse(response);
        }

        public async Task<AgtApiResponse<InvoicesListResponse>> InvoicesListAsync(InvoicesListRequest requestBody)
        {
            var request = new RestRequest("/fe/v1/listarFacturas", Method.Post) { RequestFormat = DataFormat.Json };
            AgtApiHelper.PrepareRequestHeaders(request, true);
            request.AddJsonBody(requestBody);
            var response = await _client.ExecuteAsync<InvoicesListResponse>(request);
            return AgtApiHelper.ToAgtApiResponse(response);
        }

        public async Task<AgtApiResponse<InvoiceConsultResponse>> InvoiceConsultAsync(InvoiceConsultRequest requestBody)
        {
            var request = new RestRequest("/fe/v1/consultarFactura", Method.Post) { RequestFormat = DataFormat.Json };
            AgtApiHelper.PrepareRequestHeaders(request, true);
            request.AddJsonBody(requestBody);
            var response = await _client.ExecuteAsync<InvoiceConsultResponse>(request);
            return AgtApiHelper.ToAgtApiResponse(response);
        }

        public async Task<AgtApiResponse<InvoiceValidateResponse>> InvoiceValidateAsync(InvoiceValidateRequest requestBody)
        {
            var request = new RestRequest("/fe/v1/validarDocumento", Method.Post) { RequestFormat = DataFormat.Json };
            AgtApiHelper.PrepareRequestHeaders(request, true);
            request.AddJsonBody(requestBody);
            var response = await _client.ExecuteAsync<InvoiceValidateResponse>(request);
            return AgtApiHelper.ToAgtApiResponse(response);
        }
    }
}
