using System;
using System.Linq;

namespace RalnoRa.Entities
{
    /// <summary>
    /// The delivery state of an order (DeliveryStatus): the document, the customer and where to
    /// deliver, who takes it, the amounts and the order, production and delivery times; online
    /// platforms add their order ids.
    /// </summary>
    public class DeliveryStatusBE
    {
        public DeliveryStatusBE()
        {
        }

        /// <summary>
        /// An order of a delivery platform, by the extender that handles it and its type.
        /// </summary>
        public DeliveryStatusBE(string extenderType, string type)
        {
            ExtenderType = extenderType;
            Type = type;
        }

        public int Id { get; set; }
        public int TerminalId { get; set; }
        public Guid HeaderGuid { get; set; }
        public int DocType { get; set; }
        public int DocSerie { get; set; }
        public int DocNumber { get; set; }
        public int DocOrderNumber { get; set; }
        public int BoardNumber { get; set; }
        public DateTime SessionDate { get; set; }
        public int CustomerId { get; set; }
        public string CustomerKeyId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerPhone { get; set; }
        public string CustomerAddress { get; set; }
        public int CustomerAddressId { get; set; }
        public string CustomerObs { get; set; }
        public string CustomerVat { get; set; }
        public int IsCustomerVat { get; set; }
        public int IsDelivery { get; set; }
        public int IsDeliveryTax { get; set; }
        public int DeliveryTaxId { get; set; }
        public decimal DeliveryTaxValue { get; set; }
        public int EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public int DeliveryEmployeeId { get; set; }
        public string DeliveryEmployeeName { get; set; }
        public string DeliveryEmployeePhone { get; set; }
        public int DeliveryStatus { get; set; }
        public string PaymentTypeId { get; set; }
        public string PaymentTypeValue { get; set; }
        public string PaymentObs { get; set; }
        public decimal SubtotalValue { get; set; }
        public bool IsDiscountValue { get; set; }
        public decimal DiscountValue { get; set; }
        public decimal LineDiscountsValue { get; set; }
        public decimal TotalValue { get; set; }
        public decimal ExchangeValue { get; set; }
        public decimal DiferenceValue { get; set; }
        public decimal AnnulmentValue { get; set; }
        public decimal RepiqueValue { get; set; }
        public DateTime OrderDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public DateTime CloseDate { get; set; }
        public int ProductionTime { get; set; }
        public int DeliveryTime { get; set; }
        public bool IsSchedule { get; set; }
        public string ReasonCancellation { get; set; }
        /// <summary>
        /// Platform the order came from, as stored in the Type column (the key orders are looked
        /// up by together with the external order id).
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// Delivery extender (platform integration) that handles the order, such as "Keeta".
        /// </summary>
        public string ExtenderType { get; set; }
        public string ExternalOrderDisplayId { get; set; }
        public string ExternalOrderCorrelationId { get; set; }
        public string PlatformExtraInfo { get; set; }
        public string OrderDateText { get; set; }
        public string DeliveryDateText { get; set; }
        public string TotalValueText { get; set; }
        public bool IsSelectedDH { get; set; }

        /// <summary>
        /// The header discount as a percentage of the subtotal, while the order is edited.
        /// </summary>
        public decimal DiscountPercentageValue { get; set; }

        /// <summary>
        /// The number the order is known by: the platform's display id, or the terminal's order number.
        /// </summary>
        public string OrderId => string.IsNullOrEmpty(ExternalOrderDisplayId) ? DocOrderNumber.ToString() : ExternalOrderDisplayId;

        /// <summary>Delivered or taken away, as the delivery screen's button names it.</summary>
        public string IsDeliveryString => RalnoRa.Utils.Localization.Language.Translate(IsDelivery == 1 ? 20276 : 20277);

        /// <summary>The order, session and delivery times under the names of the orders grid's date and time columns.</summary>
        public DateTime OrderDateTime => OrderDate;

        public DateTime SessionDateTime => SessionDate;

        public DateTime DeliveryDateTime => DeliveryDate;

        /// <summary>The order's state as the delivery screens show it.</summary>
        public string DeliveryStatusString => RalnoRa.Utils.EnumExtensions.GetEnumDisplayName((RalnoRa.Utils.DeliveryOrderStatus)DeliveryStatus);

        /// <summary>
        /// The order's payments as the order view lists them: "description: value" for each of the
        /// parallel ';' lists of ids and values, separated by '|'.
        /// </summary>
        public string PaymentType
        {
            get
            {
                string[] ids = (PaymentTypeId ?? string.Empty).Split(';');
                string[] values = (PaymentTypeValue ?? string.Empty).Split(';');
                return string.Join("|", ids.Select((id, i) => (RalnoRa.Utils.GlobalVars.GlobalListPaymentType?.FirstOrDefault(p => p.Id.ToString() == id)?.Description ?? id)
                    + ": " + (i < values.Length ? values[i] : string.Empty)));
            }
        }
    }
}
