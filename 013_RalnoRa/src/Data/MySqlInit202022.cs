/*
 * Upgrade step 202022 adds a single InformativeTax flag column to items with default "0". Both
 * command methods return empty strings, so the step contributes no SQL commands.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit202022 : DatabaseInitializerBase
    {
        public MySqlInit202022(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202022) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbBool("items", "InformativeTax", false, "0"));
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
