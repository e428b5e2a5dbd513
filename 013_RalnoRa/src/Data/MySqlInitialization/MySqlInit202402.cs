/*
 * Moves the schema to the MySqlInit202402 level. Two scheduledtasks columns go through
 * AddDatabaseColumn, and GetExecuteCommands builds a SQL string that drops two views and creates
 * two tables, each only when Database.TableExists reports it missing. GetPostExecuteCommands
 * returns an empty string, so nothing runs after the batch.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace RalnoRa.Data.MySqlInitialization
{
    public class MySqlInit202402 : DatabaseInitializerBase
    {
        public MySqlInit202402(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202402)
        { }
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            // Both columns go onto scheduledtasks, the table MySqlInit202401 creates, and default
            // to 0.
            AddDatabaseColumn(new DbInt("scheduledtasks", "RecoveryOption", false, "0"));
            AddDatabaseColumn(new DbInt("scheduledtasks", "NotifyOption", false, "0"));
            return ColumnCreationDictionary;
        }
        public override string GetExecuteCommands()
        {
            string td202401SqlCommands = string.Empty;
            // These drops are unguarded and run on every pass. IF EXISTS turns each one into a
            // no-op when the view is absent.
            td202401SqlCommands += " DROP VIEW IF EXISTS zenvevel_cardstatus;";
            td202401SqlCommands += " DROP VIEW IF EXISTS zenvevel_carddetails ;";

            if (!Database.TableExists("Guitapaymentdetails"))
            {
                td202401SqlCommands += @"  
                    -- Create Guitapaymentdetails Table
                    CREATE TABLE Guitapaymentdetails 
                    (
                       Guid                  VARCHAR(50)     NOT NULL,
                       DocumentGuid          VARCHAR(50)     NOT NULL,
                       TransactionId         VARCHAR(50)     NOT NULL,
                       DocumentNumber        INT(11)         NOT NULL,      
                       DocumentSerieId       INT(11)         NOT NULL,
                       DocumentTypeId        INT(11)         NOT NULL,
                       Amount                DECIMAL(18,6)   NOT NULL DEFAULT 0,
                       PRIMARY KEY (Guid)
                    ); ";
            }
            
            if (!Database.TableExists("tefcounter"))
            {
                // TefClient is the primary key, so there is one counter row per client value, and
                // each row starts at 0 unless a value is given.
                td202401SqlCommands += @"
                    CREATE TABLE `tefcounter` (
	                    `TefClient` varchar(100) NOT NULL PRIMARY KEY,
	                    `Counter` int(11) NOT NULL DEFAULT 0
                    );
                ";
            }
            
            return td202401SqlCommands;
        }
        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
