using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 201758: adds the columns that the program reads and writes and no
    /// other step adds.
    /// </summary>
    public class MySqlInit201758 : DatabaseInitializerBase
    {
        public MySqlInit201758(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201758) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbVarchar("ItemAttribute", "BarcodeDigits", 255, true, null));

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
