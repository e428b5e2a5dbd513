/*
 * Upgrade step 202017 adds an integer Type column to ItemDescription. Its post-execute command
 * then rebuilds the primary key as (KeyId, IsoCode, Type).
 */
using System.Collections.Generic;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public class MySqlInit202017 : DatabaseInitializerBase
    {
        public MySqlInit202017(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202017) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbInt("ItemDescription", "Type", false, "0"));
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            return string.Empty;
        }

        public override string GetPostExecuteCommands()
        {
            // The new key names Type, so it depends on the column registered above. Adding a
            // column to a key cannot create duplicates, so existing rows stay valid.
            return "ALTER TABLE ItemDescription DROP Primary Key, ADD Primary Key(KeyId, IsoCode, Type);";
        }
    }
}
