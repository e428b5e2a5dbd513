/*
 * Supplies the MySQL statement that creates the advanceddiscount table, registered with the base
 * initializer under Version201760.
 */
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit201760 : DatabaseInitializerBase
    {
        public MySqlInit201760(MySqlDA db) :
            base(db, DbScriptRunFromVersion.Version201760)
        {
        }

        /// <summary>
        /// Returns the ColumnCreationDictionary held by the base class and adds no entries of its
        /// own.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            string sqlCreate = string.Empty;

            // IF NOT EXISTS turns the statement into a no-op when the table already exists, so
            // running it again leaves existing rows and columns unchanged. Id is the primary key,
            // so an insert with a duplicate Id fails.
            sqlCreate +=
                    @"CREATE TABLE IF NOT EXISTS advanceddiscount (
                          Id varchar(50) NOT NULL,
                          Active BOOLEAN NOT NULL DEFAULT '0',
                          Description varchar(255) DEFAULT NULL,
                          IncludedTerminals varchar(45) DEFAULT NULL,
                          DiscountOrder int(11) DEFAULT NULL,
                          Cumulative BOOLEAN DEFAULT NULL,
                          StartDate datetime DEFAULT NULL,
                          EndDate datetime DEFAULT NULL,
                          Target text,
                          HasPreCompiledObject BOOLEAN DEFAULT NULL,
                          PreCompiledObjectType varchar(45) DEFAULT NULL,
                          Object longtext,
                          PRIMARY KEY (Id)
                        );";

            return sqlCreate;
        }

        /// <summary>
        /// No statements run after the create.
        /// </summary>
        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
