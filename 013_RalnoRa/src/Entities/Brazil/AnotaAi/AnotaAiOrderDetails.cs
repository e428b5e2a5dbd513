/*
 * Binds the full detail of an AnotaAi order: fees, items, payments, customer, address, discounts
 * and totals. The type key is kept as raw text in TypeHolder and exposed through the Type enum.
 * SubTotal is computed from the items, not read from JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Business.Brazil.AnotaAi;
using RalnoRa.Utils;

namespace RalnoRa.Entities.Brazil.AnotaAi
{
    public class AnotaAiOrderDetails
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "additionalFees")]
        public List<AnotaAiAdditionalFees> AdditionalFees { get; set; }
        /// <summary>
        /// Kept as a raw int, whereas AnotaAiOrder maps its own check key to AnotaAiOrderStatus.
        /// </summary>
        [JsonProperty(PropertyName = "check")]
        public int Status { get; set; }
        [JsonProperty(PropertyName = "shortReference")]
        public string ShortReference { get; set; }
        [JsonProperty(PropertyName = "createdAt")]
        public DateTime OrderDate { get; set; }
        [JsonProperty(PropertyName = "type")]
        public string TypeHolder { get; set; }

        public AnotaAiDeliveryType Type
        {
            // Null or unparsable text reads as UNKNOWN, and a numeric string parses even when no
            // member has that value. The setter writes the member name back into TypeHolder.
            get => Enum.TryParse(TypeHolder, out AnotaAiDeliveryType a) ? a : AnotaAiDeliveryType.UNKNOWN;
            set => TypeHolder = value.ToString();
        }

        [JsonProperty(PropertyName = "time_max")]
        public DateTime TimeMax { get; set; }
        [JsonProperty(PropertyName = "merchant")]
        public AnotaAiMerchant Merchant { get; set; }
        [JsonProperty(PropertyName = "payments")]
        public List<AnotaAiPayment> Payments { get; set; }
        [JsonProperty(PropertyName = "customer")]
        public AnotaAiCustomer Customer { get; set; }
        [JsonProperty(PropertyName = "items")]
        public List<AnotaAiOrderItem> Items { get; set; }
        [JsonProperty(PropertyName = "observation")]
        public string Observation { get; set; }
        [JsonProperty(PropertyName = "total")]
        public decimal Total { get; set; }
        /// <summary>
        /// Sums the item totals on every read, so Items must be non-null. For example, items of
        /// 10.50 and 4.00 give 14.50. Total is read from JSON separately and is not checked against
        /// this sum.
        /// </summary>
        public decimal SubTotal => Items.Sum(x => x.Total);
        [JsonProperty(PropertyName = "deliveryFee")]
        public decimal DeliveryFee { get; set; }
        [JsonProperty(PropertyName = "pdv")]
        public AnotaAiPdv Pdv { get; set; }
        [JsonProperty(PropertyName = "salesChannel")]
        public string SalesChannel { get; set; }
        [JsonProperty(PropertyName = "deliveryAddress")]
        public AnotaAiDeliveryAddress DeliveryAddress { get; set; }
        [JsonProperty(PropertyName = "discounts")]
        public List<AnotaAiDiscount> Discounts { get; set; }
    }
}
