/*
 * Upgrades a MySQL schema and its data in three steps. GetColumnCreationDictionary registers new
 * columns table by table and stores the bool returned for selected columns in private flags.
 * GetExecuteCommands returns one semicolon-joined batch of CREATE TABLE IF NOT EXISTS statements.
 * GetPostExecuteCommands builds UPDATE statements, most of them gated on those flags. Only
 * GetColumnCreationDictionary writes the flags, so it must be called before GetPostExecuteCommands
 * on the same instance; otherwise every gated update is skipped and only the unconditional sort
 * key updates are produced.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;
using RalnoRa.Entities;
using System.Data.Sql;

namespace RalnoRa.Data
{
    /// <summary>
    /// The constructor hands the database handle and DbScriptRunFromVersion.Version201735 to
    /// DatabaseInitializerBase. The three overrides supply the column list and the SQL text that go
    /// with it.
    /// </summary>
    public class MySqlInitFirstVersion3 : DatabaseInitializerBase
    {

        /// <summary>
        /// Demo settings supplied by the caller. When null, the BusinessModel value is chosen from
        /// the licensed country code instead.
        /// </summary>
        private DemoDataBE _demoData = null;
        /// <summary>
        /// Each gate flag holds the bool AddDatabaseColumn returned for one column. It stays false,
        /// the field default, until GetColumnCreationDictionary has run, and a false flag leaves
        /// its post-execute UPDATE out.
        /// </summary>
        private bool _executeBarNumber;
        private bool _executeSeries;
        private bool _executeReports;
        private bool _executeCurrency;
        private bool _executeDemoData;
        private bool _executeSortKey;
        private bool _executeDocumentTypes;
        /// <summary>
        /// One slot per header table, in the order DocumentsHeaders, DocumentsHeadersSub,
        /// DocHeadersManual, DocHeadersCanceled. The indexes used when registering and when
        /// building updates must stay in step.
        /// </summary>
        private bool[] _executeHeader = new bool[4];
        /// <summary>
        /// Six slots indexed 0 to 5: DocBodysCanceled, DocBodysManual, DocumentsBodys,
        /// DocumentsBodysDeleted, DocumentsBodysSub, TmpDocumentsTables. Adding a table means
        /// growing the array and adding its UPDATE under the same index.
        /// </summary>
        private bool[] _executeBodies = new bool[6];

        /// <summary>
        /// demoData is kept as given and is read only when the BusinessModel flag is true.
        /// </summary>
        public MySqlInitFirstVersion3(MySqlDA db, DemoDataBE demoData)
            : base(db,DbScriptRunFromVersion.Version201735)
        {
            _demoData = demoData;
        }


        /// <summary>
        /// Registers every column through the base helpers and returns the base
        /// ColumnCreationDictionary they fill. Most return values are discarded; only columns whose
        /// existing rows need a value written afterwards keep theirs in a flag. A second call on
        /// the same instance overwrites those flags with the new return values.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {

            // Defaults are passed as SQL text: numbers unquoted, strings in single quotes such as
            // "''" or "'EUR'", or an empty string.
            AddDatabaseColumn(new DbInt("XConfigDocumentsTypes", "DocumentType", true, "1"));
            AddDatabaseColumn(new DbVarchar("XConfigDocumentsCounters", "SignatureHashPT", 255, true, ""));
            AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjects", "DefaultSerieId", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "UserPasswordRequired", true, "0"));
            AddDatabaseColumn(new DbBool("XConfig", "ChangeCustomerData", true, "0"));
            AddDatabaseColumn(new DbInt("XConfigTerminals", "DefaultDocumentTypeId", true, "1"));
            AddDatabaseColumn(new DbInt("XConfigTerminals", "DefaultSerieId", true, "1"));
            AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjects", "DefaultDocumentTypeId", true, ""));
            AddDatabaseColumn(new DbInt("Users", "DefaultDocumentTypeId", true, ""));
            // Its default is the text NULL. When this flag is true, GetPostExecuteCommands follows
            // up with an UPDATE that sets RequestBarNumber to 0 on every terminal row.
            _executeBarNumber= AddDatabaseColumn(new DbVarchar("XConfigTerminals", "RequestBarNumber",1, true, "NULL"));
            AddDatabaseColumn(new DbVarchar("MenuComposition", "ItemImage", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("MenuComposition", "MenuImage", 255, true, ""));

            // The defaults here (2 for DocumentsHeadersSub, 1 for the other three) equal the
            // values the gated UPDATEs later write into every row of the same tables.
            _executeHeader[0] = AddDatabaseColumn(new DbInt("DocumentsHeaders", "DocumentTypeId", true, "1"));
            _executeHeader[1] = AddDatabaseColumn(new DbInt("DocumentsHeadersSub", "DocumentTypeId", true, "2"));
            _executeHeader[2] = AddDatabaseColumn(new DbInt("DocHeadersManual", "DocumentTypeid", true, "1"));
            _executeHeader[3] = AddDatabaseColumn(new DbInt("DocHeadersCanceled", "DocumentTypeid", true, "1"));

            AddDatabaseColumn(new DbInt("XConfigDocumentsCounters", "SignatureVersionPT", true, ""));
            AddDatabaseColumn(new DbInt("MenuComposition", "ItemOrder", true, ""));

            // These flags gate UPDATEs that write DocumentTypeId 2 into DocumentsBodysSub and 1
            // into each of the other five tables, whatever default is registered here.
            _executeBodies[0] = AddDatabaseColumn(new DbInt("DocBodysCanceled", "DocumentTypeId", true, "1"));
            _executeBodies[1] = AddDatabaseColumn(new DbInt("DocBodysManual", "DocumentTypeId", true, "10"));
            _executeBodies[2] = AddDatabaseColumn(new DbInt("DocumentsBodys", "DocumentTypeId", true, "1"));
            _executeBodies[3] = AddDatabaseColumn(new DbInt("DocumentsBodysDeleted", "DocumentTypeId", true, "1"));
            _executeBodies[4] = AddDatabaseColumn(new DbInt("DocumentsBodysSub", "DocumentTypeId", true, "2"));
            _executeBodies[5] = AddDatabaseColumn(new DbInt("TmpDocumentsTables", "DocumentTypeId", true, "1"));

            AddDatabaseColumn(new DbInt("XConfigDocumentsTypes", "CashierFlow", true, "0"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "CloseMessages", false, "0"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "DspLicenceMsg", false, "0"));
            AddDatabaseColumn(new DbVarchar("XConfigDocumentsTypes", "InvoiceType", 3, false, "''"));
            AddDatabaseColumn(new DbBool("XConfigDocumentsSeries", "Manual", true, "0"));
            // These two flags gate UPDATEs that set Inactive to 0 on all series rows and
            // TerminalId to 0 on every report with Id above -1.
            _executeSeries = AddDatabaseColumn(new DbBool("XConfigDocumentsSeries", "Inactive", true, "0"));
            _executeReports = AddDatabaseColumn(new DbInt("Reports", "TerminalId", true, "0"));
            AddDatabaseColumn(new DbInt("XConfigDocumentsTypes", "PrintSystemType", true, "0"));
            AddDatabaseColumn(new DbInt("XConfigDocumentsTypes", "CertificationPT", true, "1"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "UnlimitedNumberTables", true, "0"));
            // The Customers column is registered only when the base Database reports that the
            // Customers table exists; otherwise the definition is never added.
            if (this.Database.TableExists("Customers"))
            {
                AddDatabaseColumn(new DbBool("Customers", "Gender", true, "0"));
            }
            AddDatabaseColumn(new DbVarchar("CustomersContacts", "PicturePath", 512, false, "''"));
            AddDatabaseColumn(new DbVarchar("CustomersContacts", "Title", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("CustomersContacts", "PostalCode", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("CustomersContacts", "State", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("CustomersContacts", "Position", 255, true, ""));

            AddDatabaseColumn(new DbDecimal("XConfig", "ServiceTxtTax", 10,6, true, "10"));
            AddDatabaseColumn(new DbInt("XConfig", "ServiceTxTaxesId", false, "1"));
            AddDatabaseColumn(new DbBool("Items", "ServiceTxAuto", true, "1"));
            AddDatabaseColumn(new DbVarchar("Reports", "ReportURI", 255, true, ""));

            AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "ServiceTxCanceled", true, "0"));
            // Columns on DocumentsHeaders and DocumentsBodys go through
            // AddDatabaseColumnToHeaders, AddDatabaseColumnToBodysVersion1 or
            // AddDatabaseColumnToBodysVersion2 rather than AddDatabaseColumn. Their return values
            // are not kept.
            AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "Obs", 5000, true, ""));
            AddDatabaseColumn(new DbBool("Items", "GroupOnOrders", true, "1"));
            AddDatabaseColumn(new DbBool("Users", "Navigate", true, "1"));
            AddDatabaseColumn(new DbBool("XConfig", "SalesManLine", true, "0"));
            // IdShop is registered for bodies, headers and terminals, each with default 1. This
            // matches the IdShop DEFAULT 1 column in the DocumentsBodysOpen script.
            AddDatabaseColumnToBodysVersion1(new DbInt("DocumentsBodys", "IdShop", true, "1"));
            AddDatabaseColumnToHeaders(new DbInt("DocumentsHeaders", "IdShop", true, "1"));
            AddDatabaseColumn(new DbInt("XConfigTerminals", "IdShop", true, "1"));

            AddDatabaseColumn(new DbBool("Users", "Manager", true, "0"));
            AddDatabaseColumn(new DbInt("XConfigPrinterBr", "IncludeOrderNumber", false, "0"));
            AddDatabaseColumn(new DbVarchar("XConfig", "CardPrefix", 30, true, ""));
            AddDatabaseColumn(new DbVarchar("XConfig", "ItemPrefix", 30, true, ""));
            AddDatabaseColumn(new DbDecimal("Items", "PurchasePrice",18,6, true, "0"));
            AddDatabaseColumn(new DbVarchar("SeriesDiscount", "Observation", 250, true, ""));
            AddDatabaseColumn(new DbDecimal("SeriesDiscount", "EntryPrice", 18, 6, false, "0"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "CardSystem", true, "0"));
            AddDatabaseColumn(new DbInt("XConfigTerminals", "DefaultBar", true, "0"));
            AddDatabaseColumn(new DbDecimal("XConfigTerminals", "CxMargin",18,6 , true, "0"));
            AddDatabaseColumn(new DbInt("XConfigTerminals", "CxTries", true, "3"));
            AddDatabaseColumn(new DbInt("XConfigTerminals", "CxRemainingTries", true, "3"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "BlindClose", true, "0"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "BlockCashier", true, "0"));
            AddDatabaseColumnToHeaders(new DbDateTime("DocumentsHeaders", "DueDate", true, ""));
            AddDatabaseColumn(new DbBool("Items", "LocalPrinting", true, "0"));

            AddDatabaseColumnToHeaders(new DbDateTime("DocumentsHeaders", "LoadPlaceDate", true, ""));
            AddDatabaseColumnToHeaders(new DbDateTime("DocumentsHeaders", "UnloadPlaceDate", true, ""));
            AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "LoadPlaceDescription", 512, true, ""));
            AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "UnloadPlaceDescription", 512, true, ""));
            AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "CarrierDescription", 512, true, ""));
            AddDatabaseColumn(new DbDecimal("Users", "MaxDiscount",18,6 , true, "0"));
            AddDatabaseColumn(new DbBool("Items", "GroupOnKitchen", true, "1"));
            AddDatabaseColumn(new DbBool("XConfig", "TransactionHistory", true, "0"));
            AddDatabaseColumn(new DbBool("XConfig", "OpenTablesOnce", true, "0"));
            AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjects", "Terminal", true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "InitializedCardsOnly", true, "0"));
            AddDatabaseColumn(new DbBool("XConfig", "SerieCardsOnly", true, "0"));
            AddDatabaseColumn(new DbBool("XConfig", "HoldingTax", true, "0"));
            AddDatabaseColumn(new DbDecimal("XConfigSaleZonesAreaObjects", "Discount",18,6 ,true,""));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "ShowConsumption", true, "0"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "ReasonsCancellation", true, "0"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "StartWithTables", true, "0"));
            
            // ReasonsCancellation and Observation on DocumentsBodys use the Version2 body helper,
            // as do IsOffer and SortKey further down.
            AddDatabaseColumnToBodysVersion2(new DbInt("DocumentsBodys", "ReasonsCancellation", true, ""));
            AddDatabaseColumnToBodysVersion2(new DbVarchar("DocumentsBodys", "Observation", 255, true, ""));
            AddDatabaseColumn(new DbBool("XConfig", "CustomerLineDiscount", true, "0"));
            AddDatabaseColumn(new DbBool("Items", "AskingPrice", true, "1"));
            AddDatabaseColumn(new DbBool("Items", "NotMinConsumption", true, "0"));
            AddDatabaseColumn(new DbInt("MenuComposition", "LineItems", true, "1"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "ShowCustomerBoard", true, "0"));
            AddDatabaseColumn(new DbVarchar("XConfigExtraPrinters", "Report", 255, true, ""));
            AddDatabaseColumn(new DbInt("XConfigExtraPrinters", "PrinterId", true, ""));
            AddDatabaseColumn(new DbInt("XConfigExtraPrinters", "TerminalOwnerId", true, ""));
            AddDatabaseColumn(new DbInt("XConfig", "FixOffer", true, ""));
            AddDatabaseColumn(new DbDecimal("XConfig", "MaxOfferQty",18,6, true, ""));
            AddDatabaseColumn(new DbVarchar("XConfigCurrency", "KeyId", 10, true, "'EUR'"));
            // The currency flag comes from the Date column, not from KeyId. So the currency row
            // rewrite depends on whether Date returned true.
            _executeCurrency = AddDatabaseColumn(new DbDateTime("XConfigCurrency", "Date", true, ""));
            AddDatabaseColumn(new DbVarchar("XConfigSaleZonesAreaObjects", "InvoiceObs", 4000, true, ""));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "ShowFacObs", true, "0"));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "OrdersById", true, "0"));
            // A second TableExists check applies the same condition to AlertCredit and to
            // DeliveryTaxItemId, whose default is -1.
            if (this.Database.TableExists("Customers"))
            {
                AddDatabaseColumn(new DbDecimal("Customers", "AlertCredit",18,6, true, "0"));
                AddDatabaseColumn(new DbInt("Customers", "DeliveryTaxItemId", true, "-1"));
            }

            AddDatabaseColumn(new DbInt("XConfig", "DeliveryTaxesGroupId", true, ""));
            AddDatabaseColumn(new DbVarchar("Users", "SalesKeyId", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("XConfigTerminals", "ScannerPort", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("XConfig", "TaxCountryRegion", 255, true, ""));
            AddDatabaseColumn(new DbVarchar("XConfigTaxes", "TaxCode", 255, true, ""));
            AddDatabaseColumnToBodysVersion2(new DbInt("DocumentsBodys", "IsOffer", true, "0"));

            AddDatabaseColumn(new DbDecimal("XConfigDocumentsTypes", "LimitValue", 18, 6, true, ""));

            // BusinessModel has no default. When this flag is true, GetPostExecuteCommands writes
            // a value into the configuration row chosen by IniFile.ConfigID.
            _executeDemoData=AddDatabaseColumn(new DbInt("XConfig", "BusinessModel", true, ""));

            // SortKey is left without a default. Null values are filled from id by the
            // unconditional updates at the end of GetPostExecuteCommands.
            AddDatabaseColumnToBodysVersion2(new DbInt("DocumentsBodys", "SortKey", true, ""));

            AddDatabaseColumn(new DbDecimal("XConfigDocumentsTypes", "NifLimit", 18, 6, true, ""));
            AddDatabaseColumn(new DbDecimal("XConfigDocumentsTypes", "FullInfoLimit", 18, 6, true, ""));
            // Only ReplacementDocumentTypeId gates the document type reset, although that reset
            // also writes DocumentType, CashierFlow and InvoiceType, which are registered earlier.
            _executeDocumentTypes = AddDatabaseColumn(new DbInt("XConfigDocumentsTypes", "ReplacementDocumentTypeId", true, ""));

            AddDatabaseColumn(new DbBool("XConfig", "ResetOrderCounter", true, "1"));

            // Returned after every registration, so the caller receives the full set the base
            // helpers have gathered.
            return ColumnCreationDictionary;
        }

        /// <summary>
        /// Returns new table definitions as one string of statements in a fixed order. IF NOT
        /// EXISTS leaves an existing table as it is, including its columns, so new columns on older
        /// tables must come from GetColumnCreationDictionary.
        /// </summary>
        public override string GetExecuteCommands()
        {
            // Statements are appended with +=, and each literal ends in a semicolon, so the batch
            // remains a sequence of separate statements.
            string commands = string.Empty;

            #region Tabelas Novas

            // MenuComposition keys each line by the pair MenuId, ItemId, both referencing Items
            // KeyId. One item can therefore appear at most once per menu.
            commands += "CREATE TABLE IF NOT EXISTS MenuComposition (     MenuId          VARCHAR( 50 )       NOT NULL REFERENCES Items ( KeyId ),     ItemId          VARCHAR( 50 )       NOT NULL REFERENCES Items ( KeyId ),      LineHeader         VARCHAR( 50 ),     LineLevel       int             NOT NULL DEFAULT  1 ,     LinePosition        int             NOT NULL DEFAULT  1 ,     ItemPrice       DECIMAL( 18, 6 )    DEFAULT  0  NOT NULL,     ItemDescription VARCHAR( 200 ),     ItemRequired    int             DEFAULT  0 ,     PRIMARY KEY ( MenuId, ItemId ) );";
            commands += "CREATE TABLE IF NOT EXISTS Reports (   Id                int PRIMARY KEY AUTO_INCREMENT NOT NULL,   Name              VARCHAR(40),  ReportURI         VARCHAR(255),  Parameters        VARCHAR(500),  Visible           BIT,  TerminalId        int); ";
            commands += "CREATE TABLE IF NOT EXISTS CustomersContacts (  Id                 int           PRIMARY KEY AUTO_INCREMENT NOT NULL,  CustomerKeyId      VARCHAR( 25 )     NOT NULL,  Name               VARCHAR( 50 )     NOT NULL ,  Sex                BIT,  BirthDate          DATE,  Address            VARCHAR( 255 )    ,  Phone1             VARCHAR( 20 )     ,  Phone2             VARCHAR( 20 )     ,  MobilePhone1       VARCHAR( 20 )     ,  MobilePhone2       VARCHAR( 20 )     ,  MobilePhone3       VARCHAR( 20 )     ,  Email1             VARCHAR( 50 )     ,  Email2             VARCHAR( 50 )     ,  Email3             VARCHAR( 50 )     ,  Obs                VARCHAR( 4000 )     );";
            commands += "CREATE TABLE IF NOT EXISTS CRM_Task (  Id                 int           PRIMARY KEY AUTO_INCREMENT NOT NULL,  Name               VARCHAR( 4000 )     NOT NULL   ); ";
            // Task_Id and User are plain int columns; no foreign key ties them to CRM_Task or to a
            // user table.
            commands += "CREATE TABLE IF NOT EXISTS CRM_History (  Id                 int           PRIMARY KEY AUTO_INCREMENT NOT NULL,  CustomerKeyId      VARCHAR( 25 )     ,  Date               DATE NOT NULL,  Task_Id            int NOT NULL ,  User               int NOT NULL,  Obs                VARCHAR( 4000 )    ); ";
            // The UK_LockedCards unique constraint allows one row per KeyId, so inserting the same
            // card KeyId twice fails.
            commands += "create table if not exists LockedCards (     Id int PRIMARY KEY AUTO_INCREMENT NOT NULL,     KeyId varchar(30) NOT NULL,     Description varchar(4000) NULL,     LockedDate DateTime NULL,     constraint UK_LockedCards UNIQUE (KeyID) ); ";
            commands += "CREATE TABLE IF NOT EXISTS CXLog ( CXLogID       int       PRIMARY KEY AUTO_INCREMENT                            NOT NULL                            UNIQUE,CXMovNDOCCX   int       NOT NULL,CXMovTerminal int       NOT NULL,CXMovDate     DATE          NOT NULL,CXMovTime     VARCHAR(10)   NOT NULL,CXMovUser     int       NOT NULL,Sales         REAL          NOT NULL,Declared      REAL          NOT NULL,Difference    REAL          NOT NULL );";
            commands += "CREATE TABLE IF NOT EXISTS XConfigPaymentMode (   Id            int         PRIMARY KEY AUTO_INCREMENT                                 NOT NULL,   PaymentKey    int         NULL,   Description   VARCHAR( 255 )  NOT NULL                                 ,   IncrementDays int         NULL  );";
            commands += "CREATE TABLE IF NOT EXISTS LoadUnloadPlace (   Id            int         PRIMARY KEY AUTO_INCREMENT                                 NOT NULL,   Description   VARCHAR( 255 )  NOT NULL                                  );";
            commands += "CREATE TABLE IF NOT EXISTS TransactionHistory (   Id                   int PRIMARY KEY AUTO_INCREMENT NOT NULL,   InitialTable         int NOT NULL,   FinalTable           int NOT NULL,   Employee             int NOT NULL,   ItemKeyId            varchar(25) NOT NULL,   Date                 DATETIME,   Function             varchar(100) NOT NULL ); ";
            commands += "CREATE TABLE IF NOT EXISTS BarPrices (     Id int NOT NULL PRIMARY KEY,     PriceId int NOT NULL ); ";
            commands += "CREATE TABLE IF NOT EXISTS ReasonsCancellation (  Id                 int           PRIMARY KEY AUTO_INCREMENT NOT NULL,  Description        VARCHAR( 255 )     ); ";
            // Includes DocumentTypeId and IdShop, both with DEFAULT 1, so open lines get the same
            // defaults the column registrations give the other body tables.
            commands += " CREATE TABLE IF NOT EXISTS DocumentsBodysOpen (    Id                   int           PRIMARY KEY AUTO_INCREMENT                                           NOT NULL,    Session              int           NOT NULL,    Shift                int           NOT NULL,    Terminal             int           NOT NULL,    NumDocCX             int           NOT NULL,    SaleZoneAreaObjectId int           NOT NULL,    SerieId              int           NOT NULL,    Number               int           NOT NULL,    OrderNumber          int           NULL,    SessionDate          DATETIME          NOT NULL,    CreationUserId       int           NOT NULL,    CreationDate         DATETIME          NOT NULL,    CloseUserId          int NOT NULL,    CloseDate            DATETIME          NULL,    SortNumber           int,    SortLevel            int,    EntityKeyId          VARCHAR( 25 )     NOT NULL                                           ,    ItemKeyId            VARCHAR( 25 )     ,    ItemGroupId          int NOT NULL,    ItemDescription      VARCHAR( 200 )     ,    ItemType             int,    Quantity             DECIMAL( 18, 6 ),    RetailPrice          DECIMAL( 18, 6 ),    TaxId                int NOT NULL ,    TaxValue             DECIMAL( 18, 6 ),    Discount             VARCHAR( 20 )     ,    DiscountValue        DECIMAL( 18, 6 ),    TotalIncome          DECIMAL( 18, 6 ),    TotalTaxes           DECIMAL( 18, 6 ),    TotalDiscounts       DECIMAL( 18, 6 ),    Total                DECIMAL( 18, 6 ),    PaymentType          int NOT NULL,    Deleted              BIT,    DeletedDate          DATETIME,    Bar                  int           NULL,    DocumentTypeId       int           NULL                                           DEFAULT  1 ,    IdShop               INT               NULL                                           DEFAULT  1  );";
            commands += "create table if not exists XConfigExtraPrinters (     Id int PRIMARY KEY AUTO_INCREMENT NOT NULL,     ConfigId int not null,     TerminalId int NOT NULL,     Driver varchar(255),     Port varchar(255),     FunctionName varchar(50) ); ";
            // Unlike most tables here, Id has no AUTO_INCREMENT, so every insert must supply the
            // Id itself.
            commands += "CREATE TABLE IF NOT EXISTS XConfigOfferSystem (     Id             INTEGER           PRIMARY KEY                                      NOT NULL,     Description    VARCHAR( 255 )    NOT NULL,     Type           VARCHAR( 255 )    NOT NULL,     Number         INTEGER           NOT NULL,     GroupId        TEXT              NOT NULL,     ItemKeyId      TEXT              NOT NULL,     SerieId        TEXT              NOT NULL,     MinCard        INTEGER           NOT NULL,     MaxCard        INTEGER           NOT NULL,     Value          DECIMAL( 16, 6 )  NOT NULL,     ExcludedBars   TEXT              NOT NULL,     ExcludedGroups TEXT              NOT NULL,     ExcludedItems  TEXT              NOT NULL,     MaxQuantity    INTEGER           NOT NULL    );";
            commands += " Create table if not exists XConfigFunctionPasswords  (  Function VARCHAR ( 255 ) PRIMARY KEY NOT NULL,  Password VARCHAR ( 512 ) NOT NULL  );";
            commands += " Create table if not exists XConfigFunctionPasswords  (  Function VARCHAR ( 255 ) PRIMARY KEY NOT NULL,  Password VARCHAR ( 512 ) NOT NULL  );";

            // Uses MySQL syntax: backtick-quoted lowercase names and an unsigned auto-increment
            // id.
            commands += @"CREATE TABLE IF NOT EXISTS `crm_state` ( `id` int(11) unsigned NOT NULL AUTO_INCREMENT, `state` varchar(40) DEFAULT '', PRIMARY KEY (`id`) );";
            commands += @"CREATE TABLE IF NOT EXISTS `crm_priority` ( `id` int(11) unsigned NOT NULL AUTO_INCREMENT, `priority` varchar(40) DEFAULT '', PRIMARY KEY (`id`) );";
            // The verbatim string keeps its line breaks and indentation, which MySQL reads as
            // whitespace.
            commands += @"
                CREATE TABLE IF NOT EXISTS Delivery ( 
                                    Id                 INTEGER  NOT NULL PRIMARY KEY AUTO_INCREMENT,
                                    TerminalId         INTEGER,
                                    CustomerId         TEXT,
                                    EmployeeId         INTEGER,
                                    DeliveryEmployeeId INTEGER,
                                    DocumentNumber     INTEGER,
                                    Total              DECIMAL(18,6),
                                    CreationDate       DATETIME,
                                    CloseDate          DATETIME,
                                    DeliveryTaxItemId  INTEGER,
                                    Status             INTEGER,
                                    UNIQUE ( Id ASC ) 
                                    );";

            commands += @"create table if not exists TerminalSync(
                            Id INTEGER NOT NULL PRIMARY KEY AUTO_INCREMENT,
                            TerminalId INTEGER,
                            Flag TEXT,
                            UNIQUE ( Id ASC ) 
                            );";

#endregion

            // Never empty: every CREATE statement above is appended unconditionally.
            return commands;
        }

        /// <summary>
        /// Builds follow-up data changes for the columns registered earlier. Gated blocks are
        /// appended in a fixed order, and the sortkey updates are added on every call.
        /// </summary>
        public override string GetPostExecuteCommands()
        {
            string commands = string.Empty;


            #region Poe a false

            // Flags are read as the last GetColumnCreationDictionary call left them. On a fresh
            // instance they are all false.
            if (_executeBarNumber)
            {
                commands += "update XConfigTerminals set RequestBarNumber = 0;";
            }

            // The header and body updates carry no WHERE clause, so every row of the table
            // receives the value, not only rows where it is null.
            if (_executeHeader[0])
            {
                commands += "update DocumentsHeaders set DocumentTypeId = 1;";
            }

            if (_executeHeader[1])
            {
                commands += "update DocumentsHeadersSub set DocumentTypeId = 2;";
            }

            if (_executeHeader[2])
            {
                commands += "update DocHeadersManual set DocumentTypeId = 1;";
            }

            if (_executeHeader[3])
            {
                commands += "update DocHeadersCanceled set DocumentTypeId = 1;";
            }

            if (_executeBodies[0])
            {
                commands += "update DocBodysCanceled set DocumentTypeId = 1;";
            }

            if (_executeBodies[1])
            {
                commands += "update DocBodysManual set DocumentTypeId = 1;";
            }

            if (_executeBodies[2])
            {
                commands += "update DocumentsBodys set DocumentTypeId = 1;";
            }

            if (_executeBodies[3])
            {
                commands += "update DocumentsBodysDeleted set DocumentTypeId = 1;";
            }

            if (_executeBodies[4])
            {
                commands += "update DocumentsBodysSub set DocumentTypeId = 2;";
            }

            if (_executeBodies[5])
            {
                commands += "update TmpDocumentsTables set DocumentTypeId = 1;";
            }

            // Example: when _executeSeries is true, every XConfigDocumentsSeries row ends with
            // Inactive = 0.
            if (_executeSeries)
            {
                commands += "update XConfigDocumentsSeries set Inactive = 0;";
            }

            // The Id > -1 condition matches every row whose Id is zero or more.
            if (_executeReports)
            {
                commands += "update Reports set TerminalId = 0 where Id > -1;";
            }

            // This block is gated on the Date column flag; ClientCountryCode only chooses which
            // branch supplies the values.
            if (_executeCurrency)
            {
                // The currency is picked by the licensed country code. Codes 55, 44 and 244 get
                // their own currency, and every other code falls back to the euro. Id is forced to
                // 1 on the row with the lowest Id, and the Date value comes from the local clock at the moment the
                // script is built.
                if (RalnoRa.Utils.SolroMex.ClientCountryCode == 55)
                {
                    // MySQL date() keeps only the date part of the formatted "yyyy-MM-dd HH:mm"
                    // text, so the hours and minutes never reach the column.
                    commands += "update XConfigCurrency Set Id = 1, Description = 'Real', EuroConvertionRate = 1, Symbol = 'R$', SymbolPosition = 0, KeyId = 'BRL',Date = date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "') order by Id limit 1;";
                }
                else if (RalnoRa.Utils.SolroMex.ClientCountryCode == 44)
                {
                    commands += "update XConfigCurrency Set Id = 1, Description = 'Pound', EuroConvertionRate = 1, Symbol = '£', SymbolPosition = 0, KeyId = 'GBP',Date = date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "') order by Id limit 1;";
                }
                else if (RalnoRa.Utils.SolroMex.ClientCountryCode == 244)
                {
                    commands += "update XConfigCurrency Set Id = 1, Description = 'Kwanza', EuroConvertionRate = 1, Symbol = 'Kz', SymbolPosition = 1, KeyId = 'KWZ',Date = date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "') order by Id limit 1;";
                }
                else
                {
                    // The four branches differ only in Description, Symbol, SymbolPosition and
                    // KeyId; EuroConvertionRate is 1 in all of them.
                    commands += "update XConfigCurrency Set Id = 1, Description = 'Euro', EuroConvertionRate = 1, Symbol = '€', SymbolPosition = 1, KeyId = 'EUR',Date = date('" + DateTime.Now.ToString("yyyy-MM-dd HH:mm") + "') order by Id limit 1;";
                }
            }

			// Supplied demo data takes priority over the country code. Example with _demoData
			// null: code 258 matches the 351-or-258 branch and writes 1, code 34 writes 3, and a
			// code no branch names writes 0.
			if (_executeDemoData)
            {
                if (_demoData != null)
                {
                    // Convert.ToInt32 turns BusinessModelDemo into its integer value before it is
                    // concatenated into the SQL. The target row is the one whose Id equals
                    // IniFile.ConfigID.
                    commands += "update XConfig set BusinessModel = " + Convert.ToInt32(_demoData.BusinessModelDemo).ToString() + " where Id= " + IniFile.ConfigID + ";";
                }
                else if (RalnoRa.Utils.SolroMex.ClientCountryCode == 55)
                {
                    commands += "update XConfig set BusinessModel = 2  where Id= " + IniFile.ConfigID + ";";
                }
                else if (RalnoRa.Utils.SolroMex.ClientCountryCode == 351 || RalnoRa.Utils.SolroMex.ClientCountryCode == 258)
                {
                    commands += "update XConfig set BusinessModel = 1  where Id= " + IniFile.ConfigID + ";";
                }
                else if (RalnoRa.Utils.SolroMex.ClientCountryCode == 34)
                {
                    commands += "update XConfig set BusinessModel = 3  where Id= " + IniFile.ConfigID + ";";
                }
                else if (RalnoRa.Utils.SolroMex.ClientCountryCode == 244)
                {
                    commands += "update XConfig set BusinessModel = 4  where Id= " + IniFile.ConfigID + ";";
                }
                else if (RalnoRa.Utils.SolroMex.ClientCountryCode == 39)
                {
                    commands += "update XConfig set BusinessModel = 5  where Id= " + IniFile.ConfigID + ";";
                }
                else
                {
                    commands += "update XConfig set BusinessModel = 0  where Id= " + IniFile.ConfigID + ";";
                }
            }

            // These seven updates run on every call. Each row with a null sortkey gets its own id,
            // so a repeat run only touches rows that are still null.
            commands += "update documentsbodys set sortkey = id where sortkey is null;";
            commands += "update DocumentsBodysSub set sortkey = id where sortkey is null;";
            commands += "update DocumentsBodysDeleted set sortkey = id where sortkey is null;";
            commands += "update TmpDocumentsTables set sortkey = id where sortkey is null;";
            commands += "update DocBodysCanceled set sortkey = id where sortkey is null;";
            commands += "update DocBodysManual set sortkey = id where sortkey is null;";
            commands += "update DocumentsBodysOpen set sortkey = id where sortkey is null;";
			
            // The statements below run in order, and the order matters. The first resets
            // DocumentType and the three flow columns on every row, and each later one overrides
            // only the rows it matches; moving the first to the end would wipe out every per-type
            // value.
            if (_executeDocumentTypes)
            {            
                // Trace: an 'NC' row ends with DocumentType 0, StockFlow 0, CheckingAccountFlow 2
                // and CashierFlow 2. 'SUB' ends with all three flows at 0, while 'GR' and 'GT'
                // keep StockFlow 2 with the other two at 0. The KeyId 'NE' row first gets
                // invoiceType 'NE', which the last statement needs in order to match it and set
                // StockFlow 4.
                commands += @"UPDATE XConfigDocumentsTypes 
                       SET 
                           DocumentType = 0,
                           CheckingAccountFlow = 1,
                           StockFlow = 2,
                           CashierFlow = 1;

                       UPDATE XConfigDocumentsTypes 
                       SET 
                           InvoiceType = 'NE'
                       WHERE
                           KeyId = 'NE';

                       UPDATE XConfigDocumentsTypes 
                       SET 
                           CheckingAccountFlow = 0,
                           CashierFlow = 0
                       WHERE
                           invoiceType = 'SUB'
                               OR invoiceType = 'GR'
                               OR invoiceType = 'GT';

                       UPDATE XConfigDocumentsTypes 
                       SET 
                           StockFlow = 0
                       WHERE
                           invoiceType = 'SUB';

                       UPDATE XConfigDocumentsTypes 
                       SET 
                           StockFlow = 0,
                           CheckingAccountFlow = 2,
                           CashierFlow = 2
                       WHERE
                           invoiceType = 'NC';

                       UPDATE XConfigDocumentsTypes 
                       SET 
                           StockFlow = 0                                                          
                       WHERE
                           invoiceType = 'ND';

                       UPDATE XConfigDocumentsTypes 
                       SET 
                           StockFlow = 4
                       WHERE
                           invoiceType = 'NE';";

            }
        #endregion

            // When no flag is true, the result holds only the seven sortkey statements.
            return commands;
        }
    }
}
