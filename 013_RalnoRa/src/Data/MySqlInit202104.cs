/*
 * Upgrade step 202104 adds a MovementType tiny integer to QeroContingency and a QeroDiscountAmount
 * decimal to five document header tables. It also redefines itemstaxesbrasil.BenefCode as
 * varchar(10) with one ALTER statement.
 */
using System.Collections.Generic;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit202104 : DatabaseInitializerBase
    {
        public MySqlInit202104(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202104) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbTinyInt("QeroContingency", "MovementType", false, "0"));
            AddDatabaseColumn(new DbDecimal("SuspendedDocumentsHeaders", "QeroDiscountAmount", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("DocumentsHeaders", "QeroDiscountAmount", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("DocHeadersCanceled", "QeroDiscountAmount", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("DocHeadersManual", "QeroDiscountAmount", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("DocumentsHeadersSub", "QeroDiscountAmount", 18, 6, false, "0"));
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            // This is a single statement with no trailing semicolon. MODIFY replaces the whole
            // column definition, so attributes not restated here, such as NOT NULL or a default,
            // are dropped.
            return "ALTER TABLE itemstaxesbrasil MODIFY BenefCode VARCHAR(10)";
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
