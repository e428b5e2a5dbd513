namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// The payment service's account: its id (RowKey), the session token and the registered data.
    /// </summary>
    public class CreateAccountResponse
    {
        public string RowKey { get; set; }

        public string UserName { get; set; }

        public string Vat { get; set; }

        public string Token { get; set; }

        public string WebhookUserId { get; set; }
    }
}
