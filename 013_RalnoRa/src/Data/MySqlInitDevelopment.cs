using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// The step a developer fills while working on the schema; it runs after every other step when
    /// RunAlways is set. It holds no changes.
    /// </summary>
    public class MySqlInitDevelopment : DatabaseInitializerBase
    {
        /// <summary>
        /// When set, every start rebuilds the schema and runs this step last.
        /// </summary>
        public static bool RunAlways = false;

        public MySqlInitDevelopment(MySqlDA db) : base(db, DbScriptRunFromVersion.Development) { }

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
