using RalnoRa.Utils;

namespace RalnoRa.Business
{
    /// <summary>E-mail client kinds by the names the configuration lookup uses (values of EmailClientType).</summary>
    public static class ClientType
    {
        /// <summary>No usable client configured at this level (look further).</summary>
        public const EmailClientType IndexLess = EmailClientType.NotConfigured;
        public const EmailClientType Outlook = EmailClientType.Outlook;
        public const EmailClientType Smtp = EmailClientType.XD;
    }
}
