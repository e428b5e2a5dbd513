using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 202308. It changed only data that the program no longer reads, so it
    /// adds no columns and runs no SQL; it keeps its place in the version chain.
    /// </summary>
    public class MySqlInit202308 : DatabaseInitializerBase
    {
        public MySqlInit202308(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202308) { }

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
