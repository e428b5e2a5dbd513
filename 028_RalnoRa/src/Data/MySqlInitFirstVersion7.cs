/*
 * Schema upgrade step for a MySQL database, made of three parts that a base initializer consumes:
 * a list of columns to add to tables, a batch of CREATE TABLE statements, and a batch of
 * statements to run after them. GetColumnCreationDictionary passes each column description to
 * inherited helpers and returns the inherited ColumnCreationDictionary. The other two methods each
 * join semicolon-terminated SQL into one string and return it without running anything. Every
 * CREATE uses IF NOT EXISTS and the seed rows use INSERT IGNORE, so the scripts can run again on a
 * database that already has these objects. Customer columns are requested only while a Customers
 * table exists.
 */
using System;
using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Declares no fields of its own. Database, ColumnCreationDictionary and every Add helper it
    /// uses come from DatabaseInitializerBase.
    /// </summary>
    public class MySqlInitFirstVersion7: DatabaseInitializerBase
    {
        /// <summary>
        /// Passes the data-access object and a DbScriptRunFromVersion value to the base
        /// constructor. MySqlInitFirstVersion8 passes the same Version201735 value.
        /// </summary>
        public MySqlInitFirstVersion7(MySqlDA db): base(db, DbScriptRunFromVersion.Version201735)
        {
        }

        /// <summary>
        /// Each call names the table, then the column, then type-specific sizes, a flag and a
        /// default given as text. The numeric arguments match the sizes used in the CREATE
        /// statements below: 255 for VARCHAR(255) columns, and 18, 6 for DECIMAL(18,6).
        /// DECIMAL(18,6) holds 12 integer digits and 6 decimals, up to 999999999999.999999. The
        /// method returns the inherited dictionary rather than a local one, so the caller gets
        /// whatever these calls leave in it.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary ()
        {
            AddDatabaseColumn(new DbInt("XConfigDocumentsSeries", "SourceBilling", false, "0"));
            AddDatabaseColumn(new DbBool("XConfigDocumentsCounters", "HasTaxIncludedPrices", true, "1"));

            // The CREATE TABLE for BusinessAccounts in GetExecuteCommands already has a Type
            // column. It is listed here as well because CREATE TABLE IF NOT EXISTS leaves an
            // existing BusinessAccounts table's columns unchanged.
            AddDatabaseColumn(new DbInt("BusinessAccounts", "Type", false, ""));
            AddDatabaseColumn(new DbVarchar("Accountheadings", "PictureId", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("Accountheadings", "ThumbId", 255, true, ""));
            AddDatabaseColumn(new DbInt("Accountheadings", "DefaultBalanceType", false, "0"));
            AddDatabaseColumn(new DbVarchar("AccountCategories", "PictureId", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("AccountCategories", "ThumbId", 255, true, ""));
            // The appointment table is created in GetExecuteCommands without ResourceId. This
            // column reaches the table only through this list.
            AddDatabaseColumn(new DbInt("appointment", "ResourceId", true, ""));

            // DocumentsBodys columns go through AddDatabaseColumnToBodysVersion2, and
            // DocumentsHeaders columns go through AddDatabaseColumnToHeaders, instead of plain
            // AddDatabaseColumn. New columns on those tables should follow the same routing.
            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "HeaderDiscountAmount", 18, 6, true, "0"));

            // MySqlInitFirstVersion8 copies Customers into Entities and then renames the table to
            // backup_customers. After that this check is false and these columns are no longer
            // requested. That copy names Phone3 through DeliveryOccurrence in its column list, so
            // they must already exist on Customers when it runs.
            if (this.Database.TableExists("Customers")) {
                AddDatabaseColumn(new DbVarchar("Customers", "Phone3", 20, true, ""));
                AddDatabaseColumn(new DbVarchar("Customers", "Phone4", 20, true, ""));
                AddDatabaseColumn(new DbBool("Customers", "Inactive", true, "0"));
                AddDatabaseColumn(new DbVarchar("Customers", "Grouping", 255, true, ""));
                AddDatabaseColumn(new DbVarchar("Customers", "PictureId", 255, true, ""));
                AddDatabaseColumn(new DbVarchar("Customers", "ThumbId", 255, true, ""));
                AddDatabaseColumn(new DbVarchar("Customers", "SchedulerResource", 255, true, ""));
                // Unlike the other DbVarchar entries, this default is the quoted SQL literal ''
                // rather than an empty C# string.
                AddDatabaseColumn(new DbVarchar("Customers", "BioGuid", 50, true, "''"));
                AddDatabaseColumn(new DbVarchar("Customers", "DeliveryOccurrence", 255, true, ""));
            }

            AddDatabaseColumn(new DbBool("ReceiptsPaymentDetails", "IsChange", false, "0"));

            AddDatabaseColumn(new DbVarchar("receiptspaymentdetails", "PaymentMechanism", 25, true, ""));

            AddDatabaseColumn(new DbVarchar("InvoicePaymentDetails", "ChildGuid", 50, true, ""));
            AddDatabaseColumn(new DbVarchar("receiptspaymentdetails", "ChildGuid", 50, true, ""));

            // BusinessAccountLedger is created in GetExecuteCommands without IsPending,
            // FixedMovementId or OriginalTransferId. These three nullable int columns come only
            // from here.
            AddDatabaseColumn(new DbInt("BusinessAccountLedger", "IsPending", true, ""));
            AddDatabaseColumn(new DbInt("BusinessAccountLedger", "FixedMovementId", true, ""));
            AddDatabaseColumn(new DbInt("BusinessAccountLedger", "OriginalTransferId", true, ""));

            // PaymentBankDetails is created below without BankKeyId or BankDescription, so an
            // existing table and a freshly created one both get them from this list.
            AddDatabaseColumn(new DbVarchar("PaymentBankDetails", "BankKeyId", 25, true, ""));
            AddDatabaseColumn(new DbVarchar("PaymentBankDetails", "BankDescription", 255, true, ""));

            AddDatabaseColumn(new DbLongText("EntityLayouts","MetaData", true, ""));

            AddDatabaseColumn(new DbDecimal("ReceiptsHeaders", "OtherValues", 18, 6, false, "0"));

            AddDatabaseColumn(new DbInt("XConfigPaymentTypes", "BusinessAccountId", true, "0"));

            // FilterAndViewSettings is created with UserId and AssetsType already in it. As with
            // BusinessAccounts.Type, listing them again covers a table that already existed before
            // that statement.
            AddDatabaseColumn(new DbInt("FilterAndViewSettings", "UserId", true, ""));
            AddDatabaseColumn(new DbInt("FilterAndViewSettings", "AssetsType", true, ""));

            // None of these scheduling columns, IsPaused through OnEach, is in the
            // FixedExpensesAndRevenues CREATE statement. The int columns get default "0" and the
            // four date columns get an empty default.
            AddDatabaseColumn(new DbInt("FixedExpensesAndRevenues", "IsPaused", false, "0"));
            AddDatabaseColumn(new DbInt("FixedExpensesAndRevenues", "IsPeriodic", false, "0"));
            AddDatabaseColumn(new DbDateTime("FixedExpensesAndRevenues", "NextMovementDate", true, ""));
            AddDatabaseColumn(new DbDateTime("FixedExpensesAndRevenues", "LastMovementDate", true, ""));
            AddDatabaseColumn(new DbDateTime("FixedExpensesAndRevenues", "InitialDate", true, ""));
            AddDatabaseColumn(new DbDateTime("FixedExpensesAndRevenues", "FinalDate", true, ""));
            AddDatabaseColumn(new DbInt("FixedExpensesAndRevenues", "RecurrenceType", false, "0"));
            AddDatabaseColumn(new DbInt("FixedExpensesAndRevenues", "DailyValue", false, "0"));
            AddDatabaseColumn(new DbInt("FixedExpensesAndRevenues", "OnEach", false, "0"));

            AddDatabaseColumn(new DbDecimal("ItemsGroups", "Commission", 18, 6, false, "0"));
            AddDatabaseColumn(new DbDecimal("Items", "Commission", 18, 6, false, "0"));
            AddDatabaseColumn(new DbVarchar("Users", "SchedulerResource", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("Items", "SchedulerResource", 255, true, ""));

            // Config and DynamicReport both gain a nullable UserId and a PermissionType with
            // default "0", the same pair FilterAndViewSettings carries in its CREATE statement.
            AddDatabaseColumn(new DbVarchar("Config", "Description", 255, true, ""));
            AddDatabaseColumn(new DbInt("Config", "UserId", true, ""));
            AddDatabaseColumn(new DbInt("Config","PermissionType", true, "0"));

            AddDatabaseColumn(new DbBool("EntityLayouts", "IsDefault", false, "0"));
            AddDatabaseColumn(new DbVarchar("EntityLayouts","HashTag", 255, true, ""));

            AddDatabaseColumn(new DbVarchar("EntityAddresses", "Latitude", 20, true, ""));
            AddDatabaseColumn(new DbVarchar("EntityAddresses", "Longitude", 20, true, ""));

            AddDatabaseColumn(new DbInt("DynamicReport", "UserId", true, ""));
            AddDatabaseColumn(new DbInt("DynamicReport", "PermissionType", true, "0"));

            AddDatabaseColumn(new DbInt("CXMov", "Shift", false, "1"));
            
            AddDatabaseColumn(new DbInt("Items", "MaxQuantityFractionated", true, "0"));
            AddDatabaseColumn(new DbInt("Items", "NcmCode",true,"0"));
            AddDatabaseColumn(new DbInt("Items", "NcmRegion",true,"0"));
            
            AddDatabaseColumn(new DbInt("ItemsComplements", "ComplementType", false, "0"));

            AddDatabaseColumn(new DbBool("ItemsGroups", "VisibleOnDELIVERY", true, "1"));

            AddDatabaseColumn(new DbBool("MenuComposition", "FamiNZeroPrice", true, "0"));

            AddDatabaseColumn(new DbInt("PizzaConfig", "NumberFreeIngredients", true, "0"));

            AddDatabaseColumn(new DbDecimal("PromoObject","Quantity",18, 6, true, "0"));

            AddDatabaseColumn(new DbBool("SeriesDiscount", "EntryPriceAsConsumption", true, "0"));
            AddDatabaseColumn(new DbBool("XConfig", "ManualMovementsCashier", true, "0"));
            AddDatabaseColumn(new DbInt("XConfig", "OrderCounterDelivery", true, "0"));
            AddDatabaseColumn(new DbBool("XConfig", "PrintByFiles", true, "0"));
            AddDatabaseColumn(new DbInt("XConfig", "SecoundDefaultCurrency", true, "0"));

            AddDatabaseColumn(new DbBool("XConfigOfferSystem", "ExcessPlafond", true, "0"));

            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "Inactive", true, "0"));

            AddDatabaseColumn(new DbBool("XConfigTerminals", "AutoRecalculateDocument", true, "0"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "ShowLastSaleInformation", false, "1"));

            AddDatabaseColumn(new DbBool("XConfigDocumentsTypes", "IsValued", false, "1"));

            // CovenantsAgreement is created with IsGlobal and PaymentMode. IsGlobal is listed
            // again here with default "1", while the remaining columns exist only through this
            // list.
            AddDatabaseColumn(new DbBool("CovenantsAgreement", "IsGlobal", false, "1"));
            AddDatabaseColumn(new DbInt("CovenantsAgreement", "PriceType", true, "0"));
            AddDatabaseColumn(new DbBool("CovenantsAgreement", "WithTax", true, "0"));
            AddDatabaseColumn(new DbBool("CovenantsAgreement", "DescriptionInDocument", false, "0"));
            AddDatabaseColumn(new DbInt("covenantsagreement", "DocumentTypeToConvert", false, "0"));
            AddDatabaseColumn(new DbBool("CovenantsAgreement", "IgnoreCustomerDiscount", true, "0"));

            AddDatabaseColumnToHeaders(new DbInt("DocumentsHeaders", "EntityAddressId", true, "0"));

            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "Commission", 18, 6, true, "0"));

            // CovenantAgreementItems is created with UnitPrice and Discount. NetPrice and
            // TaxIncludedPrice are added only here.
            AddDatabaseColumn(new DbDecimal("CovenantAgreementItems", "NetPrice", 18, 6, false, ""));
            AddDatabaseColumn(new DbDecimal("CovenantAgreementItems", "TaxIncludedPrice", 18, 6, false, ""));

            // CustomerCovenantAgreements gets its payment mode, last process date and discount
            // flag from here. Its CREATE statement only has the key, link and date columns.
            AddDatabaseColumn(new DbInt("CustomerCovenantAgreements", "PaymentMode", true, ""));
            AddDatabaseColumn(new DbDateTime("CustomerCovenantAgreements","LastProcessDate", true, ""));
            AddDatabaseColumn(new DbBool("CustomerCovenantAgreements", "IgnoreCustomerDiscount", true, "0"));

            AddDatabaseColumn(new DbBool("XConfigPaymentTypes", "VisibleDelivery", true, "1"));

            // These three DeliveryStatus columns are not in its CREATE statement. IsDeliveryTax
            // and IsDiscountValue default to "1" and IsCustomerVat to "0".
            AddDatabaseColumn(new DbInt("DeliveryStatus", "IsDeliveryTax", true, "1"));
            AddDatabaseColumn(new DbInt("DeliveryStatus", "IsCustomerVat", true, "0"));
            AddDatabaseColumn(new DbInt("DeliveryStatus", "IsDiscountValue", true, "1"));
            return ColumnCreationDictionary;
        }

        /// <summary>
        /// Builds and returns one string of semicolon-terminated statements; nothing is executed
        /// here. Every statement is CREATE TABLE IF NOT EXISTS, so a table that already exists is
        /// left as it is, even when its columns differ from the list here. Changes to existing
        /// tables have to go through GetColumnCreationDictionary instead.
        /// </summary>
        public override string GetExecuteCommands ()
        {
            string query = string.Empty;

            // DocumentsReferences has no surrogate key. Its primary key spans origin document and
            // body, destination document and body, and RelationType, so the same pair of documents
            // or lines can be linked once per relation type. A second row with all five values
            // equal is rejected.
            query += @"
                        create table if not exists DocumentsReferences
                        (
                            OriginDocumentGuid varchar(50) not null,
                            OriginBodyGuid varchar(50) null,
                            Quantity decimal(18,6) not null,
                            DestinationDocumentGuid varchar(50) not null,
                            DestinationBodyGuid varchar(50) null,
                            RelationType int not null default 1,
                            primary key (OriginDocumentGuid, OriginBodyGuid, DestinationDocumentGuid, DestinationBodyGuid, RelationType)
                        );";

            // Resources stores content keyed by a string Id along with a Hash. LONGBLOB allows up
            // to 4 GB per row. MySqlInitFirstVersion8 later adds ManagerVersion to this table.
            query += @"
                        CREATE TABLE IF NOT EXISTS Resources
                        (
                            Id      VARCHAR(50) NOT NULL,
                            Hash    VARCHAR(255) NOT NULL,
                            Content LongBlob NOT NULL,
                            PRIMARY KEY (Id)
                        );";

            // BusinessAccounts, Accountheadings, AccountCategories and AccountType use an explicit
            // int Id with no AUTO_INCREMENT, so every insert must supply the Id. The three balance
            // columns default to 0.
            query += @"
                        CREATE TABLE IF NOT EXISTS BusinessAccounts
                        (
                            Id              int NOT NULL,
                            Description     VARCHAR(255) NOT NULL,
                            Name            VARCHAR(50) NOT NULL,
                            Type            int NOT NULL,
                            Balance         DECIMAL(18,6) NOT NULL default 0,
                            MaxBalance      DECIMAL(18,6) NOT NULL default 0,
                            WarningBalance  DECIMAL(18,6) NOT NULL default 0,
                            PRIMARY KEY (Id)
                        );";

            query += @"
                        CREATE TABLE IF NOT EXISTS Accountheadings
                        (
                            Id              int NOT NULL,
                            Description     VARCHAR(255) NOT NULL,
                            Name            VARCHAR(50) NOT NULL,
                            PRIMARY KEY (Id)
                        );";

            // IdParent defaults to 0. Nothing in the table ties it to an existing Id.
            query += @"
                        CREATE TABLE IF NOT EXISTS AccountCategories
                        (
                            Id              int NOT NULL,
                            Description     VARCHAR(255) NOT NULL,
                            Name            VARCHAR(50) NOT NULL,
                            IdParent        int NOT NULL default 0,
                            PRIMARY KEY (Id)
                        );";
            
            // GetPostExecuteCommands seeds rows into AccountType, so this statement must have run
            // before those inserts.
            query += @"
                        CREATE TABLE IF NOT EXISTS AccountType
                        (
                            Id              int NOT NULL,
                            Description     VARCHAR(50) NOT NULL,
                            PRIMARY KEY (Id)
                        );";

            // The caller supplies appointment Ids, since there is no AUTO_INCREMENT. AllDay
            // defaults to 0. Reminder and recurrence data are free-form LONGTEXT.
            query += @"
                        CREATE TABLE IF NOT EXISTS appointment
                        (
                            Id INT NOT NULL,
                            Label BIGINT,
                            Status INT,
                            AllDay BOOLEAN DEFAULT 0,
                            EventType INT,
                            Subject VARCHAR(100),
                            Location VARCHAR(100),
                            EndTime DATETIME,
                            StartTime DATETIME,
                            Description VARCHAR(255),
                            ReminderInfo LONGTEXT,
                            RecurrenceInfo LONGTEXT,
                            PRIMARY KEY (Id)
                        );";

            // PaymentBankDetails is keyed by a Guid string. DeferredDate falls back to
            // '1900-01-01' and Amount to 0 when an insert omits them.
            query += @"CREATE TABLE IF NOT EXISTS PaymentBankDetails ( Guid             VARCHAR(50)       NOT NULL PRIMARY KEY, Number           INTEGER           NOT NULL, SerieId          INTEGER           NOT NULL, DocumentTypeId   INTEGER           NOT NULL, PaymentTypeId    INTEGER           NOT NULL, PaymentMechanism VARCHAR(25)       NOT NULL, DeferredDate     DATETIME          DEFAULT '1900-01-01', AccountNumber    VARCHAR(255)      NULL, CheckSequenceNumber VARCHAR(255)   NULL, Amount           DECIMAL(18,6)     NOT NULL DEFAULT 0,Observation      VARCHAR(255)      NULL, ImageGuid        VARCHAR(50)       NULL );";

            // Unlike BusinessAccounts, BusinessAccountLedger has an AUTO_INCREMENT Id, so inserts
            // leave Id out and MySQL assigns the next value. Every other column is NOT NULL with
            // no default, so each insert must give all of them, including Comments and
            // DocReferences.
            query += @"CREATE TABLE IF NOT EXISTS BusinessAccountLedger ( Id                INTEGER         NOT NULL AUTO_INCREMENT PRIMARY KEY, BusinessAccountId INTEGER         NOT NULL, CreationDate      DATETIME        NOT NULL, PaymentDate       DATETIME        NOT NULL, EntityType        INTEGER         NOT NULL, EntityKeyId       VARCHAR(255)    NOT NULL, AccountHeadingId  INTEGER         NOT NULL, AccountCategoryId INTEGER         NOT NULL, BalanceType       INTEGER         NOT NULL, Amount            DECIMAL(18,6)   NOT NULL, Comments          VARCHAR(255)    NOT NULL, CurrencyId        INTEGER         NOT NULL, CurrencyRate      DECIMAL(18,6)   NOT NULL, DocReferences     VARCHAR(255)    NOT NULL, DocumentTypeId    INTEGER         NOT NULL, DocumentSerieId   INTEGER         NOT NULL, DocumentNumber    INTEGER         NOT NULL, IsManual          INTEGER         NOT NULL  );";

            query += @"
                        CREATE TABLE IF NOT EXISTS DynamicReport
                        (
                            Guid VARCHAR(50) NOT NULL PRIMARY KEY,
                            Name VARCHAR(25),
                            Description VARCHAR(256),
                            ReportType INT,
                            ReportData LONGTEXT
                        );";

            // DynamicReportTypes has no primary key, only a non-unique index on Guid. The same
            // Guid can therefore appear in several rows.
            query += @"
                        CREATE TABLE IF NOT EXISTS DynamicReportTypes
                        (
                            Guid VARCHAR(50) NOT NULL ,
                            TypeName VARCHAR(25),
                            Index (Guid)
                        );";

            query += @"CREATE TABLE IF NOT EXISTS FilterAndViewSettings ( Guid                 VARCHAR( 50 )    NOT NULL PRIMARY KEY, Description          VARCHAR( 200 ), UserId               INT( 11 ), TypeName             VARCHAR( 50 ), PermissionType       INT, FilterAndViewData    LONGTEXT, AssetsType           INT);";
            // The index on (Guid, GroupId) is not unique, so the same pair can be stored twice.
            // Lookups by Guid alone or by both columns can still use it.
            query += @"CREATE TABLE IF NOT EXISTS AssetsGroupPermissions ( Guid                 VARCHAR( 50 )    NOT NULL, GroupId              INT, Index (Guid, GroupId) );";
            // This table carries most BusinessAccountLedger columns, with Name and IsPending
            // instead of Comments and IsManual. It also uses an AUTO_INCREMENT Id and NOT NULL
            // columns without defaults.
            query += @"CREATE TABLE IF NOT EXISTS FixedExpensesAndRevenues ( Id                INTEGER         NOT NULL AUTO_INCREMENT PRIMARY KEY, BusinessAccountId INTEGER         NOT NULL, Name              VARCHAR(55)     NOT NULL, CreationDate      DATETIME        NOT NULL, PaymentDate       DATETIME        NOT NULL, EntityType        INTEGER         NOT NULL, EntityKeyId       VARCHAR(255)    NOT NULL, AccountHeadingId  INTEGER         NOT NULL, AccountCategoryId INTEGER         NOT NULL, BalanceType       INTEGER         NOT NULL, Amount            DECIMAL(18,6)   NOT NULL, CurrencyId        INTEGER         NOT NULL, CurrencyRate      DECIMAL(18,6)   NOT NULL, DocReferences     VARCHAR(255)    NOT NULL, DocumentTypeId    INTEGER         NOT NULL, DocumentSerieId   INTEGER         NOT NULL, DocumentNumber    INTEGER         NOT NULL, IsPending         INTEGER         NOT NULL  );";
            // These three tables share one layout, with a KeyId of at most 25 characters as
            // primary key and a required Name.
            query += @"CREATE TABLE IF NOT EXISTS XDfree01 ( KeyId                 VARCHAR( 25 )    NOT NULL PRIMARY KEY, Name                 VARCHAR( 50 )    NOT NULL );";
            query += @"CREATE TABLE IF NOT EXISTS XDfree02 ( KeyId                 VARCHAR( 25 )    NOT NULL PRIMARY KEY, Name                 VARCHAR( 50 )    NOT NULL );";
            query += @"CREATE TABLE IF NOT EXISTS XDfree03 ( KeyId                 VARCHAR( 25 )    NOT NULL PRIMARY KEY, Name                 VARCHAR( 50 )    NOT NULL );";
            // This table has the same layout as FilterAndViewSettings, except Data replaces
            // FilterAndViewData and there is an added AllowInDocuments BIT.
            query += @"CREATE TABLE IF NOT EXISTS ExtraTablesAndFieldsSettings ( Guid                 VARCHAR( 50 )    NOT NULL PRIMARY KEY, Description          VARCHAR( 200 ), UserId               INT( 11 ), TypeName             VARCHAR( 50 ), PermissionType       INT, Data    LONGTEXT, AssetsType           INT, AllowInDocuments     BIT);";     

            // Id is assigned automatically, and KeyId carries a UNIQUE constraint. Inserting a
            // second row with an existing KeyId fails with a duplicate-key error. ImageId is text,
            // so its numeric default is stored as '0'.
            query += @"CREATE TABLE IF NOT EXISTS scheduler_resources
                        (
                            Id              int NOT NULL AUTO_INCREMENT,
                            KeyId           varchar(50) NOT NULL,
                            Name            varchar(255) NOT NULL,
                            ImageId         varchar(50) NOT NULL DEFAULT 0,
                            EntityType      varchar(999) NULL,
                          PRIMARY KEY (Id),
                          CONSTRAINT UK_scheduler_resources UNIQUE (KeyId) 
                        );";

            // Number is an int, so a house number such as 12A cannot be stored there. The address
            // links to a customer only through the CustomerKeyId text; no foreign key is declared.
            query += @"
                    create table if not exists CustomerAddress
                    (
                        Id int primary key AUTO_INCREMENT,
                        CustomerKeyId varchar(100) not null,
                        Address varchar(255) not null,
                        Number int not null,
                        Complement varchar(150),
                        Neighborhood varchar(150) not null,
                        City varchar(150) not null,
                        ZipCode varchar(50),
                        Reference varchar(255),
                        DeliveryRegionId int
                    );";

            // EntityAddresses refers to its owner by EntityType plus EntityKeyId, and AddressType
            // by an int. No foreign keys are declared, so neither reference is checked by the
            // database.
            query += "CREATE TABLE IF NOT EXISTS EntityAddresses (     Id            INTEGER        NOT NULL PRIMARY KEY AUTO_INCREMENT,    AddressType   INTEGER        NOT NULL,    EntityType    INTEGER        NOT NULL,    EntityKeyId   varchar(50)    NOT NULL,    AddressLine1  varchar(300)   NOT NULL,    AddressLine2  varchar(300),    City          varchar(200)   NOT NULL,    PostalCode    varchar(200)   NOT NULL,    Country       varchar(200));";
            query += "CREATE TABLE IF NOT EXISTS AddressType (     Id            INTEGER        NOT NULL PRIMARY KEY,    Description   varchar(200)   NOT NULL);";


            query += @"
                     create table if not exists CustomerAddress
                     (
                      Id int primary key AUTO_INCREMENT,
                         CustomerKeyId varchar(100) not null,
                      Address varchar(255) not null,
                      Number int not null,
                      Complement varchar(150),
                      Neighborhood varchar(150) not null,
                      City varchar(150) not null,
                      ZipCode varchar(50),
                      Reference varchar(255),
                      DeliveryRegionId int
                     );";

            // Phone has no unique constraint, so the same number can be listed more than once.
            query += @" create table if not exists DeliveryBlackList
                                 (
                                  Id int primary key AUTO_INCREMENT,
                                  Phone varchar(100) not null,
                                     Description varchar(255) not null
                                 );";

            // Quantity, Price, Type and Status are stored as varchar(20), so sums or numeric
            // comparisons need a conversion first. MySqlInitFirstVersion8 adds ProductionOrder to
            // this table.
            query += @" create table if not exists DeliveryItem
                                                         (
                                                          Id int primary key AUTO_INCREMENT,
                                                             ItemKeyId varchar(100) not null,
                                                          Description varchar(255) not null,
                                                          Quantity varchar(20) not null,
                                                          Price varchar(20) not null,
                                                          Type varchar(20) not null,
                                                          Status varchar(20) not null,         
                                                             OrderNumber int not null,
                                                          GroupNumber int not null,
                                                          DeliveryStatusId int not null
                                                         );";

            // DECIMAL(12,6) keeps 6 integer digits, so Value tops out at 999999.999999.
            query += @" create table if not exists DeliveryRegion
                                                         (
                                                          Id int primary key AUTO_INCREMENT,
                                                             Description varchar(100) not null,
                                                             Value DECIMAL(12,6) not null,
                                                             Type int not null
                                                         );";

            // The money columns use the same DECIMAL(12,6) range as DeliveryRegion. Most columns
            // are NOT NULL without defaults, so an insert must give each of them. The three flag
            // columns are added by GetColumnCreationDictionary.
            query += @" CREATE TABLE if not exists DeliveryStatus 
                                                         (
                                                            Id int PRIMARY KEY AUTO_INCREMENT,
                                                            TerminalId int NOT NULL,
                                                            BoardNumber int NOT NULL,
                                                            DocNumber int NOT NULL,
                                                            DocSerie int NOT NULL,
                                                            DocType int NOT NULL,
                                                            DocOrderNumber int NOT NULL,
                                                            CustomerPhone varchar(20) NOT NULL,
                                                            CustomerId int NOT NULL,
                                                            CustomerName varchar(255),
                                                            CustomerAddressId int NOT NULL,
                                                            CustomerAddress varchar(255),
                                                            CustomerObs varchar(255),
                                                            IsDelivery int NOT NULL,
                                                            DeliveryTaxId int NOT NULL,
                                                            DeliveryTaxValue DECIMAL(12,6) NOT NULL,
                                                            PaymentTypeId varchar(100) NOT NULL,
                                                            PaymentTypeValue varchar(100) NOT NULL,
                                                            CustomerVat varchar(20),
                                                            SubtotalValue DECIMAL(12,6) NOT NULL,
                                                            DiscountValue DECIMAL(12,6) NOT NULL,
                                                        AnnulmentValue DECIMAL(12,6) NOT NULL,
                                                            TotalValue DECIMAL(12,6) NOT NULL,
                                                        ExchangeValue DECIMAL(12,6) NOT NULL,      
                                                            PaymentObs varchar(255),
                                                            EmployeeId int NOT NULL,
                                                            EmployeeName varchar(255),
                                                            DeliveryEmployeeId int,
                                                            DeliveryEmployeeName varchar(255),
                                                            DeliveryStatus int NOT NULL,
                                                            OrderDate DATETIME,
                                                            DeliveryDate DATETIME,
                                                            CloseDate DATETIME,
                                                            ProductionTime int,
                                                            DeliveryTime int,
                                                        DiferenceValue DECIMAL(12,6) NOT NULL
                                                        );";

            // CovenantsAgreement is keyed by a string Id. CovenantAgreementItems has no primary
            // key, so many item rows can share one Id. CustomerCovenantAgreements points to both
            // through CovenantId and EntityKeyId without foreign keys.
            query += @"CREATE TABLE IF NOT EXISTS CovenantsAgreement (     Id            VARCHAR(50)    NOT NULL PRIMARY KEY,    Name          VARCHAR(150)   NOT NULL,    Description   VARCHAR(250)   NOT NULL,    DocumentSerie INT            NOT NULL,    DocumentType  INT            NOT NULL,    PeriodicityType  INT         NOT NULL,    PeriodicityValue INT         NOT NULL,    PaymentMode   INT            ,    IsGlobal      BOOLEAN            NOT NULL);";
            
            query += @"CREATE TABLE IF NOT EXISTS CovenantAgreementItems (     Id            VARCHAR(50)     NOT NULL,    Reference     VARCHAR(150)    NOT NULL,    Description   VARCHAR(250)    NOT NULL,    Quantity      DECIMAL(18,6)   NOT NULL,    UnitPrice     DECIMAL(18,6)   NOT NULL,    Discount      DECIMAL(18,6));";
            
            query += @"CREATE TABLE IF NOT EXISTS CustomerCovenantAgreements (     Id            VARCHAR(50)     NOT NULL PRIMARY KEY,    CovenantId    VARCHAR(50)     NOT NULL,    EntityKeyId   VARCHAR(25)     NOT NULL,    AddressId     INT             NOT NULL,    InicialDate   DATETIME,    FinalDate     DATETIME,    NextDate      DATETIME);";

            return query;
        }

        /// <summary>
        /// Returns statements meant for after the tables exist. INSERT IGNORE skips a row whose Id
        /// is already present, so a rerun keeps the existing descriptions and raises no
        /// duplicate-key error.
        /// </summary>
        public override string GetPostExecuteCommands ()
        {
            string query = string.Empty;
            query += "insert ignore into AccountType (Id,Description) values(1, 'Caixa');";
            query += "insert ignore into AccountType (Id,Description) values(2, 'Banco');";

            // DROP TABLE IF EXISTS removes both tables together with all their rows. On a database
            // without them the statements do nothing.
            query += "DROP TABLE IF EXISTS ExpenseRevenueItems;";
            query += "DROP TABLE IF EXISTS ExpenseRevenueRecurrence;";
            return query;
        }
    }
}
