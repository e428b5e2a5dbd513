/*
 * Upgrades the MySQL schema for step 202010. It registers two flag columns and one integer column,
 * then builds a single SQL string. That string creates a QeroContingency table keyed by
 * DocumentGuid, remaps two issuetype values in salesnfce, and copies tax code columns from items
 * into itemstaxesbrasil. The post-execute command is empty.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit202010 : DatabaseInitializerBase
    {
        public MySqlInit202010(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202010) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbBool("Items", "IgnoreTaxDeduction", false, "0"));
            AddDatabaseColumn(new DbBool("Entities", "QeroSubscriber", false, "0"));
            AddDatabaseColumn(new DbInt("Items", "RestrictedAvailability", false, "0"));



			return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            string commands = string.Empty;

            // Each appended statement ends in a semicolon and a space, so the statements stay
            // separate once joined into the one returned string.
            commands += @"CREATE TABLE IF NOT EXISTS QeroContingency (
                              DocumentGuid          Varchar(50) NOT NULL PRIMARY KEY,
                              ContentRequest        LongText
                         ); ";

            commands += "UPDATE salesnfce SET issuetype = 9 WHERE issuetype = 7; ";       //issuetype antigo TVE passa a ser 9


            commands += "UPDATE salesnfce SET issuetype = 1 WHERE issuetype = 0; ";


            // This multi-table UPDATE pairs each itemstaxesbrasil row with the items row whose
            // KeyId equals its ItemKeyId, then overwrites the five code columns. Rows with no
            // matching item keep their values.
            commands += @"UPDATE
                    itemstaxesbrasil,
                    items
                SET
                    itemstaxesbrasil.NcmCode = items.NcmCode,
                    itemstaxesbrasil.NcmRegion = items.NcmRegion,
                    itemstaxesbrasil.CestCode = items.CestCode,
                    itemstaxesbrasil.CofinsOutCode = items.CofinsOutCode,
                    itemstaxesbrasil.PisOutCode = items.PisOutCode
                WHERE
                    itemstaxesbrasil.ItemKeyId = items.KeyId; ";

            return commands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
