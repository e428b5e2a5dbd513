/*
 * Request payload of three strings: customer phone, transaction id and transaction signature.
 */
namespace RalnoRa.Entities.TorleDor.Request
{
    public class TorleDorMBWayRequest
    {
        public string CustomerPhone { get; set; }
        public string TransactionId { get; set; }
        public string TransactionSignature { get; set; }

        public TorleDorMBWayRequest() { }
    }
}
