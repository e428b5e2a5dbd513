/*
 * Adds two DeliveryConfig columns through AddDatabaseColumn and nothing more. Both command methods
 * return empty strings, so the queued column descriptors are the whole effect of this step.
 */
using System.Collections.Generic;

namespace RalnoRa.Data.MySqlInitialization
{
    class MySqlInit202404 : DatabaseInitializerBase
    {
        public MySqlInit202404(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202404)
        {
        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbBool("DeliveryConfig", "ForceUseDeliveryRegion", false, "0"));
            AddDatabaseColumn(new DbInt("DeliveryConfig", "DefaultDeliveryRegion", false, "0"));

            return ColumnCreationDictionary;
        }

        /// <summary>
        /// td202402SqlCommands is never appended to, so this always returns an empty string.
        /// </summary>
        public override string GetExecuteCommands()
        {
            string td202402SqlCommands = string.Empty;
            return td202402SqlCommands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
