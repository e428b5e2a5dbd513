/*
 * Upgrade step 202102 adds a 36-character DetailGuid varchar column to DeliveryItem. Both command
 * methods return empty strings, so this column is its only change.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit202102 : DatabaseInitializerBase
    {
        public MySqlInit202102(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202102) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbVarchar("DeliveryItem", "DetailGuid", 36, true, null));
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            return string.Empty;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
