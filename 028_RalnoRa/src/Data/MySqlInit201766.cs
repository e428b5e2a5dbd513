/*
 * Adds an IsDeleted DbBool column to ProductionOrder, with false and "0", for the Version201766
 * step. It returns empty execute and post-execute commands.
 */
using MySql.Data.MySqlClient;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit201766 : DatabaseInitializerBase
    {
        public MySqlInit201766(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201766) {

        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            // The column goes into the inherited dictionary that the next line returns.
            AddDatabaseColumn(new DbBool("ProductionOrder", "IsDeleted", false, "0"));

            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands() {
            string cmd = string.Empty;

            return cmd;
        }

        /// <summary>
        /// An empty result means no post-execute work.
        /// </summary>
        public override string GetPostExecuteCommands() {
            return string.Empty;
        }
    }
}
