/*
 * Upgrade step 202114 adds no columns and no execute commands. Its post-execute command rebuilds
 * the MobileInventoryItemBatches primary key over MobileInventoryGuid, KeyId, ItemKeyId and
 * AttributeCode.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public class MySqlInit202114 : DatabaseInitializerBase
    {
        public MySqlInit202114(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202114) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            return ColumnCreationDictionary;
        }

        public override String GetExecuteCommands()
        {
            return string.Empty;
        }

        public override String GetPostExecuteCommands()
        {
            // Adding the new key fails if existing rows repeat the same combination of these four
            // columns.
            return "ALTER TABLE MobileInventoryItemBatches DROP PRIMARY KEY, ADD PRIMARY KEY (MobileInventoryGuid, KeyId, ItemKeyId, AttributeCode);";
        }
    }
}
