/*
 * Brings a MySQL schema up to the MySqlInit202401 level through three overrides of
 * DatabaseInitializerBase. GetColumnCreationDictionary queues column descriptors with
 * AddDatabaseColumn and index instructions with AddIndexIfNotExists, then returns the inherited
 * ColumnCreationDictionary. GetExecuteCommands builds one SQL string by appending statements, most
 * of them guarded by Database.TableExists or ColumnExists checks. Those checks are read while the
 * string is built, so the text reflects the schema as it stood at that moment.
 * GetPostExecuteCommands adds nothing at this level.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Data.MySqlInitialization
{
    class MySqlInit202401 : DatabaseInitializerBase
    {
        /// <summary>
        /// Binds this step to DbScriptRunFromVersion.Version202401. The other initializers differ
        /// only in the value passed here and in what their overrides return.
        /// </summary>
        public MySqlInit202401(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202401)
        {
        }

        /// <summary>
        /// Descriptors are passed in the order written, and one table can appear several times, as
        /// businessaccountledger does four times. The default values are given as SQL text, such as
        /// "0", "now()" or "NULL", rather than as typed values.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbBool("businessaccounts", "DailySession", false, "0"));
            AddDatabaseColumn(new DbBool("businessaccounts", "Offline", false, "0"));

            AddDatabaseColumn(new DbInt("xconfigterminals", "OfflineDefaultAccountId", true));
            AddDatabaseColumn(new DbInt("businessaccountledger", "Terminal", false, "0"));
            AddDatabaseColumn(new DbInt("businessaccountledger", "Shift", false, "0"));
            AddDatabaseColumn(new DbInt("businessaccountledger", "CreationUserId", false, "0"));
            AddDatabaseColumn(new DbDate("businessaccountledger", "ApplicationSessionDate", true));

            // The width of 50 matches CashierAccountSessionGuid in the
            // cashieraccountsessiondeclarations table created below, so both can hold the same
            // values.
            AddDatabaseColumn(new DbVarchar("cashieraccountsession", "Guid", 50, true, null));
            AddDatabaseColumn(new DbInt("cxlog", "CashierAccountSessionId", false, "0"));

            // MySQL lets a unique index hold several NULLs, but it rejects the ALTER if two
            // existing rows share a non-null OfflineDefaultAccountId.
            AddIndexIfNotExists("xconfigterminals", "idx_offlinedefaultaccountId", "OfflineDefaultAccountId", true);
            AddIndexIfNotExists("documentsheaders", "idx_numdoccx", "NumDocCx");
            AddIndexIfNotExists("documentsheaders", "idx_terminal", "Terminal");
            AddIndexIfNotExists("cashieraccountsession", "idx_guid", "Guid");

            // xconfigregions, xconfigtaxescodes and xconfigtaxesgroups each get the same pair of
            // columns: a timestamp SyncStamp defaulting to now() and a datetime CloudSyncStamp
            // defaulting to NULL.
            AddDatabaseColumn(new DbTimeStamp("xconfigregions", "SyncStamp", true, "now()"));
            AddDatabaseColumn(new DbDateTime("xconfigregions", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbDateTime("xconfigtaxescodes", "CloudSyncStamp", true, "NULL"));
            AddDatabaseColumn(new DbTimeStamp("xconfigtaxescodes", "SyncStamp", true, "now()"));

            AddDatabaseColumn(new DbTimeStamp("xconfigtaxesgroups", "SyncStamp", true, "now()"));
            AddDatabaseColumn(new DbDateTime("xconfigtaxesgroups", "CloudSyncStamp", true, "NULL"));

            AddDatabaseColumn(new DbVarchar("BankReceiptHistory", "FileName", 100, true));
            AddDatabaseColumn(new DbInt("BankReceiptHistory", "UserId", true));

            AddDatabaseColumn(new DbVarchar("Items", "DefaultSupplierKeyId", 25, true, "NULL"));
            AddDatabaseColumn(new DbInt("Entities", "IsExcludedFromDueNoticesMail", false, "0"));

            AddDatabaseColumn(new DbVarchar("xconfigsalezonesareaobjects", "RequestObs", 2000, true, "NULL"));

            AddDatabaseColumn(new DbVarchar("EmailConfiguration", "UserGroupIds", 100, true));
            AddDatabaseColumn(new DbVarchar("EmailConfiguration", "Description", 255, true));
            AddDatabaseColumn(new DbInt("EmailConfiguration", "PermissionType", false, "0"));
            AddDatabaseColumn(new DbInt("EmailConfiguration", "UserId", false, "0"));

            AddDatabaseColumn(new DbInt("Items", "BlockSalesBelowCostPrice", false, "0"));

            AddDatabaseColumn(new DbBool("DocumentsHeadersExtraData", "B2BSent", false, "0"));

            return ColumnCreationDictionary;
        }

        /// <summary>
        /// Each fragment ends with a semicolon, so the concatenated text stays a run of whole
        /// statements. A table created by an earlier fragment in the same string is not seen by
        /// later existence checks, because those checks query the database before anything runs.
        /// </summary>
        public override string GetExecuteCommands()
        {
            string td202401SqlCommands = string.Empty;

            // Create cashieraccountsessiondeclarations
            if (!Database.TableExists("cashieraccountsessiondeclarations"))
            {
                // The guard keeps the CREATE out of the batch when the table is present, and IF
                // NOT EXISTS also makes it a no-op if the table appears between the check and the
                // run. No primary key is declared, so one session Guid can carry several
                // declaration rows.
                td202401SqlCommands += @"
                    CREATE TABLE IF NOT EXISTS `cashieraccountsessiondeclarations` (
                      `CashierAccountSessionGuid` varchar(50) NOT NULL,
                      `Amount` decimal(18, 6) NOT NULL,
                      `PaymentGroupId` int(11) NOT NULL, -- Numerário: 0, Cartões: 1, Outros: 2
                      `Description` varchar(255) NOT NULL,
                      `CurrencyId` int(11) NOT NULL,
                      `PaymentTypeId` int(11) NOT NULL DEFAULT 0
                    );
                ";
            }

            // This statement is unguarded and runs on every pass. It inserts one row per distinct
            // SyncDate already in cloudaccsync. IGNORE makes MySQL skip rows that would break a
            // primary or unique key instead of failing, which keeps repeat runs from aborting.
            // With no column list, the six selected values must line up with the table's columns
            // by position.
            td202401SqlCommands += @"
                INSERT IGNORE INTO cloudaccsync
                SELECT distinct(SyncDate), 0, 1, 0, Date(0), 'itemhourlyaccumulatedtotal'
                FROM cloudaccsync;";

            // Id is auto-increment, so inserts can leave it out and each row gets the next number.
            if (!Database.TableExists("DirectDebitResponseFileHistory"))
            {
                td202401SqlCommands += @"
                CREATE TABLE DirectDebitResponseFileHistory (
                    Id INT PRIMARY KEY AUTO_INCREMENT NOT NULL,
	                Name varchar(100) NOT NULL,
	                Error varchar(1000) DEFAULT NULL,
	                Date datetime NOT NULL,
	                UserId int(11) NOT NULL,
	                ResumeData varchar(1000) NOT NULL
                );";
            }

            // Both branches leave Message as VARCHAR(1000) NOT NULL, whether the table is created
            // here or already existed.
            if (!Database.TableExists("CloudEventLog"))
            {
                td202401SqlCommands += @"
                CREATE TABLE CloudEventLog (
                    Id INT PRIMARY KEY AUTO_INCREMENT NOT NULL,
	                EventType varchar(100) NOT NULL,
	                EventCategory varchar(100) NOT NULL,
	                Date datetime NOT NULL,
	                Message varchar(1000) NOT NULL
                );
                ";
            }
            else
            {
                // CHANGE COLUMN with the same old and new name redefines Message in place, and it
                // runs on every pass while the table exists.
                td202401SqlCommands += $@"ALTER TABLE cloudeventlog CHANGE COLUMN `Message` `Message` VARCHAR(1000) NOT NULL;";
            }

            // MySQL fails ADD COLUMN for a name that already exists, so this check keeps the batch
            // from breaking on a rerun.
            if (!Database.ColumnExists("items", "DefaultSupplierKeyId"))
            {
                td202401SqlCommands += "ALTER TABLE items ADD COLUMN DefaultSupplierKeyId VARCHAR(25) DEFAULT NULL;";
            }

            if (!Database.ColumnExists("entities", "IsExcludedFromDueNoticesMail"))
            {
                td202401SqlCommands += "ALTER TABLE entities ADD COLUMN IsExcludedFromDueNoticesMail INT DEFAULT 0;";
            }

            // Rows are keyed by the Guid string, so each payment record needs a distinct Guid.
            if (!Database.TableExists("MbwayPaymentDetails"))
            {
                td202401SqlCommands += @"  
                     -- Create MbwayPaymentDetails Table
                     CREATE TABLE MbwayPaymentDetails 
                     (
	                    Guid                  VARCHAR(50)     NOT NULL,
                        SerieId               INT(11)         NOT NULL,
                        PaymenttypeId         INT(11)         NOT NULL,
                        DocumentTypeId        INT(11)         NOT NULL,      
                        Number                INT(11)         NOT NULL,
                        PhoneNumber           INT(11)         NOT NULL,
                        TransactionId         VARCHAR(50)     NOT NULL,
                        DocumentGuid          VARCHAR(50)     NOT NULL,
	                    Date                  DATETIME        NOT NULL,
                        Amount                DECIMAL(18,6)   NOT NULL DEFAULT 0,
                        BusinessAccountId     INT(11)         NOT NULL DEFAULT 0,
	                    PRIMARY KEY (Guid)
                     ); ";
            }

            // Settings is LONGTEXT NOT NULL with no default, so every insert must supply it.
            // Frequency, Active and Status are also required, while the day, month and interval
            // fields fall back to 0.
            if (!Database.TableExists("ScheduledTasks"))
            {
                td202401SqlCommands += @"  
                 CREATE TABLE ScheduledTasks 
                 (		
                    Id VARCHAR(50) NOT NULL,		
                    Description VARCHAR(50) NOT NULL,		
                    TaskSchedulerId VARCHAR(50) NOT NULL,		
                    StartTime DATETIME NOT NULL,		
                    EndDate DATETIME NULL,		
                    IsEnabledToNotifyByEmail INT DEFAULT 0,		
                    EmailToNotify VARCHAR(50) NULL,		
                    IsEnabledToNotifyBySMS INT DEFAULT 0,		
                    PhoneNumberToNotify VARCHAR(50) NULL,		
                    ConfiguredEmailId VARCHAR(50) NULL,		
                    Settings LONGTEXT NOT NULL,		
                    Frequency INT NOT NULL,		
                    DaysOfWeek INT NOT NULL DEFAULT 0,		
                    DaysOfMonth INT NOT NULL DEFAULT 0,		
                    Months INT NOT NULL DEFAULT 0,		
                    MinutesInterval INT NOT NULL DEFAULT 0,		
                    Active TINYINT NOT NULL,		
                    Status INT NOT NULL,		
                    PRIMARY KEY (Id)		
                );";
            }

            // TaskId has no foreign key, so nothing in the schema ties history rows to
            // ScheduledTasks or removes them along with a task.
            if (!Database.TableExists("HistoryTaskScheduler"))
            {
                td202401SqlCommands += @"  
                 -- Create HistoryTaskScheduler Table		
                 CREATE TABLE HistoryTaskScheduler 		
                 (		
                    Id                  VARCHAR(50)     NOT NULL,		
                    TaskId              VARCHAR(50)     NOT NULL,		
                    StartTime             DATETIME      NOT NULL,		
                    StartDate             DATETIME      NOT NULL,		
                    Occurrence          VARCHAR(250)     NOT NULL ,		
                    Terminal                    INT     NOT NULL,		
                    PRIMARY KEY (Id) 		
                 ); ";
            }
            // Vat is unique alongside the KeyId primary key, so a second row with the same Vat is
            // rejected even under a new KeyId. xdb2bauthorizations below follows the same rule.
            if (!Database.TableExists("xdb2bsubscriptions"))
            {
                td202401SqlCommands += @"                     
                    CREATE TABLE xdb2bsubscriptions
                    (
                        KeyId               Varchar(25) NOT NULL PRIMARY KEY,
                        Vat                 Varchar(50) NOT NULL UNIQUE KEY,
                        CreationDate        DateTime,
                        LastUpdateDate      DateTime,
                        SubscriptionState   Int
                    ); ";
            }
            if (!Database.TableExists("xdb2bauthorizations"))
            {
                td202401SqlCommands += @"                     
                    CREATE TABLE xdb2bauthorizations
                    (
                        KeyId               Varchar(25) NOT NULL PRIMARY KEY,
                        Vat                 Varchar(50) NOT NULL UNIQUE KEY,
                        CreationDate        DateTime
                    ); ";
            }

            // The four ItemIssue tables have no C# guard and rely only on IF NOT EXISTS. A rerun
            // is harmless, but an existing table with a different shape is left as it is.
            // ItemIssue allows one row per ItemKeyId and IssueId pair, and its Guid index is not
            // unique.
            td202401SqlCommands += @"CREATE TABLE IF NOT EXISTS ItemIssue
(
   Guid           VARCHAR(50)  NOT NULL,
   ItemKeyId      VARCHAR(25)  NOT NULL,
   IssueId        VARCHAR(5)   NOT NULL,
   ReturnWeek     INT          NOT NULL,
   ReturnYear     INT          NOT NULL,
   PRIMARY KEY (ItemKeyId, IssueId),
   INDEX idx_guid (Guid)
);";
            // The composite keys mean one quantity row per detail and issue, and, in
            // ItemIssueStock below, one available quantity per issue and warehouse.
            td202401SqlCommands += @"CREATE TABLE IF NOT EXISTS ItemIssueDetail
 (
   DocumentGuid    VARCHAR(50)     NOT NULL,
   DetailGuid      VARCHAR(50)     NOT NULL,
   ItemIssueGuid   VARCHAR(50)     NOT NULL,
   Quantity        DECIMAL(18, 6)  NOT NULL    DEFAULT 0,
   PRIMARY KEY (DetailGuid, ItemIssueGuid)
);";
            td202401SqlCommands += @"CREATE TABLE IF NOT EXISTS ItemIssueStock
(
   ItemIssueGuid       Varchar(50)     NOT NULL,
   WarehouseId         INT             NOT NULL,
   AvailableQuantity   DECIMAL(18, 6)  NOT NULL    DEFAULT 0,
   PRIMARY KEY (ItemIssueGuid, WarehouseId)
);";
            // No primary key is declared, only secondary indexes, so duplicate rows are allowed.
            // TaxPointDate has a fixed default and can be left out of inserts.
            td202401SqlCommands += @"CREATE TABLE IF NOT EXISTS ItemIssueStockOrders
(
   DocumentGuid                  VARCHAR(50)     NOT NULL,
   DetailGuid                    VARCHAR(50)     NOT NULL,
   ItemIssueGuid                 VARCHAR(50)     NOT NULL,
   WarehouseId                   INT             NOT NULL,
   Quantity                      DECIMAL(18,6)   NOT NULL,
   CustomerConsignmentQuantity   DECIMAL(18,6)   NOT NULL,
   SupplierConsignmentQuantity   DECIMAL(18,6)   NOT NULL,
   StockFlow                     INT             NOT NULL,
   TaxPointDate                  DATETIME        NOT NULL DEFAULT '1900-01-01',
   INDEX idx_documentGuid (DocumentGuid),
   INDEX idx_detailGuid (DetailGuid),
   INDEX idx_itemIssueGuid (ItemIssueGuid),
   INDEX idx_warehouseId (WarehouseId),
   INDEX idx_taxPointDate (TaxPointDate)
);";
            return td202401SqlCommands;
        }

        /// <summary>
        /// Returning an empty string means this step adds no statements after the execute batch.
        /// </summary>
        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }

        /// <summary>
        /// Queues an ADD INDEX instruction only when Database.IndexExists reports the name missing
        /// on that table. For example, ("xconfigterminals", "idx_offlinedefaultaccountId",
        /// "OfflineDefaultAccountId", true) yields "ADD UNIQUE INDEX idx_offlinedefaultaccountId
        /// (OfflineDefaultAccountId)". A non-unique call yields "ADD  INDEX idx_numdoccx
        /// (NumDocCx)" with a double space, which MySQL accepts.
        /// </summary>
        void AddIndexIfNotExists(string tableName, string indexName, string columnName, bool isUniqueIndex = false)
        {
            if (!Database.IndexExists(tableName, indexName))
            {
                AddDatabaseTableInstruction(tableName, $"ADD {(isUniqueIndex ? "UNIQUE" : string.Empty)} INDEX {indexName} ({columnName})");
            }
        }
    }
}
