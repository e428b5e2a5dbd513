using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 201841. It changed only data that the program no longer reads, so it
    /// adds no columns and runs no SQL; it keeps its place in the version chain.
    /// </summary>
    public class MySqlInit201841 : DatabaseInitializerBase
    {
        public MySqlInit201841(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201841) { }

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
