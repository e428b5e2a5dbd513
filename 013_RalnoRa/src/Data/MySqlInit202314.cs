using System.Collections.Generic;

namespace RalnoRa.Data
{
    /// <summary>
    /// Upgrade step for version 202314: creates AgtTransactionHistory, CloudwareIntegrationId,
    /// CloudwareIntegrationPayments, DocumentsBodysExtraInfo, EmailConfigurationUsage,
    /// Fiscalnumberinvalidations, IcBoxEventLog, ItemAttributeDetails, ItemContractDetail, ItemContractRecord,
    /// ItemContractDetailRecord,
    /// ManualItemPriceChanges, Mobileexternalpaymentdetails, PersonalDataExportLog, Pixpaymentdetails, Pixtransactions,
    /// Teftransactiondetails,
    /// TerminalDocDefaultsConfig, DokPrinters (the back office's coupon printers), OrderStatus (the kitchen status of order lines), and adds the columns, that the program reads and writes and no
    /// other step makes.
    /// </summary>
    public class MySqlInit202314 : DatabaseInitializerBase
    {
        public MySqlInit202314(MySqlDA db) : base(db, DbScriptRunFromVersion.Version202314) { }

        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbInt("XDfree01", "Id", true));
            AddDatabaseColumn(new DbInt("XDfree02", "Id", true));
            AddDatabaseColumn(new DbInt("XDfree03", "Id", true));
            AddDatabaseColumn(new DbInt("ItemBatchDetail", "BatchTypeId", true));
            AddDatabaseColumn(new DbVarchar("ItemBatchDetail", "DocumentGuid", 50, true, null));
            AddDatabaseColumn(new DbVarchar("XConfigDocumentsTypes", "DocumentOrder", 255, true, null));
            AddDatabaseColumn(new DbVarchar("XConfigDocumentsTypes", "MandatoryExtraReference", 255, true, null));
            AddDatabaseColumn(new DbDecimal("XConfigDocumentsTypes", "ShowCostChanges", 18, 6, true, null));
            AddDatabaseColumn(new DbVarchar("XConfigPaymentTypes", "BrPaymentTypeDescription", 255, true, null));
            AddDatabaseColumn(new DbInt("XConfigPaymentTypes", "BrPaymentTypeId", true));
            AddDatabaseColumn(new DbInt("XConfigPaymentTypes", "BrPaymentTypeProviderId", true));
            AddDatabaseColumn(new DbDecimal("XConfigPaymentTypes", "GenerateMBReference", 18, 6, true, null));
            AddDatabaseColumn(new DbVarchar("DeliveryStatus", "CustomerKeyId", 100, true, null));
            AddDatabaseColumn(new DbDecimal("DeliveryStatus", "LineDiscountsValue", 18, 6, true, null));
            AddDatabaseColumn(new DbBool("DeliveryStatus", "IsSchedule", true, "0"));
            AddDatabaseColumn(new DbBool("XConfigDocumentsPrinters", "SaveDocuments", true, "0"));
            AddDatabaseColumn(new DbVarchar("DeliveryStatus", "PlatformExtraInfo", 255, true, null));
            AddDatabaseColumn(new DbInt("DeliveryConfig", "IdAddressType", true));
            AddDatabaseColumn(new DbInt("SalesNFCe", "documenttype", true));
            AddDatabaseColumn(new DbInt("SalesNFCe", "trycount", true));
            AddDatabaseColumn(new DbInt("SalesNFCe", "eventcount", true));
            AddDatabaseColumn(new DbDecimal("DocumentsReferences", "deductedNet", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("DocumentsReferences", "deductedGross", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("DocumentsReferences", "deducted", 18, 6, true, null));
            AddDatabaseColumn(new DbVarchar("ItemStock", "AttributeCode", 255, true, null));
            AddDatabaseColumn(new DbVarchar("DocumentsHeadersExtraData", "CustomerIdentificationIssuerCountry", 255, true, null));
            AddDatabaseColumn(new DbVarchar("DocumentsHeadersExtraData", "CustomerIdentificationNumber", 50, true, null));
            AddDatabaseColumn(new DbVarchar("DocumentsHeadersExtraData", "CustomerResidenceCountry", 255, true, null));
            AddDatabaseColumn(new DbInt("DocumentsHeadersExtraData", "IdentificationDocumentType", true));
            AddDatabaseColumn(new DbDateTime("DocumentsHeadersExtraData", "CustomerBirthDate", true));
            AddDatabaseColumn(new DbVarchar("DocumentsHeadersExtraData", "DownloadUrl", 255, true, null));
            AddDatabaseColumn(new DbVarchar("DocumentsHeadersExtraData", "CloudWareId", 50, true, null));
            AddDatabaseColumn(new DbDateTime("DocumentsHeadersExtraData", "CloudWareDate", true));
            AddDatabaseColumn(new DbBool("DocumentsHeadersExtraData", "IsPublicEntity", true, "0"));
            AddDatabaseColumn(new DbBool("DocumentsHeadersExtraData", "WasSubmitted", true, "0"));
            AddDatabaseColumn(new DbVarchar("DocumentsHeadersExtraData", "CommitmentCode", 50, true, null));
            AddDatabaseColumn(new DbVarchar("DocumentsHeadersExtraData", "ContractDocumentReference", 255, true, null));
            AddDatabaseColumn(new DbBool("BusinessAccountLedger", "IsReconciled", true, "0"));
            AddDatabaseColumn(new DbInt("XConfigTaxesGroups", "Id", true));
            AddDatabaseColumn(new DbBool("InvoicePaymentDetails", "IsCheckingAccount", true, "0"));
            AddDatabaseColumn(new DbBool("DigitalArchive", "SystemArchive", true, "0"));
            AddDatabaseColumn(new DbMediumBlob("DigitalArchive", "Content", true, null));
            AddDatabaseColumn(new DbInt("Itemstaxesbrasil", "Cfop", true));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "IcmsTax", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "PisOutTax", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "CofinsOutTax", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "FcpTax", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "FcpSTTax", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "RedBCTax", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "MVASTTax", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "RedBCSTTax", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "ICMSSTTax", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "DifTax", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "CredSNTax", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "STTax", 18, 6, true, null));
            AddDatabaseColumn(new DbVarchar("Itemstaxesbrasil", "IbsCbsCstCode", 255, true, null));
            AddDatabaseColumn(new DbVarchar("Itemstaxesbrasil", "IbsCbsClassificationCode", 255, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "IbsStateRate", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "IbsMunicipalityRate", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "CbsFederalRate", 18, 6, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "IsFederalRate", 18, 6, true, null));
            AddDatabaseColumn(new DbInt("PromoObject", "DiscountType", false, "0"));
            AddDatabaseColumn(new DbInt("PromoObject", "PriceLine", false, "0"));
            AddDatabaseColumn(new DbDecimal("PromoObject", "FixedPrice", 18, 6, false, "0"));
            AddDatabaseColumn(new DbVarchar("Entities", "AddressLine2", 300, true, null));
            AddDatabaseColumn(new DbVarchar("Entities", "PortNumber", 20, true, null));
            AddDatabaseColumn(new DbVarchar("Entities", "Neighborhood", 100, true, null));
            AddDatabaseColumn(new DbVarchar("Entities", "Complement", 255, true, null));
            AddDatabaseColumn(new DbVarchar("Entities", "Reference", 255, true, null));
            AddDatabaseColumn(new DbInt("Entities", "DeliveryRegionId", false, "0"));
            AddDatabaseColumn(new DbInt("Entities", "MunicipalCode", false, "0"));
            AddDatabaseColumn(new DbBool("Entities", "ElectronicInvoice", false, "0"));
            AddDatabaseColumn(new DbInt("Entities", "DocumentType", false, "-1"));
            AddDatabaseColumn(new DbInt("Entities", "FEAPBroker", false, "0"));
            AddDatabaseColumn(new DbVarchar("Entities", "IdentificationIssuerCountry", 2, true, null));
            AddDatabaseColumn(new DbVarchar("Entities", "ForgetfulnessReason", 500, true, null));
            AddDatabaseColumn(new DbDecimal("Itemstaxesbrasil", "IpiTax", 18, 6, true, null));
            AddDatabaseColumn(new DbInt("XConfigPrinters", "Redirected", true));
            AddDatabaseColumn(new DbBool("XConfigTerminals", "DirectBarcode", true, "0"));
            AddDatabaseColumn(new DbBool("BoardZones", "InitialUserOnly", false, "0"));
            AddDatabaseColumn(new DbInt("Users", "DefaultAccountId", false, "0"));

            return ColumnCreationDictionary;
        }

        /// <summary>
        /// CREATE TABLE IF NOT EXISTS leaves a table that is already there as it is.
        /// </summary>
        public override string GetExecuteCommands()
        {
            string commands = string.Empty;

            commands += @"CREATE TABLE IF NOT EXISTS AgtTransactionHistory (
                    Count            INT(11) NULL,
                    CreateDate       BIGINT(20) NULL,
                    DocId            INT(11) NULL,
                    DocNumber        INT(11) NULL,
                    DocStatus        VARCHAR(255) NULL,
                    DocType          INT(11) NULL,
                    DocumentGuid     VARCHAR(50) NULL,
                    ErrorDescription VARCHAR(500) NULL,
                    RequestId        INT(11) NULL,
                    SerieId          INT(11) NULL,
                    SubmissionId     INT(11) NULL,
                    SynTimestamp     TIMESTAMP NULL DEFAULT CURRENT_TIMESTAMP
                );";
            commands += @"CREATE TABLE IF NOT EXISTS CloudwareIntegrationId (
                    EntityId    INT(11) NULL,
                    EntityKeyId VARCHAR(25) NULL,
                    EntityType  INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS CloudwareIntegrationPayments (
                    DocGuid   VARCHAR(50) NULL,
                    PaymentId INT(11) NULL
                );";
            // An eco tax's calculation type, beside its complement row (whose copy, ItemProvider.CopyComplements, takes its four columns).
            commands += @"CREATE TABLE IF NOT EXISTS ItemsComplementsCalculationTypes (
                    ItemKeyId       VARCHAR(25) NOT NULL,
                    ComplementKeyId VARCHAR(25) NOT NULL,
                    CalculationType INT(11) NOT NULL DEFAULT 0,
                    PRIMARY KEY (ItemKeyId, ComplementKeyId)
                );";
            commands += @"CREATE TABLE IF NOT EXISTS DocumentsBodysExtraInfo (
                    DocumentGuid VARCHAR(50) NULL,
                    ExtraCost    DECIMAL(18,6) NULL,
                    Guid         VARCHAR(50) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS EmailConfigurationUsage (
                    EmailConfigurationId VARCHAR(36) NULL,
                    EntityId             INT(11) NULL,
                    EntityTypeId         INT(11) NULL,
                    FunctionId           INT(11) NULL,
                    Layout               VARCHAR(255) NULL,
                    Recipients           VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS IcBoxEventLog (
                    AnswerTime     DATETIME NULL,
                    ConnectionInfo VARCHAR(255) NULL,
                    ConnectionType INT(11) NULL,
                    Duration       VARCHAR(255) NULL,
                    LineID         INT(11) NULL,
                    Number         INT(11) NULL,
                    OsDate         DATETIME NULL,
                    Terminal       INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ItemAttributeDetails (
                    AttributeCode      VARCHAR(255) NULL,
                    DetailGuid         VARCHAR(50) NULL,
                    DocumentGuid       VARCHAR(50) NULL,
                    StockAttributeCode VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ItemContractDetail (
                    ItemKeyId      VARCHAR(25) NOT NULL,
                    DetailType     INT(11) NOT NULL DEFAULT 0,
                    ComponentKeyId VARCHAR(25) NOT NULL,
                    MaxQuantity    DECIMAL(18,6) NOT NULL DEFAULT 0,
                    `MaxValue`     DECIMAL(18,6) NOT NULL DEFAULT 0,
                    INDEX ItemKeyIdX (ItemKeyId)
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ItemContractRecord (
                    Guid             VARCHAR(50) NOT NULL PRIMARY KEY,
                    DocumentGuid     VARCHAR(50) NOT NULL,
                    DocumentBodyGuid VARCHAR(50) NOT NULL,
                    ItemKeyId        VARCHAR(25) NOT NULL DEFAULT '',
                    EntityKeyId      VARCHAR(25) NOT NULL DEFAULT '',
                    RecordDate       DATETIME NULL,
                    ExpirationDate   DATETIME NULL,
                    Quantity         DECIMAL(18,6) NOT NULL DEFAULT 0,
                    `MaxValue`       DECIMAL(18,6) NOT NULL DEFAULT 0,
                    TotalValue       DECIMAL(18,6) NOT NULL DEFAULT 0,
                    TaxInclude       TINYINT(1) NOT NULL DEFAULT 0,
                    CloseOnFirstUse  TINYINT(1) NOT NULL DEFAULT 0,
                    FullyCharged     TINYINT(1) NOT NULL DEFAULT 0,
                    Credited         TINYINT(1) NOT NULL DEFAULT 0,
                    Active           TINYINT(1) NOT NULL DEFAULT 1,
                    INDEX EntityKeyIdX (EntityKeyId)
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ItemContractDetailRecord (
                    Guid           VARCHAR(50) NOT NULL PRIMARY KEY,
                    RecordGuid     VARCHAR(50) NOT NULL,
                    ItemKeyId      VARCHAR(25) NOT NULL DEFAULT '',
                    DetailType     INT(11) NOT NULL DEFAULT 0,
                    ComponentKeyId VARCHAR(25) NOT NULL DEFAULT '',
                    MaxQuantity    DECIMAL(18,6) NOT NULL DEFAULT 0,
                    `MaxValue`     DECIMAL(18,6) NOT NULL DEFAULT 0,
                    TotalQuantity  DECIMAL(18,6) NOT NULL DEFAULT 0,
                    TotalValue     DECIMAL(18,6) NOT NULL DEFAULT 0,
                    INDEX RecordGuidX (RecordGuid)
                );";
            commands += @"CREATE TABLE IF NOT EXISTS ManualItemPriceChanges (
                    ItemKeyId VARCHAR(25) NOT NULL DEFAULT '',
                    AttributeCode VARCHAR(255) NOT NULL DEFAULT '',
                    OldPurchaseNetPrice DECIMAL(18,6) NOT NULL DEFAULT 0,
                    OldPurchasePrice DECIMAL(18,6) NOT NULL DEFAULT 0,
                    PurchaseNetPrice DECIMAL(18,6) NULL,
                    PurchasePrice DECIMAL(18,6) NOT NULL DEFAULT 0,
                    PriceLine INT NOT NULL DEFAULT 0,
                    UserId INT NOT NULL DEFAULT 0,
                    Terminal INT NOT NULL DEFAULT 0,
                    ChangeDate DATETIME NULL,
                    INDEX ItemKeyIdX (ItemKeyId)
                );";
            commands += @"CREATE TABLE IF NOT EXISTS PersonalDataExportLog (
                    Id            INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    FileExtension VARCHAR(255) NULL,
                    OSDate        DATETIME NULL,
                    Terminal      INT(11) NULL,
                    UserId        INT(11) NULL,
                    ViewId        VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS Fiscalnumberinvalidations (
                    Id                INT(11) NOT NULL AUTO_INCREMENT PRIMARY KEY,
                    AuthorizationDate DATETIME NULL,
                    ProtocolNumber    VARCHAR(255) NULL,
                    StartNumber       INT(11) NULL,
                    EndNumber         INT(11) NULL,
                    DocType           INT(11) NULL,
                    SerieId           INT(11) NULL,
                    Environment       INT(11) NULL,
                    Justification     VARCHAR(255) NULL,
                    Terminal          INT(11) NULL,
                    UserId            INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS Mobileexternalpaymentdetails (
                    Guid                   VARCHAR(50) NULL,
                    DocumentGuid           VARCHAR(50) NULL,
                    TransactionId          VARCHAR(255) NULL,
                    Total                  DECIMAL(18,6) NULL,
                    PaymentTypeId          INT(11) NULL,
                    CompletedAt            DATETIME NULL,
                    AuthorizationCode      VARCHAR(255) NULL,
                    CardBrandName          VARCHAR(255) NULL,
                    MerchantDocumentNumber VARCHAR(255) NULL,
                    AcquirerPaymentMethod  VARCHAR(255) NULL,
                    AcquirerDocumentNumber VARCHAR(255) NULL,
                    AcquirerName           VARCHAR(255) NULL,
                    TerminalId             VARCHAR(255) NULL,
                    Instalment             INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS Pixpaymentdetails (
                    Amount             DECIMAL(18,6) NULL,
                    DocumentNumber     INT(11) NULL,
                    DocumentSerieId    INT(11) NULL,
                    DocumentTypeId     INT(11) NULL,
                    Guid               VARCHAR(50) NULL,
                    PixTransactionGuid VARCHAR(50) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS Pixtransactions (
                    Amount           DECIMAL(18,6) NULL,
                    DocumentGuid     VARCHAR(50) NULL,
                    EndToEndId       VARCHAR(35) NULL,
                    EntityKeyId      VARCHAR(25) NULL,
                    ErrorMessage     VARCHAR(255) NULL,
                    ExpirationDate   DATE NULL,
                    Guid             VARCHAR(50) NULL,
                    IdTransaction    VARCHAR(255) NULL,
                    Location         VARCHAR(100) NULL,
                    PayerInformation VARCHAR(255) NULL,
                    PixKey           VARCHAR(255) NULL,
                    QRCode           TEXT NULL,
                    Status           INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS Teftransactiondetails (
                    AcquirerCnpj          VARCHAR(255) NULL,
                    Amount                DECIMAL(18,6) NULL,
                    AuthorizationCode     VARCHAR(255) NULL,
                    CardBrand             VARCHAR(255) NULL,
                    CreatedAt             VARCHAR(255) NULL,
                    DocumentGuid          VARCHAR(50) NULL,
                    Guid                  VARCHAR(50) NULL,
                    HostNsu               VARCHAR(255) NULL,
                    InvoiceIdentification VARCHAR(255) NULL,
                    Nsu                   VARCHAR(255) NULL,
                    PaymentTypeId         INT(11) NULL,
                    Status                INT(11) NULL,
                    TefCounter            INT(11) NULL,
                    TefOperation          VARCHAR(255) NULL,
                    TotalServiceTax       DECIMAL(18,6) NULL,
                    UserId                INT(11) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS TerminalDocDefaultsConfig (
                    SerieId       INT(11) NULL,
                    Guid          VARCHAR(50) NULL,
                    TerminalId    INT(11) NULL,
                    DocId         INT(11) NULL,
                    SalesmanId    INT(11) NULL,
                    PaymentTypeId INT(11) NULL,
                    PriceLine     INT(11) NULL,
                    WarehouseId   INT(11) NULL,
                    Observations  VARCHAR(255) NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS FeCancelDetail (
                    Id                   INT(11) PRIMARY KEY AUTO_INCREMENT,
                    DocumentGuid         VARCHAR(50) NOT NULL,
                    OriginalDocumentGuid VARCHAR(50) NOT NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS RecordAudit (
                    Id               INT(11) PRIMARY KEY AUTO_INCREMENT,
                    EntityType       VARCHAR(255) NULL,
                    EntityIdentifier VARCHAR(255) NULL,
                    Operation        INT(11) NULL,
                    UserId           INT(11) NULL,
                    Terminal         INT(11) NULL,
                    OperationDate    DATETIME NULL
                );";
            commands += @"CREATE TABLE IF NOT EXISTS OrderStatus (
                    Id          INT(11) NULL,
                    DocBodyGuid VARCHAR(50) NULL,
                    Time        DATETIME NULL,
                    Status      INT(11) NULL DEFAULT 0
                );";
            commands += @"CREATE TABLE IF NOT EXISTS DokPrinters (
                    Id          INT(11) PRIMARY KEY AUTO_INCREMENT,
                    TerminalId  INT(11) NULL,
                    Description VARCHAR(255) NULL,
                    DriverId    INT(11) NULL,
                    Port        VARCHAR(255) NULL
                );";

            return commands;
        }

        public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
    }
}
