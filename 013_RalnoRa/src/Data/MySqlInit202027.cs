/*
 * Upgrade step 202027 adds the same 50-character ATCUD varchar column, with identical arguments,
 * to six tables: XConfigDocumentsCounters and five document or receipt header tables (regular,
 * canceled, manual, suspended and receipts). Both command methods return empty strings.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit202027 : DatabaseInitializerBase
    {
        public MySqlInit202027(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202027) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            // Keep these definitions identical. Step 202101 adds ATCUD to documentsHeadersSub with
            // the same arguments, and the header tables are extended together again in step
            // 202104.
            AddDatabaseColumn(new DbVarchar("XConfigDocumentsCounters", "ATCUD", 50, false, null));
            AddDatabaseColumn(new DbVarchar("DocumentsHeaders", "ATCUD", 50, false, null));
            AddDatabaseColumn(new DbVarchar("docheaderscanceled", "ATCUD", 50, false, null));
            AddDatabaseColumn(new DbVarchar("docheadersmanual", "ATCUD", 50, false, null));
            AddDatabaseColumn(new DbVarchar("SuspendedDocumentsHeaders", "ATCUD", 50, false, null));
            AddDatabaseColumn(new DbVarchar("receiptsheaders", "ATCUD", 50, false, null));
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
