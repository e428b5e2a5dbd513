namespace RalnoRa.Entities.TorleDor.Request
{
    public class TorleDorCheckoutRequest
    {
        public string PaymentType { get; set; }
        public string PaymentService { get; set; }
        public string CardId { get; set; }
        /// <summary>
        /// Fully qualified because this namespace also has a member named TorleDor.
        /// </summary>
        public global::TorleDor.Services.Request.TorleDorCheckoutData Request { get; set; }

        public TorleDorCheckoutRequest() { }
    }
}
