using System;

namespace RalnoRa.Entities
{
    /// <summary>
    /// What the delivery slips print about a delivery (the DELIVERY_* layout variables and the
    /// bill's totals): the customer and the address it goes to, payment, courier and platform.
    /// </summary>
    public class DeliveryPrintBE
    {
        public string DeliveryType { get; set; }
        public string DeliveryNumber { get; set; }
        public string CustomerName { get; set; }
        public string CustomerAddress { get; set; }
        public string CustomerAddressComplement { get; set; }
        public string CustomerAddressNumber { get; set; }
        public string CustomerAddressNeighborhood { get; set; }
        public string CustomerAddressReference { get; set; }
        public string CustomerPhone { get; set; }
        public string CustomerCity { get; set; }
        public string PaymentObs { get; set; }
        /// <summary>The payment types, separated by "|" (each printed on a line of its own).</summary>
        public string PaymentType { get; set; }
        public decimal Exchange { get; set; }
        public string EmployeeName { get; set; }
        public string EmployeePhone { get; set; }
        public DateTime OrderDate { get; set; }
        public DateTime SessionDate { get; set; }
        public string DeliveryPlatform { get; set; }
        public string ExternalOrderDisplayId { get; set; }
        public string PlatformExtraInfo { get; set; }
        public decimal SubTotal { get; set; }
        public decimal Discount { get; set; }
        public decimal Tax { get; set; }
        public decimal Total { get; set; }

        /// <summary>
        /// The slip of a delivery ticket; the address, when given, is the one it goes to (else the
        /// ticket's own address text).
        /// </summary>
        public static DeliveryPrintBE FromDeliveryStatus(DeliveryStatusBE deliveryStatus, EntityAddress address = null)
        {
            var print = new DeliveryPrintBE
            {
                DeliveryType = deliveryStatus.Type,
                DeliveryNumber = deliveryStatus.DocOrderNumber.ToString(),
                CustomerName = deliveryStatus.CustomerName,
                CustomerAddress = deliveryStatus.CustomerAddress,
                CustomerPhone = deliveryStatus.CustomerPhone,
                PaymentObs = deliveryStatus.PaymentObs,
                PaymentType = deliveryStatus.PaymentTypeValue,
                Exchange = deliveryStatus.ExchangeValue,
                EmployeeName = deliveryStatus.DeliveryEmployeeName,
                EmployeePhone = deliveryStatus.DeliveryEmployeePhone,
                OrderDate = deliveryStatus.OrderDate,
                SessionDate = deliveryStatus.SessionDate,
                DeliveryPlatform = deliveryStatus.ExtenderType,
                ExternalOrderDisplayId = deliveryStatus.ExternalOrderDisplayId,
                PlatformExtraInfo = deliveryStatus.PlatformExtraInfo,
                SubTotal = deliveryStatus.SubtotalValue,
                Discount = deliveryStatus.DiscountValue + deliveryStatus.LineDiscountsValue,
                Tax = deliveryStatus.DeliveryTaxValue,
                Total = deliveryStatus.TotalValue
            };

            if (address != null)
            {
                print.CustomerAddress = address.AddressLine1;
                print.CustomerAddressComplement = address.Complement;
                print.CustomerAddressNumber = address.PortNumber;
                print.CustomerAddressNeighborhood = address.Neighborhood;
                print.CustomerAddressReference = address.Reference;
                print.CustomerCity = address.City;
            }
            return print;
        }
    }
}
