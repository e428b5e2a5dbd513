/*
 * Extends the same MySQL upgrade scheme to service orders, equipment, RMA, contracts,
 * interventions and queue counters. GetExecuteCommands first gives an existing ServiceOrderDetails
 * table a Guid key when it has none, then appends CREATE TABLE IF NOT EXISTS statements.
 * GetColumnCreationDictionary registers columns through the base helper and returns the base's
 * dictionary. GetPostExecuteCommands drops RMA.EquipmentKeyId and gives four tables that were
 * created without a key an auto-increment Id. The ColumnExists checks in both string methods are
 * evaluated when the text is built, so their outcome depends on the schema at call time, not on
 * statements in the same batch.
 */
#region

#endregion

namespace RalnoRa.Data
{
    /// <summary>
    /// Keeps no fields of its own; every choice it makes comes from Database.ColumnExists.
    /// </summary>
    public class MySqlInitFirstVersion12 : DatabaseInitializerBase
    {
        public MySqlInitFirstVersion12(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201735) { }
        /// <summary>
        /// Every registration here uses AddDatabaseColumn, and unlike MySqlInitFirstVersion11 no
        /// return value is kept.
        /// </summary>
        public override System.Collections.Generic.Dictionary<string, string> GetColumnCreationDictionary()
        {
            //2019.6.26.1
            AddDatabaseColumn(new DbDecimal("ServiceOrderDetails", "NetPrice", 18, 6, false, ""));
            // Equipments is created in GetExecuteCommands with AddressIndex through Obs already in
            // it, so these registrations matter only for an Equipments table that existed without
            // them.
            AddDatabaseColumn(new DbInt("Equipments", "AddressIndex", true, ""));
            AddDatabaseColumn(new DbVarchar("Equipments", "InvoiceNumber", 50, true, ""));
            AddDatabaseColumn(new DbDateTime("Equipments", "AcquisitionDate", true, ""));
            AddDatabaseColumn(new DbDateTime("Equipments", "WarrantyEnd", true, ""));
            AddDatabaseColumn(new DbVarchar("Equipments", "PictureId", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("Equipments", "ThumbId", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("Equipments", "Obs", 255, true, ""));
            AddDatabaseColumn(new DbText("EquipmentTypes", "DefaultTasks", true, ""));

            //2019.7.20.x - adicionado entretanto
            AddDatabaseColumn(new DbInt("RMA", "EquipmentId", true, "NULL"));
            // For the nullable RMA, BusinessAccountBudget and SalesSat text columns in this list,
            // the default is passed as the text NULL rather than an empty string.
            AddDatabaseColumn(new DbVarchar("RMA", "ServiceOrderGuid", 50, true, "NULL"));

            //2019.7.26.6
            AddDatabaseColumn(new DbBool("serviceorderstates", "RequestReason", false, ""));
            // The ServiceOrderStates CREATE statement defines only KeyId and Description, so every
            // flag and text column added to that table in this group comes from here.
            AddDatabaseColumn(new DbBool("serviceorderstates", "CloseServiceOrder", false, ""));

            //2019.7.29.x
            AddDatabaseColumn(new DbVarchar("ServiceOrderStates", "SMSText", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("ServiceOrderStates", "EmailLayoutGuid", 50, true, ""));
            AddDatabaseColumn(new DbVarchar("ServiceOrderStates", "EmailLayoutHTMLGuid", 50, true, ""));
            // Neither CREATE batch here defines BusinessAccountBudget, so this column goes onto a
            // table that has to exist already.
            AddDatabaseColumn(new DbVarchar("BusinessAccountBudget", "SecundaryId", 255, true, "NULL"));
            AddDatabaseColumn(new DbBool("serviceorderstates", "SendSmsToCustomer", false, ""));
            AddDatabaseColumn(new DbBool("serviceorderstates", "SendEmailToCustomer", false, ""));
            AddDatabaseColumn(new DbBool("ServiceOrder", "Closed", false, ""));
            // EntityContractType gets ContractType with default 1, next to the renewable and
            // periodicity columns its CREATE statement defines.
            AddDatabaseColumn(new DbInt("EntityContractType", "ContractType", false, "1"));
            AddDatabaseColumn(new DbDecimal("EntityContract", "ContractValueRP", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("EntityContract", "TotalHours", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("EntityContract", "UsedHours", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("EntityContract", "AvailableHours", 18, 6, false, "0"));
            // CovenantId, and SerialNumber on ServiceOrderAccessories below, pass '' in quotes as
            // the default text, whereas most text columns pass an empty string.
            AddDatabaseColumn(new DbVarchar("EntityContract", "CovenantId", 50, false, "''"));
            AddDatabaseColumn(new DbDecimal("EntityContract", "ContractCostValue", 18, 6, false, "0"));
            AddDatabaseColumn(new DbBool("EntityContract", "Canceled", false, "0"));
            AddDatabaseColumn(new DbVarchar("ServiceOrderAccessories", "SerialNumber", 255, false, "''"));
            AddDatabaseColumn(new DbVarchar("RMA", "Status", 255, true, "NULL"));
            AddDatabaseColumn(new DbVarchar("SalesSat", "HeaderGuid", 255, true, "NULL"));
            AddDatabaseColumn(new DbVarchar("SalesSat", "CpfCnpj", 255, true, "NULL"));

            //2019.8.13.x
            AddDatabaseColumn(new DbInt("ServiceOrderTasks", "DefaultDuration", false, "0"));
            // ServiceOrderTasks is created in GetExecuteCommands with only KeyId and Description,
            // so both duration columns come only from these registrations.
            AddDatabaseColumn(new DbInt("ServiceOrderTasks", "DefaultDurationType", false, "1"));
            // The Guid links are 50 characters wide, matching the VARCHAR(50) Guid key of
            // ServiceOrder.
            AddDatabaseColumn(new DbVarchar("documentsheadersextradata", "ServiceOrderGuid", 50, true, "NULL"));
            AddDatabaseColumn(new DbVarchar("intervention", "InvoiceGuid", 50, true, "NULL"));

            //2019.8.20.x
            AddDatabaseColumn(new DbVarchar("RMA", "SupplierKey", 25, true, "NULL"));
            AddDatabaseColumn(new DbVarchar("RMA", "ServiceOrderDesignation", 255, true, "NULL"));
            return ColumnCreationDictionary;
        }
        /// <summary>
        /// Builds one batch: an optional Guid migration for ServiceOrderDetails, followed by
        /// unconditional CREATE statements that each end in a semicolon.
        /// </summary>
        public override string GetExecuteCommands()
        {
            string query = string.Empty;

            //2019.6.26.1
            if(Database.ColumnExists("ServiceOrderDetails", "Guid") == false)
            {
                // Runs before the column additions. Adding a NOT NULL primary key to a table that
                // already has rows requires unique values, so existing rows get a generated value
                // before the key is declared.
                query += "ALTER TABLE ServiceOrderDetails ADD COLUMN Guid VARCHAR(50) NULL FIRST;";
                // UUID() yields a distinct 36-character value for each row, which fits
                // VARCHAR(50); after this, for example, three existing rows hold three different
                // Guids.
                query += "UPDATE ServiceOrderDetails SET Guid = UUID();";
                // This comes after the UPDATE so that no row is NULL or duplicated when NOT NULL
                // and the primary key are declared together.
                query += "ALTER TABLE ServiceOrderDetails MODIFY COLUMN Guid VARCHAR(50) NOT NULL, ADD PRIMARY KEY (Guid);";
            }


            // The lookup tables below are keyed by a short KeyId text, while Equipments is keyed
            // by an auto-increment integer.
            query +=
@"
                            CREATE TABLE IF NOT EXISTS Equipments
                            (
                              Id                INT PRIMARY KEY AUTO_INCREMENT NOT NULL,
                              Description       VARCHAR(50) NOT NULL,
                              TypeKeyId         VARCHAR(10),
                              BrandKeyId        VARCHAR(10),
                              ModelKeyId        VARCHAR(10),
                              SerialNumber      VARCHAR(255),
                              IMEI              VARCHAR(255),
                              EntityKeyId       VARCHAR(25),
                              AddressIndex      INT,
                              InvoiceNumber     VARCHAR(50),
                              AcquisitionDate   DATETIME,
                              WarrantyEnd       DATETIME,
                              PictureId         VARCHAR(50),
                              ThumbId           VARCHAR(50),
                              Obs               VARCHAR(255)
                            );";


            // ServiceOrderAccessories has no key, so the same accessory name can be stored more
            // than once for one service order.
            query +=
@"
                            CREATE TABLE IF NOT EXISTS ServiceOrderAccessories
                            (
                                ServiceOrderGuid    VARCHAR(50) NOT NULL,
                                Name                VARCHAR(255) NOT NULL
                            );";


            // Priorities, states, brands, models, equipment states and assistance types share one
            // layout, a VARCHAR(10) KeyId primary key and a 50-character description, so inserting
            // an existing KeyId fails; EquipmentTypes adds two TEXT columns to that layout.
            query +=
@"
                            CREATE TABLE IF NOT EXISTS ServiceOrderPriorities
                            (
                              KeyId         VARCHAR(10) NOT NULL,
                              Description   VARCHAR(50) NOT NULL,
                              PRIMARY KEY (KeyId)
                            );";


            query +=
@"
                            CREATE TABLE IF NOT EXISTS ServiceOrderStates
                            (
                              KeyId         VARCHAR(10) NOT NULL,
                              Description   VARCHAR(50) NOT NULL,
                              PRIMARY KEY (KeyId)
                            );";

            query +=
                @"
                            CREATE TABLE IF NOT EXISTS EquipmentBrands
                            (
                              KeyId         VARCHAR(10) NOT NULL,
                              Description   VARCHAR(50) NOT NULL,
                              PRIMARY KEY (KeyId)
                            );";

            query +=
                @"
                            CREATE TABLE IF NOT EXISTS EquipmentModels
                            (
                                KeyId           VARCHAR(10) NOT NULL,
                                Description VARCHAR(50) NOT NULL,
                                PRIMARY KEY (KeyId)
                            );";

            query +=
@"
                            CREATE TABLE IF NOT EXISTS EquipmentTypes
                            (
                              KeyId         VARCHAR(10) NOT NULL,
                              Description   VARCHAR(50) NOT NULL,
                              DefaultAccessories TEXT,
                              DefaultTasks  TEXT,
                              PRIMARY KEY (KeyId)
                            );";


            query +=
@"
                            CREATE TABLE IF NOT EXISTS EquipmentStates
                            (
                              KeyId         VARCHAR(10) NOT NULL,
                              Description   VARCHAR(50) NOT NULL,
                              PRIMARY KEY (KeyId)
                            );";

            query +=
@"
                            CREATE TABLE IF NOT EXISTS AssistanceTypes
                            (
                              KeyId         VARCHAR(10) NOT NULL,
                              Description   VARCHAR(50) NOT NULL,
                              PRIMARY KEY (KeyId)
                            );";


            // rma still defines EquipmentKeyId, which GetPostExecuteCommands drops whenever it
            // finds it. EquipmentId, ServiceOrderGuid, Status, SupplierKey and
            // ServiceOrderDesignation are not defined here and come from the column list.
            query +=
@"
                            CREATE TABLE IF NOT EXISTS rma (
                                Guid VARCHAR(50) NOT NULL,
                                RmaId VARCHAR(255) NOT NULL,
                                RmaType INT(11) NOT NULL DEFAULT 0,
                                EquipmentKeyId VARCHAR(50) DEFAULT NULL,
                                ComponentKeyId VARCHAR(50) DEFAULT NULL,
                                Quantity INT(11) DEFAULT 0,
                                Date DATETIME DEFAULT NULL,
                                ReturnType VARCHAR(255) DEFAULT NULL,
                                ReturnReason VARCHAR(255) DEFAULT NULL,
                                Observations VARCHAR(255) DEFAULT NULL,
                                ItemNotModified TINYINT(1) NOT NULL DEFAULT 0,
                                WarrantyValid TINYINT(1) NOT NULL DEFAULT 0,
                                InappropriateUsage TINYINT(1) NOT NULL DEFAULT 0,
                            PRIMARY KEY (Guid)
                            );";


            // ServiceOrderStateHistory has no primary key and its only index is on
            // ServiceOrderGuid. OriginalState and NewState are 10 characters wide, like the KeyId
            // of ServiceOrderStates.
            query +=
@"
                            CREATE TABLE IF NOT EXISTS ServiceOrderStateHistory (
                                ServiceOrderGuid    VARCHAR(50) NOT NULL,
                                ChangeDate          DATETIME DEFAULT NULL,
                                OriginalState       VARCHAR(10) NOT NULL,
                                NewState            VARCHAR(10) NOT NULL,
                                StateChangeReason   VARCHAR(255) DEFAULT NULL,                                
                                ChangedBy           INT NOT NULL,
                                OperationType       INT NOT NULL,
                                INDEX IDX_ServiceOrderStateHistory_ServiceOrderGuid (ServiceOrderGuid)
                            );";


            // One string holds three CREATE statements, each closed by its own semicolon. Their id
            // columns are plain INT without AUTO_INCREMENT, so inserts must supply them.
            query +=
@"
                            create table if not exists EntityContractGroup
                            (
                                id int not null,
                                description varchar(50) not null,
                                primary key (id)
                            );

                            create table if not exists EntityContractType
                            (
                                id int not null,
                                description varchar(50) not null,
                                renewable boolean not null default 0,
                                periodicity int not null default 3,
                                primary key (id)
                            );

                            create table if not exists EntityContract
                            (
                                id int not null,
                                entityKeyId varchar(25) not null,
                                contractGroupId int not null,
                                contractTypeId int not null,
                                contractValue decimal(18,6) not null default 0,
                                startdate datetime not null,
                                enddate datetime not null,
                                observation varchar(4000),
                                primary key (id)
                            );
                        ";


            // returntypes and returnreasons are created with a single text column and no key;
            // GetPostExecuteCommands adds their Id key afterwards.
            query +=
@"
                            CREATE TABLE IF NOT EXISTS returntypes (
                                Type VARCHAR(255) NOT NULL                            
                            );";

            query +=
@"
                            CREATE TABLE IF NOT EXISTS returnreasons (
                                Reason VARCHAR(255) NOT NULL                            
                            );";

            // Description itself is the primary key, so each accessory name can be stored only
            // once.
            query +=
@"
                            CREATE TABLE IF NOT EXISTS accessories (
                                Description VARCHAR(255) NOT NULL,
                                IsCommon TINYINT(1) NOT NULL DEFAULT 0,
                            PRIMARY KEY (Description)
                            );";


            //2019.8.13.1
            query +=
                @"
                            CREATE TABLE IF NOT EXISTS ServiceOrderTasks
                            (
                              KeyId         VARCHAR(10) NOT NULL,
                              Description   VARCHAR(255) NOT NULL,
                              PRIMARY KEY (KeyId)
                            );";

            // The composite key lets each task be linked to a given equipment only once.
            query +=
@"
                            CREATE TABLE IF NOT EXISTS EquipmentDefaultTasks
                            (
                              ServiceOrderTaskKeyId VARCHAR(10) NOT NULL,
                              EquipmentId           INT NOT NULL,
                              PRIMARY KEY (ServiceOrderTaskKeyId, EquipmentId)
                            );";

            //2019.8.13.x
            query +=
@"
                            CREATE TABLE IF NOT EXISTS Intervention
                            (
                              Guid                  varchar(50)     NOT NULL,
                              Id                    int             NOT NULL AUTO_INCREMENT,
                              ServiceOrderGuid      varchar(50)     DEFAULT NULL,
                              ServiceOrderNumber    int             DEFAULT NULL,
                              ServiceOrderSerie     int             DEFAULT NULL,
                              Type                  varchar(255)    NOT NULL,
                              Description           varchar(255)    DEFAULT NULL,
                              UserId                int             NOT NULL,
                              EquipmentId           int             NOT NULL,
                              EntityKeyId           varchar(25)     NOT NULL,
                              EstimatedConclusion    datetime        DEFAULT NULL,
                              OpeningTime           datetime        DEFAULT NULL,
                              ClosureTime           datetime        DEFAULT NULL,
                              DiscountTime          decimal(18,6)   DEFAULT NULL,
                              CommuteTime           decimal(18,6)   DEFAULT NULL,
                              Problem               longtext,
                              Solution              longtext,
                              PrivateObs            longtext,
                              Concluded             tinyint(1)      DEFAULT NULL,
                              Urgent                tinyint(1)      DEFAULT NULL,
                              External              tinyint(1)      DEFAULT NULL,
                              Status                varchar(50)     DEFAULT '',
                              Deleted               tinyint(1)      DEFAULT 0,
                              DeletedDate           datetime        DEFAULT NULL,
                              PRIMARY KEY (Id, Guid)
                            );";

            // InterventionType and InterventionStatus, like the return tables, start without a key
            // and get an auto-increment Id in GetPostExecuteCommands.
            query +=
@"
                            CREATE TABLE IF NOT EXISTS InterventionType
                            (
                                 Description        varchar(255)    DEFAULT NULL
                            );";

            query +=
@"
                            CREATE TABLE IF NOT EXISTS InterventionStatus
                            (
                                 Status varchar(255) NOT NULL
                            );";

            //2019.8.30.x
            query +=
@"CREATE TABLE IF NOT EXISTS `queuecounters` (
                          `CounterId` int(11) NOT NULL AUTO_INCREMENT,
                          `Description` varchar(45) DEFAULT NULL,
                          `Counter` int(11) NOT NULL DEFAULT '0',
                          `CounterStartTime` datetime NOT NULL,
                          `LastWaitingTime` int(11) NOT NULL DEFAULT '0',
                          `LastAttended` datetime NOT NULL,
                          `TotalTime` int(11) NOT NULL DEFAULT '0',
                          PRIMARY KEY (`CounterId`)
                        );";

            // The returned text always includes every CREATE statement, with the Guid migration in
            // front only when it applies.
            return query;
        }

        /// <summary>
        /// Builds clean-up SQL whose pieces are each chosen by a ColumnExists check made when the
        /// method is called; if every check is false it returns an empty string.
        /// </summary>
        public override string GetPostExecuteCommands()
        {
            string query = string.Empty;

            //2019.7.20.x removido
            if (Database.ColumnExists("RMA", "EquipmentKeyId"))
            {
                // After the drop, the table keeps the EquipmentId column registered in
                // GetColumnCreationDictionary.
                query += "ALTER TABLE RMA DROP COLUMN EquipmentKeyId;";
            }

            //2019.8.15.x
            if (Database.ColumnExists("ReturnReasons", "Id") == false)
            {
                // MySQL requires an AUTO_INCREMENT column to be a key, so the column and the
                // primary key are added in one ALTER. MySQL numbers existing rows as the column is
                // added, so three existing reasons get Ids 1, 2 and 3.
                query += "ALTER TABLE ReturnReasons ADD COLUMN Id INT NOT NULL AUTO_INCREMENT FIRST, ADD PRIMARY KEY(Id);";
            }
            // Each of the four tables is checked on its own, so a table that already has Id is
            // left unchanged while the others are still altered.
            if (Database.ColumnExists("ReturnTypes", "Id") == false)
            {
                query += "ALTER TABLE ReturnTypes ADD COLUMN Id INT NOT NULL AUTO_INCREMENT FIRST, ADD PRIMARY KEY(Id);";
            }
            if (Database.ColumnExists("InterventionType", "Id") == false)
            {
                query += "ALTER TABLE InterventionType ADD COLUMN Id INT NOT NULL AUTO_INCREMENT FIRST, ADD PRIMARY KEY(Id);";
            }
            if (Database.ColumnExists("InterventionStatus", "Id") == false)
            {
                query += "ALTER TABLE InterventionStatus ADD COLUMN Id INT NOT NULL AUTO_INCREMENT FIRST, ADD PRIMARY KEY(Id);";
            }
            // Statements appear in the order of the checks, and each carries its own semicolon.
            return query;
        }
    }
}
