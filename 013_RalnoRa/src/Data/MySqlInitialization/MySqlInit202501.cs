/*
 * Contributes a single index at the MySqlInit202501 level, and only from GetPostExecuteCommands.
 * The column dictionary is returned with nothing added, and the execute batch is empty.
 */
using System.Collections.Generic;

namespace RalnoRa.Data.MySqlInitialization
{
    public class MySqlInit202501 : DatabaseInitializerBase
    {
        public MySqlInit202501(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202501)
        {
        }

        public override string GetExecuteCommands()
        {
            return string.Empty;
        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            return ColumnCreationDictionary;
        }

        public override string GetPostExecuteCommands()
        {
            string td202501SqlCommands = string.Empty;
            // MySQL rejects ADD INDEX when the table already has an index of that name. This check
            // leaves the string empty on reruns, so the step returns either one statement or
            // nothing.
            if (!Database.IndexExists("itemattributedetails", "idx_detailGuid"))
            {
                td202501SqlCommands = $"ALTER TABLE itemattributedetails ADD INDEX idx_detailGuid(detailGuid);";
            }
            return td202501SqlCommands;
        }
    }
}
