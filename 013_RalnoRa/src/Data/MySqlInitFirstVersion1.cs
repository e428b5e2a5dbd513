using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// First step of the schema: creates the base tables that every later step extends (the
    /// configuration, terminals, users, items, entities and the documents with their lines). The
    /// columns are the ones the program reads and writes that no later step adds.
    /// </summary>
    public class MySqlInitFirstVersion1 : DatabaseInitializerBase
    {
        public MySqlInitFirstVersion1(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201735) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            return ColumnCreationDictionary;
        }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS leaves a table that is already there as it is.
        /// </summary>
        public override string GetExecuteCommands()
        {
            string commands = string.Empty;

            commands += @"CREATE TABLE IF NOT EXISTS Cacextract (
                    Id                  INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    BalanceCredit       DECIMAL(18,6) NULL,
                    BalanceDebt         DECIMAL(18,6) NULL,
                    CurrencyId          INT(11) NULL,
                    CustomerKeyId       VARCHAR(25) NULL,
                    CustomerName        VARCHAR(100) NULL,
                    Description         VARCHAR(255) NULL,
                    DocNumber           INT(11) NULL,
                    ExpirationDate      DATE NULL,
                    LicenseAdress       VARCHAR(255) NULL,
                    LicenseCity         VARCHAR(255) NULL,
                    LicenseCompanyName  VARCHAR(255) NULL,
                    LicenseCountry      VARCHAR(255) NULL,
                    LicensePostalCode   VARCHAR(255) NULL,
                    LicenseVat          VARCHAR(255) NULL,
                    MovementCredit      DECIMAL(18,6) NULL,
                    MovementDebt        VARCHAR(255) NULL,
                    RegisterDate        DATE NULL,
                    SerieId             INT(11) NULL,
                    TotalBalanceCredit  DECIMAL(18,6) NULL,
                    TotalBalanceDebt    DECIMAL(18,6) NULL,
                    TotalMovementCredit DECIMAL(18,6) NULL,
                    TotalMovementDebt   DECIMAL(18,6) NULL,
                    Type                INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS CheckingAccountCards (
                    Id             INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Amount         DECIMAL(18,6) NULL,
                    CardNumber     INT(11) NULL,
                    CreationDate   DATETIME NULL,
                    Description    VARCHAR(255) NULL,
                    ExpirationDate DATETIME NULL,
                    Flow           INT(11) NULL,
                    FlowType       VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS CompositeDetail (
                    Id                INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    ComponentKeyId    VARCHAR(25) NULL,
                    DetailType        INT(11) NULL,
                    ItemAttributeCode VARCHAR(100) NULL,
                    ItemKeyId         VARCHAR(25) NULL,
                    MaxRangedQuantity DECIMAL(18,6) NULL,
                    MinRangedQuantity DECIMAL(18,6) NULL,
                    Ordering          VARCHAR(255) NULL,
                    Quantity          DECIMAL(18,6) NULL,
                    QuantityType      INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS Customerbardiscount (
                    Id            INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    CustomerKeyId VARCHAR(25) NULL,
                    IdDesconto    INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS CustomersBlackList (
                    CustomerKeyId        VARCHAR(25) NULL,
                    EndDate              DATETIME NULL,
                    Reason               VARCHAR(255) NULL,
                    SaleZoneAreaObjectId INT(11) NULL,
                    StartDate            DATETIME NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS CXMov (
                    CXMovDate     DATE NULL,
                    CXMovNDOCCX   INT(11) NULL,
                    CXMovObs      VARCHAR(255) NULL,
                    CXMovTerminal INT(11) NULL,
                    CXMovTime     DATETIME NULL,
                    CXMovTypeID   INT(11) NULL,
                    CXMovUser     INT(11) NULL,
                    CXMovValue    DECIMAL(18,6) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS DocumentsBodys (
                    Id                   int NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Session              int NOT NULL,
                    Shift                int NOT NULL,
                    Terminal             int NOT NULL,
                    NumDocCX             int NOT NULL,
                    SaleZoneAreaObjectId int NOT NULL,
                    SerieId              int NOT NULL,
                    Number               int NOT NULL,
                    OrderNumber          int NULL,
                    SessionDate          DATETIME NOT NULL,
                    CreationUserId       int NOT NULL,
                    CreationDate         DATETIME NOT NULL,
                    CloseUserId          int NOT NULL,
                    CloseDate            DATETIME NULL,
                    SortNumber           int,
                    SortLevel            int,
                    EntityKeyId          VARCHAR( 25 ) NOT NULL,
                    ItemKeyId            VARCHAR( 25 ),
                    ItemGroupId          int NOT NULL,
                    ItemDescription      VARCHAR( 200 ),
                    ItemType             int,
                    Quantity             DECIMAL( 18, 6 ),
                    RetailPrice          DECIMAL( 18, 6 ),
                    TaxId                int NOT NULL,
                    TaxValue             DECIMAL( 18, 6 ),
                    Discount             VARCHAR(20),
                    DiscountValue        DECIMAL( 18, 6 ),
                    TotalIncome          DECIMAL( 18, 6 ),
                    TotalTaxes           DECIMAL( 18, 6 ),
                    TotalDiscounts       DECIMAL( 18, 6 ),
                    Total                DECIMAL( 18, 6 ),
                    PaymentType          int NOT NULL,
                    Deleted              BIT,
                    DeletedDate          DATETIME,
                    Bar                  int NULL,
                    DistinctField        VARCHAR(255) NULL,
                    DocumentType         INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS DocumentsBodysDeleted (
                    Id                   int NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Session              int NOT NULL,
                    Shift                int NOT NULL,
                    Terminal             int NOT NULL,
                    NumDocCX             int NOT NULL,
                    SaleZoneAreaObjectId int NOT NULL,
                    SerieId              int NOT NULL,
                    Number               int NOT NULL,
                    OrderNumber          int NULL,
                    SessionDate          DATETIME NOT NULL,
                    CreationUserId       int NOT NULL,
                    CreationDate         DATETIME NOT NULL,
                    CloseUserId          int NOT NULL,
                    CloseDate            DATETIME NULL,
                    SortNumber           int,
                    SortLevel            int,
                    EntityKeyId          VARCHAR( 25 ) NOT NULL,
                    ItemKeyId            VARCHAR( 25 ),
                    ItemGroupId          int NOT NULL,
                    ItemDescription      VARCHAR( 200 ),
                    ItemType             int,
                    Quantity             DECIMAL( 18, 6 ),
                    RetailPrice          DECIMAL( 18, 6 ),
                    TaxId                int NOT NULL,
                    TaxValue             DECIMAL( 18, 6 ),
                    Discount             VARCHAR(20),
                    DiscountValue        DECIMAL( 18, 6 ),
                    TotalIncome          DECIMAL( 18, 6 ),
                    TotalTaxes           DECIMAL( 18, 6 ),
                    TotalDiscounts       DECIMAL( 18, 6 ),
                    Total                DECIMAL( 18, 6 ),
                    PaymentType          int NOT NULL,
                    Deleted              BIT,
                    DeletedDate          DATETIME,
                    Bar                  int NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS DocumentsHeaders (
                    Id                   int NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Terminal             int NOT NULL,
                    NumDocCx             int NOT NULL,
                    Session              int NOT NULL,
                    Shift                int NOT NULL,
                    SaleZoneAreaObjectId int NOT NULL,
                    SerieId              int NOT NULL,
                    Number               int NOT NULL,
                    SignatureHashPT      VARCHAR( 255) NULL,
                    SignatureVersionPT   int NULL,
                    SignatureStampPT     VARCHAR ( 4 ) NULL,
                    TotalCustomers       int NULL,
                    OsDate               DATETIME NOT NULL,
                    CreationDate         DATETIME NOT NULL,
                    CreationUserId       int NOT NULL,
                    CloseUserId          int NOT NULL,
                    CloseDate            DATETIME,
                    EntityKeyId          VARCHAR( 25 ) NOT NULL,
                    EntityDescription    VARCHAR( 100 ),
                    EntityAddress        VARCHAR( 200 ),
                    EntityPostalCode     VARCHAR( 20 ),
                    EntityCity           VARCHAR( 50 ),
                    EntityState          VARCHAR( 50 ),
                    EntityVat            VARCHAR( 30 ),
                    CurrencyId           int NOT NULL,
                    CurrencyRate         DECIMAL( 18, 6 ) NOT NULL,
                    Discount             VARCHAR(20) NULL,
                    DiscountValue        DECIMAL( 6, 3 ),
                    RoundValue           DECIMAL( 18, 6 ),
                    TotalIncome          DECIMAL( 18, 6 ),
                    TotalTaxes           DECIMAL( 18, 6 ),
                    TotalDiscounts       DECIMAL( 18, 6 ),
                    Total                DECIMAL( 18, 6 ),
                    PaymentType          int NOT NULL,
                    DocumentCopy         BIT,
                    Deleted              BIT,
                    SubTotalReference    VARCHAR(4000) NULL,
                    DocReference         VARChar(255) NULL,
                    DocumentTypeId       INT NOT NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS Entities (
                    Id                         INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    AccountancyCode            VARCHAR(255) NULL,
                    Address                    VARCHAR(255) NULL,
                    AlertCredit                DECIMAL(18,6) NULL,
                    AlertMessage               TINYINT(1) NULL,
                    Balance                    DECIMAL(18,6) NULL,
                    BankCardNumber             VARCHAR(255) NULL,
                    BankIBAN                   VARCHAR(255) NULL,
                    BankIdentifierCode         VARCHAR(255) NULL,
                    BankName                   VARCHAR(255) NULL,
                    BioGuid                    VARCHAR(50) NULL,
                    CarrierDescription         VARCHAR(255) NULL,
                    CashRegime                 INT(11) NULL,
                    City                       VARCHAR(255) NULL,
                    ContactEmail               VARCHAR(255) NULL,
                    ContactName                VARCHAR(255) NULL,
                    ContactPhone               VARCHAR(255) NULL,
                    Country                    VARCHAR(255) NULL,
                    CustomerCard               VARCHAR(255) NULL,
                    CustomerCardDays           INT(11) NULL,
                    CustomerCardExpirationDate DATETIME NULL,
                    CustomerCardNumber         INT(11) NULL,
                    DateOfBirth                DATETIME NULL,
                    DefaultPaymentMode         INT(11) NULL,
                    DefaultPaymentType         INT(11) NULL,
                    DefaultRetailPrice         INT(11) NULL,
                    DeliveryOccurrence         VARCHAR(255) NULL,
                    DeliveryTaxItemId          INT(11) NULL,
                    Discount                   DECIMAL(18,6) NULL,
                    Email1                     VARCHAR(255) NULL,
                    Email2                     VARCHAR(255) NULL,
                    EntityCommission           DECIMAL(18,6) NULL,
                    EntityType                 INT(11) NULL,
                    FaceBook                   VARCHAR(255) NULL,
                    Fax1                       VARCHAR(255) NULL,
                    Fax2                       VARCHAR(255) NULL,
                    ForbiddenDocuments         TINYINT(1) NULL,
                    Gender                     TINYINT(1) NULL,
                    Grouping                   VARCHAR(255) NULL,
                    HoldingTax                 TINYINT(1) NULL,
                    HoldingTaxAmount           DECIMAL(18,6) NULL,
                    HoldingTaxType             INT(11) NULL,
                    IdentificationNumber       VARCHAR(255) NULL,
                    Inactive                   TINYINT(1) NULL,
                    KeyId                      VARCHAR(25) NULL,
                    LastPurchase               DATETIME NULL,
                    Latitude                   VARCHAR(255) NULL,
                    LimitCredit                DECIMAL(18,6) NULL,
                    LinkedIn                   VARCHAR(255) NULL,
                    Longitude                  VARCHAR(255) NULL,
                    MobilePhone1               VARCHAR(255) NULL,
                    MobilePhone2               VARCHAR(255) NULL,
                    Name                       VARCHAR(255) NULL,
                    Obs                        VARCHAR(5000) NULL,
                    Password                   VARCHAR(255) NULL,
                    Phone1                     VARCHAR(255) NULL,
                    Phone2                     VARCHAR(255) NULL,
                    Phone3                     VARCHAR(255) NULL,
                    Phone4                     VARCHAR(255) NULL,
                    PictureId                  VARCHAR(50) NULL,
                    PicturePath                VARCHAR(255) NULL,
                    PostalCode                 VARCHAR(255) NULL,
                    PriceLine                  INT(11) NULL,
                    RegionId                   INT(11) NULL,
                    SalesMan                   INT(11) NULL,
                    SalesZoneId                INT(11) NULL,
                    SchedulerResource          VARCHAR(50) NULL,
                    Skype                      VARCHAR(255) NULL,
                    State                      VARCHAR(255) NULL,
                    SyncStamp                  TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP,
                    ThumbId                    VARCHAR(50) NULL,
                    Vat                        VARCHAR(30) NULL,
                    WebSite                    VARCHAR(255) NULL,
                    CONSTRAINT UK_Entities UNIQUE (KeyId)
                );";
            commands += @"CREATE TABLE IF NOT EXISTS EntityTypes (
                    Id             INT(11) NOT NULL PRIMARY KEY,
                    Description    VARCHAR(255) NULL,
                    SensitiveLevel INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS HappyHour (
                    Id            INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    EndDate       DATETIME NULL,
                    EndHour       DATETIME NULL,
                    EndTerminal   INT(11) NULL,
                    Inactive      TINYINT(1) NULL,
                    Name          VARCHAR(255) NULL,
                    Price         INT(11) NULL,
                    StartDate     DATETIME NULL,
                    StartHour     DATETIME NULL,
                    StartTerminal INT(11) NULL,
                    WeekDays      INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ItemBatch (
                    Id              INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    AttributeCode   VARCHAR(255) NULL,
                    BatchTypeId     INT(11) NULL,
                    ExpirationDate  DATETIME NULL,
                    Guid            VARCHAR(50) NULL,
                    ItemKeyId       VARCHAR(25) NULL,
                    KeyId           VARCHAR(25) NULL,
                    ProductionDate  DATETIME NULL,
                    SystemEntryDate DATETIME NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ItemBatchDetail (
                    DetailGuid     VARCHAR(50) NULL,
                    ItemBatchKeyId VARCHAR(25) NULL,
                    Quantity       DECIMAL(18,6) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS Items (
                    Id                        INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Barcode                   VARCHAR(255) NULL,
                    BarcodeAttributeMaskId    INT(11) NULL,
                    Calories                  DECIMAL(18,6) NULL,
                    CarbonHydrates            DECIMAL(18,6) NULL,
                    CestCode                  INT(11) NULL,
                    CompositeDetailsPriceType INT(11) NULL,
                    CompositePriceType        INT(11) NULL,
                    CompositeType             INT(11) NULL,
                    CurrentStock              DECIMAL(18,6) NULL,
                    Description               VARCHAR(255) NULL,
                    Discontinued              TINYINT(1) NULL,
                    DocumentsPrintingOrder    INT(11) NULL,
                    ExpireTime                INT(11) NULL,
                    ExpireTimeUnit            INT(11) NULL,
                    ExtraDescription          VARCHAR(255) NULL,
                    Fats                      DECIMAL(18,6) NULL,
                    GroupId                   INT(11) NULL,
                    Image                     VARCHAR(255) NULL,
                    ItemType                  INT(11) NULL,
                    KeyId                     VARCHAR(25) NULL,
                    Max_Value                 DECIMAL(18,6) NULL,
                    MaxDiscount               DECIMAL(18,6) NULL,
                    OrdersPrintingOrder       INT(11) NULL,
                    PictureId                 VARCHAR(50) NULL,
                    Printer1                  TINYINT(1) NULL,
                    Printer10                 TINYINT(1) NULL,
                    Printer11                 TINYINT(1) NULL,
                    Printer12                 TINYINT(1) NULL,
                    Printer13                 TINYINT(1) NULL,
                    Printer14                 TINYINT(1) NULL,
                    Printer15                 TINYINT(1) NULL,
                    Printer16                 TINYINT(1) NULL,
                    Printer17                 TINYINT(1) NULL,
                    Printer18                 TINYINT(1) NULL,
                    Printer19                 TINYINT(1) NULL,
                    Printer2                  TINYINT(1) NULL,
                    Printer20                 TINYINT(1) NULL,
                    Printer3                  TINYINT(1) NULL,
                    Printer4                  TINYINT(1) NULL,
                    Printer5                  TINYINT(1) NULL,
                    Printer6                  TINYINT(1) NULL,
                    Printer7                  TINYINT(1) NULL,
                    Printer8                  TINYINT(1) NULL,
                    Printer9                  TINYINT(1) NULL,
                    ProductionWarehouse       INT(11) NULL,
                    Proteins                  DECIMAL(18,6) NULL,
                    QuantityFromBalance       TINYINT(1) NULL,
                    Remote1                   INT(11) NULL,
                    Remote2                   INT(11) NULL,
                    Remote3                   INT(11) NULL,
                    Remote4                   INT(11) NULL,
                    Remote5                   INT(11) NULL,
                    ReplacementItem           VARCHAR(255) NULL,
                    ReplacementReports        VARCHAR(255) NULL,
                    RetailPrice1              DECIMAL(18,6) NULL,
                    RetailPrice2              DECIMAL(18,6) NULL,
                    RetailPrice3              DECIMAL(18,6) NULL,
                    RetailPrice4              DECIMAL(18,6) NULL,
                    RetailPrice5              DECIMAL(18,6) NULL,
                    SaleComission             DECIMAL(18,6) NULL,
                    SerialNumberTypeId        INT(11) NULL,
                    ShortName1                VARCHAR(255) NULL,
                    ShortName2                VARCHAR(255) NULL,
                    ShortName3                VARCHAR(255) NULL,
                    ShortName4                VARCHAR(255) NULL,
                    ShortName5                VARCHAR(255) NULL,
                    StockControl              TINYINT(1) NULL,
                    Tax1                      INT(11) NULL,
                    Tax2                      INT(11) NULL,
                    Tax3                      INT(11) NULL,
                    Tax4                      INT(11) NULL,
                    Tax5                      INT(11) NULL,
                    TaxInclude                TINYINT(1) NULL,
                    ThumbId                   VARCHAR(50) NULL,
                    UnitOfSale                INT(11) NULL,
                    Video                     VARCHAR(255) NULL,
                    WarningStock              DECIMAL(18,6) NULL,
                    CONSTRAINT UK_Items UNIQUE (KeyId)
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ItemSerialNumber (
                    AttributeCode    VARCHAR(255) NULL,
                    BatchGuid        VARCHAR(50) NULL,
                    Count            INT(11) NULL,
                    Guid             VARCHAR(50) NULL,
                    Identifier1      VARCHAR(255) NULL,
                    Identifier2      VARCHAR(255) NULL,
                    Identifier3      VARCHAR(255) NULL,
                    ItemKeyId        VARCHAR(25) NULL,
                    SerialNumberType INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ItemSerialNumberDetail (
                    DetailGuid       VARCHAR(50) NULL,
                    DocumentGuid     VARCHAR(50) NULL,
                    SerialNumberGuid VARCHAR(50) NULL,
                    SerialNumberType INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ItemsGroups (
                    Id                         INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Calories                   DECIMAL(18,6) NULL,
                    CarbonHydrates             DECIMAL(18,6) NULL,
                    Description                VARCHAR(255) NULL,
                    DocumentsPrintingOrder     INT(11) NULL,
                    ExtraDescription           VARCHAR(255) NULL,
                    Fats                       DECIMAL(18,6) NULL,
                    IdParent                   INT(11) NULL,
                    Image                      VARCHAR(255) NULL,
                    ItemType                   INT(11) NULL,
                    MaxDiscount                DECIMAL(18,6) NULL,
                    OrdersPrintingOrder        INT(11) NULL,
                    ParentOrder                INT(11) NULL,
                    Printer1                   TINYINT(1) NULL,
                    Printer10                  TINYINT(1) NULL,
                    Printer11                  TINYINT(1) NULL,
                    Printer12                  TINYINT(1) NULL,
                    Printer13                  TINYINT(1) NULL,
                    Printer14                  TINYINT(1) NULL,
                    Printer15                  TINYINT(1) NULL,
                    Printer16                  TINYINT(1) NULL,
                    Printer17                  TINYINT(1) NULL,
                    Printer18                  TINYINT(1) NULL,
                    Printer19                  TINYINT(1) NULL,
                    Printer2                   TINYINT(1) NULL,
                    Printer20                  TINYINT(1) NULL,
                    Printer3                   TINYINT(1) NULL,
                    Printer4                   TINYINT(1) NULL,
                    Printer5                   TINYINT(1) NULL,
                    Printer6                   TINYINT(1) NULL,
                    Printer7                   TINYINT(1) NULL,
                    Printer8                   TINYINT(1) NULL,
                    Printer9                   TINYINT(1) NULL,
                    ProductionWarehouse        INT(11) NULL,
                    Proteins                   DECIMAL(18,6) NULL,
                    Remote1                    INT(11) NULL,
                    Remote2                    INT(11) NULL,
                    Remote3                    INT(11) NULL,
                    Remote4                    INT(11) NULL,
                    Remote5                    INT(11) NULL,
                    ReplacementReportsIncluded TINYINT(1) NULL,
                    SaleComission              DECIMAL(18,6) NULL,
                    StockControl               TINYINT(1) NULL,
                    UnitOfSale                 INT(11) NULL,
                    Video                      VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS MobileInventoryItemSerialNumbers (
                    AttributeCode           VARCHAR(255) NULL,
                    BatchGuid               VARCHAR(50) NULL,
                    Guid                    VARCHAR(50) NULL,
                    Identifier1             VARCHAR(200) NULL,
                    Identifier2             VARCHAR(200) NULL,
                    Identifier3             VARCHAR(200) NULL,
                    ItemKeyId               VARCHAR(25) NULL,
                    MobileInventoryGuid     VARCHAR(50) NULL,
                    MobileInventoryItemGuid VARCHAR(50) NULL,
                    SerialNumberType        INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS PrinterOrder (
                    Id         INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    PrinterId  INT(11) NULL,
                    TerminalId INT(11) NULL,
                    Copies     INT(11) NULL,
                    ToPrint    TINYINT(1) NULL,
                    UserId     INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS PrinterQueue (
                    Id             INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    PrinterOrderId INT(11) NULL,
                    PrintText      LONGTEXT NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS Reservations (
                    Id              INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    CustomerId      INT(11) NULL,
                    Date            DATETIME NULL,
                    EndHour         DATETIME NULL,
                    NumberOfPersons INT(11) NULL,
                    Obs             VARCHAR(5000) NULL,
                    StartHour       DATETIME NULL,
                    TableId         INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS SeriesDiscount (
                    Id             INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    EndSerie       VARCHAR(255) NULL,
                    MaxConsumption DECIMAL(18,6) NULL,
                    MinConsumption DECIMAL(18,6) NULL,
                    Name           VARCHAR(255) NULL,
                    Price          DECIMAL(18,6) NULL,
                    StartSerie     VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS TmpDocumentsTables (
                    Id                   int NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Session              int NOT NULL,
                    Shift                int NOT NULL,
                    Terminal             int NOT NULL,
                    NumDocCX             int NOT NULL,
                    SaleZoneAreaObjectId int NOT NULL,
                    SerieId              int NOT NULL,
                    Number               int NOT NULL,
                    OrderNumber          int NULL,
                    SessionDate          DATETIME NOT NULL,
                    CreationUserId       int NOT NULL,
                    CreationDate         DATETIME NOT NULL,
                    CloseUserId          int NOT NULL,
                    CloseDate            DATETIME NULL,
                    SortNumber           int,
                    SortLevel            int,
                    EntityKeyId          VARCHAR( 25 ) NOT NULL,
                    ItemKeyId            VARCHAR( 25 ),
                    ItemGroupId          int NOT NULL,
                    ItemDescription      VARCHAR( 200 ),
                    ItemType             int,
                    Quantity             DECIMAL( 18, 6 ),
                    RetailPrice          DECIMAL( 18, 6 ),
                    TaxId                int NOT NULL,
                    TaxValue             DECIMAL( 18, 6 ),
                    Discount             VARCHAR(20),
                    DiscountValue        DECIMAL( 18, 6 ),
                    TotalIncome          DECIMAL( 18, 6 ),
                    TotalTaxes           DECIMAL( 18, 6 ),
                    TotalDiscounts       DECIMAL( 18, 6 ),
                    Total                DECIMAL( 18, 6 ),
                    PaymentType          int NOT NULL,
                    Deleted              BIT,
                    DeletedDate          DATETIME,
                    Bar                  int NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS TPAPaymentDetails (
                    Guid                  VARCHAR(50) NOT NULL PRIMARY KEY,
                    DocumentTypeId        INT(11) NULL,
                    DocumentSerieId       INT(11) NULL,
                    DocumentNumber        INT(11) NULL,
                    PaymentTypeId         INT(11) NULL,
                    DeferredDate          DATETIME NULL,
                    Amount                DECIMAL(18,6) NULL,
                    PaymentIdentification VARCHAR(255) NULL,
                    MerchantReceipt       TEXT NULL,
                    CustomerReceipt       TEXT NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS Users (
                    Id              INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Address         VARCHAR(255) NULL,
                    BI              INT(11) NULL,
                    BirthDate       DATETIME NULL,
                    City            VARCHAR(255) NULL,
                    CloseAccount    TINYINT(1) NULL,
                    Commission      DECIMAL(18,6) NULL,
                    Country         VARCHAR(255) NULL,
                    DefaultSerieId  INT(11) NULL,
                    DeliveryMan     TINYINT(1) NULL,
                    Discount        TINYINT(1) NULL,
                    Email           VARCHAR(255) NULL,
                    GroupId         INT(11) NULL,
                    LastSale        DATETIME NULL,
                    Limits          DECIMAL(18,6) NULL,
                    MobilePhone     VARCHAR(255) NULL,
                    Name            VARCHAR(255) NULL,
                    Obs             VARCHAR(5000) NULL,
                    OpenDrawer      TINYINT(1) NULL,
                    PartialPayments TINYINT(1) NULL,
                    Password        VARCHAR(255) NULL,
                    Phone           VARCHAR(255) NULL,
                    PictureId       VARCHAR(50) NULL,
                    PostalCode      VARCHAR(255) NULL,
                    RegisterCancel  TINYINT(1) NULL,
                    RegisterChange  TINYINT(1) NULL,
                    State           VARCHAR(255) NULL,
                    Supervisor      TINYINT(1) NULL,
                    ThumbId         VARCHAR(50) NULL,
                    Transfers       TINYINT(1) NULL,
                    Vat             VARCHAR(30) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS UsersActionsConfig (
                    Id       INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    ActionId INT(11) NULL,
                    GroupId  INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS UsersGroups (
                    Id          INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Description VARCHAR(255) NULL,
                    SyncStamp   TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfig (
                    Id                 INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    DefaultCurrency    INT(11) NULL,
                    DefaultPaymentType INT(11) NULL,
                    DefaultSerie       INT(11) NULL,
                    InvoiceCounter     INT(11) NULL,
                    Language1          VARCHAR(255) NULL,
                    Language2          VARCHAR(255) NULL,
                    Language3          VARCHAR(255) NULL,
                    Language4          VARCHAR(255) NULL,
                    Language5          VARCHAR(255) NULL,
                    LanguageIcon1      VARCHAR(255) NULL,
                    LanguageIcon2      VARCHAR(255) NULL,
                    LanguageIcon3      VARCHAR(255) NULL,
                    LanguageIcon4      VARCHAR(255) NULL,
                    LanguageIcon5      VARCHAR(255) NULL,
                    OrderCounter       INT(11) NULL,
                    OsDate             DATETIME NULL,
                    Printer1           VARCHAR(255) NULL,
                    Printer10          VARCHAR(255) NULL,
                    Printer11          VARCHAR(255) NULL,
                    Printer12          VARCHAR(255) NULL,
                    Printer13          VARCHAR(255) NULL,
                    Printer14          VARCHAR(255) NULL,
                    Printer15          VARCHAR(255) NULL,
                    Printer16          VARCHAR(255) NULL,
                    Printer17          VARCHAR(255) NULL,
                    Printer18          VARCHAR(255) NULL,
                    Printer19          VARCHAR(255) NULL,
                    Printer2           VARCHAR(255) NULL,
                    Printer20          VARCHAR(255) NULL,
                    Printer21          VARCHAR(255) NULL,
                    Printer22          VARCHAR(255) NULL,
                    Printer23          VARCHAR(255) NULL,
                    Printer3           VARCHAR(255) NULL,
                    Printer4           VARCHAR(255) NULL,
                    Printer5           VARCHAR(255) NULL,
                    Printer6           VARCHAR(255) NULL,
                    Printer7           VARCHAR(255) NULL,
                    Printer8           VARCHAR(255) NULL,
                    Printer9           VARCHAR(255) NULL,
                    SalePoint          VARCHAR(255) NULL,
                    SalePoint1         VARCHAR(255) NULL,
                    SalePoint2         VARCHAR(255) NULL,
                    SalePoint3         VARCHAR(255) NULL,
                    SalePoint4         VARCHAR(255) NULL,
                    SalePoint5         VARCHAR(255) NULL,
                    Session            INT(11) NULL,
                    SessionDate        DATETIME NULL,
                    SignatureHashPT    VARCHAR(255) NULL,
                    SignatureHashSubPT VARCHAR(255) NULL,
                    SignatureVersionPT INT(11) NULL,
                    SubTotalCounter    INT(11) NULL,
                    UpdateScript       INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigCurrency (
                    Id                 INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Description        VARCHAR(255) NULL,
                    EuroConvertionRate DECIMAL(18,6) NULL,
                    Symbol             VARCHAR(255) NULL,
                    SymbolPosition     INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigDocumentsCounters (
                    Id         INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    CheckSum   VARCHAR(255) NULL,
                    Counter    INT(11) NULL,
                    DocumentId INT(11) NULL,
                    SerieId    INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigDocumentsPrinters (
                    Id           INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    FunctionName VARCHAR(255) NULL,
                    PrinterID    INT(11) NULL,
                    Report       VARCHAR(255) NULL,
                    TerminalId   INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigDocumentsSeries (
                    Id                  INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Description         VARCHAR(255) NULL,
                    Manual              TINYINT(1) NULL,
                    Inactive            TINYINT(1) NULL,
                    Rectifying          TINYINT(1) NULL,
                    SyncStamp           TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP,
                    EACCode             VARCHAR(255) NULL,
                    CashRegime          INT(11) NULL,
                    SourceBilling       INT(11) NULL,
                    CertificationNumber INT(11) NULL,
                    Ral                 VARCHAR(255) NULL,
                    Offline             TINYINT(1) NULL,
                    InitialDate         DATETIME NULL,
                    FinalDate           DATETIME NULL,
                    NewSerieId          INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigDocumentsTypes (
                    Id                  INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    CheckingAccountFlow INT(11) NULL,
                    Description         VARCHAR(255) NULL,
                    EntityType          INT(11) NULL,
                    StockFlow           INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigItemsTypes (
                    Id          INT(11) NOT NULL PRIMARY KEY,
                    Description VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigItemsUnits (
                    Id          INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Description VARCHAR(255) NULL,
                    UseFormula  TINYINT(1) NULL,
                    Formula     VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigPaymentTypes (
                    Id               INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Description      VARCHAR(255) NULL,
                    RequiresExchange TINYINT(1) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigPrinters (
                    Id                  INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    ConfigId            INT(11) NULL,
                    Driver              VARCHAR(255) NULL,
                    DriverId            INT(11) NULL,
                    InvertPrinting      VARCHAR(255) NULL,
                    Port                VARCHAR(255) NULL,
                    ReportConfiguration VARCHAR(255) NULL,
                    Terminal            INT(11) NULL,
                    UsePrinter          TINYINT(1) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigSalePoints (
                    Id                 INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    ConfigId           INT(11) NULL,
                    DefaultPaymentType INT(11) NULL,
                    DefaultRetailPrice DECIMAL(18,6) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigSaleZones (
                    Id          INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Description VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigSaleZonesAreaObjects (
                    Id                 INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    CustomerKeyId      VARCHAR(25) NULL,
                    Description        VARCHAR(255) NULL,
                    LoginDate          DATETIME NULL,
                    LogoutDate         DATETIME NULL,
                    SaleZoneAreaId     INT(11) NULL,
                    ServiceTxSuspended TINYINT(1) NULL,
                    Status             INT(11) NULL,
                    SubTotalReference  VARCHAR(255) NULL,
                    Total              DECIMAL(18,6) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigSaleZonesAreaObjectsHistory (
                    Id             INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    CustomerKeyId  VARCHAR(25) NULL,
                    Description    VARCHAR(255) NULL,
                    LoginDate      DATETIME NULL,
                    LogoutDate     DATETIME NULL,
                    SaleZoneAreaId INT(11) NULL,
                    SessionDate    DATETIME NULL,
                    Status         INT(11) NULL,
                    Total          DECIMAL(18,6) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigSaleZonesAreas (
                    Id          INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    SaleZoneId  INT(11) NULL,
                    Description VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigTaxes (
                    Id                  INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Description         VARCHAR(255) NULL,
                    DocumentDescription VARCHAR(200) NULL,
                    Tax                 VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigTerminals (
                    Id                       INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Description              VARCHAR(255) NULL,
                    Shift                    INT(11) NULL,
                    DefaultObjectId          INT(11) NULL,
                    DefaultUserId            INT(11) NULL,
                    CloseAccountEmail        INT(11) NULL,
                    InitialPage              INT(11) NULL,
                    HasX64Device             TINYINT(1) NULL,
                    PrintSystemTimerTick     INT(11) NULL,
                    DocumentSerie            INT(11) NULL,
                    NumDocCX                 INT(11) NULL,
                    DrawerPort               VARCHAR(255) NULL,
                    DisplayPort              VARCHAR(255) NULL,
                    DrawerDriver             INT(11) NULL,
                    DisplayDriver            INT(11) NULL,
                    TradeBalancePort         VARCHAR(255) NULL,
                    TradeBalanceDriver       INT(11) NULL,
                    BackupPath               VARCHAR(255) NULL,
                    ExternalExe              VARCHAR(255) NULL,
                    PrintOnline              TINYINT(1) NULL,
                    HideBCInput              TINYINT(1) NULL,
                    CloseAccountEmailSubject VARCHAR(255) NULL,
                    CloseAccountEmailBody    TEXT NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS XConfigWarehouses (
                    id          INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    Description VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS AdvancedDiscountSettings (
                    Id                 VARCHAR(50) NOT NULL PRIMARY KEY,
                    AffectedObjectId   VARCHAR(50) NOT NULL,
                    AffectedObjectType INT(11) NOT NULL DEFAULT 0,
                    Changes            INT(11) NOT NULL DEFAULT 0,
                    Amount             DECIMAL(18,6) NOT NULL DEFAULT 0,
                    Data               TEXT NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS MenuAuxiliaryData (
                    Guid             VARCHAR(50) NOT NULL PRIMARY KEY,
                    NetPrice         DECIMAL(18,6) NOT NULL DEFAULT 0,
                    TaxIncludedPrice DECIMAL(18,6) NOT NULL DEFAULT 0,
                    TableId          INT(11) NOT NULL DEFAULT 0
                );";

            return commands;
        }

        /// <summary>
        /// The configuration row of this installation (IniFile.ConfigID) and its currency, which
        /// the later steps complete: both are created empty here, with the counters at zero.
        /// </summary>
        public override string GetPostExecuteCommands()
        {
            return "INSERT IGNORE INTO XConfig (Id, DefaultCurrency, DefaultPaymentType, DefaultSerie, InvoiceCounter, OrderCounter, SubTotalCounter, Session) VALUES (" +
                   RalnoRa.Utils.IniFile.ConfigID.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", 1, 1, 1, 0, 0, 0, 1);" +
                   "INSERT IGNORE INTO XConfigCurrency (Id, Description, EuroConvertionRate, Symbol, SymbolPosition) VALUES (1, 'Euro', 1, '€', 1);";
        }
    }
}
