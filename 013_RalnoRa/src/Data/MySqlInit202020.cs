/*
 * Upgrade step 202020 adds an integer IdentificationNumberInd column to entities, passing "1"
 * where the other integer columns in these steps pass "0". Both command methods return empty
 * strings.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit202020 : DatabaseInitializerBase
    {
        public MySqlInit202020(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202020) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbInt("entities", "IdentificationNumberInd", false, "1"));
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
