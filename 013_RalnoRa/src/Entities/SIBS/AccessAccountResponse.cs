namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// Whether a user name already has an account on the payment service.
    /// </summary>
    public class AccessAccountResponse
    {
        public string RowKey { get; set; }

        public string UserName { get; set; }

        public bool Exists { get; set; }
    }
}
