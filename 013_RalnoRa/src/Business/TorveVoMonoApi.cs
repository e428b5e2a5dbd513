using RalnoRa.Business.TorveVoServiceInterface;
using RalnoRa.Entities;
using RalnoRa.License;
using Retrofit.Net;

namespace RalnoRa.Business
{
    /// <summary>
    /// The account service's routes (XDSvcApi) as plain calls: each returns the data of the reply, or
    /// null when the service did not answer with it. BaseUrl says where the service is.
    /// </summary>
    public class TorveVoMonoApi
    {
        private readonly XDSvcApi _service;

        public TorveVoMonoApi()
        {
            _service = new RestAdapter(BaseUrl).Create<XDSvcApi>();
        }

        /// <summary>
        /// Address of the account service; this machine unless set otherwise.
        /// </summary>
        public static string BaseUrl { get; set; } = "http://localhost:8080";

        public TorveVoCredentials SayHello()
        {
            return _service.SayHello().Data;
        }

        public TorveVoCredentials AddCredentials(TorveVoCredentials credentials)
        {
            return _service.AddCredentials(credentials).Data;
        }

        public TorveVoCredentials UpdateCredentials(TorveVoCredentials credentials)
        {
            return _service.UpdateCredentials(credentials).Data;
        }

        public TorveVoCredentials MatchActiveCredentials(TorveVoLogin login)
        {
            return _service.MatchActiveCredentials(login).Data;
        }

        public TorveVoMobileId UpdateHostDevice(string credentialId, bool skipServerProcessing, TorveVoMobileId deviceConfig)
        {
            return _service.UpdateHostDevice(credentialId, skipServerProcessing, deviceConfig).Data;
        }

        public TorveVoMobileId GetMobileIdentificationFromCredentials(string credentialId)
        {
            return _service.GetMobileIdentificationFromCredentials(credentialId).Data;
        }

        public bool RemoveCredentials(string credentialId)
        {
            return _service.RemoveCredentials(credentialId).IsSuccessful;
        }

        public TorveVoCredentials FindByUsernameAndAppId(string username, int appType)
        {
            return _service.FindByUsernameAndAppId(username, appType).Data;
        }

        public PosIdentification AddOrUpdatePosId(string hardwareId, string licenceNumber, PosIdentification identification)
        {
            return _service.AddOrUpdatePosId(hardwareId, licenceNumber, identification).Data;
        }

        public CustomerActivityLog AddOrUpdateCustomerActivityLog(string licenceNumber, CustomerActivityLog activityLog)
        {
            return _service.AddOrUpdateCustomerActivityLog(licenceNumber, activityLog).Data;
        }

        public BillingData GetBillingData(string licenceNumber)
        {
            return _service.GetBillingData(licenceNumber).Data;
        }

        public BillingData AddOrUpdateBillingData(BillingData billingData)
        {
            return _service.AddOrUpdateBillingData(billingData).Data;
        }

        public ApplicationInfo GetLicence(string number)
        {
            return _service.GetLicence(number).Data;
        }

        public System.Collections.Generic.List<Blacklist> GetLicenseBlacklist(string number)
        {
            return _service.GetLicenseBlacklist(number).Data;
        }

        public LicenseObject DownloadAvailableLicense(string number, string versionKey, int revision)
        {
            return _service.DownloadAvailableLicense(number, versionKey, revision).Data;
        }

        public UtilizationLog AddLogEntry(UtilizationLog logEntry)
        {
            return _service.AddLogEntry(logEntry).Data;
        }

        public RalnoRa.Entities.Brazil.SAT.SatAcSignature CreateAcSignature(string licenceNumber, string cnpj, string satSerialNumber)
        {
            return _service.CreateAcSignature(licenceNumber, cnpj, satSerialNumber).Data;
        }
    }
}
