using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 201745. It changed only data that the program no longer reads, so it
    /// adds no columns and runs no SQL; it keeps its place in the version chain.
    /// </summary>
    public class MySqlInit201745 : DatabaseInitializerBase
    {
        public MySqlInit201745(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201744)
        {
            // The version list has no member of its own for 201745; the step runs from the one before it.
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
