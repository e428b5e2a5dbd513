namespace RalnoRa.ViewModel
{
    /// <summary>
    /// The Guita account as the settings screen edits it, in plain text (GuitaPaymentConfig keeps
    /// the same values encrypted with the licence number).
    /// </summary>
    public class GuitaSettingDetail
    {
        public string ClientId { get; set; }

        public string SecretKey { get; set; }

        public string Token { get; set; }
    }
}
