/*
 * Moves the schema to the MySqlInit202509 level. It queues five column descriptors on
 * configuration tables, then builds an execute string that widens ItemIssue.IssueId, conditionally
 * widens salesnfce.qrcode and creates two history tables. GetPostExecuteCommands adds nothing.
 */
using System.Collections.Generic;

namespace RalnoRa.Data.MySqlInitialization
{
    public class MySqlInit202509 : DatabaseInitializerBase
    {
        public MySqlInit202509(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202509)
        {

        }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            // DocumentsFlags defaults to "1", unlike the "0" defaults elsewhere. VisibleOnXDOrders
            // is passed with no further arguments, so the DbBool constructor's own defaults apply.
            AddDatabaseColumn(new DbInt("XConfigDocumentsTypes", "DocumentsFlags", false, "1"));
            AddDatabaseColumn(new DbBool("XConfigPaymentTypes", "VisibleOnXDOrders"));
            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "PrintOrderOnCloseAccount", false, "0"));
            AddDatabaseColumn(new DbBool("XConfigDocumentsTypes", "ForceAskBatches", false, "0"));
            AddDatabaseColumn(new DbBool("XConfigDocumentsTypes", "SaveDocuments", false, "0"));

            return ColumnCreationDictionary;
        }

        public override string GetExecuteCommands()
        {
            // This statement is unguarded, so it relies on ItemIssue existing, as MySqlInit202401
            // creates it, with IssueId as VARCHAR(5). NOT NULL is restated because MODIFY replaces
            // the whole definition; leaving it out would make the column nullable.
            string td202509SqlCommands = $"ALTER TABLE ItemIssue MODIFY COLUMN IssueId VARCHAR(10) NOT NULL;";
            
            // qrcode is widened to VARCHAR(500) with no NOT NULL or default restated, so after
            // this it allows NULL.
            if (Database.ColumnExists("salesnfce", "qrcode"))
            {
                td202509SqlCommands += $"ALTER TABLE salesnfce MODIFY qrcode VARCHAR(500);";
            }

            // id auto-increments as the primary key. The three secondary indexes cover filtering
            // by operationDate, operationId and statusId.
            if (!Database.TableExists("xdb2bdocumentoperationshistory"))
            {
                td202509SqlCommands += @"    CREATE TABLE xdb2bdocumentoperationshistory 
    (
        id int(11) NOT NULL AUTO_INCREMENT,
        documentGuid varchar(50) DEFAULT NULL,
        externalDocumentGuid varchar(50) DEFAULT NULL,
        externalDocumentIdentifier varchar(20) DEFAULT NULL,
        operationDate datetime NOT NULL,
        operationId int(11) NOT NULL,
        statusId int(11) NOT NULL,
        userId int(11) NOT NULL,
        terminalId int(11) NOT NULL,
        entityKeyId varchar(25) NOT NULL,
                
        PRIMARY KEY (id),
        INDEX idx_operation_date (operationDate),
        INDEX idx_operation_type (operationId),
        INDEX idx_status (statusId)
    );";
            }
            // The record of the SAF-T files exported (SaftExportationProvider).
            td202509SqlCommands += @"CREATE TABLE IF NOT EXISTS SaftExportations
    (
        Id int(11) NOT NULL AUTO_INCREMENT,
        ExportDate datetime DEFAULT NULL,
        UserId int(11) NOT NULL DEFAULT 0,
        Terminal int(11) NOT NULL DEFAULT 0,
        SaftVersion int(11) NOT NULL DEFAULT 0,
        SaftType int(11) NOT NULL DEFAULT 0,
        PRIMARY KEY (Id)
    );";
            return td202509SqlCommands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
