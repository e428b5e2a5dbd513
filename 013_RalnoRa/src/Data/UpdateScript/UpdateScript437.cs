/*
 * Sets PriceDecimalPlaces to 2 in the stored configuration of every scale listed in
 * GenericScaleManager.Scales with the RubyMaxima driver. For each one, the settings are looked up
 * by driver and ScaleGuid, and their Data text is deserialized into a ScaleConfiguration, changed
 * and serialized back. Scales with no stored settings are skipped, and MySQL and SQLite follow the
 * same path.
 */
using System;
using RalnoRa.Entities;
using RalnoRa.Scales;

namespace RalnoRa.Data.UpdateScript
{
    public class UpdateScript437 : IUpdateScript
    {
        public int Version => 437;

        public void ExecuteMySQL(MySqlDA mySqlDA)
        {
            Execute(mySqlDA);
        }

        public void ExecuteSQLite(SqliteDA sqliteDA)
        {
            Execute(sqliteDA);
        }

        private static void Execute(ISqlDA context)
        {
            var configProvider = new ConfigProvider();
            foreach (ScaleDriverConfig s in GenericScaleManager.Scales)
            {
                if (s.IdDriver != "RubyMaxima") continue;
                var st = new GenericScaleSettings
                {
                    IdDriver = "RubyMaxima",
                    ScaleGuid = s.ScaleGuid
                };
                
                if (configProvider.Get(st))
                {
                    var cfg = new ScaleConfiguration();
                    cfg.Deserialize(st.Data);
                    cfg.PriceDecimalPlaces = 2;
                    st.Data = cfg.Serialize();
                    configProvider.Save(st);
                }
            }
        }
    }
}
