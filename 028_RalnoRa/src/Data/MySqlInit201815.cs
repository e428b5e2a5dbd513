/*
 * Database initializer bound to DbScriptRunFromVersion.Version201815. Through
 * DatabaseInitializerBase overrides it returns the base class's column creation dictionary, an
 * empty post-execution script and one script string that creates three tables. Each statement uses
 * CREATE TABLE IF NOT EXISTS, so running the script against a database that already has these
 * tables does not fail on them.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    public class MySqlInit201815:DatabaseInitializerBase
    {
        public MySqlInit201815(MySqlDA db):base(db, DbScriptRunFromVersion.Version201815)
        {
        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            return this.ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            string sqlText = string.Empty;

            // Each statement carries its own trailing semicolon, so the concatenated text stays a
            // sequence of separate statements.
            sqlText += @"CREATE TABLE IF NOT EXISTS CommandExecutionLog
                        (
                            Id                  INT             PRIMARY KEY AUTO_INCREMENT NOT NULL,
                            UserId              INT             NOT NULL,
                            CommandId           Varchar(255)    NOT NULL,
                            ViewId              Varchar(255)    NOT NULL DEFAULT '',
                            Terminal            INT             NOT NULL,
                            OSDate              DateTime        NOT NULL
                        );";

            // ObjectState is the only nullable column in the script; every other column in all
            // three tables is NOT NULL.
            sqlText += @"CREATE TABLE IF NOT EXISTS DataOperationLog
                        (
                            Id                  INT             PRIMARY KEY AUTO_INCREMENT NOT NULL,
                            UserId              INT             NOT NULL,
                            Terminal            INT             NOT NULL,
                            DataType            Varchar(255)    NOT NULL,
                            OperationFlags      INT             NOT NULL,
                            KeyId               Varchar(255)    NOT NULL,
                            OSDate              DateTime        NOT NULL,
                            FullOperationLog    Boolean         NOT NULL,
                            ObjectState         longtext
                        );";

            // EntityGuid is the primary key, so each entity can hold at most one consent row.
            // VARCHAR(40) fits the 36-character text form of a GUID.
            sqlText += @"CREATE TABLE IF NOT EXISTS EntityConsentments
                        (
                          EntityGuid VARCHAR(40) NOT NULL,
                          Response INT NOT NULL DEFAULT 0,
                          ConsentmentPath INT NOT NULL DEFAULT 0,
                          ResponseDate DATETIME NOT NULL,
                          PRIMARY KEY (EntityGuid)
                        );";

            return sqlText;
        }

        public override string GetPostExecuteCommands()
        {
            // An empty string means this step has nothing to run after the table creation.
            return string.Empty;
        }
    }
}
