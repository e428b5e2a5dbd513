/*
 * Holds the connection settings for an external cash service (active flag, IP, port, API user and
 * password) as a config record. Its Id is fixed and its SecondaryId comes from the terminal in
 * IniFile, so each terminal gets its own record. Serialize writes the public properties to JSON
 * with Newtonsoft, and Deserialize reads them back.
 */
using Newtonsoft.Json;
using System;
using RalnoRa.Data;
using RalnoRa.Utils;

namespace RalnoRa.Entities {
    public class ATCashConfig : IConfig
    {
        #region IConfig
        public string Id
        {
            get
            {
                return "ATCashConfig";
            }
        }

        public string SecondaryId
        {
            get
            {
                return IniFile.Terminal.ToString();
            }
        }
        #endregion

        #region Properties
        public bool Active { get; set; }

        public string IP { get; set; }
        public int Port { get; set; }
        public string APIUsername { get; set; }

        public string APIPassword { get; set; }

        #endregion

        public ATCashConfig() {

        }
        /// <summary>
        /// Parses into a temporary instance and copies the five settings only on success. Malformed
        /// JSON (exception swallowed) or JSON that parses to null returns false and leaves the
        /// current values unchanged.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            ATCashConfig config;
            try
            {
                config = JsonConvert.DeserializeObject<ATCashConfig>(objectString);

            }
            catch (Exception)
            {
                return false;
            }
            if (config != null)
            {
                Active = config.Active;
                IP = config.IP;
                Port = config.Port;
                APIUsername = config.APIUsername;
                APIPassword = config.APIPassword;
                return true;
            }
            return false;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
