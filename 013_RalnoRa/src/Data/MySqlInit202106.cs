/*
 * Upgrade step 202106 gives five document header tables a SyncStamp timestamp with default now().
 * It also adds a 20-character CustomerPhoneNumber to documentsheadersextradata and a
 * DefaultShipmentAddress flag to entityaddresses. Both command methods return empty strings.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit202106 : DatabaseInitializerBase
    {
        public MySqlInit202106(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202106) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            //Sync Stamps
            AddDatabaseColumn(new DbTimeStamp("DocumentsHeaders", "SyncStamp", true, "now()"));
            AddDatabaseColumn(new DbTimeStamp("DocHeadersCanceled", "SyncStamp", true, "now()"));
            AddDatabaseColumn(new DbTimeStamp("DocumentsHeadersSub", "SyncStamp", true, "now()"));
            AddDatabaseColumn(new DbTimeStamp("DocHeadersManual", "SyncStamp", true, "now()"));
            AddDatabaseColumn(new DbTimeStamp("SuspendedDocumentsHeaders", "SyncStamp", true, "now()"));

            // CustomerPhoneNumber uses the same 20-character length as the
            // qerocontingency.PhoneNumber column added in step 202101.
            AddDatabaseColumn(new DbVarchar("documentsheadersextradata", "CustomerPhoneNumber", 20, true, null));
            AddDatabaseColumn(new DbBool("entityaddresses", "DefaultShipmentAddress", false, "0"));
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
