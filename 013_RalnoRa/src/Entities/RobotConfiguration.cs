/*
 * Holds one robot device's type, identifiers, region and server address, and round-trips them
 * through JSON. Serialize writes every public property except IsNew, and Deserialize copies a
 * parsed instance onto this object. Id is fixed, so instances are told apart by SecondaryId, which
 * mirrors DeviceId.
 */
using System;
using Newtonsoft.Json;
using RalnoRa.Utils;

namespace RalnoRa.Entities
{
    [ClassTranslation("ROBOTS")]
    public class RobotConfiguration : IConfig
    {
        /// <summary>
        /// Excluded from JSON, so it never survives a round trip; Deserialize sets it to false
        /// after any successful load.
        /// </summary>
        [JsonIgnore] public bool IsNew { get; set; }

        [DisplayNameLocalized("DEVICE_TYPE")]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public EnumRobotType DeviceType { get; set; }

        [DisplayNameLocalized("DEVICE_ID")]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public string DeviceId { get; set; } = string.Empty;

        [DisplayNameLocalized("SECRET")]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public string DeviceSecret { get; set; } = string.Empty;

        [DisplayNameLocalized("REGION")]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public string Region { get; set; } = string.Empty;

        [DisplayNameLocalized("SERVER_URL")]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public string ServerUrl { get; set; } = string.Empty;

        public RobotConfiguration() { }

        public RobotConfiguration(bool isNew)
        {
            IsNew = isNew;
        }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Parses into a separate instance first, so this object keeps its old values when parsing
        /// yields null (for example, the JSON text null) or throws. In either case it returns
        /// false, and an exception is logged.
        /// </summary>
        public bool Deserialize(string objectString)
        {
            try
            {
                var devicesConfig = JsonConvert.DeserializeObject<RobotConfiguration>(objectString);
                if (devicesConfig == null)
                    return false;
                IsNew = false;
                DeviceName = devicesConfig.DeviceName;
                DeviceType = devicesConfig.DeviceType;
                DeviceId = devicesConfig.DeviceId;
                DeviceSecret = devicesConfig.DeviceSecret;
                Region = devicesConfig.Region;
                ServerUrl = devicesConfig.ServerUrl;
                return true;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return false;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, but every property here is a string, enum or bool,
        /// so changing the copy does not affect the original.
        /// </summary>
        public RobotConfiguration Clone()
        {
            return (RobotConfiguration)MemberwiseClone();
        }

        public string SecondaryId => DeviceId;
        public string Id => "ROBOTS";
        [DisplayNameLocalized("DEVICE_NAME")]
        [BrowsableFlags(BrowsableFlagTypes.InLists | BrowsableFlagTypes.InQuicksearches)]
        public string DeviceName { get; set; } = string.Empty;
    }
}
