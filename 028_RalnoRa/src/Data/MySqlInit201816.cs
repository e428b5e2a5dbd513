/*
 * Adds three columns to an existing MySQL database: a text GUID column on Entities, a text
 * identifier on XConfig and an integer on EntityTypes. GetExecuteCommands adds no SQL. The
 * post-execute script fills blank GUIDs with generated UUIDs and then makes the Entities column
 * NOT NULL.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit201816 : DatabaseInitializerBase
    {
        public MySqlInit201816(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201816)
        {
        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbVarchar("Entities", "EntityGuid", 40, false, ""));
            
            AddDatabaseColumn(new DbVarchar("XConfig", "DatabaseIdentifier", 40, false, ""));
            
            AddDatabaseColumn(new DbInt("EntityTypes", "SensitiveLevel", false, "0"));

            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            string script = string.Empty;

            return script;
        }

        public override string GetPostExecuteCommands()
        {
            string script = string.Empty;

            // Rows are filled before the ALTER so that no row is NULL or empty when the column
            // becomes NOT NULL. MySQL evaluates uuid() once per row, so each row gets its own
            // 36-character value, which fits in VARCHAR(40).
            script += @"UPDATE Entities SET EntityGuid =  uuid() WHERE EntityGuid IS NULL OR EntityGuid = '';";
            script += @"ALTER TABLE Entities 
                        CHANGE COLUMN `EntityGuid` `EntityGuid` VARCHAR(40) NOT NULL;";

            // DatabaseIdentifier gets the same fill, but its column is not altered to NOT NULL.
            script += @"UPDATE XConfig SET DatabaseIdentifier =  uuid() WHERE DatabaseIdentifier IS NULL OR DatabaseIdentifier = '';";

            return script;
        }
    }
}
