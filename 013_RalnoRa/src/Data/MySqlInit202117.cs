/*
 * Upgrade step 202117 adds a SessionDate date column to deliverystatus. Its post-execute command
 * then fills that column from OrderDate.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public class MySqlInit202117 : DatabaseInitializerBase
    {
        public MySqlInit202117(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202117) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbDateTime("deliverystatus", "SessionDate", true, ""));
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            return string.Empty;
        }

        public override string GetPostExecuteCommands()
        {
            // Only rows whose SessionDate is NULL are filled, so a rerun never overwrites dates
            // that are already set.
            return "UPDATE deliverystatus SET SessionDate = OrderDate WHERE SessionDate IS NULL;";
        }
    }
}
