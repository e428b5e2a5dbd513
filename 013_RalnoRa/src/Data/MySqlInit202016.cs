/*
 * Upgrade step 202016 adds a Serie flag to MBReferences and a CloudSyncStamp date to
 * tmpdocumentstables. In one command string it then creates two tables, itemdescription and
 * OnlineOrdersLog.
 */
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit202016 : DatabaseInitializerBase
    {
        public MySqlInit202016(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202016) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            // Serie starts out here as a flag column. Step 202112 later redefines
            // mbreferences.serie as integer.
            AddDatabaseColumn(new DbBool("MBReferences", "Serie", false, "0"));
            AddDatabaseColumn(new DbDateTime("tmpdocumentstables", "CloudSyncStamp", true, "NULL"));
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            string commands = string.Empty;

            // The primary key (KeyId, IsoCode) allows one title and description per pair. Step
            // 202017 widens this key with a Type column.
            commands += @"CREATE TABLE IF NOT EXISTS itemdescription (
                          KeyId varchar(25) NOT NULL,
                          IsoCode varchar(2) NOT NULL,
                          Title varchar(200) DEFAULT NULL,
                          Description text,
                          PRIMARY KEY (KeyId,IsoCode)
                        );";

            // The three date columns are NOT NULL with a 1900-01-01 default, so a date not yet
            // written reads as that value. An order is identified by OrderId together with
            // DeliveryExtenderId.
            commands += @"CREATE TABLE IF NOT EXISTS OnlineOrdersLog
                        (
                           OrderId              VARCHAR(50) NOT NULL,
                           DeliveryExtenderId   VARCHAR(50) NOT NULL,
                           OrderDetails         TEXT NOT NULL,
                           AcknowledgeData      DATETIME NOT NULL DEFAULT '1900-01-01',
                           AcceptDate           DATETIME NOT NULL DEFAULT '1900-01-01',
                           RejectDate           DATETIME NOT NULL DEFAULT '1900-01-01',
                           PRIMARY KEY (OrderId, DeliveryExtenderId)
                        );";
            return commands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
