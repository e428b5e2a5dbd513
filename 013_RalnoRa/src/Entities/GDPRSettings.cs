using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using RalnoRa.Framework;

namespace RalnoRa.Entities
{
    /// <summary>
    /// Settings of the personal-data protection (GDPR) features: whether they are on, the consent
    /// questions (keyed by bit value, so a set of answers is their sum), the texts of the consent
    /// forms and which operations are logged. Stored as JSON in Config under "GDPRSettings".
    /// </summary>
    public class GDPRSettings : BindableBase, IConfig
    {
        private bool _active;

        public bool Active
        {
            get { return _active; }
            set { SetProperty(ref _active, value, "Active"); }
        }

        public Dictionary<int, string> Questions { get; set; } = new Dictionary<int, string>();
        public string BusinessName { get; set; }
        public string FooterMessage { get; set; }
        public Guid DatabaseIdentifier { get; set; } = Guid.NewGuid();
        public bool DatabaseConfigSent { get; set; }
        public PasswordScore MinimumPasswordScore { get; set; } = PasswordScore.Medium;
        public bool UseFunctionLog { get; set; }
        public bool UseOperationLog { get; set; }
        public bool UseExportLog { get; set; }
        public bool UseBackupPassword { get; set; }
        public string BackupPassword { get; set; }

        /// <summary>
        /// Masked fields show their controls only while the settings are active.
        /// </summary>
        [JsonIgnore]
        public bool ShowUIControls { get { return Active; } }

        [JsonIgnore]
        public string Id { get { return "GDPRSettings"; } }

        [JsonIgnore]
        public string SecondaryId { get { return ""; } }

        /// <summary>
        /// The consent batch of the current month of this database: one batch collects the
        /// answers given in that month.
        /// </summary>
        public string GenerateBatchId()
        {
            return DatabaseIdentifier.ToString("N") + DateTime.Now.ToString("yyyyMM");
        }

        /// <summary>
        /// Copies every setting of another instance into this one.
        /// </summary>
        public void Fill(GDPRSettings other)
        {
            if (other == null) return;
            Deserialize(other.Serialize());
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public bool Deserialize(string objectString)
        {
            try
            {
                Questions = new Dictionary<int, string>();
                JsonConvert.PopulateObject(objectString, this);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
