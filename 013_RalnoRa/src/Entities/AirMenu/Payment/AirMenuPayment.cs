using Newtonsoft.Json;

namespace RalnoRa.Entities.AirMenu.Payment
{
    /// <summary>
    /// Base class for a payment method, mapping a method name to a local payment type id.
    /// </summary>
    public class AirMenuPayment
    {
        /// <summary>
        /// Indicator if the operator has cash register enabled for the POS 
        /// </summary>
        public bool Active { get; set; }

        /// <summary>
        /// XD payment type id
        /// </summary>
        public int XDPaymentTypeId { get; set; }

        /// <summary>
        /// Opertor cash register
        /// </summary>
        [JsonProperty("pamentMethod")]
        public string PaymentMethodName { get; }

        /// <summary>
        /// Clear
        /// </summary>
        public virtual void Clear()
        {

        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public AirMenuPayment(string paymentMethodName)
        {
            PaymentMethodName = paymentMethodName;
        }
    }
}
