/*
 * Upgrade step 202110 adds 50-character SyncGuid columns to Entities and Items and a 50-character
 * ExternalOrderId2 to deliverystatus. Both command methods return empty strings, so it contributes
 * no SQL commands.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit202110 : DatabaseInitializerBase
    {
        public MySqlInit202110(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202110) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            //Sync Guids
            AddDatabaseColumn(new DbVarchar("Entities", "SyncGuid", 50, true, null));
            AddDatabaseColumn(new DbVarchar("Items", "SyncGuid", 50, true, null));

            // ExternalOrderId2 uses the same length as the SyncGuid columns above and the
            // Users.Guid column from step 202013.
            AddDatabaseColumn(new DbVarchar("deliverystatus", "ExternalOrderId2", 50, true, null));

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
