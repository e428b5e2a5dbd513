using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities.Brazil.Tef;

namespace RalnoRa.PosDevices.Brazil.Tef
{
    /// <summary>
    /// The terminal's TEF settings: which TEF client is set up and whether it is switched on.
    /// </summary>
    public static class TefUtils
    {
        /// <summary>
        /// A TEF client is set up and active on this terminal.
        /// </summary>
        public static bool AnyTefActive => GetCurrentTefConfig(Db.CurrentDatabase) != null;

        /// <summary>
        /// The active TEF settings of this terminal, or null when no TEF client is active.
        /// </summary>
        public static TefConfig GetCurrentTefConfig(DbUniversal dbContext)
        {
            var configs = new List<TefConfig> { new SiTefConfig() };
            var provider = new ConfigProvider(dbContext);
            return configs.FirstOrDefault(config => provider.Get(config) && config.Active);
        }
    }
}
