/*
 * Upgrade step 202112 adds a SyncGuid column to pricetableitems. Its post-execute command
 * redefines mbreferences.serie as an integer column.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public class MySqlInit202112 : DatabaseInitializerBase
    {
        public MySqlInit202112(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202112) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            //Sync Guids
            AddDatabaseColumn(new DbVarchar("pricetableitems", "SyncGuid", 50, true, null));

            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            return string.Empty;
        }

        public override string GetPostExecuteCommands()
        {
            // Step 202016 created Serie as a flag column. This MODIFY changes the type of that
            // existing column to integer.
            return "alter table mbreferences modify column serie integer;";
        }
    }
}
