using System.Collections.Generic;
using System.Data.Common;
using System.Data.Sql;
using RalnoRa.Utils;
using MySql.Data.MySqlClient;
using RalnoRa.Business;
using RalnoRa.Entities;

namespace RalnoRa.Data
{
    /// <summary>
    /// Runs only from version 201739; it adds the item category tables and two columns.
    /// </summary>
    public class MySqlInit201740 : DatabaseInitializerBase
    {
        public MySqlInit201740(MySqlDA db)
          : base(db, DbScriptRunFromVersion.Version201739)
        {
        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbVarchar("CustomerCovenantAgreements", "ExtraReference2", 50, true, ""));
            // Non-null flag column with an empty default string.
            AddDatabaseColumn(new DbBool("xconfigdocumentstypes", "IsAdvancement", false, string.Empty));
            return ColumnCreationDictionary;
        }
        /// <summary>
        /// Use this to add or change commands to execute in the script (only if running live object)
        /// </summary>
        /// <returns></returns>
        public override string GetExecuteCommands()
        {
            var query = string.Empty;
            query += @"CREATE TABLE IF NOT EXISTS ItemCategories
                        (
                            Id              INTEGER         NOT NULL PRIMARY KEY,
                            Description     VARCHAR(255)    NOT NULL
                        );";
            // Many-to-many link; the composite key stops the same item being linked to one
            // category twice.
            query += @"CREATE TABLE IF NOT EXISTS ItemCategoriesReference
                        (
                            ItemKeyId           VARCHAR(25),
                            ItemCategoriesId    INTEGER,
                            PRIMARY KEY (ItemKeyId, ItemCategoriesId)
                        ); ";

            return query;
        }
        /// <summary>
        /// Use this to add or change commands to execute in the script (only if running live object)
        /// </summary>
        /// <returns></returns>
        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }              
    }
}
