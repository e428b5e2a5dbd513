/*
 * Upgrade step 202015 registers a single AllowMultiSelection flag column on DeliveryConfig with
 * default "0". Both command methods return empty strings, so this column is the step's only
 * change.
 */
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit202015 : DatabaseInitializerBase
    {
        public MySqlInit202015(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202015) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbBool("DeliveryConfig", "AllowMultiSelection", false, "0"));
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
