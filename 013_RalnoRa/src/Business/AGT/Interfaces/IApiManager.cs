/*
 * Declares the asynchronous calls to the AGT service. These are taxpayer lookup by VAT number,
 * series request and listing, and invoice registration, status, listing, consultation and
 * validation. Each call wraps its typed payload in an AgtApiResponse, so callers check that
 * wrapper before they use the result.
 */
using System.Threading.Tasks;
using RalnoRa.Entities;

namespace RalnoRa.Business.AGT.Interfaces;

public interface IApiManager
{
    Task<AgtApiResponse<GetTaxpayerResponse>> GetTaxpayerDetailAsync(string vat);
    Task<AgtApiResponse<SeriesResponse>> SerieRequestAsync(SeriesRequest request);
    Task<AgtApiResponse<ListSeriesResponse>> ListSerieAsync(ListSeriesRequest request);
    Task<AgtApiResponse<InvoiceRegisterResponse>> InvoiceRegisterAsync(InvoiceRegisterRequest requestBody);
    Task<AgtApiResponse<InvoiceGetStatusResponse>> InvoiceGetStatusAsync(InvoiceGetStatusRequest requestBody);
    Task<AgtApiResponse<InvoicesListResponse>> InvoicesListAsync(InvoicesListRequest requestBody);
    Task<AgtApiResponse<InvoiceConsultResponse>> InvoiceConsultAsync(InvoiceConsultRequest requestBody);
    Task<AgtApiResponse<InvoiceValidateResponse>> InvoiceValidateAsync(InvoiceValidateRequest requestBody);
}
