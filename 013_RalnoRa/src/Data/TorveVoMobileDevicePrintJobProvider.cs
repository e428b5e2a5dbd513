using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Entities.DeviceAuth;

namespace RalnoRa.Data
{
    /// <summary>
    /// Reads and writes the print settings of the mobile devices' credentials
    /// (TorveVoMobileDevicePrintJob, kept in Config under the credential id). Only order-taking
    /// devices (XDOrders) print through these settings.
    /// </summary>
    public class TorveVoMobileDevicePrintJobProvider
    {
        private readonly ConfigProvider _configProvider;

        public TorveVoMobileDevicePrintJobProvider(DbUniversal context)
        {
            _configProvider = context == null ? new ConfigProvider() : new ConfigProvider(context);
        }

        /// <summary>The settings of a credential; empty (no jobs) when it has none.</summary>
        public TorveVoMobileDevicePrintJob Get(string credentialId)
        {
            var printJob = new TorveVoMobileDevicePrintJob { CredentialId = credentialId };
            _configProvider.Get(printJob);
            return printJob;
        }

        public bool Save(TorveVoMobileDevicePrintJob printJob, bool isNew, DeviceAuthentication device)
        {
            if (device != null)
                printJob.DeviceId = device.DeviceId;
            return _configProvider.Save(printJob, isNew && !_configProvider.ConfigExists(printJob.Id, printJob.SecondaryId));
        }

        public bool Delete(string credentialId)
        {
            return _configProvider.Delete(new TorveVoMobileDevicePrintJob { CredentialId = credentialId });
        }

        /// <summary>
        /// Keeps a credential's settings with its device: a credential of another kind than
        /// XDOrders has none (they are removed); otherwise the settings take the device, and are
        /// created (without jobs) when a new pairing (isNew) finds none.
        /// </summary>
        public bool Update(string credentialId, bool isNew, DeviceAuthentication device, SmartConnectionType type)
        {
            if (type != SmartConnectionType.XDOrders)
                return Delete(credentialId);

            bool exists = _configProvider.ConfigExists(new TorveVoMobileDevicePrintJob { CredentialId = credentialId });
            if (!exists && !isNew)
                return true;
            TorveVoMobileDevicePrintJob printJob = Get(credentialId);
            printJob.DeviceId = device?.DeviceId;
            return _configProvider.Save(printJob, !exists);
        }

        /// <summary>
        /// The jobs of a credential, each marked with the device and the token of the request, so
        /// the printout goes back to that device.
        /// </summary>
        public Dictionary<PrintJobDocumentType, MobileDevicePrintJobConfiguration> SetTokenAndDeviceInfoForAllPrintJobs(string credentialId, string token, DeviceAuthentication device)
        {
            Dictionary<PrintJobDocumentType, MobileDevicePrintJobConfiguration> printJobs = Get(credentialId).PrintJobs;
            foreach (MobileDevicePrintJobConfiguration printJob in printJobs.Values)
            {
                printJob.DeviceData = new MobileDevicePrintJobDeviceData { DeviceId = device?.DeviceId, CredentialId = credentialId, Token = token };
            }
            return printJobs;
        }
    }
}
