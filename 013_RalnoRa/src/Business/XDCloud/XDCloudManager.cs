using System;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Business.XDCloud
{
    /// <summary>
    /// Registers the store's cloud account with the XDCloud account service ({BaseUrl}/accounts):
    /// the account and store credentials (and the main store's, for a branch) are sent, and once
    /// the service accepts them the settings are stored here.
    /// </summary>
    public class XDCloudManager
    {
        /// <summary>Address of the XDCloud account service.</summary>
        public static string BaseUrl { get; set; } = "http://localhost:8450/xdcloud";

        private RalnoRa.Entities.XDCloud _settings;

        public XDCloudManager()
            : this(null)
        {
        }

        /// <param name="settings">The stored settings, null when the store has no account yet.</param>
        public XDCloudManager(RalnoRa.Entities.XDCloud settings)
        {
            _settings = settings;
        }

        /// <summary>
        /// Creates the store's account in the service (or, with <paramref name="withEdit"/>, the
        /// one already there is edited) and stores the settings.
        /// </summary>
        public bool SendCredentials(RalnoRa.Entities.XDCloud settings, bool withEdit)
        {
            return Send(withEdit || _settings != null ? "PUT" : "POST", settings);
        }

        /// <summary>Sends the changed credentials of the existing account and stores the settings.</summary>
        public bool UpdateCredentials(RalnoRa.Entities.XDCloud settings, bool withEdit)
        {
            return Send("PUT", settings);
        }

        /// <summary>True when the service knows the main store's account with that password.</summary>
        public bool ValidateMainStoreAccount(RalnoRa.Entities.XDCloud settings)
        {
            return Validate(settings.MainStoreAccount, settings.MainStorePass);
        }

        /// <summary>True when the service knows the store's account with that password.</summary>
        public bool ValidateStoreAccount(RalnoRa.Entities.XDCloud settings)
        {
            return Validate(settings.Account, settings.Pass);
        }

        /// <summary>Removes the store's account from the service and the stored settings.</summary>
        public bool DeleteCredentials(RalnoRa.Entities.XDCloud settings)
        {
            if (!Upload("/accounts", "DELETE", new { settings.Account, settings.Store, settings.StoreId }))
                return false;
            new ConfigProvider().Delete(settings);
            _settings = null;
            return true;
        }

        /// <summary>Tells the service the credentials the cloud reaches the store's local Web API with.</summary>
        public bool UpdateWebAPI(RalnoRa.Entities.XDCloud settings, RalnoRa.Entities.TorveVoCredentials webApi)
        {
            return Upload("/accounts/webapi", "PUT", new { settings.Account, settings.Store, settings.StoreId, webApi.Username, webApi.Password, webApi.Terminal });
        }

        private static bool Upload(string path, string method, object content)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.UploadString(BaseUrl.TrimEnd('/') + path, method, JsonConvert.SerializeObject(content));
                }
                return true;
            }
            catch (WebException ex)
            {
                Log.Write("XDCloud: the account service did not answer " + method + " " + path, ex);
                return false;
            }
        }

        private static bool Validate(string account, string pass)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.UploadString(BaseUrl.TrimEnd('/') + "/accounts/validate", "POST", JsonConvert.SerializeObject(new { Account = account, Pass = pass }));
                }
                return true;
            }
            catch (WebException ex)
            {
                Log.Write("XDCloud: the account was not validated", ex);
                return false;
            }
        }

        private bool Send(string method, RalnoRa.Entities.XDCloud settings)
        {
            var body = JsonConvert.SerializeObject(new
            {
                settings.Account,
                settings.Pass,
                settings.Store,
                settings.StoreId,
                settings.MainStoreConnect,
                settings.MainStoreAccount,
                settings.MainStorePass,
                settings.ServerOnline
            });

            try
            {
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.ContentType] = "application/json";
                    client.UploadString(BaseUrl.TrimEnd('/') + "/accounts", method, body);
                }
            }
            catch (WebException ex)
            {
                Log.Write("XDCloud: the account service did not accept the credentials", ex);
                return false;
            }

            new ConfigProvider().Save(settings);
            _settings = settings;
            return true;
        }
    }
}
