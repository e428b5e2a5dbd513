namespace RalnoRa.Entities.DataProtectionService
{
    /// <summary>
    /// A database's registration at the data protection (GDPR consent) service: its id, business name and the custom text of the consent messages.
    /// </summary>
    public class DatabaseConfig
    {
        public string DatabaseID { get; set; }

        public string BusinessName { get; set; }

        public string CustomizedGDPRText { get; set; }
    }
}
