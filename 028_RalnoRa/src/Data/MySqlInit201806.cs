/*
 * Supplies the schema changes tied to DbScriptRunFromVersion.Version201806 to
 * DatabaseInitializerBase. It registers one integer column, EntityAddressId, on ReceiptsHeaders
 * through AddDatabaseColumn and returns the base's ColumnCreationDictionary; both script methods
 * return empty strings.
 */
using System.Data.Common;
using System.Collections.Generic;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit201806 : DatabaseInitializerBase
    {
        #region Constructors

        public MySqlInit201806(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version201806)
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
            AddDatabaseColumn(new DbInt("ReceiptsHeaders", "EntityAddressId", true, "0"));

            return ColumnCreationDictionary;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }

        #endregion
    }
}
