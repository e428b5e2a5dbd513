/*
 * Upgrade step 202012 only registers columns: an UnavailableUntil date and an AvailableOnline
 * integer on Items, an AvailableOnline flag on itemsgroups, and a ProductionDeviation decimal on
 * ProductionOrder. Both command methods return empty strings, so the step adds no SQL of its own.
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public class MySqlInit202012 : DatabaseInitializerBase
    {
        public MySqlInit202012(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202012) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbDateTime("Items", "UnavailableUntil", true, ""));
            AddDatabaseColumn(new DbInt("Items", "AvailableOnline", false, "0"));
            AddDatabaseColumn(new DbBool("itemsgroups", "AvailableOnline", false, "0"));

            AddDatabaseColumn(new DbDecimal("ProductionOrder", "ProductionDeviation", 18, 6, false, "0"));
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
