/*
 * Upgrade step 202014 only registers columns. It adds two 255-length varchars,
 * DeliveryStatus.ExtenderType and DocumentsReferences.Tag, plus an OnDigitalMenu column that is an
 * integer on Items and a flag on ItemsGroups. Both command methods return empty strings.
 */
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit202014 : DatabaseInitializerBase
    {
        public MySqlInit202014(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202014) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbVarchar("DeliveryStatus", "ExtenderType", 255, true, null));
            AddDatabaseColumn(new DbVarchar("DocumentsReferences", "Tag", 255, true, null));
            AddDatabaseColumn(new DbInt("Items", "OnDigitalMenu", false, "0"));
            AddDatabaseColumn(new DbBool("ItemsGroups", "OnDigitalMenu", false, "0"));
			return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            string commands = string.Empty;
            
            return commands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
