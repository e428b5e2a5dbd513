/*
 * Supplies the schema changes tied to DbScriptRunFromVersion.Version201804 to the
 * DatabaseInitializerBase it derives from. Its only change is an integer column, MoveSetting, on
 * XConfigDocumentsTypes, registered through AddDatabaseColumn; both script methods return empty
 * strings.
 */
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    public class MySqlInit201804 : DatabaseInitializerBase
    {
        #region Constructors

        public MySqlInit201804(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version201804)
        {

        }

        #endregion

        #region Public methods

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbInt("XConfigDocumentsTypes", "MoveSetting", true, "0"));

            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            string sql = string.Empty;

            return sql;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }

        #endregion
    }
}
