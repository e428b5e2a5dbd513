using System;
using System.Collections.Generic;
using RalnoRa.Data;
using RalnoRa.Entities;

namespace RalnoRa.Utils
{
    /// <summary>
    /// The e-mail accounts and the points system settings read through a given database, as the
    /// start-up sequence and their synchronizers load them.
    /// </summary>
    public static partial class GlobalVars
    {
        /// <summary>
        /// The e-mail accounts, by Id, as EmailConfigurationProvider caches them.
        /// </summary>
        public static Dictionary<Guid, EmailConfiguration> GlobalDictionaryEmailConfiguration = new Dictionary<Guid, EmailConfiguration>();

        /// <summary>
        /// The e-mail accounts of the database, read into the provider's cache at start.
        /// </summary>
        public static void LoadEmailConfigurations()
        {
            GlobalDictionaryEmailConfiguration = new Dictionary<Guid, EmailConfiguration>();
            new EmailConfigurationProvider().LoadOrCreateLocalCache(true);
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
