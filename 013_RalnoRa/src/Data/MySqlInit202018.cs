/*
 * Upgrade step 202018 adds a long-text ExternalReferences column to DigitalArchive and to
 * itemsextrafields. Both command methods return empty strings, so these two columns are its only
 * change.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit202018 : DatabaseInitializerBase
    {
        public MySqlInit202018(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202018) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbLongText("DigitalArchive", "ExternalReferences", true, ""));
            AddDatabaseColumn(new DbLongText("itemsextrafields", "ExternalReferences", true, ""));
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
