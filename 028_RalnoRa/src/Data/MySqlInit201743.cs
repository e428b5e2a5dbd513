/*
 * Defines one MySQL schema step whose base constructor ties it to
 * DbScriptRunFromVersion.Version201742. It registers a new boolean FixedCostPrice column on the
 * items table, returns a script that creates the DrawerControl table, and returns an empty
 * post-execute script.
 */
using System.Collections.Generic;
using MySql.Data.MySqlClient;

namespace RalnoRa.Data
{
    public class MySqlInit201743 : DatabaseInitializerBase
    {
        public MySqlInit201743(MySqlDA db):base(db, DbScriptRunFromVersion.Version201742)
        {
        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            // AddDatabaseColumn records the column in the inherited ColumnCreationDictionary, so
            // the dictionary returned next already holds this entry.
            AddDatabaseColumn(new DbBool("items", "FixedCostPrice", false, "0"));
            return ColumnCreationDictionary; 
        } 

        public override string GetExecuteCommands()
        {
			string script = string.Empty;

			// IF NOT EXISTS lets this script run again on a database that already has
			// DrawerControl without an error.
			script += @"CREATE TABLE IF NOT EXISTS DrawerControl
                        (
                            Id              INTEGER         PRIMARY KEY AUTO_INCREMENT,
                            TerminalId      INTEGER         NOT NULL,
                            UserId          INTEGER         NOT NULL,
                            SessionDate     DATETIME        NOT NULL,
                            OsDate          DATETIME        NOT NULL
                        );";

			return (script);
        }

        public override string GetPostExecuteCommands() 
		{
			// An empty script means this step has no post-execute work.
			string script = string.Empty;
			return(script);
		}
    }
}
