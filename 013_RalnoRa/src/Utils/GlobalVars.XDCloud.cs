using RalnoRa.Entities;
using RalnoRa.Framework;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The cloud store settings, as the start-up sequence and their synchronizer load them.
    /// </summary>
    public static partial class GlobalVars
    {
        /// <summary>
        /// The cloud store settings; null when none are stored.
        /// </summary>
        public static XDCloud GlobalXDCloudSettings = null;

        /// <summary>
        /// The cloud store is in use when its settings name an account.
        /// </summary>
        public static bool IsXDCloudActive
        {
            get { return GlobalXDCloudSettings != null && !string.IsNullOrEmpty(GlobalXDCloudSettings.Account); }
        }

        public static void LoadXDCloudSettings()
        {
            GlobalXDCloudSettings = ConfigHelper.Load<XDCloud>(XDCloud.IConfigId);
        }
    }
}
