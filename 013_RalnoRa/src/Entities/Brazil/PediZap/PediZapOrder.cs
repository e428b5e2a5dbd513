using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// A PediZap order as the order list gives it, with its details once fetched; a table (QR code) order is local. The JSON names follow the PediZap API's Portuguese camelCase (as in PediZapOrderResponse).
    /// </summary>
    public class PediZapOrder : RalnoRa.Business.IDeliveryOrder
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("status")]
        public RalnoRa.Business.Brazil.PediZap.PediZapOrderStatus Status { get; set; }

        [JsonProperty("dataCriacao")]
        public DateTime CreatedDate { get; set; }

        [JsonProperty("dataPedido")]
        public DateTime OrderDate { get; set; }

        [JsonProperty("dataAgendamento")]
        public DateTime? DeliveryScheduleDate { get; set; }

        [JsonProperty("tipoPagamento")]
        public string PaymentType { get; set; }

        [JsonProperty("formaPagamento")]
        public string PaymentMethod { get; set; }

        [JsonProperty("bandeira")]
        public string PaymentBrand { get; set; }

        [JsonProperty("pago")]
        public string Paid { get; set; }

        [JsonProperty("troco")]
        public decimal Exchange { get; set; }

        [JsonProperty("totalEntregueDescricao")]
        public string TotalDeliveredDescription { get; set; }

        [JsonProperty("nomeCliente")]
        public string ClientName { get; set; }

        [JsonProperty("cadastroNome")]
        public string RegisterName { get; set; }

        [JsonProperty("cadastroEmail")]
        public string RegisterEmail { get; set; }

        [JsonProperty("cadastroTelefone")]
        public string RegisterPhone { get; set; }

        [JsonProperty("qrcodeId")]
        public int QrCodeId { get; set; }

        [JsonProperty("qrcodeRef")]
        public string QrCodeRef { get; set; }

        [JsonProperty("qrcodeDescricao")]
        public string QrCodeDescription { get; set; }

        [JsonProperty("qrcodeViagem")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public RalnoRa.Business.Brazil.PediZap.PediZapTravelStatus? QrCodeIsTravel { get; set; }

        [JsonProperty("detalhe")]
        public PediZapOrderDetail Detail { get; set; }

        /// <summary>
        /// Orders made at a table through its QR code.
        /// </summary>
        [JsonIgnore]
        public bool IsLocalOrder => QrCodeId > 0 || !string.IsNullOrEmpty(QrCodeRef);

        /// <summary>
        /// The scheduled delivery time, or the order time when not scheduled.
        /// </summary>
        [JsonIgnore]
        public DateTime FormatedScheduleDate => DeliveryScheduleDate ?? OrderDate;

        [JsonIgnore]
        public string DeliveryType => "PediZap";

        [JsonIgnore]
        public string DeliveryExtenderId => "PediZap";

        [JsonIgnore]
        public DateTime DeliveryDate => FormatedScheduleDate;
    }
}
