using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using RalnoRa.Business.Brazil.IFood;

namespace RalnoRa.Entities.IFood
{
    /// <summary>
    /// The details of an iFood order (order API): who orders, where it goes, the items, the
    /// payments, the discounts (benefits) and the totals. The nested Api* classes follow the API's
    /// JSON; the other members read them.
    /// </summary>
    public class IFoodOrderDetail
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// The short number the customer and the courier see (displayId).
        /// </summary>
        [JsonProperty("displayId")]
        public string Reference { get; set; }

        [JsonProperty("orderType")]
        public IFoodOrderType OrderType { get; set; }

        /// <summary>
        /// IMMEDIATE or SCHEDULED.
        /// </summary>
        [JsonProperty("orderTiming")]
        public string Type { get; set; }

        [JsonProperty("salesChannel")]
        public string SalesChannel { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("merchant")]
        public IFoodApiMerchant Merchant { get; set; }

        [JsonProperty("customer")]
        public IFoodCustomer Customer { get; set; }

        [JsonProperty("items")]
        public List<IFoodOrderItem> Items { get; set; } = new List<IFoodOrderItem>();

        [JsonProperty("benefits")]
        public List<IFoodApiBenefit> Benefits { get; set; }

        [JsonProperty("total")]
        public IFoodApiTotal ApiTotal { get; set; }

        [JsonProperty("payments")]
        public IFoodApiPayments ApiPayments { get; set; }

        [JsonProperty("delivery")]
        public IFoodApiDelivery ApiDelivery { get; set; }

        [JsonProperty("takeout")]
        public IFoodApiTakeout ApiTakeout { get; set; }

        [JsonIgnore]
        public IFoodDeliveryAddress DeliveryAddress => ApiDelivery?.deliveryAddress;

        private DateTime? _deliveryDateTime;

        /// <summary>
        /// When the order is delivered, or taken out; the creation time when the order has neither.
        /// A value set here (e.g. turned to local time) replaces the API's.
        /// </summary>
        [JsonProperty("deliveryDateTimeLocal")]
        public DateTime DeliveryDateTime
        {
            get => _deliveryDateTime ?? ApiDelivery?.deliveryDateTime ?? ApiTakeout?.takeoutDateTime ?? CreatedAt;
            set => _deliveryDateTime = value;
        }

        [JsonIgnore]
        public List<IFoodPayment> Payments => ApiPayments?.methods ?? new List<IFoodPayment>();

        [JsonIgnore]
        public decimal SubTotal => ApiTotal?.subTotal ?? 0;

        [JsonIgnore]
        public decimal DeliveryFee => ApiTotal?.deliveryFee ?? 0;

        [JsonIgnore]
        public decimal AdditionalFee => ApiTotal?.additionalFees ?? 0;

        /// <summary>
        /// What the customer pays (orderAmount).
        /// </summary>
        [JsonIgnore]
        public decimal TotalPrice => ApiTotal?.orderAmount ?? 0;

        public class IFoodApiMerchant
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }
        }

        public class IFoodApiTotal
        {
            public decimal subTotal { get; set; }
            public decimal deliveryFee { get; set; }
            public decimal benefits { get; set; }
            public decimal orderAmount { get; set; }
            public decimal additionalFees { get; set; }
        }

        public class IFoodApiPayments
        {
            public decimal prepaid { get; set; }
            public decimal pending { get; set; }
            public List<IFoodPayment> methods { get; set; } = new List<IFoodPayment>();
        }

        public class IFoodApiDelivery
        {
            public string mode { get; set; }
            public string deliveredBy { get; set; }
            public DateTime? deliveryDateTime { get; set; }
            public string pickupCode { get; set; }
            public IFoodDeliveryAddress deliveryAddress { get; set; }
        }

        public class IFoodApiTakeout
        {
            public string mode { get; set; }
            public DateTime? takeoutDateTime { get; set; }
        }

        /// <summary>
        /// A discount: its value, what it applies to (the cart, the delivery fee or an item, by
        /// the item's index in targetId) and who pays it.
        /// </summary>
        public class IFoodApiBenefit
        {
            public decimal value { get; set; }
            public string target { get; set; }
            public string targetId { get; set; }
            public List<IFoodApiSponsorshipValue> sponsorshipValues { get; set; }

            /// <summary>
            /// The target as a benefit type; the API's FOR_* names map to the same types.
            /// </summary>
            [JsonIgnore]
            public IFoodApiBenefitType TargetType
            {
                get
                {
                    string name = (target ?? string.Empty).Trim().ToUpperInvariant();
                    if (name == "FOR_DELIVERY_SERVICE")
                        return IFoodApiBenefitType.DELIVERY_FEE;
                    if (name.StartsWith("FOR_"))
                        name = name.Substring(4);
                    return Enum.TryParse(name, out IFoodApiBenefitType type) ? type : IFoodApiBenefitType.UNKNOWN;
                }
            }
        }

        public class IFoodApiSponsorshipValue
        {
            public string name { get; set; }
            public decimal value { get; set; }
        }
    }
}
