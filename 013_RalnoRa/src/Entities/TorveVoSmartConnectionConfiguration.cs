using RalnoRa.Entities.DeviceAuth;

namespace RalnoRa.Entities
{
    /// <summary>
    /// A smart connection as the connection screen edits it: the credential and the print settings
    /// of the device that uses it.
    /// </summary>
    public class TorveVoSmartConnectionConfiguration
    {
        public TorveVoSmartConnectionConfiguration()
        {
        }

        public TorveVoSmartConnectionConfiguration(TorveVoCredentials credentials, TorveVoMobileDevicePrintJob printJob)
        {
            Credentials = credentials;
            PrintJob = printJob;
        }

        public TorveVoCredentials Credentials { get; set; }

        public TorveVoMobileDevicePrintJob PrintJob { get; set; }

        /// <summary>The print settings, made empty for the credential when there are none yet.</summary>
        public TorveVoMobileDevicePrintJob GetPrintJob()
        {
            return PrintJob ?? (PrintJob = new TorveVoMobileDevicePrintJob { CredentialId = Credentials?.CredentialId });
        }
    }
}
