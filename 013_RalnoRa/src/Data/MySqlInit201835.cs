using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 201835. It changed only data that the program no longer reads, so it
    /// adds no columns and runs no SQL; it keeps its place in the version chain.
    /// </summary>
    public class MySqlInit201835 : DatabaseInitializerBase
    {
        public MySqlInit201835(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201835) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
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
