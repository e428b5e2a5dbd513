/*
 * Supplies the schema changes tied to DbScriptRunFromVersion.Version201807 to
 * DatabaseInitializerBase. It registers two integer columns, DiscountOnNetAmount on
 * ReceiptsHeaders and CompositeNeededComponents on Items; the second passes "1" where the other
 * passes "0". Both script methods return empty strings.
 */
using System.Data.Common;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit201807 : DatabaseInitializerBase
    {
        #region Constructors

        public MySqlInit201807(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version201807)
        {

        }

        #endregion

        #region Public methods

        public override string GetExecuteCommands()
        {
            return string.Empty;
        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbInt("ReceiptsHeaders", "DiscountOnNetAmount", true, "0"));
            AddDatabaseColumn(new DbInt("Items", "CompositeNeededComponents", true, "1"));

            return ColumnCreationDictionary;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }

#endregion
    }
}
