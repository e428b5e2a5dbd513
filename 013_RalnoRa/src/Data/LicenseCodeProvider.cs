using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Data
{
    /// <summary>
    /// The verification code of each licence number, kept in Config under "LicenseCode" with the
    /// licence number as secondary id.
    /// </summary>
    public class LicenseCodeProvider
    {
        private const string ConfigId = "LicenseCode";

        private readonly ConfigProvider _configProvider;

        public LicenseCodeProvider() => _configProvider = new ConfigProvider();

        public LicenseCodeProvider(DbUniversal context) => _configProvider = new ConfigProvider(context);

        /// <summary>
        /// The code stored for the licence, or null.
        /// </summary>
        public LicenseCode Get(string licenseNumber)
        {
            var config = new ConfigHelper<LicenseCode>(ConfigId, licenseNumber);
            return _configProvider.Get(config) ? config.Data : null;
        }

        public bool Save(LicenseCode code, bool isNew)
        {
            return _configProvider.Save(new ConfigHelper<LicenseCode>(ConfigId, code.LicenseNumber, code), isNew);
        }
    }
}
