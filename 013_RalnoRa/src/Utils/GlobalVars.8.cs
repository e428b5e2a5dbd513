using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Entities.TorleDor;
using RalnoRa.Framework;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The settings of the cloud store and card payment services and the e-mail accounts, as the
    /// start-up sequence and their synchronizers load them.
    /// </summary>
    public static partial class GlobalVars
    {
        /// <summary>
        /// The e-mail accounts, by Id, as EmailConfigurationProvider caches them.
        /// </summary>
        public static Dictionary<Guid, EmailConfiguration> GlobalDictionaryEmailConfiguration = new Dictionary<Guid, EmailConfiguration>();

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

        /// <summary>
        /// The card payment service runs on the terminal its settings name.
        /// </summary>
        public static bool IsTorleDorActiveOnThisTerminal
        {
            get { return GlobalTorleDorSettings != null && GlobalTorleDorSettings.Terminal == IniFile.Terminal; }
        }

        public static void LoadTorleDorSettings()
        {
            GlobalTorleDorSettings = new TorleDorConfigurationProvider().Get();
        }

        /// <summary>
        /// The points system settings, read through the given database.
        /// </summary>
        public static void LoadPointConfigs(DbUniversal context)
        {
            var settings = new PointSystemSettings();
            new ConfigProvider(context).Get(settings);
            if (settings.ConfigList == null)
            {
                settings.ConfigList = new List<PointsConfig>();
            }
            if (settings.ConfigDiscountList == null)
            {
                settings.ConfigDiscountList = new List<PointsConfigDiscount>();
            }
            GlobalPointSystemSettings = settings;
        }
    }
}
