/*
 * Newtonsoft.Json root object for one order that also satisfies the business IDeliveryOrder
 * contract. Most properties map one-to-one to camelCase JSON keys and hold nested objects from
 * this namespace or enums from the business namespace. DeliveryType and DeliveryExtenderId sit
 * outside that mapping and identify the source platform. Three lists start out empty, so a payload
 * without those keys still leaves them non-null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RalnoRa.Entities.Brazil.OpenDelivery.OpenDeliveryOrder
{
    public class OpenDeliveryOrder : RalnoRa.Business.IDeliveryOrder
    {
        /// <summary>
        /// The platform the order came from ("Keeta" unless its manager sets another).
        /// </summary>
        public String DeliveryType { get { return DeliveryExtenderId; } }
        public String DeliveryExtenderId { get; set; } = "Keeta";

    // Root string fields
    [JsonProperty(PropertyName = "id")]
    public string Id { get; set; }

        /// <summary>
        /// OrderDate and DeliveryDate have no JsonProperty, so only JSON keys matching their own
        /// names fill them. Nothing here copies "createdAt" or the delivery times into them.
        /// </summary>
        public DateTime OrderDate { get; set; }
        public DateTime DeliveryDate { get; set; }


        // Explicit mappings to preserve exact JSON keys.
        [JsonProperty(PropertyName = "displayId")]
        public string DisplayOrderId { get; set; }

        [JsonProperty(PropertyName = "type")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryOrderType Type { get; set; }

        [JsonProperty(PropertyName = "orderTiming")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryOrderTiming OrderTiming { get; set; }

        [JsonProperty(PropertyName = "category")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryCategory Category { get; set; }

        [JsonProperty(PropertyName = "createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty(PropertyName = "lastEvent")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryOrderEvents LastEvent { get; set; }

        [JsonProperty(PropertyName = "sourceAppId")]
        public string SourceAppId { get; set; }

        [JsonProperty(PropertyName = "salesChannel")]
        public string SalesChannel { get; set; }

        [JsonProperty(PropertyName = "virtualBrand")]
        public string VirtualBrand { get; set; }

        /// <summary>
        /// Nullable, so a payload where preparation has not started can leave it null, while
        /// CreatedAt falls back to the DateTime default when absent.
        /// </summary>
        [JsonProperty(PropertyName = "preparationStartDateTime")]
        public DateTime? PreparationStartDateTime { get; set; }

        [JsonProperty(PropertyName = "merchant")]
        public OpenDeliveryMerchantInfo Merchant { get; set; }

        [JsonProperty(PropertyName = "total")]
        public OpenDeliveryOrderTotal Total { get; set; }

        /// <summary>
        /// The initializer means a missing "otherFees" key gives an empty list instead of null, and
        /// the same holds for Discounts and Items below.
        /// </summary>
        [JsonProperty(PropertyName = "otherFees")]
        public List<OpenDeliveryOtherFee> OtherFees { get; set; } = new List<OpenDeliveryOtherFee>();

        [JsonProperty(PropertyName = "discounts")]
        public List<OpenDeliveryDiscount> Discounts { get; set; } = new List<OpenDeliveryDiscount>();

        [JsonProperty(PropertyName = "customer")]
        public OpenDeliveryCustomer Customer { get; set; }

        /// <summary>
        /// Delivery, Takeout and Indoor have no initializer and are null whenever their key is
        /// absent, so callers must null-check whichever one they read.
        /// </summary>
        [JsonProperty(PropertyName = "delivery")]
        public OpenDeliveryDelivery Delivery { get; set; }

        [JsonProperty(PropertyName = "takeout")]
        public OpenDeliveryTakeout Takeout { get; set; }

        [JsonProperty(PropertyName = "indoor")]
        public OpenDeliveryIndoor Indoor { get; set; }

        [JsonProperty(PropertyName = "payments")]
        public OpenDeliveryPayments Payments { get; set; }

        [JsonProperty(PropertyName = "schedule")]
        public OpenDeliverySchedule Schedule { get; set; }

        [JsonProperty(PropertyName = "items")]
        public List<OpenDeliveryOrderItem> Items { get; set; } = new List<OpenDeliveryOrderItem>();

        [JsonProperty(PropertyName = "orderPriority")]
        public RalnoRa.Business.Brazil.OpenDelivery.OpenDeliveryOrderPriority OrderPriority { get; set; }

        /// <summary>
        /// These four flags are nullable so that an absent key (null) stays distinct from an
        /// explicit false.
        /// </summary>
        [JsonProperty(PropertyName = "sendPreparing")]
        public bool? SendPreparing { get; set; }

        [JsonProperty(PropertyName = "sendDelivered")]
        public bool? SendDelivered { get; set; }

        [JsonProperty(PropertyName = "sendPickedUp")]
        public bool? SendPickedUp { get; set; }

        [JsonProperty(PropertyName = "sendTracking")]
        public bool? SendTracking { get; set; }

        [JsonProperty(PropertyName = "extraInfo")]
        public string ExtraInfo { get; set; }

        [JsonProperty(PropertyName = "taxInvoice")]
        public OpenDeliveryTaxInvoice TaxInvoice { get; set; }
    }
}
