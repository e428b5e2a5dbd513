/*
 * Holds settings for a synchronisation link: database connection values, a general client number,
 * a map between series numbers, the last sync time, the interval, and active and customers-updated
 * flags. It implements IConfig with a constant Id and an empty SecondaryId. Serialize writes the
 * object to JSON with Json.NET, and Deserialize parses text into a temporary instance and copies
 * its settable properties onto this one.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;

using Newtonsoft.Json;
using RalnoRa.Entities;

namespace RalnoRa.Entities
{
    public class RALBEVANConfig : IConfig
    {
        public RALBEVANConfig()
        {
            // Starts empty rather than null, so a new config serializes an empty map and callers
            // can add entries at once.
            XDToRALBEVANSeries = new Dictionary<int, int>();
        }

        #region IConfig implementation
        public string Id
        {
            get { return "PHCCONFIG"; }
        }
        public string SecondaryId
        {
            get { return ""; }
        }
        #endregion

        #region Public Properties
        public Dictionary<int, int> XDToRALBEVANSeries { get; set; }
        public string DbUser { get; set; }
        public string DbPassword { get; set; }
        public string DbName { get; set; }
        public string DbServer { get; set; }
        public int RALBEVANGeneralClient { get; set; }
        public DateTime LastSync { get; set; }
        public int SyncInterval { get; set; }
        public bool Active { get; set; }
        public bool CustomersUpdated { get; set; }

        #endregion

        #region Public Methods

        public string Serialize()
        {
            if (this != null)
            {
                return JsonConvert.SerializeObject(this);
            }
            return "";
        }

        public bool Deserialize(string objectString)
        {
            RALBEVANConfig oImages = null;

            // Malformed JSON makes Json.NET throw; the method then returns false and leaves this
            // object untouched.
            try
            {
                oImages = JsonConvert.DeserializeObject<RALBEVANConfig>(objectString);
            }
            catch (Exception)
            {
                return false;
            }

            // The JSON text null yields a null result, which also returns false without changing
            // anything.
            if (oImages != null)
            {
                // Each property is copied by hand, so a new settable property must be added here
                // or Deserialize drops it. The dictionary is taken by reference from the parsed
                // instance.
                this.DbName = oImages.DbName;
                this.DbPassword = oImages.DbPassword;
                this.DbServer = oImages.DbServer;
                this.DbUser = oImages.DbUser;
                this.LastSync = oImages.LastSync;
                this.RALBEVANGeneralClient = oImages.RALBEVANGeneralClient;
                this.XDToRALBEVANSeries = oImages.XDToRALBEVANSeries;
                this.SyncInterval = oImages.SyncInterval;
                this.Active = oImages.Active;
                this.CustomersUpdated = oImages.CustomersUpdated;

                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
    }
}
