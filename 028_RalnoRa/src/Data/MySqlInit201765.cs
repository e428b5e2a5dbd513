/*
 * Adds five columns under DbScriptRunFromVersion.Version201766: two DbDateTime columns on
 * ProductionOrder, two DbBool flags on Items, and IsTaxIncludedPrice on PriceTables. It runs no
 * extra SQL before or after.
 */
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit201765 : DatabaseInitializerBase
    {
        public MySqlInit201765(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201766) {

        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            // Both DateTime columns pass true, while each bool column below passes false and "0".
            AddDatabaseColumn(new DbDateTime("ProductionOrder", "FinalDate", true));
            AddDatabaseColumn(new DbDateTime("ProductionOrder", "ProductionDate", true));
            AddDatabaseColumn(new DbBool("Items", "ClosedComposite", false, "0"));
            AddDatabaseColumn(new DbBool("Items", "ExcludeDetailOnDocs", false, "0"));

            // This is the same flag that MySqlInit201763B adds to PriceTableItems, placed here on
            // the PriceTables table.
            AddDatabaseColumn(new DbBool("PriceTables", "IsTaxIncludedPrice", false, "0"));

            return ColumnCreationDictionary;
        }

        /// <summary>
        /// No commands; only column creation applies.
        /// </summary>
        public override string GetExecuteCommands() {
            string cmd = string.Empty;

            return cmd;
        }

        public override string GetPostExecuteCommands() {
            return string.Empty;
        }
    }
}
