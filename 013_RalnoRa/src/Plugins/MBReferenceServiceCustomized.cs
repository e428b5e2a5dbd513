using System;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Plugins
{
    /// <summary>
    /// The company's own Multibanco entity and sub-entity: references are numbered locally
    /// (MBReferenceGenerator); the settings are edited through the program's own screen.
    /// </summary>
    public class MBReferenceServiceCustomized : IMBReferenceService
    {
        /// <summary>The program's screen for the entity and sub-entity.</summary>
        public interface IMBReferenceServiceCustomizedConfig
        {
            /// <summary>Shows the settings; the edited settings after OK, null after cancel.</summary>
            MBReferenceServiceCustomizedSettings Show(MBReferenceServiceCustomizedSettings settings, object parent);

            MBReferenceServiceCustomizedSettings Settings { get; }
        }

        private const string ConfigId = "IMBReferenceService";
        private readonly IMBReferenceServiceCustomizedConfig _config;
        private MBReferenceServiceCustomizedSettings _settings;

        public MBReferenceServiceCustomized(IMBReferenceServiceCustomizedConfig config)
        {
            _config = config;
            _settings = ConfigHelper.Load<MBReferenceServiceCustomizedSettings>(ConfigId, ServiceId, true) ?? new MBReferenceServiceCustomizedSettings();
        }

        public string ServiceId { get { return "Customized"; } }

        public string Description { get { return "Multibanco"; } }

        public bool NeedsConfiguration { get { return true; } }

        /// <summary>Shows the screen on a copy; the settings are saved after OK.</summary>
        public void ShowConfiguration(object parentWindow)
        {
            var copy = new MBReferenceServiceCustomizedSettings { Entity = _settings.Entity, SubEntity = _settings.SubEntity };
            var edited = _config.Show(copy, parentWindow);
            if (edited == null) return;
            _settings = edited;
            ConfigHelper.Save(ConfigId, ServiceId, _settings, true);
        }

        /// <summary>A five-digit entity and a sub-entity of up to three digits.</summary>
        public bool IsValid
        {
            get
            {
                int value;
                return Entity != null && Entity.Length == 5 && int.TryParse(Entity, out value)
                    && !string.IsNullOrEmpty(SubEntity) && SubEntity.Length <= 3 && int.TryParse(SubEntity, out value);
            }
        }

        public string Entity { get { return _settings.Entity; } }

        public string SubEntity { get { return _settings.SubEntity; } }

        public bool ServiceGeneratesReferences { get { return false; } }

        /// <summary>Nothing to fill: the references of this service are numbered locally.</summary>
        public void FillReferenceData(MBReference reference, DateTime expirationDate) { }

        /// <summary>The references are numbered locally: the service itself learns of no payment.</summary>
        public List<MBReference> GetPayments(DateTime start, DateTime end)
        {
            return new List<MBReference>();
        }
    }

    /// <summary>The entity and sub-entity of the customized Multibanco service.</summary>
    public class MBReferenceServiceCustomizedSettings
    {
        public string Entity { get; set; }

        public string SubEntity { get; set; }
    }
}
