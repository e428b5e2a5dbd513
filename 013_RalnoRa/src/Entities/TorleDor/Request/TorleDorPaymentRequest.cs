/*
 * Request payload naming a payment type and payment service as strings, with a nested
 * TorleDorPaymentServiceRequest as its body.
 */
using RalnoRa.Entities.TorleDor.Request.PaymentServiceRequest;

namespace RalnoRa.Entities.TorleDor.Request
{
    public class TorleDorPaymentRequest
    {
        public string PaymentType { get; set; }
        public string PaymentService { get; set; }
        public TorleDorPaymentServiceRequest Request { get; set; }

        public TorleDorPaymentRequest() { }
    }
}
