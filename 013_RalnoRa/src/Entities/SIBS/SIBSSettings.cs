namespace RalnoRa.Entities.SIBS
{
    /// <summary>
    /// The merchant's gateway credentials kept by the payment service.
    /// </summary>
    public class SIBSSettings
    {
        public SIBSSettings()
        {
        }

        /// <summary>The gateway credentials of the stored payment account.</summary>
        public SIBSSettings(RalnoRa.Entities.SIBSPayment sibs)
        {
            TerminalId = sibs.TerminalId;
            ClientId = System.Guid.TryParse(sibs.ClientId, out System.Guid clientId) ? clientId : System.Guid.Empty;
            Token = sibs.SibsToken;
            SecretKey = sibs.SecretKey;
            Entity = sibs.Entity;
            MinimumExpirationDays = sibs.MinimumExpirationDays;
        }

        public string UserId { get; set; }

        public string TerminalId { get; set; }

        public System.Guid ClientId { get; set; }

        /// <summary>
        /// The access token the gateway issued to the merchant.
        /// </summary>
        public string Token { get; set; }

        public string SecretKey { get; set; }

        public string Entity { get; set; }

        public int MinimumExpirationDays { get; set; }
    }
}
