namespace RalnoRa.Entities.TorleDor.Request.PaymentServiceRequest
{
    /// <summary>
    /// The details of a TorleDor payment, specific to the payment service.
    /// </summary>
    public class TorleDorPaymentServiceRequest
    {
    }
}
