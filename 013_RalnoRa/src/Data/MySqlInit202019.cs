/*
 * Upgrade step 202019 adds a long-text ExternalReferences column to ItemAttribute and to
 * ItemAttributeValue. This matches the column step 202018 gave other tables, and both command
 * methods return empty strings.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit202019 : DatabaseInitializerBase
    {
        public MySqlInit202019(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202019) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbLongText("ItemAttribute", "ExternalReferences", true, ""));
            AddDatabaseColumn(new DbLongText("ItemAttributeValue", "ExternalReferences", true, ""));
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
