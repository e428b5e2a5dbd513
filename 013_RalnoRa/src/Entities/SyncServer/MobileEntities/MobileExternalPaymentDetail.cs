/*
 * Carries one externally completed payment linked to a document through DocumentGuid. It holds the
 * amount, method, authorization, card brand, acquirer and terminal details, and the instalment
 * count.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace RalnoRa.Entities.SyncServer.MobileEntities;

public class MobileExternalPaymentDetail
{
    public Guid Guid { get; set; }
    public Guid DocumentGuid { get; set; }
    public string TransactionId { get; set; }
    public double Total { get; set; }
    public MobilePaymentType MobilePaymentType { get; set; }
    /// <summary>
    /// Read and written as an ISO 8601 string that keeps the UTC offset.
    /// </summary>
    [JsonConverter(typeof(IsoDateTimeConverter))]
    public DateTimeOffset CompletedAt { get; set; }
    public string AuthorizationCode { get; set; }
    public string CardBrandName { get; set; }
    public string MerchantDocumentNumber { get; set; }
    public string AcquirerPaymentMethod { get; set; }
    public string AcquirerDocumentNumber { get; set; }
    public string AcquirerName { get; set; }
    public string TerminalId { get; set; }
    public int Instalment { get; set; }
}
