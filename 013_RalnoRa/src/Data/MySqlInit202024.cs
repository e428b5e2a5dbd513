/*
 * Upgrade step 202024 registers no columns and instead redefines serviceOrder.TechnicalReport as
 * varchar(4000) with one ALTER statement.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit202024 : DatabaseInitializerBase
    {
        public MySqlInit202024(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202024) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            return new Dictionary<string, string>();
        }

        public override string GetExecuteCommands()
        {
            // MODIFY COLUMN replaces the whole column definition, so any NOT NULL or default the
            // column had is lost unless it is restated here.
            string commands = "alter table serviceOrder modify column TechnicalReport varchar(4000);";

            return commands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
