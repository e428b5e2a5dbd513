/*
 * Upgrade step 202105 adds three columns to QeroContingency: ErrorSource, a 500-character
 * ErrorDescription and an Attempts counter. It also adds a Discarded flag to onlineorderslog, the
 * table created in step 202016. Both command methods return empty strings.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit202105 : DatabaseInitializerBase
    {
        public MySqlInit202105(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202105) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbTinyInt("QeroContingency", "ErrorSource", false, "0"));
            AddDatabaseColumn(new DbVarchar("QeroContingency", "ErrorDescription", 500, false, null));
            AddDatabaseColumn(new DbInt("QeroContingency", "Attempts", false, "0"));

            AddDatabaseColumn(new DbBool("onlineorderslog", "Discarded", false, "0"));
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
