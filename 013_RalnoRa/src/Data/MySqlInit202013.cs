/*
 * Upgrade step 202013 prepares tables for cloud syncing. It adds a CloudSyncStamp date column to
 * about twenty tables, a Guid to Users and a Type text column to DeliveryStatus. Its command
 * string rebuilds CloudSync, which has one row per entity type, and creates cloudsyncdeleted,
 * which has one row per Guid. Both tables carry an ExclusiveTerminal and an ExpiryDate. The
 * post-execute command is empty.
 */
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
    public class MySqlInit202013 : DatabaseInitializerBase
    {
        public MySqlInit202013(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202013) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbDateTime("PriceTables", "SyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("PriceTables", "CloudSyncStamp", true, "NULL"));

            AddDatabaseColumn(new DbDateTime("Itemsgroups", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Items", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Users", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Entities", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Docbodyscanceled", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Docheaderscanceled", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Documentsbodys", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Documentsheaders", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Employeechecking", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Xconfig", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Xconfigdocumentsseries", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Xconfigdocumentstypes", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Xconfigsalezonesareaobjects", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Xconfigtaxes", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Xconfigterminals", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Xconfigtaxestypes", "SyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Xconfigtaxestypes", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("Xconfigpaymenttypes", "CloudSyncStamp", true, "NULL"));

            //Sync Guids
            AddDatabaseColumn(new DbVarchar("Users", "Guid", 50, true, null));

            // DeliveryStatus.Type is a varchar of length 255. Step 202014 adds ExtenderType to the
            // same table with the same length.
            AddDatabaseColumn(new DbVarchar("DeliveryStatus", "Type", 255, true, null));
            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            string commands = string.Empty;

            // The DROP runs before the CREATE, so CloudSync is rebuilt empty each time this runs,
            // and its IF NOT EXISTS never skips. With EntityType as the only key column, the table
            // holds at most one row per entity type.
            commands += @"DROP TABLE IF EXISTS CloudSync;
                         CREATE TABLE IF NOT EXISTS CloudSync (
                            SyncDate            DATETIME        NOT NULL,
                            EntityType          VARCHAR(50)     NOT NULL    DEFAULT '',
                            ExclusiveTerminal   INT             NOT NULL    DEFAULT 0,
                            ExpiryDate          DATETIME        NULL,
                            PRIMARY KEY(EntityType)); ";

            // Unlike CloudSync, cloudsyncdeleted is not dropped, so its existing rows survive a
            // rerun. Guid is the key, and Content must be given because it is NOT NULL with no
            // default.
            commands += @"
                    CREATE TABLE IF NOT EXISTS cloudsyncdeleted (
                      Guid varchar(50) NOT NULL,
                      EntityType varchar(40) NOT NULL DEFAULT '',
                      Content longtext NOT NULL,
                      ExclusiveTerminal int(11) NOT NULL DEFAULT '0',
                      ExpiryDate datetime DEFAULT NULL,
                      PRIMARY KEY (Guid)
                    );";


            return commands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
