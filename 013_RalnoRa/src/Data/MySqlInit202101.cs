/*
 * Upgrade step 202101 adds QeroSubscriptionDate to entities, four columns to qerocontingency,
 * ATCUD to documentsHeadersSub and a RepiqueValue decimal to DeliveryStatus. Both command methods
 * return empty strings.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit202101 : DatabaseInitializerBase
    {
        public MySqlInit202101(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202101) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbDateTime("entities", "QeroSubscriptionDate", true, ""));

            // Step 202010 creates qerocontingency with only DocumentGuid and ContentRequest. These
            // four columns extend that table, and steps 202104 and 202105 add more.
            AddDatabaseColumn(new DbVarchar("qerocontingency", "PhoneNumber", 20, false, null));
            AddDatabaseColumn(new DbInt("qerocontingency", "ExclusiveTerminal", false, "0"));
            AddDatabaseColumn(new DbDateTime("qerocontingency", "ExpiryDate", true, ""));
            AddDatabaseColumn(new DbDateTime("qerocontingency", "CreationDate", false, ""));

            AddDatabaseColumn(new DbVarchar("documentsHeadersSub", "ATCUD", 50, false, null));
            AddDatabaseColumn(new DbDecimal("DeliveryStatus", "RepiqueValue", 12, 6, false, "0"));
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
