using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.PediZap
{
    /// <summary>
    /// The details of a PediZap order: customer, delivery address and kind, items and totals. The JSON names follow the PediZap API's Portuguese camelCase (as in PediZapOrderResponse).
    /// </summary>
    public class PediZapOrderDetail
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("cliente")]
        public PediZapCustomer Customer { get; set; }

        [JsonProperty("endereco")]
        public string Address { get; set; }

        [JsonProperty("enderecoNumero")]
        public string AddressNumber { get; set; }

        [JsonProperty("enderecoComplemento")]
        public string AddressComplement { get; set; }

        [JsonProperty("enderecoBairro")]
        public string AddressNeighborhood { get; set; }

        [JsonProperty("enderecoReferencia")]
        public string AddressReference { get; set; }

        [JsonProperty("enderecoCep")]
        public string AddressCep { get; set; }

        [JsonProperty("enderecoCidade")]
        public string AddressCity { get; set; }

        [JsonProperty("enderecoUf")]
        public string AddressUf { get; set; }

        [JsonProperty("enderecoPais")]
        public string AddressCountry { get; set; }

        /// <summary>The delivery kind as PediZap sends it; DeliveryType reads it (unknown when it is no known kind).</summary>
        [JsonProperty("tipoEntrega")]
        public string DeliveryTypeHolder { get; set; }

        [JsonIgnore]
        public RalnoRa.Business.Brazil.PediZap.PediZapOrderDeliveryType DeliveryType
        {
            get => System.Enum.TryParse(DeliveryTypeHolder, true, out RalnoRa.Business.Brazil.PediZap.PediZapOrderDeliveryType type) ? type : default;
            set => DeliveryTypeHolder = value.ToString();
        }

        /// <summary>The text PediZap gives the delivery kind (who delivers), as it sends it.</summary>
        [JsonProperty("tipoEntregaDescricao")]
        public string DeliveryTypeDescriptionHolder { get; set; }

        [JsonProperty("taxaEntrega")]
        public decimal DeliveryFee { get; set; }

        [JsonProperty("subtotal")]
        public decimal Subtotal { get; set; }

        [JsonProperty("desconto")]
        public decimal Discount { get; set; }

        [JsonProperty("total")]
        public decimal Total { get; set; }

        [JsonProperty("totalDescricao")]
        public string TotalDescription { get; set; }

        [JsonProperty("observacao")]
        public string Observation { get; set; }

        [JsonProperty("itens")]
        public List<PediZapOrderItem> ItemsList { get; set; }
    }
}
