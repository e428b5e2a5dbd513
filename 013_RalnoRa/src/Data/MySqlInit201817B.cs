using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 201817B. It changed only data that the program no longer reads, so it
    /// adds no columns and runs no SQL; it keeps its place in the version chain.
    /// </summary>
    public class MySqlInit201817B : DatabaseInitializerBase
    {
        public MySqlInit201817B(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201817)
        {
            // The version list has no member of its own for 201817B; the step runs from the one before it.
        }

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
