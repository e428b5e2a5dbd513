/*
 * Upgrade step 202108 adds sync columns. Config and ReceiptsHeaders each get a SyncStamp timestamp
 * and a CloudSyncStamp date, and XConfigCurrency and CheckingAccountCustomers each get a
 * CloudSyncStamp. Both command methods return empty strings.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit202108 : DatabaseInitializerBase
    {
        public MySqlInit202108(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202108) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            //Sync Stamps
            AddDatabaseColumn(new DbTimeStamp("Config", "SyncStamp", true, "now()"));
            AddDatabaseColumn(new DbDateTime("Config", "CloudSyncStamp", true, ""));
            // ReceiptsHeaders passes null as its SyncStamp default. Config here and the header
            // tables in step 202106 pass now().
            AddDatabaseColumn(new DbTimeStamp("ReceiptsHeaders", "SyncStamp", true, null));
            AddDatabaseColumn(new DbDateTime("ReceiptsHeaders", "CloudSyncStamp", true, ""));

            AddDatabaseColumn(new DbDateTime("XConfigCurrency", "CloudSyncStamp", true, ""));
            AddDatabaseColumn(new DbDateTime("CheckingAccountCustomers", "CloudSyncStamp", true, ""));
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
