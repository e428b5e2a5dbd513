/*
 * Adds one column for the Version201763B script step: IsTaxIncludedPrice, a DbBool on
 * PriceTableItems built with false and "0". It supplies no execute or post-execute SQL.
 */
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit201763B : DatabaseInitializerBase
    {
        public MySqlInit201763B(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201763B) {

        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbBool("PriceTableItems", "IsTaxIncludedPrice", false, "0"));
            // The column was added to the inherited ColumnCreationDictionary, which is returned as
            // it stands.
            return ColumnCreationDictionary;
        }

        /// <summary>
        /// Returns an empty string, so this step runs no extra commands.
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
