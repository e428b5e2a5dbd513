/*
 * Describes one step of a MySQL schema upgrade as three pieces of SQL work handed to the base
 * initializer. GetColumnCreationDictionary registers columns to add to existing tables and returns
 * the inherited ColumnCreationDictionary. GetExecuteCommands returns a batch of CREATE TABLE IF
 * NOT EXISTS statements, and GetPostExecuteCommands returns data backfills. The three private
 * flags are the only shared state: only GetColumnCreationDictionary sets them and only
 * GetPostExecuteCommands reads them, so the backfills come out empty unless the column method has
 * already run on the same instance. Several tables created here, such as ItemTempPrices and
 * SuspendedDocumentsBodys, lack columns that the registrations add, so both steps are needed for
 * the full layout.
 */
#region references

using System.Collections.Generic;
using RalnoRa.Utils;

#endregion

namespace RalnoRa.Data {
    /// <summary>
    /// Cada vez que alteramos a Base de Dados, temos da actualizar
    /// a Base de dados de menor versão.
    /// </summary>
    public class MySqlInitFirstVersion10 : DatabaseInitializerBase {
        /// <summary>
        /// Holds what AddDatabaseColumn returned for SeriesDiscount.Active. When true,
        /// GetPostExecuteCommands emits the update that fills OpenTablesOnce, InitializedCardsOnly
        /// and Active on every seriesdiscount row. It stays false until GetColumnCreationDictionary
        /// runs.
        /// </summary>
        bool _executeSeriesDiscount   = false;
        /// <summary>
        /// Holds what AddDatabaseColumn returned for Entities.LimitCreditType. When true, the post
        /// commands give each entity type 1, 2 or 3 from its LimitCredit and LimitDays values.
        /// </summary>
        bool _executeLimiteCreditType = false;
        /// <summary>
        /// Holds what AddDatabaseColumn returned for BusinessAccountBudget.EntityId. When true, the
        /// post commands drop four columns from BusinessAccountBudget.
        /// </summary>
        bool _executeBusinessAccountBudget = false;

        /// <summary>
        /// Passes the data access object and the DbScriptRunFromVersion.Version201735 marker to the
        /// base. No state of its own is set here, so the three flags start false.
        /// </summary>
        public MySqlInitFirstVersion10(MySqlDA db)
            : base(db, DbScriptRunFromVersion.Version201735)
        {
        }

        /// <summary>
        /// Registers each new column through the base helpers in the order written and returns the
        /// base's ColumnCreationDictionary. Its content is whatever those helpers put in it. Only
        /// three call results are kept, the ones that decide which backfills GetPostExecuteCommands
        /// produces. Calling this again on the same instance overwrites those flags with the new
        /// results.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary() {
            // The seriesdiscount backfill writes these two columns as well as Active, yet only
            // Active's result is kept as its trigger. All three registrations must therefore stay
            // together.
            AddDatabaseColumn(new DbBool("SeriesDiscount", "OpenTablesOnce", false, "0"));
            AddDatabaseColumn(new DbBool("SeriesDiscount", "InitializedCardsOnly", false, "0"));
            _executeSeriesDiscount = AddDatabaseColumn(new DbBool("SeriesDiscount", "Active", false, "0"));

            AddDatabaseColumn(new DbDecimal("Items", "AverageCostPrice", 18, 6, false, "0"));

            AddDatabaseColumn(new DbInt("DeliveryConfig", "IsFindByCep", false, "0"));

            // The default is passed as SQL text, which is why the date literal carries its own
            // single quotes while numeric defaults such as "0" are bare.
            AddDatabaseColumn(new DbDateTime("Items", "CreationDate", false, "'1900-01-01'"));

            AddDatabaseColumn(new DbDecimal("Items", "MarginRef1", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("Items", "MarginRef2", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("Items", "MarginRef3", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("Items", "MarginRef4", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("Items", "MarginRef5", 18, 6, false, "0"));

            AddDatabaseColumn(new DbDecimal("ItemStock", "AverageCostPrice", 18, 6, false, "0"));

            AddDatabaseColumn(new DbBool("XConfigTerminals", "SaveCustomerOnTables", false, "0"));

            // TaxRegionId goes through the headers helper rather than plain AddDatabaseColumn. Its
            // default of 1 matches the TaxRegionId DEFAULT '1' declared in the
            // SuspendedDocumentsHeaders table built by GetExecuteCommands.
            AddDatabaseColumnToHeaders(new DbInt("DocumentsHeaders", "TaxRegionId", true, "1"));

            AddDatabaseColumn(new DbBool("XConfigTerminals", "AltBarcodeMode", true, "0"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "RecalculateOnTransfer", true, "0"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "SubtotalMaintainsBoard", true, "0"));

            // Here the default text is the SQL keyword NULL rather than a value.
            AddDatabaseColumn(new DbVarchar("appointment", "EntityKeyID", 25, true, "NULL"));

            AddDatabaseColumn(new DbInt("DeliveryConfig", "IsShowSubitemsMenu", false, "0"));

            // Both PizzaConfig columns are integers, but they default to different values: 0 for
            // the group id and 1 for the price setting.
            AddDatabaseColumn(new DbInt("PizzaConfig", "GroupIdForObservations", true, "0"));
            AddDatabaseColumn(new DbInt("PizzaConfig", "PvpForObservations", true, "1"));

            // ItemTempPrices as created in GetExecuteCommands has none of AppTaskGuid,
            // IgnorePrice1 to IgnorePrice5, DocumentGuid or DetailGuid. A freshly created table
            // gets them only through these registrations.
            AddDatabaseColumn(new DbVarchar("itemtempprices", "AppTaskGuid", 50, true, ""));
            AddDatabaseColumn(new DbBool("itemtempprices", "IgnorePrice1", false, "0"));
            AddDatabaseColumn(new DbBool("itemtempprices", "IgnorePrice2", false, "0"));
            AddDatabaseColumn(new DbBool("itemtempprices", "IgnorePrice3", false, "0"));
            AddDatabaseColumn(new DbBool("itemtempprices", "IgnorePrice4", false, "0"));
            AddDatabaseColumn(new DbBool("itemtempprices", "IgnorePrice5", false, "0"));

            //Por causa do bug do servidor que não validava itemtempprices.DocumentGuid
            AddDatabaseColumn(new DbVarchar("itemtempprices", "DocumentGuid", 50, true, ""));

            // now() is passed as a server-side expression for the default rather than as a literal
            // value.
            AddDatabaseColumn(new DbTimeStamp("TerminalSync", "SyncStamp", true, "now()"));

            AddDatabaseColumn(new DbInt("Entities", "BankAccount", true, ""));

            //Para fazer syncs por cosumption de itemtempprices.DocumentGuid
            AddDatabaseColumn(new DbVarchar("itemtempprices", "DetailGuid", 50, true, ""));

            AddDatabaseColumn(new DbDateTime("entities", "DateOfSignature", true, ""));

            AddDatabaseColumn(new DbVarchar("BankReceiptHistory", "RemittanceGuid", 50, true, ""));
            AddDatabaseColumn(new DbInt("BankReceipt", "EntityBankAccount", true, ""));
            AddDatabaseColumn(new DbTinyInt("xconfigdocumentsSeries", "rectifying", false, "0"));
            AddDatabaseColumn(new DbBool("BankRemittance", "Deleted", false, "0"));
            AddDatabaseColumn(new DbBool("BankRemittance", "Exported", false, "0"));
            AddDatabaseColumn(new DbVarchar("Entities", "WarningMessage", 255, true, ""));
            AddDatabaseColumn(new DbInt("Entities", "LimitDays", false, "0"));
            // Columns on DocumentsBodys go through the bodys helper, while the matching column on
            // ReceiptsTaxDetails uses plain AddDatabaseColumn. The same pairing repeats for the
            // second-tax columns below.
            AddDatabaseColumnToBodys(new DbDecimal("DocumentsBodys", "TaxAmount", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("ReceiptsTaxDetails", "TaxAmount", 18, 6, false, "0"));

            #region SalesChargesTaxes

            // Each second-tax field is added to DocumentsBodys and ReceiptsTaxDetails with the
            // same name, precision 18,6 and default 0, so both tables keep the same shape for
            // these amounts.
            AddDatabaseColumnToBodys(new DbDecimal("DocumentsBodys", "SecondTaxAmount", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("ReceiptsTaxDetails", "SecondTaxAmount", 18, 6, false, "0"));

            //Optamos por utilizar a Versão 2 por porque a versão 1 ficou mal no update e como
            //este campo é NOT NULL obriga a adicionar um valor predefinido e este um impede que a Base de Dados
            //seja actualizada em versões mais recentes (2017 200)
            AddDatabaseColumnToBodysVersion2(new DbInt("DocumentsBodys", "SecondTaxId", false, "0"));            
            // SuspendedDocumentsBodys as created in GetExecuteCommands has TaxId but no
            // SecondTaxId. This registration gives suspended lines the same second-tax id column
            // as DocumentsBodys.
            AddDatabaseColumn(new DbInt("SuspendedDocumentsBodys", "SecondTaxId", false, "0"));
            AddDatabaseColumn(new DbInt("ReceiptsTaxDetails", "SecondTaxId", false, "0"));

            AddDatabaseColumnToBodys(new DbDecimal("DocumentsBodys", "SecondTaxValue", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("ReceiptsTaxDetails", "SecondTaxValue", 18, 6, false, "0"));            

            #endregion

            //Mantido duplicado Id para facilitar a criação de triggers facilitadas.
            AddDatabaseColumn(new DbVarchar("TransactionHistory", "EntityKeyId", 25, true, "''"));
            // The length of 100 matches EntityDescription in SuspendedDocumentsHeaders, so a
            // description of that size fits here.
            AddDatabaseColumn(new DbVarchar("TransactionHistory", "EntityDescription", 100, true, "''"));

            #region GuaranteeAtTimeLimit

            AddDatabaseColumn(new DbInt("Entities", "EntityGroupId", false, "0"));
            // The column is added with default 0, and the post commands then set 1, 2 or 3 on
            // existing rows. Rows where both LimitCredit and LimitDays are 0 keep 0. EntityGroups,
            // created in GetExecuteCommands, carries its own LimitCreditType that the backfill
            // leaves alone.
            _executeLimiteCreditType = AddDatabaseColumn(new DbInt("Entities", "LimitCreditType", false, "0"));

            #endregion

            #region ItemBySpeedScale

            // These six Items columns and DocumentsBodys.VolumeCount are registered as one group,
            // each with default 0.
            AddDatabaseColumn(new DbDecimal("Items", "FixedWeight", 18, 6, false, "0"));
            AddDatabaseColumn(new DbInt("Items", "FirstIntervalTime", false, "0"));
            AddDatabaseColumn(new DbInt("Items", "SecondIntervalTime", false, "0"));
            AddDatabaseColumn(new DbInt("Items", "FirstIntervalPriceLine", false, "0"));
            AddDatabaseColumn(new DbInt("Items", "SecondIntervalPriceLine", false, "0"));
            AddDatabaseColumn(new DbInt("Items", "QuantityCalcMode", false, "0"));
            AddDatabaseColumnToBodys(new DbDecimal("documentsbodys", "VolumeCount", 18, 6, false, "0"));

            #endregion

            #region GeneratingProductionOrders

            // entitymodels is created in GetExecuteCommands without IsDefault, so this
            // registration is the only source of that column.
            AddDatabaseColumn(new DbBool("EntityModels", "IsDefault", false, "0"));
            AddDatabaseColumn(new DbInt("xconfigdocumentstypes", "DefaultEntityType", false, "0"));

            #endregion

            #region Versions10And11

            // WorkTimeStart and WorkTimeEnd sit beside the HasWorkTime switch, and WorkDays sits
            // beside HasWorkDays further down. Both switches default to 0.
            AddDatabaseColumn(new DbBool("scheduler_resources", "HasWorkTime", false, "0"));
            AddDatabaseColumn(new DbDateTime("scheduler_resources", "WorkTimeStart", false, ""));
            AddDatabaseColumn(new DbDateTime("scheduler_resources", "WorkTimeEnd", false, ""));

            // Four settings on xconfigsalezonesareaobjects: two transfer blocks, InitialUserOnly
            // and InitialUser, all with default 0.
            AddDatabaseColumn(new DbBool("xconfigsalezonesareaobjects", "BlockTransferTo", false, "0"));
            AddDatabaseColumn(new DbBool("xconfigsalezonesareaobjects", "BlockTransferFrom", false, "0"));
            AddDatabaseColumn(new DbBool("xconfigsalezonesareaobjects", "InitialUserOnly", false, "0"));
            AddDatabaseColumn(new DbInt("xconfigsalezonesareaobjects", "InitialUser", false, "0"));

            AddDatabaseColumn(new DbInt("DeliveryConfig", "IsDefaultPizzaMode", false, "0"));

            AddDatabaseColumn(new DbInt("xconfigdocumentstypes", "VoucherExpirationDays", false, "0"));
            AddDatabaseColumn(new DbInt("xconfigdocumentstypes", "VoucherDeductibleAfter", false, "0"));

            // WorkDays is a single integer, and HasWorkDays is registered just before it with
            // default 0.
            AddDatabaseColumn(new DbBool("scheduler_resources", "HasWorkDays", false, "0"));
            AddDatabaseColumn(new DbInt("scheduler_resources", "WorkDays", false, "0"));

            #endregion

            #region versao 12

            // EntityPointsLedger as created in GetExecuteCommands is keyed by DocGuid alone. These
            // two columns add EntityKeyId and IsDocumentVoid to each document's row.
            AddDatabaseColumn(new DbVarchar("EntityPointsLedger", "EntityKeyId", 25, true, "NULL"));

            AddDatabaseColumn(new DbBool("EntityPointsLedger", "IsDocumentVoid", false, "0"));
            AddDatabaseColumn(new DbInt("Entities", "WarehouseId", false, "0"));

            #endregion

            #region Budgets

            // The CREATE TABLE for BusinessAccountBudget in GetExecuteCommands already declares
            // EntityId and EntityDescription, so a table made by that statement already has both
            // columns. The result kept here decides whether the four DROP COLUMN statements are
            // emitted.
            _executeBusinessAccountBudget = AddDatabaseColumn(new DbInt("BusinessAccountBudget", "EntityId", false, ""));
            AddDatabaseColumn(new DbVarchar("BusinessAccountBudget", "EntityDescription", 255, false, ""));

            #endregion

            // Returns the inherited ColumnCreationDictionary. Nothing in this method builds a
            // separate collection.
            return ColumnCreationDictionary;
        }

        /// <summary>
        /// Builds one string of CREATE TABLE IF NOT EXISTS statements, each ending in a semicolon,
        /// so the result is a multi-statement batch. IF NOT EXISTS skips tables that already exist
        /// and leaves their columns untouched. Newer columns reach such tables only through
        /// GetColumnCreationDictionary. It reads no fields, so it returns the same text on every
        /// call.
        /// </summary>
        public override string GetExecuteCommands() {
            var cmdText = string.Empty;

            #region Tabelas Novas Data base de Inicialização

            #region Version 01

            // ItemStockOrders has no primary key, only five secondary indexes, so nothing stops
            // the same document line from appearing in several rows. Lookups by document, detail,
            // item, warehouse or TaxPointDate are indexed.
            cmdText += @"CREATE TABLE IF NOT EXISTS ItemStockOrders
                        (
                            ItemKeyId VARCHAR(25) NOT NULL,
                            WarehouseId INT NOT NULL,
                            DocumentGuid VARCHAR(50) NOT NULL,
                            DetailGuid VARCHAR(50) NOT NULL,
                            Quantity DECIMAL(18,6) NOT NULL,
                            CustomerOrderQuantity DECIMAL(18,6) NOT NULL,
                            CustomerConsignmentQuantity DECIMAL(18,6) NOT NULL,
                            SupplierOrderQuantity DECIMAL(18,6) NOT NULL,
                            SupplierConsignmentQuantity DECIMAL(18,6) NOT NULL,
                            StockFlow int NOT NULL,
                            TaxPointDate DATETIME DEFAULT '1900-01-01',
                            index idx_DocumentGuid (DocumentGuid),
                            index idx_DetailGuid (DetailGuid),
                            index idx_ItemKeyId (ItemKeyId),
                            index idx_WarehouseId (WarehouseId),
                            index idx_TaxPointDate (TaxPointDate)
                        );";

            #endregion

            #region Version 02

            // DeliveryConfig is created without IsFindByCep, IsShowSubitemsMenu or
            // IsDefaultPizzaMode. Those three come from the column registrations.
            cmdText += @"CREATE TABLE IF NOT EXISTS DeliveryConfig (
                            Id INT NOT NULL PRIMARY KEY auto_increment,
                            City VARCHAR(150) DEFAULT '',
                            FractionatedName VARCHAR(70) NOT NULL DEFAULT 'PIZZA',
                            PromotionText VARCHAR(255) DEFAULT '',
                            AlertTime INT DEFAULT 0,
                            PriceRules INT NOT NULL DEFAULT 0,
                            IsShowPrice INT NOT NULL DEFAULT 0,
                            IsBlockBlackList INT NOT NULL DEFAULT 0,
                            IsShowDeliveryMan INT NOT NULL DEFAULT 0,
                            BanCep1 VARCHAR(100) DEFAULT '',
                            BanCep2 VARCHAR(100) DEFAULT '',
                            BanCep3 VARCHAR(100) DEFAULT '',
                            BanCep4 VARCHAR(100) DEFAULT ''
                            );";

            #endregion

            #region Version 08
            // seriesdiscounthistory holds opentablesonce, initializedcardsonly and active as NOT
            // NULL booleans, the same three fields added to SeriesDiscount, plus a documentguid.
            // It declares no key.
            cmdText += @"
                            create table if not exists seriesdiscounthistory
                            (
                                sessiondate datetime not null,
                                salezoneareaobjectid int not null,
                                serieid int not null,
                                name varchar(50) not null,
                                minconsumption decimal(18,6) not null,
                                maxconsumption decimal(18,6) not null,
                                price int not null,
                                reservedtotables BOOLEAN not null,
                                prepaidcards BOOLEAN not null,
                                entryprice decimal (18,6) not null,
                                internalconsumption BOOLEAN not null,
                                entrypriceasconsumption BOOLEAN not null,
                                opentablesonce BOOLEAN not null,
                                initializedcardsonly BOOLEAN not null,
                                active BOOLEAN not null,
                                documentguid varchar(50) not null
                            );";
            #endregion

            #region Version 10

            // The composite primary key lets each (DocumentGuid, DetailGuid) pair be stored once,
            // so a duplicate insert fails.
            cmdText += "CREATE TABLE IF NOT EXISTS ItemCostChanges ( DocumentGuid VARCHAR(50) NOT NULL, DetailGuid VARCHAR(50) NOT NULL, PRIMARY KEY (DocumentGuid, DetailGuid));";
            // CreateDate and CloseDate are BIGINT rather than DATETIME, and
            // MobileInventoryItem.LastChange uses BIGINT as well.
            cmdText += "CREATE TABLE IF NOT EXISTS MobileInventory (     Guid          VARCHAR(50)     NOT NULL PRIMARY KEY,    Id            INT             NOT NULL,     Name          VARCHAR(255),     WarehouseId   INT,     CreateDate    BIGINT,     CloseDate     BIGINT,     Type          Int );";
            cmdText += "CREATE TABLE IF NOT EXISTS MobileInventoryItem (     Guid          VARCHAR(50)     NOT NULL PRIMARY KEY,     InventoryGuid VARCHAR(50)     NOT NULL,     InventoryId   INT             NOT NULL,     ItemKeyId     VARCHAR(25)     NOT NULL,     Quantity      DECIMAL(18,6)   NOT NULL,     Price         DECIMAL(18,6),     LastChange    BIGINT );";
            // One row per ItemKeyId. All ten price columns are NOT NULL, ApplyPricesDate may be
            // null and ApplyOnDate defaults to 0.
            cmdText += "CREATE TABLE IF NOT EXISTS ItemTempPrices (     ItemKeyId     VARCHAR(25)     NOT NULL PRIMARY KEY,     NetPrice1     DECIMAL(18,6)   NOT NULL,     NetPrice2     DECIMAL(18,6)   NOT NULL,     NetPrice3     DECIMAL(18,6)   NOT NULL,     NetPrice4     DECIMAL(18,6)   NOT NULL,     NetPrice5     DECIMAL(18,6)   NOT NULL,     RetailPrice1  DECIMAL(18,6)   NOT NULL,     RetailPrice2  DECIMAL(18,6)   NOT NULL,     RetailPrice3  DECIMAL(18,6)   NOT NULL,     RetailPrice4  DECIMAL(18,6)   NOT NULL,     RetailPrice5  DECIMAL(18,6)   NOT NULL,     ApplyPricesDate DATETIME,     ApplyOnDate BOOLEAN NOT NULL DEFAULT 0 );";
            // Data is LONGTEXT, so a task's payload is bounded mainly by the server's packet size.
            // Status is a required integer and Notify defaults to 0.
            cmdText += "CREATE TABLE IF NOT EXISTS AppTasks (     Guid           VARCHAR(50)   NOT NULL PRIMARY KEY,     Description    VARCHAR(100)  ,     TaskType       VARCHAR(100)  NOT NULL,     ExecutionDate  DATETIME      NOT NULL,     Data           LONGTEXT              ,     Status         INT(11)       NOT NULL,     Notify         BOOLEAN           NOT NULL DEFAULT 0 );";
            // The composite primary key allows each appointment and resource pair only once.
            cmdText += "CREATE TABLE IF NOT EXISTS AppointmentResources (     AppointmentId  INT   NOT NULL ,     ResourceId     INT   NOT NULL ,  PRIMARY KEY (AppointmentId, ResourceId)  );";
            // Id is a primary key without AUTO_INCREMENT, so every insert must supply its own
            // value.
            cmdText += "CREATE TABLE IF NOT EXISTS BankAccounts ( Id                  INTEGER           NOT NULL PRIMARY KEY, BankAccountType     INTEGER           NOT NULL, EntityKeyId         VARCHAR(255)      NOT NULL, Description         VARCHAR(255), Country             VARCHAR(20), CABank              VARCHAR(20), CAAgency            VARCHAR(20), CASimpleAccount     VARCHAR(20), CheckDigit          VARCHAR(20), IBAN                VARCHAR(50),BankName            VARCHAR(255), SwiftCode           VARCHAR(20), Password            VARCHAR(20), RemittanceAccount   BIT, Suffix              INT, SuffixStandard58    INT, DefaultPayments     BIT );";
            // One row per Document. Remittance is VARCHAR(50), the same size as
            // BankRemittance.Guid, and EntityBankAccount is added later through the column list.
            cmdText += "CREATE TABLE IF NOT EXISTS BankReceipt ( Document            VARCHAR(50)       NOT NULL PRIMARY KEY, Remittance          VARCHAR(50), Status              INT, BankAccount         INT  );";
            // Each history row gets an auto-incremented Id and is indexed by Guid, so many rows
            // may share one Guid.
            cmdText += "CREATE TABLE IF NOT EXISTS BankReceiptHistory ( Id                  INT               NOT NULL AUTO_INCREMENT, Guid                VARCHAR(50)       NOT NULL, MovimentationDate   DATETIME, MovimentationHour   LONGTEXT, Status              INT, NewStatus           INT, PRIMARY KEY (Id), Index idx_guid (Guid)  );";
            cmdText += "CREATE TABLE IF NOT EXISTS BankRemittance ( Guid                VARCHAR(50)       NOT NULL, Type                INT, Serie               INT, Number              INT, Date                DATETIME, Bank                INT, Observation         VARCHAR(255), Total               DECIMAL(18,6), PRIMARY KEY (Guid)  );";
            // This table has no key or index, so a document and receipt pair can be inserted more
            // than once.
            cmdText += "CREATE TABLE IF NOT EXISTS BankRemittanceBodys ( DocumentGuid        VARCHAR(50)       NOT NULL, ReceiptGuid         VARCHAR(50)       NOT NULL  );";
            // Guid is unique but nullable. MySQL allows several NULLs under a unique key, so only
            // non-null Guids must differ. Index names such as UK_DocumentsHeaders only need to be
            // unique within this table.
            cmdText +=
                "CREATE TABLE IF NOT EXISTS SuspendedDocumentsHeaders (" +
                "   Id                      INT(11) NOT NULL AUTO_INCREMENT," +
                "   Terminal                INT(11) NOT NULL," +
                "   NumDocCx                INT(11) NOT NULL," +
                "   Session                 INT(11) NOT NULL," +
                "   Shift                   INT(11) NOT NULL," +
                "   SaleZoneAreaObjectId    INT(11) NOT NULL," +
                "   SerieId                 INT(11) NOT NULL," +
                "   Number                  INT(11) NOT NULL," +
                "   SignatureHashPT         VARCHAR(255) DEFAULT NULL," +
                "   SignatureVersionPT      INT(11) DEFAULT NULL," +
                "   SignatureStampPT        VARCHAR(4) DEFAULT NULL," +
                "   TotalCustomers          INT(11) DEFAULT NULL," +
                "   OsDate                  DATETIME NOT NULL," +
                "   CreationDate            DATETIME NOT NULL," +
                "   CreationUserId          INT(11) NOT NULL," +
                "   CloseUserId             INT(11) DEFAULT NULL," +
                "   CloseDate               DATETIME DEFAULT NULL," +
                "   EntityKeyId             VARCHAR(25) NOT NULL," +
                "   EntityDescription       VARCHAR(100) DEFAULT NULL," +
                "   EntityAddress           VARCHAR(200) DEFAULT NULL," +
                "   EntityPostalCode        VARCHAR(20) DEFAULT NULL," +
                "   entitycity              VARCHAR(50) DEFAULT NULL," +
                "   entitystate             VARCHAR(50) DEFAULT NULL," +
                "   EntityVat               VARCHAR(30) DEFAULT NULL," +
                "   CurrencyId              INT(11) NOT NULL," +
                "   CurrencyRate            DECIMAL(18 , 6 ) NOT NULL," +
                "   Discount                VARCHAR(20) DEFAULT NULL," +
                "   DiscountValue           DECIMAL(18 , 6 ) DEFAULT NULL," +
                "   RoundValue              DECIMAL(18 , 6 ) DEFAULT NULL," +
                "   TotalIncome             DECIMAL(18 , 6 ) DEFAULT NULL," +
                "   TotalTaxes              DECIMAL(18 , 6 ) DEFAULT NULL," +
                "   TotalDiscounts          DECIMAL(18 , 6 ) DEFAULT NULL," +
                "   Total                   DECIMAL(18 , 6 ) DEFAULT NULL," +
                "   PaymentType             INT(11) NOT NULL," +
                "   DocumentCopy            BIT(1) DEFAULT NULL," +
                "   Deleted                 BIT(1) DEFAULT NULL," +
                "   DocumentTypeId          INT(11) NOT NULL," +
                "   SubTotalReference       VARCHAR(4000) DEFAULT NULL," +
                "   DocReference            VARCHAR(255) DEFAULT NULL," +
                "   Obs                     VARCHAR(5000) DEFAULT NULL," +
                "   IdShop                  INT(11) DEFAULT '1'," +
                "   DueDate                 DATETIME DEFAULT NULL," +
                "   LoadPlaceDate           DATETIME DEFAULT NULL," +
                "   UnloadPlaceDate         DATETIME DEFAULT NULL," +
                "   LoadPlaceDescription    VARCHAR(512) DEFAULT NULL," +
                "   UnloadPlaceDescription  VARCHAR(512) DEFAULT NULL," +
                "   CarrierDescription      VARCHAR(512) DEFAULT NULL," +
                "   NumberPersons           INT(11) DEFAULT '0'," +
                "   HoldingTaxValue         DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "   TotalHoldingTaxes       DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "   DueValue                DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "   ATDocCodeID             VARCHAR(255) DEFAULT NULL," +
                "   StatusReason            VARCHAR(50) DEFAULT NULL," +
                "   EmissionReason          VARCHAR(50) DEFAULT NULL," +
                "   NumberCopies            INT(11) DEFAULT '0'," +
                "   PaymentModeId           INT(11) DEFAULT '0'," +
                "   PaymentDivisionDiscount DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "   TotalServiceTax         DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "   Guid                    VARCHAR(50) DEFAULT NULL," +
                "   HasTaxIncludedPrices    BIT(1) DEFAULT 1," +
                "   DiscountPercent1        DECIMAL(18 , 6 ) DEFAULT NULL," +
                "   DiscountPercent2        DECIMAL(18 , 6 ) DEFAULT NULL," +
                "   DiscountPercent3        DECIMAL(18 , 6 ) DEFAULT NULL," +
                "   LineDiscountAmount      DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "   PaidAmount              DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "   AdvancementAmount       DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "   TotalNetAmount          DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "   TotalTaxAmount          DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "   EntityAddressId         INT(11) DEFAULT '0'," +
                "   EntityCountry           VARCHAR(2) DEFAULT NULL," +
                "   ExtraDocReference       VARCHAR(255) DEFAULT NULL," +
                "   CashierFlow             INT(11) NOT NULL DEFAULT '0'," +
                "   InvoiceType             VARCHAR(3) NOT NULL DEFAULT ''," +
                "   DocumentKeyId           VARCHAR(3) NOT NULL DEFAULT 'XXX'," +
                "   TaxRegionId             INT(11) DEFAULT '1'," +
                "   CheckingAccountFlow     INT(11) NOT NULL DEFAULT '0'," +
                "   PRIMARY KEY (Id)," +
                "   UNIQUE KEY UK_DocumentsHeaders (Guid)," +
                "   KEY idx_creationdate (CreationDate)," +
                "   KEY idx_closedate (CloseDate)," +
                "   KEY idx_xcardid (SaleZoneAreaObjectId)," +
                "   KEY idx_number (Number)," +
                "   KEY idx_serieid (SerieId)," +
                "   KEY idx_documenttypeid (DocumentTypeId)" +
                " );";
            // Indexed by Guid and DocumentGuid, but with no unique constraint on Guid, unlike the
            // suspended headers. CurrencyId and CurrencyRate default to 1, so a line inserted
            // without currency data gets rate 1.
            cmdText +=
                "CREATE TABLE IF NOT EXISTS SuspendedDocumentsBodys (" +
                "     Id                         INT(11) NOT NULL AUTO_INCREMENT," +
                "     Session                    INT(11) NOT NULL," +
                "     Shift                      INT(11) NOT NULL," +
                "     Terminal                   INT(11) NOT NULL," +
                "     NumDocCX                   INT(11) NOT NULL," +
                "     SaleZoneAreaObjectId       INT(11) NOT NULL," +
                "     SerieId                    INT(11) NOT NULL," +
                "     Number                     INT(11) NOT NULL," +
                "     OrderNumber                INT(11) DEFAULT NULL," +
                "     SessionDate                DATETIME NOT NULL," +
                "     CreationUserId             INT(11) NOT NULL," +
                "     CreationDate               DATETIME NOT NULL," +
                "     CloseUserId                INT(11) NOT NULL," +
                "     CloseDate                  DATETIME DEFAULT NULL," +
                "     SortNumber                 INT(11) DEFAULT NULL," +
                "     SortLevel                  INT(11) DEFAULT NULL," +
                "     EntityKeyId                VARCHAR(25) NOT NULL," +
                "     ItemKeyId                  VARCHAR(25) DEFAULT NULL," +
                "     ItemGroupId                INT(11) NOT NULL," +
                "     ItemDescription            VARCHAR(200) DEFAULT NULL," +
                "     ItemType                   INT(11) DEFAULT NULL," +
                "     Quantity                   DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     RetailPrice                DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     TaxId                      INT(11) NOT NULL," +
                "     TaxValue                   DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     Discount                   VARCHAR(20) DEFAULT NULL," +
                "     DiscountValue              DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     TotalIncome                DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     TotalTaxes                 DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     TotalDiscounts             DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     Total                      DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     PaymentType                INT(11) NOT NULL," +
                "     Deleted                    BIT(1) DEFAULT NULL," +
                "     DeletedDate                DATETIME DEFAULT NULL," +
                "     Bar                        INT(11) DEFAULT NULL," +
                "     DocumentTypeId             INT(11) DEFAULT '1'," +
                "     IdShop                     INT(11) DEFAULT '1'," +
                "     ReasonsCancellation        INT(11) DEFAULT NULL," +
                "     Observation                VARCHAR(255) DEFAULT NULL," +
                "     IsOffer                    INT(11) DEFAULT '0'," +
                "     SortKey                    INT(11) DEFAULT NULL," +
                "     HoldingTaxValue            DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "     TotalHoldingTaxes          DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "     CurrencyId                 INT(11) NOT NULL DEFAULT '1'," +
                "     CurrencyRate               DECIMAL(18 , 6 ) NOT NULL DEFAULT '1.000000'," +
                "     PaymentDivisionDiscount    DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "     ServiceTaxValue            DECIMAL(12 , 6 ) DEFAULT '0.000000'," +
                "     ServiceTaxUserId           INT(11) DEFAULT '0'," +
                "     DocumentGuid               VARCHAR(50) DEFAULT NULL," +
                "     Guid                       VARCHAR(50) DEFAULT NULL," +
                "     ParentGuid                 VARCHAR(50) DEFAULT NULL," +
                "     NetPrice                   DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "     OriginWarehouse            INT(11) DEFAULT '1'," +
                "     DestinationWarehouse       INT(11) DEFAULT '1'," +
                "     DiscountPercent1           DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     DiscountPercent2           DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     DiscountPercent3           DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     TotalNetAmount             DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "     TotalTaxAmount             DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "     TotalAmount                DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "     TaxPointDate               DATETIME DEFAULT '1900-01-01 00:00:00'," +
                "     HeaderDiscountAmount       DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "     Commission                 DECIMAL(18 , 6 ) DEFAULT '0.000000'," +
                "     StockFlow                  INT(11) NOT NULL DEFAULT '0'," +
                "     StockBehavior              INT(11) NOT NULL DEFAULT '0'," +
                "     LastCostPrice              DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     AverageCostPrice           DECIMAL(18 , 6 ) DEFAULT NULL," +
                "     PRIMARY KEY (Id)," +
                "     KEY idx_creationdate (CreationDate)," +
                "     KEY idx_closedate (CloseDate)," +
                "     KEY idx_xcardid (SaleZoneAreaObjectId)," +
                "     KEY idx_number (Number)," +
                "     KEY idx_serieid (SerieId)," +
                "     KEY idx_documentsbodysguidindex (Guid)," +
                "     KEY idx_documentsbodysdocumentguidindex (DocumentGuid)" +
                " );";
            // Each model is keyed by Guid and EntityData is TEXT. IsDefault is added through the
            // column list.
            cmdText += "CREATE TABLE IF NOT EXISTS entitymodels (Guid           VARCHAR(50)     NOT NULL, Name           VARCHAR(50)     DEFAULT NULL, Description    VARCHAR(200)    DEFAULT NULL, EntityType     VARCHAR(50)     DEFAULT NULL, EntityData     TEXT            DEFAULT NULL, PRIMARY KEY (Guid));";
            // EntityGroups has the same credit fields as Entities (LimitCreditType, LimitCredit,
            // LimitDays), but the post-command classification updates only Entities.
            cmdText += "CREATE TABLE IF NOT EXISTS EntityGroups ( Id                  INT            NOT NULL PRIMARY KEY AUTO_INCREMENT, Description         VARCHAR(255)   NOT NULL, DefaultPaymentMode  INT, DefaultPaymentType  INT, PriceLine           INT, AlertCredit         DECIMAL(18,6), LimitCreditType     INT, LimitCredit         DECIMAL(18,6), LimitDays           INT, Discount            DECIMAL(18,6)  );";
            // One ledger row per DocGuid. Points and CheckingAccountFlow default to 0.
            cmdText += "CREATE TABLE IF NOT EXISTS EntityPointsLedger (DocGuid                 VARCHAR(50)     NOT NULL, Points                  DECIMAL(18,6)   NOT NULL DEFAULT 0, CheckingAccountFlow     INT             NOT NULL DEFAULT 0, PRIMARY KEY (DocGuid));";
            #endregion

            #region Version 11

            // The categories table and the statuses table below share one layout keyed by
            // SchedulerId, with a CrmId, colour text of up to 10 characters and a display name.
            cmdText += "CREATE TABLE IF NOT EXISTS scheduler_crm_categories (" +
                       "     SchedulerId int PRIMARY KEY NOT NULL," +
                       "     Color VARCHAR(10) NOT NULL, " +
                       "     DisplayName VARCHAR(120) NOT NULL, " +
                       "     CrmId int NOT NULL" +
                       "  ); ";

            cmdText += "CREATE TABLE IF NOT EXISTS scheduler_crm_statuses (" +
                       "     SchedulerId int PRIMARY KEY NOT NULL," +
                       "     Color VARCHAR(10) NOT NULL, " +
                       "     DisplayName VARCHAR(120) NOT NULL, " +
                       "     CrmId int NOT NULL" +
                       "  ); ";

            #endregion

            #region Budgets

            // Twelve decimal columns M1 to M12 and twelve integer columns T1 to T12, all NOT NULL
            // with no default. BudgetType, AccountId, HeadingId and CategoryId are absent here,
            // the same four columns dropped in GetPostExecuteCommands.
            cmdText += "CREATE TABLE IF NOT EXISTS BusinessAccountBudget (" +
                " Id              INTEGER         NOT NULL PRIMARY KEY AUTO_INCREMENT," +
                " BudgetId        INTEGER         NOT NULL," +
                " Year            INTEGER         NOT NULL," +
                " EntityId        INTEGER         NOT NULL," +
                " EntityDescription VARCHAR(255)   NOT NULL," +
                " M1              decimal(18,6)   NOT NULL," +
                " M2              decimal(18,6)   NOT NULL," +
                " M3              decimal(18,6)   NOT NULL," +
                " M4              decimal(18,6)   NOT NULL," +
                " M5              decimal(18,6)   NOT NULL," +
                " M6              decimal(18,6)   NOT NULL," +
                " M7              decimal(18,6)   NOT NULL," +
                " M8              decimal(18,6)   NOT NULL," +
                " M9              decimal(18,6)   NOT NULL," +
                " M10             decimal(18,6)   NOT NULL," +
                " M11             decimal(18,6)   NOT NULL," +
                " M12             decimal(18,6)   NOT NULL," +
                " T1              INTEGER         NOT NULL," +
                " T2              INTEGER         NOT NULL," +
                " T3              INTEGER         NOT NULL," +
                " T4              INTEGER         NOT NULL," +
                " T5              INTEGER         NOT NULL," +
                " T6              INTEGER         NOT NULL," +
                " T7              INTEGER         NOT NULL," +
                " T8              INTEGER         NOT NULL," +
                " T9              INTEGER         NOT NULL," +
                " T10             INTEGER         NOT NULL," +
                " T11             INTEGER         NOT NULL," +
                " T12             INTEGER         NOT NULL" +
                "  );";

            #endregion

            #endregion

            // Never null: the text starts as string.Empty and only grows.
            return cmdText;
        }

        /// <summary>
        /// Builds data fixes that follow the columns they depend on. Each block is appended only if
        /// its flag was set by GetColumnCreationDictionary, so calling this first yields an empty
        /// string. Blocks are appended in a fixed order: seriesdiscount, then Entities, then
        /// BusinessAccountBudget.
        /// </summary>
        public override string GetPostExecuteCommands() {
            string cmdText = string.Empty;

            // There is no WHERE clause, so every seriesdiscount row gets the two settings from the
            // xconfig row whose Id equals IniFile.ConfigID, and Active is set to 1. The id is
            // written into the SQL text when this method runs, so the configuration in effect then
            // decides which row is copied.
            if (_executeSeriesDiscount) {
                cmdText += $@"
                        update seriesdiscount
                        left join xconfig on
                            xconfig.Id = {IniFile.ConfigID}
                            set
                                seriesdiscount.OpenTablesOnce = xconfig.OpenTablesOnce,
                                seriesdiscount.InitializedCardsOnly = xconfig.InitializedCardsOnly,
                                seriesdiscount.Active = 1;";
            }

            // Example: LimitCredit 500 with LimitDays 0 becomes type 1, LimitCredit 0 with
            // LimitDays 30 becomes type 2, and LimitCredit 500 with LimitDays 30 becomes type 3.
            // The three WHERE clauses are disjoint, so their order does not change the result.
            if (_executeLimiteCreditType) {
                cmdText += @"
                    Update Entities Set LimitCreditType=1 WHERE LimitCredit>0 and LimitDays=0;
                    Update Entities Set LimitCreditType=2 WHERE LimitCredit=0 and LimitDays>0;
                    Update Entities Set LimitCreditType=3 WHERE LimitCredit>0 and LimitDays>0;";
            }

            // Each DROP is its own ALTER TABLE statement, so the four columns are removed one
            // after another rather than in a single change.
            if (_executeBusinessAccountBudget) {
                cmdText += @"
                    ALTER TABLE BusinessAccountBudget DROP COLUMN BudgetType;
                    ALTER TABLE BusinessAccountBudget DROP COLUMN AccountId;
                    ALTER TABLE BusinessAccountBudget DROP COLUMN HeadingId;
                    ALTER TABLE BusinessAccountBudget DROP COLUMN CategoryId;
                ";
            }


            // Returns string.Empty when no flag is set, so the caller gets an empty batch rather
            // than null.
            return cmdText;
        }
    }
}
