namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// The account data sent when a payment service user is changed.
    /// </summary>
    public class UserRequest
    {
        public string UserName { get; set; }

        public string Vat { get; set; }

        public string Password { get; set; }
    }
}
