-- Schema of the SQLite database: the same tables and columns the MySQL init steps
-- (MySqlDA.GetInitList) create, in SQLite types. SqliteDA.InitializeDatabase creates the
-- tables that are missing and adds the columns a table lacks. <<TERMINAL>> is the terminal
-- number (each terminal has its own TmpDocumentsBodys table).

CREATE TABLE IF NOT EXISTS Accessories (
    Description VARCHAR(255) NOT NULL,
    IsCommon BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (Description)
);

CREATE TABLE IF NOT EXISTS AccountCategories (
    Id INT NOT NULL,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    Name VARCHAR(50) NOT NULL DEFAULT '',
    IdParent INT NOT NULL DEFAULT 0,
    PictureId VARCHAR(255),
    ThumbId VARCHAR(255),
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS AccountHeadings (
    Id INT NOT NULL,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    Name VARCHAR(50) NOT NULL DEFAULT '',
    PictureId VARCHAR(255),
    ThumbId VARCHAR(255),
    DefaultBalanceType INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS AccountType (
    Id INT NOT NULL,
    Description VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS AddressType (
    Id INT NOT NULL,
    Description VARCHAR(200) NOT NULL DEFAULT '',
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS AdvancedDiscount (
    Id VARCHAR(50) NOT NULL,
    Active BOOLEAN NOT NULL DEFAULT 0,
    Description VARCHAR(255),
    IncludedTerminals VARCHAR(45),
    DiscountOrder INT,
    Cumulative BOOLEAN,
    StartDate DATETIME,
    EndDate DATETIME,
    Target TEXT,
    HasPreCompiledObject BOOLEAN,
    PreCompiledObjectType VARCHAR(45),
    Object TEXT,
    AppliedTo VARCHAR(255),
    WeekDaysAvailability VARCHAR(255),
    TargetObject VARCHAR(255),
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS AdvancedDiscountSettings (
    Id VARCHAR(50) NOT NULL,
    AffectedObjectId VARCHAR(50) NOT NULL DEFAULT '',
    AffectedObjectType INT NOT NULL DEFAULT 0,
    Changes INT NOT NULL DEFAULT 0,
    Amount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Data TEXT,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS AgtTransactionHistory (
    Count INT,
    CreateDate BIGINT,
    DocId INT,
    DocNumber INT,
    DocStatus INT NOT NULL DEFAULT 0,
    DocType INT,
    DocumentGuid VARCHAR(50),
    ErrorDescription VARCHAR(500),
    RequestId INT,
    SerieId INT,
    SubmissionId INT,
    SynTimestamp DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS Appointment (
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
    ReminderInfo TEXT,
    RecurrenceInfo TEXT,
    ResourceId INT,
    EntityKeyID VARCHAR(25),
    EntityType VARCHAR(100),
    InterventionGuid VARCHAR(50),
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS AppointmentResources (
    AppointmentId INT NOT NULL,
    ResourceId INT NOT NULL,
    PRIMARY KEY (AppointmentId, ResourceId)
);

CREATE TABLE IF NOT EXISTS AppTasks (
    Guid VARCHAR(50) NOT NULL,
    Description VARCHAR(100),
    TaskType VARCHAR(100) NOT NULL DEFAULT '',
    ExecutionDate DATETIME,
    Data TEXT,
    Status INT NOT NULL DEFAULT 0,
    Notify BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS AssetsGroupPermissions (
    Guid VARCHAR(50) NOT NULL DEFAULT '',
    GroupId INT
);

CREATE TABLE IF NOT EXISTS AssistanceTypes (
    KeyId VARCHAR(10) NOT NULL,
    Description VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS BankAccounts (
    Id INT NOT NULL,
    BankAccountType INT NOT NULL DEFAULT 0,
    EntityKeyId VARCHAR(255) NOT NULL DEFAULT '',
    Description VARCHAR(255),
    Country VARCHAR(20),
    CABank VARCHAR(20),
    CAAgency VARCHAR(20),
    CASimpleAccount VARCHAR(20),
    CheckDigit VARCHAR(20),
    IBAN VARCHAR(50),
    BankName VARCHAR(255),
    SwiftCode VARCHAR(20),
    Password VARCHAR(20),
    RemittanceAccount BOOLEAN,
    Suffix INT,
    SuffixStandard58 INT,
    DefaultPayments BOOLEAN,
    LocalInstrumentCode INT NOT NULL DEFAULT 0,
    Holder VARCHAR(255),
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS BankReceipt (
    Document VARCHAR(50) NOT NULL,
    Remittance VARCHAR(50),
    Status INT,
    BankAccount INT,
    EntityBankAccount INT,
    DirectDebitId VARCHAR(35),
    PRIMARY KEY (Document)
);

CREATE TABLE IF NOT EXISTS BankReceiptHistory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Guid VARCHAR(50) NOT NULL DEFAULT '',
    MovimentationDate DATETIME,
    MovimentationHour TEXT,
    Status INT,
    NewStatus INT,
    RemittanceGuid VARCHAR(50),
    Observations VARCHAR(500),
    FileName VARCHAR(100),
    UserId INT
);

CREATE TABLE IF NOT EXISTS BankRemittance (
    Guid VARCHAR(50) NOT NULL,
    Type INT,
    Serie INT,
    Number INT,
    Date DATETIME,
    Bank INT,
    Observation VARCHAR(255),
    Total DECIMAL(18,6),
    Deleted BOOLEAN NOT NULL DEFAULT 0,
    Exported BOOLEAN NOT NULL DEFAULT 0,
    SequenceType INT,
    LocalInstrumentCode INT,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS BankRemittanceBodys (
    DocumentGuid VARCHAR(50) NOT NULL DEFAULT '',
    ReceiptGuid VARCHAR(50) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS BarPrices (
    Id INT NOT NULL,
    PriceId INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS BatchType (
    Id INT NOT NULL,
    Description VARCHAR(200) NOT NULL DEFAULT '',
    HasExpirationDate BOOLEAN NOT NULL DEFAULT 0,
    HasProductionDate BOOLEAN NOT NULL DEFAULT 0,
    MinimumExpirationDays INT,
    MovementType INT,
    MovementSugestion INT,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS BoardZones (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Terminal INT,
    Description VARCHAR(200),
    InitialValue INT,
    FinalValue INT,
    ItemPrice INT,
    Employees VARCHAR(255),
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    UseAlternativeTax BOOLEAN NOT NULL DEFAULT 0,
    Terminals VARCHAR(255),
    InitialUserOnly BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS BusinessAccountBudget (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    BudgetId INT NOT NULL DEFAULT 0,
    Year INT NOT NULL DEFAULT 0,
    EntityId INT NOT NULL DEFAULT 0,
    EntityDescription VARCHAR(255) NOT NULL DEFAULT '',
    M1 DECIMAL(18,6) NOT NULL DEFAULT 0,
    M2 DECIMAL(18,6) NOT NULL DEFAULT 0,
    M3 DECIMAL(18,6) NOT NULL DEFAULT 0,
    M4 DECIMAL(18,6) NOT NULL DEFAULT 0,
    M5 DECIMAL(18,6) NOT NULL DEFAULT 0,
    M6 DECIMAL(18,6) NOT NULL DEFAULT 0,
    M7 DECIMAL(18,6) NOT NULL DEFAULT 0,
    M8 DECIMAL(18,6) NOT NULL DEFAULT 0,
    M9 DECIMAL(18,6) NOT NULL DEFAULT 0,
    M10 DECIMAL(18,6) NOT NULL DEFAULT 0,
    M11 DECIMAL(18,6) NOT NULL DEFAULT 0,
    M12 DECIMAL(18,6) NOT NULL DEFAULT 0,
    T1 INT NOT NULL DEFAULT 0,
    T2 INT NOT NULL DEFAULT 0,
    T3 INT NOT NULL DEFAULT 0,
    T4 INT NOT NULL DEFAULT 0,
    T5 INT NOT NULL DEFAULT 0,
    T6 INT NOT NULL DEFAULT 0,
    T7 INT NOT NULL DEFAULT 0,
    T8 INT NOT NULL DEFAULT 0,
    T9 INT NOT NULL DEFAULT 0,
    T10 INT NOT NULL DEFAULT 0,
    T11 INT NOT NULL DEFAULT 0,
    T12 INT NOT NULL DEFAULT 0,
    SecundaryId VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS BusinessAccountLedger (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    BusinessAccountId INT NOT NULL DEFAULT 0,
    CreationDate DATETIME,
    PaymentDate DATETIME,
    EntityType INT NOT NULL DEFAULT 0,
    EntityKeyId VARCHAR(255) NOT NULL DEFAULT '',
    AccountHeadingId INT NOT NULL DEFAULT 0,
    AccountCategoryId INT NOT NULL DEFAULT 0,
    BalanceType INT NOT NULL DEFAULT 0,
    Amount DECIMAL(18,6) NOT NULL DEFAULT 0,
    Comments VARCHAR(255) NOT NULL DEFAULT '',
    CurrencyId INT NOT NULL DEFAULT 0,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 0,
    DocReferences VARCHAR(255) NOT NULL DEFAULT '',
    DocumentTypeId INT NOT NULL DEFAULT 0,
    DocumentSerieId INT NOT NULL DEFAULT 0,
    DocumentNumber INT NOT NULL DEFAULT 0,
    IsManual INT NOT NULL DEFAULT 0,
    IsPending INT,
    FixedMovementId INT,
    OriginalTransferId INT,
    DocumentGuid VARCHAR(255),
    DocumentIsDeposited INT,
    PaymentDetailGuid VARCHAR(255),
    CreatedBy VARCHAR(55),
    PaymentTypeId INT DEFAULT 0,
    MovementType INT DEFAULT 0,
    IsReconciled BOOLEAN DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    CreationUserId INT NOT NULL DEFAULT 0,
    ApplicationSessionDate DATE
);

CREATE TABLE IF NOT EXISTS BusinessAccounts (
    Id INT NOT NULL,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    Name VARCHAR(50) NOT NULL DEFAULT '',
    Type INT NOT NULL DEFAULT 0,
    Balance DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    MaxBalance DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    WarningBalance DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Password VARCHAR(255),
    UserPermissions VARCHAR(510),
    AccountOwner INT,
    CreditorSchemeId VARCHAR(35) NOT NULL DEFAULT '',
    WorkingCapital DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CashierControl INT NOT NULL DEFAULT 0,
    DailySession BOOLEAN NOT NULL DEFAULT 0,
    Offline BOOLEAN NOT NULL DEFAULT 0,
    IsCashierBlocked BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS Cacextract (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    BalanceCredit DECIMAL(18,6),
    BalanceDebt DECIMAL(18,6),
    CurrencyId INT,
    CustomerKeyId VARCHAR(25),
    CustomerName VARCHAR(100),
    Description VARCHAR(255),
    DocNumber INT,
    ExpirationDate DATE,
    LicenseAdress VARCHAR(255),
    LicenseCity VARCHAR(255),
    LicenseCompanyName VARCHAR(255),
    LicenseCountry VARCHAR(255),
    LicensePostalCode VARCHAR(255),
    LicenseVat VARCHAR(255),
    MovementCredit DECIMAL(18,6),
    MovementDebt VARCHAR(255),
    RegisterDate DATE,
    SerieId INT,
    TotalBalanceCredit DECIMAL(18,6),
    TotalBalanceDebt DECIMAL(18,6),
    TotalMovementCredit DECIMAL(18,6),
    TotalMovementDebt DECIMAL(18,6),
    Type INT
);

CREATE TABLE IF NOT EXISTS CashierAccountSession (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    StartDate DATETIME,
    EndDate DATETIME,
    SalesmanId INT NOT NULL DEFAULT 0,
    CashierAccountId INT,
    IsSessionOwner BOOLEAN NOT NULL DEFAULT 0,
    OpenSalesmanId INT,
    CloseSalesmanId INT,
    Balance DECIMAL(18,6) NOT NULL DEFAULT 0,
    Guid VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS CashierAccountSessionDeclarations (
    CashierAccountSessionGuid VARCHAR(50) NOT NULL DEFAULT '',
    Amount DECIMAL(18,6) NOT NULL DEFAULT 0,
    PaymentGroupId INT NOT NULL DEFAULT 0,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    CurrencyId INT NOT NULL DEFAULT 0,
    PaymentTypeId INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS CashierDeclarationsCorrection (
    CashierAccountSessionGuid VARCHAR(50) NOT NULL DEFAULT '',
    BusinessAccountId INT NOT NULL DEFAULT 0,
    CorrectedUserId INT NOT NULL DEFAULT 0,
    CorrectedDate DATETIME,
    OriginalAmount DECIMAL(18,6) NOT NULL DEFAULT 0,
    CorrectedAmount DECIMAL(18,6) NOT NULL DEFAULT 0,
    PaymentGroupId INT NOT NULL DEFAULT 0,
    PaymentTypeId INT NOT NULL DEFAULT 0,
    CurrencyId INT NOT NULL DEFAULT 0,
    CorrectionReason VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS CheckingAccountCards (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Amount DECIMAL(18,6),
    CardNumber INT,
    CreationDate DATETIME,
    Description VARCHAR(255),
    ExpirationDate DATETIME,
    Flow INT,
    FlowType VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS CheckingAccountCustomers (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerKeyId VARCHAR(25) NOT NULL DEFAULT '',
    CustomerName VARCHAR(100) NOT NULL DEFAULT '',
    RegisterDate DATE,
    ExpirationDate DATE,
    SerieId INT,
    DocNumber INT NOT NULL DEFAULT 0,
    InternalNumber INT,
    Description VARCHAR(255),
    Total DECIMAL(18,6),
    Type VARCHAR(1),
    CurrencyId INT,
    DocumentTypeId INT DEFAULT 0,
    CurrencyRate DECIMAL(18,6) DEFAULT 1.000000,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    CloudSyncStamp DATETIME,
    MovementType INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS CloakRoom (
    Id INT NOT NULL,
    CardNumber INT NOT NULL DEFAULT 0,
    EmployeeId INT NOT NULL DEFAULT 0,
    SyncStamp DATETIME,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS CloudAccSync (
    SyncDate DATE NOT NULL,
    NeedSync INT NOT NULL DEFAULT 0,
    NeedUpdate INT NOT NULL DEFAULT 0,
    ExclusiveTerminal INT NOT NULL DEFAULT 0,
    ExpiryDate DATETIME,
    EntityType VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (SyncDate, EntityType)
);

CREATE TABLE IF NOT EXISTS CloudEventLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EventType VARCHAR(100) NOT NULL DEFAULT '',
    EventCategory VARCHAR(100) NOT NULL DEFAULT '',
    Date DATETIME,
    Message VARCHAR(1000) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS CloudSync (
    SyncDate DATETIME,
    EntityType VARCHAR(50) NOT NULL DEFAULT '',
    ExclusiveTerminal INT NOT NULL DEFAULT 0,
    ExpiryDate DATETIME,
    PRIMARY KEY (EntityType)
);

CREATE TABLE IF NOT EXISTS Cloudsyncdeleted (
    Guid VARCHAR(50) NOT NULL,
    EntityType VARCHAR(40) NOT NULL DEFAULT '',
    Content TEXT NOT NULL DEFAULT '',
    ExclusiveTerminal INT NOT NULL DEFAULT 0,
    ExpiryDate DATETIME,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS CloudwareIntegrationId (
    EntityId INT,
    EntityKeyId VARCHAR(25),
    EntityType INT
);

CREATE TABLE IF NOT EXISTS CloudwareIntegrationPayments (
    DocGuid VARCHAR(50),
    PaymentId INT
);

CREATE TABLE IF NOT EXISTS CommandExecutionLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserId INT NOT NULL DEFAULT 0,
    CommandId VARCHAR(255) NOT NULL DEFAULT '',
    ViewId VARCHAR(255) NOT NULL DEFAULT '',
    Terminal INT NOT NULL DEFAULT 0,
    OSDate DATETIME
);

CREATE TABLE IF NOT EXISTS CompositeDetail (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ComponentKeyId VARCHAR(25),
    DetailType INT,
    ItemAttributeCode VARCHAR(100),
    ItemKeyId VARCHAR(25),
    MaxRangedQuantity DECIMAL(18,6),
    MinRangedQuantity DECIMAL(18,6),
    Ordering VARCHAR(255),
    Quantity DECIMAL(18,6),
    QuantityType INT
);

CREATE TABLE IF NOT EXISTS Config (
    Id VARCHAR(100) NOT NULL,
    SecondaryId VARCHAR(50) NOT NULL,
    Data TEXT,
    Description VARCHAR(255),
    UserId INT,
    PermissionType INT DEFAULT 0,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    CloudSyncStamp DATETIME,
    PRIMARY KEY (Id, SecondaryId)
);

CREATE TABLE IF NOT EXISTS CovenantAgreementItems (
    Id VARCHAR(50) NOT NULL DEFAULT '',
    Reference VARCHAR(150) NOT NULL DEFAULT '',
    Description VARCHAR(250) NOT NULL DEFAULT '',
    Quantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    UnitPrice DECIMAL(18,6) NOT NULL DEFAULT 0,
    Discount DECIMAL(18,6),
    NetPrice DECIMAL(18,6) NOT NULL DEFAULT 0,
    TaxIncludedPrice DECIMAL(18,6) NOT NULL DEFAULT 0,
    ItemAttributeCode VARCHAR(100)
);

CREATE TABLE IF NOT EXISTS CovenantsAgreement (
    Id VARCHAR(50) NOT NULL,
    Name VARCHAR(150) NOT NULL DEFAULT '',
    Description VARCHAR(250) NOT NULL DEFAULT '',
    DocumentSerie INT NOT NULL DEFAULT 0,
    DocumentType INT NOT NULL DEFAULT 0,
    PeriodicityType INT NOT NULL DEFAULT 0,
    PeriodicityValue INT NOT NULL DEFAULT 0,
    PaymentMode INT,
    IsGlobal BOOLEAN NOT NULL DEFAULT 0,
    PriceType INT DEFAULT 0,
    WithTax BOOLEAN DEFAULT 0,
    DescriptionInDocument BOOLEAN NOT NULL DEFAULT 0,
    IgnoreCustomerDiscount BOOLEAN DEFAULT 0,
    DocumentTypeToConvert INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS CrmQuery (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserId INT NOT NULL DEFAULT 0,
    Type INT NOT NULL DEFAULT 0,
    Query TEXT,
    Description VARCHAR(50) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS CRM_History (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerKeyId VARCHAR(25),
    Date DATE,
    Task_Id INT NOT NULL DEFAULT 0,
    User INT NOT NULL DEFAULT 0,
    Obs VARCHAR(4000),
    state_id INT DEFAULT 0,
    incharge_user_id INT DEFAULT 0,
    end_date DATETIME,
    priority_id INT DEFAULT 0,
    Time DATETIME,
    EndTime DATETIME
);

CREATE TABLE IF NOT EXISTS Crm_priority (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    priority VARCHAR(40) DEFAULT ''
);

CREATE TABLE IF NOT EXISTS CRM_State (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    state VARCHAR(40) DEFAULT ''
);

CREATE TABLE IF NOT EXISTS CRM_Task (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name VARCHAR(4000) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS CustomerAddress (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerKeyId VARCHAR(100) NOT NULL DEFAULT '',
    Address VARCHAR(255) NOT NULL DEFAULT '',
    Number INT NOT NULL DEFAULT 0,
    Complement VARCHAR(150),
    Neighborhood VARCHAR(150) NOT NULL DEFAULT '',
    City VARCHAR(150) NOT NULL DEFAULT '',
    ZipCode VARCHAR(50),
    Reference VARCHAR(255),
    DeliveryRegionId INT
);

CREATE TABLE IF NOT EXISTS Customerbardiscount (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerKeyId VARCHAR(25),
    IdDesconto INT
);

CREATE TABLE IF NOT EXISTS CustomerCovenantAgreements (
    Id VARCHAR(50) NOT NULL,
    CovenantId VARCHAR(50) NOT NULL DEFAULT '',
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    AddressId INT NOT NULL DEFAULT 0,
    InicialDate DATETIME,
    FinalDate DATETIME,
    NextDate DATETIME,
    PaymentMode INT,
    LastProcessDate DATETIME,
    IgnoreCustomerDiscount BOOLEAN DEFAULT 0,
    IssueDirectDebit BOOLEAN NOT NULL DEFAULT 0,
    DebitDirectAccount VARCHAR(35),
    Inactive BOOLEAN NOT NULL DEFAULT 0,
    ExtraReference VARCHAR(50),
    ExtraReference2 VARCHAR(50),
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS CustomerDirectDebit (
    EndToEndId VARCHAR(35) NOT NULL,
    Description VARCHAR(255),
    MandateId VARCHAR(35),
    ExtraReference VARCHAR(35),
    DateOfSignature DATETIME,
    EntityKeyId VARCHAR(25),
    BusinessAccountId INT,
    EntityBankAccountId INT,
    Status INT,
    FRSTStatus BOOLEAN,
    PRIMARY KEY (EndToEndId)
);

CREATE TABLE IF NOT EXISTS CustomersBlackList (
    CustomerKeyId VARCHAR(25),
    EndDate DATETIME,
    Reason VARCHAR(255),
    SaleZoneAreaObjectId INT,
    StartDate DATETIME
);

CREATE TABLE IF NOT EXISTS CustomersContacts (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerKeyId VARCHAR(25) NOT NULL DEFAULT '',
    Name VARCHAR(50) NOT NULL DEFAULT '',
    Sex BOOLEAN,
    BirthDate DATE,
    Address VARCHAR(255),
    Phone1 VARCHAR(20),
    Phone2 VARCHAR(20),
    MobilePhone1 VARCHAR(20),
    MobilePhone2 VARCHAR(20),
    MobilePhone3 VARCHAR(20),
    Email1 VARCHAR(50),
    Email2 VARCHAR(50),
    Email3 VARCHAR(50),
    Obs VARCHAR(4000),
    PicturePath VARCHAR(512) NOT NULL DEFAULT '',
    Title VARCHAR(255),
    PostalCode VARCHAR(255),
    State VARCHAR(255),
    Position VARCHAR(255),
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    FaceBook VARCHAR(255),
    LinkedIn VARCHAR(255),
    Skype VARCHAR(255),
    EntityType INT DEFAULT 0,
    PictureId VARCHAR(255),
    ThumbId VARCHAR(255),
    Latitude VARCHAR(20),
    Longitude VARCHAR(20)
);

CREATE TABLE IF NOT EXISTS CXLog (
    CXLogID INTEGER PRIMARY KEY AUTOINCREMENT,
    CXMovNDOCCX INT NOT NULL DEFAULT 0,
    CXMovTerminal INT NOT NULL DEFAULT 0,
    CXMovDate DATE,
    CXMovTime VARCHAR(10) NOT NULL DEFAULT '',
    CXMovUser INT NOT NULL DEFAULT 0,
    Sales REAL NOT NULL DEFAULT 0,
    Declared REAL NOT NULL DEFAULT 0,
    Difference REAL NOT NULL DEFAULT 0,
    CXMovs DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CashierAccountSessionId INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS CXMov (
    CXMovDate DATE,
    CXMovNDOCCX INT,
    CXMovObs VARCHAR(255),
    CXMovTerminal INT,
    CXMovTime DATETIME,
    CXMovTypeID INT,
    CXMovUser INT,
    CXMovValue DECIMAL(18,6),
    PaymentId INT DEFAULT 0,
    Shift INT NOT NULL DEFAULT 1,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000
);

CREATE TABLE IF NOT EXISTS DataOperationLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    UserId INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    DataType VARCHAR(255) NOT NULL DEFAULT '',
    OperationFlags INT NOT NULL DEFAULT 0,
    KeyId VARCHAR(255) NOT NULL DEFAULT '',
    OSDate DATETIME,
    FullOperationLog BOOLEAN NOT NULL DEFAULT 0,
    ObjectState TEXT
);

CREATE TABLE IF NOT EXISTS Delivery (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TerminalId INT,
    CustomerId TEXT,
    EmployeeId INT,
    DeliveryEmployeeId INT,
    DocumentNumber INT,
    Total DECIMAL(18,6),
    CreationDate DATETIME,
    CloseDate DATETIME,
    DeliveryTaxItemId INT,
    Status INT,
    DocumentTypeId INT DEFAULT 1,
    SerieId INT DEFAULT 1,
    UNIQUE (Id)
);

CREATE TABLE IF NOT EXISTS DeliveryBlackList (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Phone VARCHAR(100) NOT NULL DEFAULT '',
    Description VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS DeliveryConfig (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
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
    BanCep4 VARCHAR(100) DEFAULT '',
    IsFindByCep INT NOT NULL DEFAULT 0,
    IsShowSubitemsMenu INT NOT NULL DEFAULT 0,
    IsDefaultPizzaMode INT NOT NULL DEFAULT 0,
    AllowMultiSelection BOOLEAN NOT NULL DEFAULT 0,
    IdAddressType INT,
    ForceUseDeliveryRegion BOOLEAN NOT NULL DEFAULT 0,
    DefaultDeliveryRegion INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS DeliveryItem (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ItemKeyId VARCHAR(100) NOT NULL DEFAULT '',
    Description VARCHAR(255) NOT NULL DEFAULT '',
    Quantity VARCHAR(20) NOT NULL DEFAULT '',
    Price VARCHAR(20) NOT NULL DEFAULT '',
    Type VARCHAR(20) NOT NULL DEFAULT '',
    Status VARCHAR(20) NOT NULL DEFAULT '',
    OrderNumber INT NOT NULL DEFAULT 0,
    GroupNumber INT NOT NULL DEFAULT 0,
    DeliveryStatusId INT NOT NULL DEFAULT 0,
    ProductionOrder INT DEFAULT 0,
    DetailGuid VARCHAR(36)
);

CREATE TABLE IF NOT EXISTS DeliveryRegion (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(100) NOT NULL DEFAULT '',
    Value DECIMAL(12,6) NOT NULL DEFAULT 0,
    Type INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS DeliveryStatus (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TerminalId INT NOT NULL DEFAULT 0,
    BoardNumber INT NOT NULL DEFAULT 0,
    DocNumber INT NOT NULL DEFAULT 0,
    DocSerie INT NOT NULL DEFAULT 0,
    DocType INT NOT NULL DEFAULT 0,
    DocOrderNumber INT NOT NULL DEFAULT 0,
    CustomerPhone VARCHAR(20) NOT NULL DEFAULT '',
    CustomerId INT NOT NULL DEFAULT 0,
    CustomerName VARCHAR(255),
    CustomerAddressId INT NOT NULL DEFAULT 0,
    CustomerAddress VARCHAR(255),
    CustomerObs VARCHAR(255),
    IsDelivery INT NOT NULL DEFAULT 0,
    DeliveryTaxId INT NOT NULL DEFAULT 0,
    DeliveryTaxValue DECIMAL(12,6) NOT NULL DEFAULT 0,
    PaymentTypeId VARCHAR(100) NOT NULL DEFAULT '',
    PaymentTypeValue VARCHAR(100) NOT NULL DEFAULT '',
    CustomerVat VARCHAR(20),
    SubtotalValue DECIMAL(12,6) NOT NULL DEFAULT 0,
    DiscountValue DECIMAL(12,6) NOT NULL DEFAULT 0,
    AnnulmentValue DECIMAL(12,6) NOT NULL DEFAULT 0,
    TotalValue DECIMAL(12,6) NOT NULL DEFAULT 0,
    ExchangeValue DECIMAL(12,6) NOT NULL DEFAULT 0,
    PaymentObs VARCHAR(255),
    EmployeeId INT NOT NULL DEFAULT 0,
    EmployeeName VARCHAR(255),
    DeliveryEmployeeId INT,
    DeliveryEmployeeName VARCHAR(255),
    DeliveryStatus INT NOT NULL DEFAULT 0,
    OrderDate DATETIME,
    DeliveryDate DATETIME,
    CloseDate DATETIME,
    ProductionTime INT,
    DeliveryTime INT,
    DiferenceValue DECIMAL(12,6) NOT NULL DEFAULT 0,
    IsDeliveryTax INT DEFAULT 1,
    IsCustomerVat INT DEFAULT 0,
    IsDiscountValue INT DEFAULT 1,
    ExternalOrderId VARCHAR(50),
    Type VARCHAR(255),
    ExtenderType VARCHAR(255),
    RepiqueValue DECIMAL(12,6) NOT NULL DEFAULT 0.000000,
    ExternalOrderId2 VARCHAR(50),
    SessionDate DATETIME,
    CustomerKeyId VARCHAR(100),
    LineDiscountsValue DECIMAL(18,6),
    IsSchedule BOOLEAN DEFAULT 0,
    PlatformExtraInfo VARCHAR(255),
    HeaderGuid VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS DetailItemAttributesMapping (
    DocumentGuid VARCHAR(50) NOT NULL DEFAULT '',
    DetailGuid VARCHAR(50) NOT NULL,
    ItemKeyId VARCHAR(25) NOT NULL DEFAULT '',
    AttributeId INT NOT NULL,
    AttributeValueId INT NOT NULL DEFAULT 0,
    ValueOrder INT NOT NULL DEFAULT 0,
    PRIMARY KEY (DetailGuid, AttributeId)
);

CREATE TABLE IF NOT EXISTS DigitalArchive (
    Guid VARCHAR(50) NOT NULL,
    Name VARCHAR(255) NOT NULL DEFAULT '',
    Extension VARCHAR(255) NOT NULL DEFAULT '',
    Description VARCHAR(255),
    Path VARCHAR(1500),
    CreationDate DATETIME,
    LastChange DATETIME,
    LastUserChange DATETIME,
    HashTag VARCHAR(255),
    CreationUserId INT,
    ExternalReferences TEXT,
    SystemArchive BOOLEAN DEFAULT 0,
    Content BLOB,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS DigitalArchiveDirectory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    FolderIdentifier VARCHAR(255) NOT NULL DEFAULT '',
    Name VARCHAR(255) NOT NULL DEFAULT '',
    IdParent INT NOT NULL DEFAULT 0,
    Path VARCHAR(1500) NOT NULL DEFAULT '',
    Type VARCHAR(255),
    CreationUserId INT,
    PermissionType INT,
    Caption VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS DirectDebitResponseFileHistory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name VARCHAR(100) NOT NULL DEFAULT '',
    Error VARCHAR(1000),
    Date DATETIME,
    UserId INT NOT NULL DEFAULT 0,
    ResumeData VARCHAR(1000) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS DocBodysCanceled (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCX INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    OrderNumber INT,
    SessionDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CreationDate DATETIME,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    SortNumber INT,
    SortLevel INT,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    ItemKeyId VARCHAR(25),
    ItemGroupId INT NOT NULL DEFAULT 0,
    ItemDescription VARCHAR(200),
    ItemType INT,
    Quantity DECIMAL(18,6),
    RetailPrice DECIMAL(18,6),
    TaxId INT NOT NULL DEFAULT 0,
    TaxValue DECIMAL(18,6),
    Discount VARCHAR(20),
    DiscountValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    Deleted BOOLEAN,
    DeletedDate DATETIME,
    Bar INT,
    DocumentTypeId INT DEFAULT 1,
    IdShop INT DEFAULT 1,
    ReasonsCancellation INT,
    Observation VARCHAR(255),
    IsOffer INT DEFAULT 0,
    SortKey INT,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    ServiceTaxValue DECIMAL(12,6) DEFAULT 0.000000,
    ServiceTaxUserId INT DEFAULT 0,
    DocumentGuid VARCHAR(50),
    Guid VARCHAR(50),
    ParentGuid VARCHAR(50),
    NetPrice DECIMAL(18,6) DEFAULT 0.000000,
    OriginWarehouse INT DEFAULT 1,
    DestinationWarehouse INT DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent2 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent3 DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalAmount DECIMAL(18,6) DEFAULT 0.000000,
    TaxPointDate DATETIME DEFAULT '1900-01-01 00:00:00',
    HeaderDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    Commission DECIMAL(18,6) DEFAULT 0.000000,
    StockFlow INT NOT NULL DEFAULT 0,
    StockBehavior INT NOT NULL DEFAULT 0,
    LastCostPrice DECIMAL(18,6),
    AverageCostPrice DECIMAL(18,6),
    TaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxId INT NOT NULL DEFAULT 0,
    SecondTaxValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    VolumeCount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Measure1 DECIMAL(18,6) DEFAULT 0.000000,
    Measure2 DECIMAL(18,6) DEFAULT 0.000000,
    Measure3 DECIMAL(18,6) DEFAULT 0.000000,
    CloudSyncStamp DATETIME
);

CREATE TABLE IF NOT EXISTS DocBodysManual (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCX INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    OrderNumber INT,
    SessionDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CreationDate DATETIME,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    SortNumber INT,
    SortLevel INT,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    ItemKeyId VARCHAR(25),
    ItemGroupId INT NOT NULL DEFAULT 0,
    ItemDescription VARCHAR(200),
    ItemType INT,
    Quantity DECIMAL(18,6),
    RetailPrice DECIMAL(18,6),
    TaxId INT NOT NULL DEFAULT 0,
    TaxValue DECIMAL(18,6),
    Discount VARCHAR(20),
    DiscountValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    Deleted BOOLEAN,
    DeletedDate DATETIME,
    Bar INT,
    DocumentTypeId INT DEFAULT 10,
    IdShop INT DEFAULT 1,
    ReasonsCancellation INT,
    Observation VARCHAR(255),
    IsOffer INT DEFAULT 0,
    SortKey INT,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    ServiceTaxValue DECIMAL(12,6) DEFAULT 0.000000,
    ServiceTaxUserId INT DEFAULT 0,
    DocumentGuid VARCHAR(50),
    Guid VARCHAR(50),
    ParentGuid VARCHAR(50),
    NetPrice DECIMAL(18,6) DEFAULT 0.000000,
    OriginWarehouse INT DEFAULT 1,
    DestinationWarehouse INT DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent2 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent3 DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalAmount DECIMAL(18,6) DEFAULT 0.000000,
    TaxPointDate DATETIME DEFAULT '1900-01-01 00:00:00',
    HeaderDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    Commission DECIMAL(18,6) DEFAULT 0.000000,
    StockFlow INT NOT NULL DEFAULT 0,
    StockBehavior INT NOT NULL DEFAULT 0,
    LastCostPrice DECIMAL(18,6),
    AverageCostPrice DECIMAL(18,6),
    TaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxId INT NOT NULL DEFAULT 0,
    SecondTaxValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    VolumeCount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Measure1 DECIMAL(18,6) DEFAULT 0.000000,
    Measure2 DECIMAL(18,6) DEFAULT 0.000000,
    Measure3 DECIMAL(18,6) DEFAULT 0.000000
);

CREATE TABLE IF NOT EXISTS DocHeadersCanceled (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCx INT NOT NULL DEFAULT 0,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    SignatureHashPT VARCHAR(255),
    SignatureVersionPT INT,
    SignatureStampPT VARCHAR(4),
    TotalCustomers INT,
    OsDate DATETIME,
    CreationDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    EntityDescription VARCHAR(100),
    EntityAddress VARCHAR(200),
    EntityPostalCode VARCHAR(20),
    EntityCity VARCHAR(50),
    EntityState VARCHAR(50),
    EntityVat VARCHAR(30),
    CurrencyId INT NOT NULL DEFAULT 0,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 0,
    Discount VARCHAR(20),
    DiscountValue DECIMAL(6,3),
    RoundValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    DocumentCopy BOOLEAN,
    Deleted BOOLEAN,
    SubTotalReference VARCHAR(4000),
    DocReference VARCHAR(255),
    DocumentTypeId INT NOT NULL DEFAULT 0,
    Obs VARCHAR(5000),
    IdShop INT DEFAULT 1,
    DueDate DATETIME,
    LoadPlaceDate DATETIME,
    UnloadPlaceDate DATETIME,
    LoadPlaceDescription VARCHAR(512),
    UnloadPlaceDescription VARCHAR(512),
    CarrierDescription VARCHAR(512),
    NumberPersons INT DEFAULT 0,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    DueValue DECIMAL(18,6) DEFAULT 0.000000,
    ATDocCodeID VARCHAR(255),
    StatusReason VARCHAR(50),
    EmissionReason VARCHAR(50),
    NumberCopies INT DEFAULT 0,
    PaymentModeId INT DEFAULT 0,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    TotalServiceTax DECIMAL(18,6) DEFAULT 0.000000,
    Guid VARCHAR(50),
    HasTaxIncludedPrices BOOLEAN DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent2 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent3 DECIMAL(18,6) DEFAULT 0.000000,
    LineDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    PaidAmount DECIMAL(18,6) DEFAULT 0.000000,
    AdvancementAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    EntityAddressId INT DEFAULT 0,
    EntityCountry VARCHAR(2),
    ExtraDocReference VARCHAR(255),
    CashierFlow INT NOT NULL DEFAULT 0,
    CheckingAccountFlow INT NOT NULL DEFAULT 0,
    InvoiceType VARCHAR(3) NOT NULL DEFAULT '',
    DocumentKeyId VARCHAR(3) NOT NULL DEFAULT 'XXX',
    TaxRegionId INT DEFAULT 1,
    PublicRelationsId INT NOT NULL DEFAULT 0,
    Points DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    FullyConverted BOOLEAN NOT NULL DEFAULT 0,
    Closed BOOLEAN NOT NULL DEFAULT 0,
    ClientVat VARCHAR(30),
    CheckSum VARCHAR(256),
    CloudSyncStamp DATETIME,
    ATCUD VARCHAR(50) NOT NULL DEFAULT '',
    QeroDiscountAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    UNIQUE (SerieId, Number, DocumentTypeId)
);

CREATE TABLE IF NOT EXISTS DocHeadersManual (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCx INT NOT NULL DEFAULT 0,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    SignatureHashPT VARCHAR(255),
    SignatureVersionPT INT,
    SignatureStampPT VARCHAR(4),
    TotalCustomers INT,
    OsDate DATETIME,
    CreationDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    EntityDescription VARCHAR(100),
    EntityAddress VARCHAR(200),
    EntityPostalCode VARCHAR(20),
    EntityCity VARCHAR(50),
    EntityState VARCHAR(50),
    EntityVat VARCHAR(30),
    CurrencyId INT NOT NULL DEFAULT 0,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 0,
    Discount VARCHAR(20),
    DiscountValue DECIMAL(6,3),
    RoundValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    DocumentCopy BOOLEAN,
    Deleted BOOLEAN,
    SubTotalReference VARCHAR(4000),
    DocReference VARCHAR(255),
    DocumentTypeId INT NOT NULL DEFAULT 0,
    Obs VARCHAR(5000),
    IdShop INT DEFAULT 1,
    DueDate DATETIME,
    LoadPlaceDate DATETIME,
    UnloadPlaceDate DATETIME,
    LoadPlaceDescription VARCHAR(512),
    UnloadPlaceDescription VARCHAR(512),
    CarrierDescription VARCHAR(512),
    NumberPersons INT DEFAULT 0,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    DueValue DECIMAL(18,6) DEFAULT 0.000000,
    ATDocCodeID VARCHAR(255),
    StatusReason VARCHAR(50),
    EmissionReason VARCHAR(50),
    NumberCopies INT DEFAULT 0,
    PaymentModeId INT DEFAULT 0,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    TotalServiceTax DECIMAL(18,6) DEFAULT 0.000000,
    Guid VARCHAR(50),
    HasTaxIncludedPrices BOOLEAN DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent2 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent3 DECIMAL(18,6) DEFAULT 0.000000,
    LineDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    PaidAmount DECIMAL(18,6) DEFAULT 0.000000,
    AdvancementAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    EntityAddressId INT DEFAULT 0,
    EntityCountry VARCHAR(2),
    ExtraDocReference VARCHAR(255),
    CashierFlow INT NOT NULL DEFAULT 0,
    CheckingAccountFlow INT NOT NULL DEFAULT 0,
    InvoiceType VARCHAR(3) NOT NULL DEFAULT '',
    DocumentKeyId VARCHAR(3) NOT NULL DEFAULT 'XXX',
    TaxRegionId INT DEFAULT 1,
    PublicRelationsId INT NOT NULL DEFAULT 0,
    Points DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    FullyConverted BOOLEAN NOT NULL DEFAULT 0,
    Closed BOOLEAN NOT NULL DEFAULT 0,
    ClientVat VARCHAR(30),
    CheckSum VARCHAR(256),
    ATCUD VARCHAR(50) NOT NULL DEFAULT '',
    QeroDiscountAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    UNIQUE (SerieId, Number, DocumentTypeId)
);

CREATE TABLE IF NOT EXISTS DocumentExportation (
    Number INT NOT NULL DEFAULT 0,
    DocumentTypeId INT NOT NULL DEFAULT 0,
    SeriesId INT NOT NULL DEFAULT 0,
    ExportationDate DATETIME
);

CREATE TABLE IF NOT EXISTS DocumentExtraFieldReference (
    DocGuid VARCHAR(36) NOT NULL,
    DetailGuid VARCHAR(36) NOT NULL,
    ExtraTableName VARCHAR(255),
    ExtraFieldRegistryId INT,
    BaseTypeName VARCHAR(255),
    PRIMARY KEY (DocGuid, DetailGuid)
);

CREATE TABLE IF NOT EXISTS DocumentsBodys (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCX INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    OrderNumber INT,
    SessionDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CreationDate DATETIME,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    SortNumber INT,
    SortLevel INT,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    ItemKeyId VARCHAR(25),
    ItemGroupId INT NOT NULL DEFAULT 0,
    ItemDescription VARCHAR(200),
    ItemType INT,
    Quantity DECIMAL(18,6),
    RetailPrice DECIMAL(18,6),
    TaxId INT NOT NULL DEFAULT 0,
    TaxValue DECIMAL(18,6),
    Discount VARCHAR(20),
    DiscountValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    Deleted BOOLEAN,
    DeletedDate DATETIME,
    Bar INT,
    DistinctField VARCHAR(255),
    DocumentType INT,
    DocumentTypeId INT DEFAULT 1,
    IdShop INT DEFAULT 1,
    ReasonsCancellation INT,
    Observation VARCHAR(255),
    IsOffer INT DEFAULT 0,
    SortKey INT,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    ServiceTaxValue DECIMAL(12,6) DEFAULT 0.000000,
    ServiceTaxUserId INT DEFAULT 0,
    DocumentGuid VARCHAR(50),
    Guid VARCHAR(50),
    ParentGuid VARCHAR(50),
    NetPrice DECIMAL(18,6) DEFAULT 0.000000,
    OriginWarehouse INT DEFAULT 1,
    DestinationWarehouse INT DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent2 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent3 DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalAmount DECIMAL(18,6) DEFAULT 0.000000,
    TaxPointDate DATETIME DEFAULT '1900-01-01 00:00:00',
    HeaderDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    Commission DECIMAL(18,6) DEFAULT 0.000000,
    StockFlow INT NOT NULL DEFAULT 0,
    StockBehavior INT NOT NULL DEFAULT 0,
    LastCostPrice DECIMAL(18,6),
    AverageCostPrice DECIMAL(18,6),
    TaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxId INT NOT NULL DEFAULT 0,
    SecondTaxValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    VolumeCount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Measure1 DECIMAL(18,6) DEFAULT 0.000000,
    Measure2 DECIMAL(18,6) DEFAULT 0.000000,
    Measure3 DECIMAL(18,6) DEFAULT 0.000000,
    CloudSyncStamp DATETIME
);

CREATE TABLE IF NOT EXISTS DocumentsBodysDeleted (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCX INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    OrderNumber INT,
    SessionDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CreationDate DATETIME,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    SortNumber INT,
    SortLevel INT,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    ItemKeyId VARCHAR(25),
    ItemGroupId INT NOT NULL DEFAULT 0,
    ItemDescription VARCHAR(200),
    ItemType INT,
    Quantity DECIMAL(18,6),
    RetailPrice DECIMAL(18,6),
    TaxId INT NOT NULL DEFAULT 0,
    TaxValue DECIMAL(18,6),
    Discount VARCHAR(20),
    DiscountValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    Deleted BOOLEAN,
    DeletedDate DATETIME,
    Bar INT,
    DocumentTypeId INT DEFAULT 1,
    IdShop INT DEFAULT 1,
    ReasonsCancellation INT,
    Observation VARCHAR(255),
    IsOffer INT DEFAULT 0,
    SortKey INT,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    ServiceTaxValue DECIMAL(12,6) DEFAULT 0.000000,
    ServiceTaxUserId INT DEFAULT 0,
    DocumentGuid VARCHAR(50),
    Guid VARCHAR(50),
    ParentGuid VARCHAR(50),
    NetPrice DECIMAL(18,6) DEFAULT 0.000000,
    OriginWarehouse INT DEFAULT 1,
    DestinationWarehouse INT DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent2 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent3 DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalAmount DECIMAL(18,6) DEFAULT 0.000000,
    TaxPointDate DATETIME DEFAULT '1900-01-01 00:00:00',
    HeaderDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    Commission DECIMAL(18,6) DEFAULT 0.000000,
    StockFlow INT NOT NULL DEFAULT 0,
    StockBehavior INT NOT NULL DEFAULT 0,
    LastCostPrice DECIMAL(18,6),
    AverageCostPrice DECIMAL(18,6),
    TaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxId INT NOT NULL DEFAULT 0,
    SecondTaxValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    VolumeCount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Measure1 DECIMAL(18,6) DEFAULT 0.000000,
    Measure2 DECIMAL(18,6) DEFAULT 0.000000,
    Measure3 DECIMAL(18,6) DEFAULT 0.000000
);

CREATE TABLE IF NOT EXISTS DocumentsBodysExtraInfo (
    DocumentGuid VARCHAR(50),
    ExtraCost DECIMAL(18,6),
    Guid VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS DocumentsBodysOpen (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCX INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    OrderNumber INT,
    SessionDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CreationDate DATETIME,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    SortNumber INT,
    SortLevel INT,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    ItemKeyId VARCHAR(25),
    ItemGroupId INT NOT NULL DEFAULT 0,
    ItemDescription VARCHAR(200),
    ItemType INT,
    Quantity DECIMAL(18,6),
    RetailPrice DECIMAL(18,6),
    TaxId INT NOT NULL DEFAULT 0,
    TaxValue DECIMAL(18,6),
    Discount VARCHAR(20),
    DiscountValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    Deleted BOOLEAN,
    DeletedDate DATETIME,
    Bar INT,
    DocumentTypeId INT DEFAULT 1,
    IdShop INT DEFAULT 1,
    ReasonsCancellation INT,
    Observation VARCHAR(255),
    IsOffer INT DEFAULT 0,
    SortKey INT,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    ServiceTaxValue DECIMAL(12,6) DEFAULT 0.000000,
    ServiceTaxUserId INT DEFAULT 0,
    DocumentGuid VARCHAR(50),
    Guid VARCHAR(50),
    ParentGuid VARCHAR(50),
    NetPrice DECIMAL(18,6) DEFAULT 0.000000,
    OriginWarehouse INT DEFAULT 1,
    DestinationWarehouse INT DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent2 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent3 DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalAmount DECIMAL(18,6) DEFAULT 0.000000,
    TaxPointDate DATETIME DEFAULT '1900-01-01 00:00:00',
    HeaderDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    Commission DECIMAL(18,6) DEFAULT 0.000000,
    StockFlow INT NOT NULL DEFAULT 0,
    StockBehavior INT NOT NULL DEFAULT 0,
    LastCostPrice DECIMAL(18,6),
    AverageCostPrice DECIMAL(18,6),
    TaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxId INT NOT NULL DEFAULT 0,
    SecondTaxValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    VolumeCount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Measure1 DECIMAL(18,6) DEFAULT 0.000000,
    Measure2 DECIMAL(18,6) DEFAULT 0.000000,
    Measure3 DECIMAL(18,6) DEFAULT 0.000000
);

CREATE TABLE IF NOT EXISTS DocumentsBodysSub (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCX INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    OrderNumber INT,
    SessionDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CreationDate DATETIME,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    SortNumber INT,
    SortLevel INT,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    ItemKeyId VARCHAR(25),
    ItemGroupId INT NOT NULL DEFAULT 0,
    ItemDescription VARCHAR(200),
    ItemType INT,
    Quantity DECIMAL(18,6),
    RetailPrice DECIMAL(18,6),
    TaxId INT NOT NULL DEFAULT 0,
    TaxValue DECIMAL(18,6),
    Discount VARCHAR(20),
    DiscountValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    Deleted BOOLEAN,
    DeletedDate DATETIME,
    Bar INT,
    DocumentTypeId INT DEFAULT 2,
    IdShop INT DEFAULT 1,
    ReasonsCancellation INT,
    Observation VARCHAR(255),
    IsOffer INT DEFAULT 0,
    SortKey INT,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    ServiceTaxValue DECIMAL(12,6) DEFAULT 0.000000,
    ServiceTaxUserId INT DEFAULT 0,
    DocumentGuid VARCHAR(50),
    Guid VARCHAR(50),
    ParentGuid VARCHAR(50),
    NetPrice DECIMAL(18,6) DEFAULT 0.000000,
    OriginWarehouse INT DEFAULT 1,
    DestinationWarehouse INT DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent2 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent3 DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalAmount DECIMAL(18,6) DEFAULT 0.000000,
    TaxPointDate DATETIME DEFAULT '1900-01-01 00:00:00',
    HeaderDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    Commission DECIMAL(18,6) DEFAULT 0.000000,
    StockFlow INT NOT NULL DEFAULT 0,
    StockBehavior INT NOT NULL DEFAULT 0,
    LastCostPrice DECIMAL(18,6),
    AverageCostPrice DECIMAL(18,6),
    TaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxId INT NOT NULL DEFAULT 0,
    SecondTaxValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    VolumeCount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Measure1 DECIMAL(18,6) DEFAULT 0.000000,
    Measure2 DECIMAL(18,6) DEFAULT 0.000000,
    Measure3 DECIMAL(18,6) DEFAULT 0.000000
);

CREATE TABLE IF NOT EXISTS DocumentsHeaders (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCx INT NOT NULL DEFAULT 0,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    SignatureHashPT VARCHAR(255),
    SignatureVersionPT INT,
    SignatureStampPT VARCHAR(4),
    TotalCustomers INT,
    OsDate DATETIME,
    CreationDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    EntityDescription VARCHAR(100),
    EntityAddress VARCHAR(200),
    EntityPostalCode VARCHAR(20),
    EntityCity VARCHAR(50),
    EntityState VARCHAR(50),
    EntityVat VARCHAR(30),
    CurrencyId INT NOT NULL DEFAULT 0,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 0,
    Discount VARCHAR(20),
    DiscountValue DECIMAL(6,3),
    RoundValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    DocumentCopy BOOLEAN,
    Deleted BOOLEAN,
    SubTotalReference VARCHAR(4000),
    DocReference VARCHAR(255),
    DocumentTypeId INT NOT NULL DEFAULT 0,
    Obs VARCHAR(5000),
    IdShop INT DEFAULT 1,
    DueDate DATETIME,
    LoadPlaceDate DATETIME,
    UnloadPlaceDate DATETIME,
    LoadPlaceDescription VARCHAR(512),
    UnloadPlaceDescription VARCHAR(512),
    CarrierDescription VARCHAR(512),
    NumberPersons INT DEFAULT 0,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    DueValue DECIMAL(18,6) DEFAULT 0.000000,
    ATDocCodeID VARCHAR(255),
    StatusReason VARCHAR(50),
    EmissionReason VARCHAR(50),
    NumberCopies INT DEFAULT 0,
    PaymentModeId INT DEFAULT 0,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    TotalServiceTax DECIMAL(18,6) DEFAULT 0.000000,
    Guid VARCHAR(50),
    HasTaxIncludedPrices BOOLEAN DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent2 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent3 DECIMAL(18,6) DEFAULT 0.000000,
    LineDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    PaidAmount DECIMAL(18,6) DEFAULT 0.000000,
    AdvancementAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    EntityAddressId INT DEFAULT 0,
    EntityCountry VARCHAR(2),
    ExtraDocReference VARCHAR(255),
    CashierFlow INT NOT NULL DEFAULT 0,
    CheckingAccountFlow INT NOT NULL DEFAULT 0,
    InvoiceType VARCHAR(3) NOT NULL DEFAULT '',
    DocumentKeyId VARCHAR(3) NOT NULL DEFAULT 'XXX',
    TaxRegionId INT DEFAULT 1,
    PublicRelationsId INT NOT NULL DEFAULT 0,
    Points DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    FullyConverted BOOLEAN NOT NULL DEFAULT 0,
    Closed BOOLEAN NOT NULL DEFAULT 0,
    ClientVat VARCHAR(30),
    CheckSum VARCHAR(256),
    CloudSyncStamp DATETIME,
    ATCUD VARCHAR(50) NOT NULL DEFAULT '',
    QeroDiscountAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS DocumentsHeadersExtraData (
    Guid VARCHAR(50) NOT NULL,
    InvoiceEntity VARCHAR(25) NOT NULL DEFAULT '',
    InsuranceDedutibleItem VARCHAR(25),
    InsuranceDeductibleTax INT NOT NULL DEFAULT 0,
    InsuranceDeductibleAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    InsuranceDeductibleNetAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    BusinessAccountId INT DEFAULT 0,
    Status VARCHAR(50),
    ServiceOrderGuid VARCHAR(50),
    CustomerPhoneNumber VARCHAR(20),
    CustomerIdentificationIssuerCountry VARCHAR(255),
    CustomerIdentificationNumber VARCHAR(50),
    CustomerResidenceCountry VARCHAR(255),
    IdentificationDocumentType INT,
    CustomerBirthDate DATETIME,
    DownloadUrl VARCHAR(255),
    CloudWareId VARCHAR(50),
    CloudWareDate DATETIME,
    IsPublicEntity BOOLEAN DEFAULT 0,
    WasSubmitted BOOLEAN DEFAULT 0,
    CommitmentCode VARCHAR(50),
    ContractDocumentReference VARCHAR(255),
    B2BSent BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS DocumentsHeadersSub (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCx INT NOT NULL DEFAULT 0,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    SignatureHashPT VARCHAR(255),
    SignatureVersionPT INT,
    SignatureStampPT VARCHAR(4),
    TotalCustomers INT,
    OsDate DATETIME,
    CreationDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    EntityDescription VARCHAR(100),
    EntityAddress VARCHAR(200),
    EntityPostalCode VARCHAR(20),
    EntityCity VARCHAR(50),
    EntityState VARCHAR(50),
    EntityVat VARCHAR(30),
    CurrencyId INT NOT NULL DEFAULT 0,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 0,
    Discount VARCHAR(20),
    DiscountValue DECIMAL(6,3),
    RoundValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    DocumentCopy BOOLEAN,
    Deleted BOOLEAN,
    SubTotalReference VARCHAR(4000),
    DocReference VARCHAR(255),
    DocumentTypeId INT NOT NULL DEFAULT 0,
    Obs VARCHAR(5000),
    IdShop INT DEFAULT 1,
    DueDate DATETIME,
    LoadPlaceDate DATETIME,
    UnloadPlaceDate DATETIME,
    LoadPlaceDescription VARCHAR(512),
    UnloadPlaceDescription VARCHAR(512),
    CarrierDescription VARCHAR(512),
    NumberPersons INT DEFAULT 0,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    DueValue DECIMAL(18,6) DEFAULT 0.000000,
    ATDocCodeID VARCHAR(255),
    StatusReason VARCHAR(50),
    EmissionReason VARCHAR(50),
    NumberCopies INT DEFAULT 0,
    PaymentModeId INT DEFAULT 0,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    TotalServiceTax DECIMAL(18,6) DEFAULT 0.000000,
    Guid VARCHAR(50),
    HasTaxIncludedPrices BOOLEAN DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent2 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent3 DECIMAL(18,6) DEFAULT 0.000000,
    LineDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    PaidAmount DECIMAL(18,6) DEFAULT 0.000000,
    AdvancementAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    EntityAddressId INT DEFAULT 0,
    EntityCountry VARCHAR(2),
    ExtraDocReference VARCHAR(255),
    CashierFlow INT NOT NULL DEFAULT 0,
    CheckingAccountFlow INT NOT NULL DEFAULT 0,
    InvoiceType VARCHAR(3) NOT NULL DEFAULT '',
    DocumentKeyId VARCHAR(3) NOT NULL DEFAULT 'XXX',
    TaxRegionId INT DEFAULT 1,
    PublicRelationsId INT NOT NULL DEFAULT 0,
    Points DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    FullyConverted BOOLEAN NOT NULL DEFAULT 0,
    Closed BOOLEAN NOT NULL DEFAULT 0,
    ClientVat VARCHAR(30),
    CheckSum VARCHAR(256),
    ATCUD VARCHAR(50) NOT NULL DEFAULT '',
    QeroDiscountAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    UNIQUE (SerieId, Number, DocumentTypeId)
);

CREATE TABLE IF NOT EXISTS DocumentsReferences (
    OriginDocumentGuid VARCHAR(50) NOT NULL,
    OriginBodyGuid VARCHAR(50) NOT NULL,
    Quantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    DestinationDocumentGuid VARCHAR(50) NOT NULL,
    DestinationBodyGuid VARCHAR(50) NOT NULL,
    RelationType INT NOT NULL DEFAULT 1,
    Tag VARCHAR(255),
    deductedNet DECIMAL(18,6),
    deductedGross DECIMAL(18,6),
    deducted DECIMAL(18,6),
    PRIMARY KEY (OriginDocumentGuid, OriginBodyGuid, DestinationDocumentGuid, DestinationBodyGuid, RelationType)
);

CREATE TABLE IF NOT EXISTS DocumentsRelations (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DocumentTypeId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    RelatedDocumentTypeId INT NOT NULL DEFAULT 0,
    RelatedSerieId INT NOT NULL DEFAULT 0,
    RelatedNumber INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS OrderStatus (
    Id INT,
    DocBodyGuid VARCHAR(50),
    Time DATETIME,
    Status INT DEFAULT 0
);

CREATE TABLE IF NOT EXISTS DokPrinters (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TerminalId INT,
    Description VARCHAR(255),
    DriverId INT,
    Port VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS DrawerControl (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TerminalId INT NOT NULL DEFAULT 0,
    UserId INT NOT NULL DEFAULT 0,
    SessionDate DATETIME,
    OsDate DATETIME
);

CREATE TABLE IF NOT EXISTS Dynamicdashboard (
    Guid VARCHAR(50) NOT NULL,
    Name VARCHAR(25),
    Description VARCHAR(256),
    DashboardConfig TEXT,
    UserId INT,
    AddToRibbon BOOLEAN NOT NULL DEFAULT 0,
    PermissionType INT DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS DynamicReport (
    Guid VARCHAR(50) NOT NULL,
    Name VARCHAR(25),
    Description VARCHAR(256),
    ReportType INT,
    ReportData TEXT,
    UserId INT,
    PermissionType INT DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS DynamicReportReference (
    DynamicReportGuid VARCHAR(50) NOT NULL,
    ReferenceGuid VARCHAR(50) NOT NULL,
    ReportType INT NOT NULL DEFAULT 0,
    PRIMARY KEY (DynamicReportGuid, ReferenceGuid)
);

CREATE TABLE IF NOT EXISTS DynamicReportTypes (
    Guid VARCHAR(50) NOT NULL DEFAULT '',
    TypeName VARCHAR(25)
);

CREATE TABLE IF NOT EXISTS EmailConfiguration (
    Id GUID PRIMARY KEY,
    Description VARCHAR(255),
    PermissionType INT DEFAULT 0,
    ConfigID INT,
    TerminalId INT,
    FunctionId INT,
    SmtpServer VARCHAR(100),
    SmtpPort INT,
    SenderEmail VARCHAR(100),
    SmtpUser VARCHAR(100),
    SmtpPassword VARCHAR(100),
    ReceiverEmail1 VARCHAR(100),
    ReceiverEmail2 VARCHAR(100),
    ReceiverEmail3 VARCHAR(100),
    ReceiverEmail4 VARCHAR(100),
    Obs1 VARCHAR(1000),
    Obs2 VARCHAR(1000),
    SyncStamp DATETIME,
    EmailSubject TEXT,
    EmailBody TEXT,
    ClientType INT,
    UserId INT DEFAULT 0,
    UseSSL BOOLEAN DEFAULT 1,
    SenderName VARCHAR(255),
    UserGroupIds VARCHAR(100)
);

CREATE TABLE IF NOT EXISTS EmailConfigurationUsage (
    EmailConfigurationId INT,
    EntityId INT,
    EntityTypeId INT,
    FunctionId INT,
    Layout VARCHAR(255),
    Recipients VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS EmployeeChecking (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Date DATETIME,
    Hours DATETIME,
    EmployeeId INT NOT NULL DEFAULT 0,
    MovementType INT NOT NULL DEFAULT 0,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    CloudSyncStamp DATETIME
);

CREATE TABLE IF NOT EXISTS Entities (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AccountancyCode VARCHAR(255),
    Address VARCHAR(255),
    AlertCredit DECIMAL(18,6),
    AlertMessage BOOLEAN,
    Balance DECIMAL(18,6),
    BankCardNumber VARCHAR(255),
    BankIBAN VARCHAR(255),
    BankIdentifierCode VARCHAR(255),
    BankName VARCHAR(255),
    BioGuid VARCHAR(50),
    CarrierDescription VARCHAR(255),
    CashRegime INT,
    City VARCHAR(255),
    ContactEmail VARCHAR(255),
    ContactName VARCHAR(255),
    ContactPhone VARCHAR(255),
    Country VARCHAR(255),
    CustomerCard VARCHAR(255),
    CustomerCardDays INT,
    CustomerCardExpirationDate DATETIME,
    CustomerCardNumber INT,
    DateOfBirth DATETIME,
    DefaultPaymentMode INT,
    DefaultPaymentType INT,
    DefaultRetailPrice INT,
    DeliveryOccurrence VARCHAR(255),
    DeliveryTaxItemId INT,
    Discount DECIMAL(18,6),
    Email1 VARCHAR(255),
    Email2 VARCHAR(255),
    EntityCommission DECIMAL(18,6),
    EntityType INT,
    FaceBook VARCHAR(255),
    Fax1 VARCHAR(255),
    Fax2 VARCHAR(255),
    ForbiddenDocuments BOOLEAN,
    Gender BOOLEAN,
    Grouping VARCHAR(255),
    HoldingTax BOOLEAN,
    HoldingTaxAmount DECIMAL(18,6),
    HoldingTaxType INT,
    IdentificationNumber VARCHAR(255),
    Inactive BOOLEAN,
    KeyId VARCHAR(25),
    LastPurchase DATETIME,
    Latitude VARCHAR(255),
    LimitCredit DECIMAL(18,6),
    LinkedIn VARCHAR(255),
    Longitude VARCHAR(255),
    MobilePhone1 VARCHAR(255),
    MobilePhone2 VARCHAR(255),
    Name VARCHAR(255),
    Obs VARCHAR(5000),
    Password VARCHAR(255),
    Phone1 VARCHAR(255),
    Phone2 VARCHAR(255),
    Phone3 VARCHAR(255),
    Phone4 VARCHAR(255),
    PictureId VARCHAR(50),
    PicturePath VARCHAR(255),
    PostalCode VARCHAR(255),
    PriceLine INT,
    RegionId INT,
    SalesMan INT,
    SalesZoneId INT,
    SchedulerResource VARCHAR(50),
    Skype VARCHAR(255),
    State VARCHAR(255),
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    ThumbId VARCHAR(50),
    Vat VARCHAR(30),
    WebSite VARCHAR(255),
    BankAccount INT,
    WarningMessage VARCHAR(255),
    LimitDays INT NOT NULL DEFAULT 0,
    EntityGroupId INT NOT NULL DEFAULT 0,
    LimitCreditType INT NOT NULL DEFAULT 0,
    WarehouseId INT NOT NULL DEFAULT 0,
    DateOfSignature DATETIME,
    ApplyEcoTaxOnSale BOOLEAN NOT NULL DEFAULT 0,
    Insurance VARCHAR(50) NOT NULL DEFAULT '',
    WebPassword VARCHAR(255),
    RelatedEntityKeyId VARCHAR(25),
    BusinessName VARCHAR(100),
    CreationDate DATE,
    EntityGuid VARCHAR(40) NOT NULL DEFAULT '',
    QeroSubscriber BOOLEAN NOT NULL DEFAULT 0,
    CloudSyncStamp DATETIME,
    IdentificationNumberInd INT NOT NULL DEFAULT 1,
    QeroSubscriptionDate DATETIME,
    SyncGuid VARCHAR(50),
    IsExcludedFromDueNoticesMail INT DEFAULT 0,
    AddressLine2 VARCHAR(300),
    PortNumber VARCHAR(20),
    Neighborhood VARCHAR(100),
    Complement VARCHAR(255),
    Reference VARCHAR(255),
    DeliveryRegionId INT NOT NULL DEFAULT 0,
    MunicipalCode INT NOT NULL DEFAULT 0,
    ElectronicInvoice BOOLEAN NOT NULL DEFAULT 0,
    DocumentType INT NOT NULL DEFAULT -1,
    FEAPBroker INT NOT NULL DEFAULT 0,
    IdentificationIssuerCountry VARCHAR(2),
    ForgetfulnessReason VARCHAR(500),
    UNIQUE (EntityGuid),
    UNIQUE (KeyId)
);

CREATE TABLE IF NOT EXISTS EntitiesTypes (
    EntityKeyId VARCHAR(25),
    EntityTypeId INT
);

CREATE TABLE IF NOT EXISTS EntityAddresses (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AddressType INT NOT NULL DEFAULT 0,
    EntityType INT NOT NULL DEFAULT 0,
    EntityKeyId VARCHAR(50) NOT NULL DEFAULT '',
    AddressLine1 VARCHAR(300) NOT NULL DEFAULT '',
    AddressLine2 VARCHAR(300),
    City VARCHAR(200) NOT NULL DEFAULT '',
    State VARCHAR(255),
    PostalCode VARCHAR(200) NOT NULL DEFAULT '',
    Country VARCHAR(200),
    Latitude VARCHAR(20),
    Longitude VARCHAR(20),
    DefaultShipmentAddress BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS EntityComunicationLog (
    Guid VARCHAR(36) NOT NULL,
    KeyId VARCHAR(255),
    ComunicationType INT NOT NULL DEFAULT 0,
    SendDate DATETIME NOT NULL,
    SendedTo VARCHAR(1024),
    Subject VARCHAR(1024),
    ComunicationDescriptor VARCHAR(255),
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS EntityConsentments (
    EntityGuid VARCHAR(40) NOT NULL,
    Response INT NOT NULL DEFAULT 0,
    ConsentmentPath INT NOT NULL DEFAULT 0,
    ResponseDate DATETIME,
    PRIMARY KEY (EntityGuid)
);

CREATE TABLE IF NOT EXISTS EntityContract (
    id INT NOT NULL,
    entityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    contractGroupId INT NOT NULL DEFAULT 0,
    contractTypeId INT NOT NULL DEFAULT 0,
    contractValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    startdate DATETIME,
    enddate DATETIME,
    observation VARCHAR(4000),
    ContractValueRP DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalHours DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    UsedHours DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    AvailableHours DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CovenantId VARCHAR(50) NOT NULL DEFAULT '',
    ContractCostValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Canceled BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS EntityContractGroup (
    id INT NOT NULL,
    description VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS EntityContractType (
    id INT NOT NULL,
    description VARCHAR(50) NOT NULL DEFAULT '',
    renewable BOOLEAN NOT NULL DEFAULT 0,
    periodicity INT NOT NULL DEFAULT 3,
    ContractType INT NOT NULL DEFAULT 1,
    PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS EntityExportation (
    type VARCHAR(40) NOT NULL DEFAULT '',
    xdkey VARCHAR(40) NOT NULL DEFAULT '',
    exportkey VARCHAR(40) NOT NULL DEFAULT '',
    AccountType VARCHAR(50) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS EntityGroups (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    DefaultPaymentMode INT,
    DefaultPaymentType INT,
    PriceLine INT,
    AlertCredit DECIMAL(18,6),
    LimitCreditType INT,
    LimitCredit DECIMAL(18,6),
    LimitDays INT,
    Discount DECIMAL(18,6)
);

CREATE TABLE IF NOT EXISTS EntityLayouts (
    Guid VARCHAR(50) NOT NULL,
    Name VARCHAR(255) NOT NULL DEFAULT '',
    EntityType VARCHAR(999) NOT NULL DEFAULT '',
    Path VARCHAR(255),
    Content BLOB,
    ContentType INT NOT NULL DEFAULT 0,
    CreationDate DATETIME,
    LastChange DATETIME,
    CreationUserId INT,
    HashCode VARCHAR(128),
    Thumbnail BLOB,
    LayoutType INT DEFAULT 0,
    PrinterSettings BLOB,
    MetaData TEXT,
    IsDefault BOOLEAN NOT NULL DEFAULT 0,
    HashTag VARCHAR(255),
    internal BOOLEAN NOT NULL DEFAULT 0,
    inactive BOOLEAN NOT NULL DEFAULT 0,
    multipleJobPrinting BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS EntityModels (
    Guid VARCHAR(50) NOT NULL,
    Name VARCHAR(50),
    Description VARCHAR(200),
    EntityType VARCHAR(50),
    EntityData TEXT,
    IsDefault BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS EntityPointsLedger (
    DocGuid VARCHAR(50) NOT NULL,
    Points DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CheckingAccountFlow INT NOT NULL DEFAULT 0,
    EntityKeyId VARCHAR(25),
    IsDocumentVoid BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (DocGuid)
);

CREATE TABLE IF NOT EXISTS EntityTypes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255),
    SensitiveLevel INT,
    UseConfig BOOLEAN NOT NULL DEFAULT 0,
    Prefix VARCHAR(5),
    StartingNumber INT,
    Padding INT
);

CREATE TABLE IF NOT EXISTS EquipmentBrands (
    KeyId VARCHAR(10) NOT NULL,
    Description VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS EquipmentDefaultTasks (
    ServiceOrderTaskKeyId VARCHAR(10) NOT NULL,
    EquipmentId INT NOT NULL,
    PRIMARY KEY (ServiceOrderTaskKeyId, EquipmentId)
);

CREATE TABLE IF NOT EXISTS EquipmentModels (
    KeyId VARCHAR(10) NOT NULL,
    Description VARCHAR(50) NOT NULL DEFAULT '',
    BrandKeyId VARCHAR(10),
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS Equipments (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(50) NOT NULL DEFAULT '',
    TypeKeyId VARCHAR(10),
    BrandKeyId VARCHAR(10),
    ModelKeyId VARCHAR(10),
    SerialNumber VARCHAR(255),
    IMEI VARCHAR(255),
    EntityKeyId VARCHAR(25),
    AddressIndex INT,
    InvoiceNumber VARCHAR(50),
    AcquisitionDate DATETIME,
    WarrantyEnd DATETIME,
    PictureId VARCHAR(50),
    ThumbId VARCHAR(50),
    Obs TEXT
);

CREATE TABLE IF NOT EXISTS EquipmentStates (
    KeyId VARCHAR(10) NOT NULL,
    Description VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS EquipmentTypes (
    KeyId VARCHAR(10) NOT NULL,
    Description VARCHAR(50) NOT NULL DEFAULT '',
    DefaultAccessories TEXT,
    DefaultTasks TEXT,
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS ExtraConfigData (
    Id VARCHAR(100) NOT NULL,
    ObjectType VARCHAR(100) NOT NULL,
    Data TEXT,
    PRIMARY KEY (Id, ObjectType)
);

CREATE TABLE IF NOT EXISTS ExtraTableReportConfig (
    ExtraTableGuid VARCHAR(50) NOT NULL,
    DynamicReportGuid VARCHAR(50) NOT NULL,
    TypeName VARCHAR(50),
    ConfigData TEXT,
    PRIMARY KEY (ExtraTableGuid, DynamicReportGuid)
);

CREATE TABLE IF NOT EXISTS ExtraTablesAndFieldsSettings (
    Guid VARCHAR(50) NOT NULL,
    Description VARCHAR(200),
    UserId INT,
    TypeName VARCHAR(50),
    PermissionType INT,
    Data TEXT,
    AssetsType INT,
    AllowInDocuments BOOLEAN,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS FilterAndViewSettings (
    Guid VARCHAR(50) NOT NULL,
    Description VARCHAR(200),
    UserId INT,
    TypeName VARCHAR(50),
    PermissionType INT,
    FilterAndViewData TEXT,
    AssetsType INT,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS FiscalTaxesBrazil (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Code INT NOT NULL DEFAULT 0,
    Type VARCHAR(50) NOT NULL DEFAULT '',
    ShortDescription VARCHAR(255) NOT NULL DEFAULT '',
    InOrOut VARCHAR(10) NOT NULL DEFAULT '',
    FullDescription VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS FixedExpensesAndRevenues (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    BusinessAccountId INT NOT NULL DEFAULT 0,
    Name VARCHAR(55) NOT NULL DEFAULT '',
    CreationDate DATETIME,
    PaymentDate DATETIME,
    EntityType INT NOT NULL DEFAULT 0,
    EntityKeyId VARCHAR(255) NOT NULL DEFAULT '',
    AccountHeadingId INT NOT NULL DEFAULT 0,
    AccountCategoryId INT NOT NULL DEFAULT 0,
    BalanceType INT NOT NULL DEFAULT 0,
    Amount DECIMAL(18,6) NOT NULL DEFAULT 0,
    CurrencyId INT NOT NULL DEFAULT 0,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 0,
    DocReferences VARCHAR(255) NOT NULL DEFAULT '',
    DocumentTypeId INT NOT NULL DEFAULT 0,
    DocumentSerieId INT NOT NULL DEFAULT 0,
    DocumentNumber INT NOT NULL DEFAULT 0,
    IsPending INT NOT NULL DEFAULT 0,
    IsPaused INT NOT NULL DEFAULT 0,
    IsPeriodic INT NOT NULL DEFAULT 0,
    NextMovementDate DATETIME,
    LastMovementDate DATETIME,
    InitialDate DATETIME,
    FinalDate DATETIME,
    RecurrenceType INT NOT NULL DEFAULT 0,
    DailyValue INT NOT NULL DEFAULT 0,
    OnEach INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS GuitaPaymentDetails (
    Guid VARCHAR(50) NOT NULL,
    DocumentGuid VARCHAR(50) NOT NULL DEFAULT '',
    TransactionId VARCHAR(50) NOT NULL DEFAULT '',
    DocumentNumber INT NOT NULL DEFAULT 0,
    DocumentSerieId INT NOT NULL DEFAULT 0,
    DocumentTypeId INT NOT NULL DEFAULT 0,
    Amount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS HappyHour (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EndDate DATETIME,
    EndHour DATETIME,
    EndTerminal INT,
    Inactive BOOLEAN,
    Name VARCHAR(255),
    Price INT,
    StartDate DATETIME,
    StartHour DATETIME,
    StartTerminal INT,
    WeekDays INT,
    UseOSDate INT DEFAULT 0,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS HistoryTaskScheduler (
    Id VARCHAR(50) NOT NULL,
    TaskId VARCHAR(50) NOT NULL DEFAULT '',
    StartTime DATETIME,
    StartDate DATETIME,
    Occurrence VARCHAR(250) NOT NULL DEFAULT '',
    Terminal INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS IcBoxEventLog (
    AnswerTime DATETIME,
    ConnectionInfo VARCHAR(255),
    ConnectionType INT,
    Duration VARCHAR(255),
    LineID INT,
    Number INT,
    OsDate DATETIME,
    Terminal INT
);

CREATE TABLE IF NOT EXISTS Inbox (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Sender INT NOT NULL DEFAULT 0,
    UserId INT NOT NULL DEFAULT 0,
    Receiver VARCHAR(25) NOT NULL DEFAULT '',
    CreationDate DATETIME,
    Priority INT NOT NULL DEFAULT 0,
    MessageStatus INT NOT NULL DEFAULT 0,
    MessageType INT NOT NULL DEFAULT 0,
    Message TEXT NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS Intervention (
    Guid VARCHAR(50) NOT NULL,
    Id INT NOT NULL,
    ServiceOrderGuid VARCHAR(50),
    ServiceOrderNumber INT,
    ServiceOrderSerie INT,
    Type VARCHAR(255) NOT NULL DEFAULT '',
    Description VARCHAR(255),
    UserId INT NOT NULL DEFAULT 0,
    EquipmentId INT NOT NULL DEFAULT 0,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    EstimatedConclusion DATETIME,
    OpeningTime DATETIME,
    ClosureTime DATETIME,
    DiscountTime DECIMAL(18,6),
    CommuteTime DECIMAL(18,6),
    Problem TEXT,
    Solution TEXT,
    PrivateObs TEXT,
    Concluded BOOLEAN,
    Urgent BOOLEAN,
    External BOOLEAN,
    Status VARCHAR(50) DEFAULT '',
    Deleted BOOLEAN DEFAULT 0,
    DeletedDate DATETIME,
    InvoiceGuid VARCHAR(50),
    DiscountTimeItemId VARCHAR(25),
    CommuteTimeItemId VARCHAR(25),
    EntityContractId INT NOT NULL DEFAULT 0,
    ToScheduler BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (Id, Guid)
);

CREATE TABLE IF NOT EXISTS InterventionHoursLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    InterventionGuid VARCHAR(50),
    OpeningTime DATETIME,
    ClosureTime DATETIME
);

CREATE TABLE IF NOT EXISTS InterventionStatus (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Status VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS InterventionType (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS InvoicePaymentDetails (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    InvoiceNumber INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    DocumentTypeId INT NOT NULL DEFAULT 0,
    CurrencyId INT NOT NULL DEFAULT 0,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 0,
    PaymentTypeId INT NOT NULL DEFAULT 0,
    Total DECIMAL(18,6) NOT NULL DEFAULT 0,
    PaymentMechanism VARCHAR(25),
    IsChange BOOLEAN DEFAULT 0,
    TipValue DECIMAL(18,6) DEFAULT 0.000000,
    ChildGuid VARCHAR(50),
    IsCheckingAccount BOOLEAN DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Itemaccumulatedtotal (
    SyncDate DATE NOT NULL,
    TotalNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Total DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Qnt DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalDiscountsNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalDiscounts DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CostNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Cost DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    ProfitNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Profit DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    ItemKeyId VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (SyncDate, ItemKeyId)
);

CREATE TABLE IF NOT EXISTS ItemAttribute (
    Id INT NOT NULL,
    Name VARCHAR(255) NOT NULL DEFAULT '',
    BarcodeDigits VARCHAR(255),
    ExternalReferences TEXT,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS ItemAttributeDetails (
    AttributeCode VARCHAR(255),
    DetailGuid VARCHAR(50),
    DocumentGuid VARCHAR(50),
    StockAttributeCode VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS ItemAttributeMapping (
    ItemKeyId VARCHAR(25) NOT NULL,
    AttributeId INT NOT NULL,
    AttributeValueId INT NOT NULL,
    ValueOrder INT NOT NULL DEFAULT 0,
    StockControl BOOLEAN NOT NULL DEFAULT 0,
    AskPrice BOOLEAN,
    PRIMARY KEY (ItemKeyId, AttributeId, AttributeValueId)
);

CREATE TABLE IF NOT EXISTS ItemAttributePrices (
    ItemKeyId VARCHAR(25) NOT NULL,
    ItemAttributeCode VARCHAR(100) NOT NULL,
    NetPrice1 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    NetPrice2 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    NetPrice3 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    NetPrice4 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    NetPrice5 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TaxIncludedPrice1 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TaxIncludedPrice2 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TaxIncludedPrice3 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TaxIncludedPrice4 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TaxIncludedPrice5 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PurchaseNetPrice DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PurchaseTaxIncludedPrice DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PRIMARY KEY (ItemKeyId, ItemAttributeCode)
);

CREATE TABLE IF NOT EXISTS ItemAttributeValue (
    Id INT NOT NULL,
    ItemAttribute_Id INT NOT NULL,
    Value VARCHAR(255) NOT NULL DEFAULT '',
    AttributeOrder INT NOT NULL DEFAULT 0,
    Tag VARCHAR(255),
    ExternalReferences TEXT,
    PRIMARY KEY (Id, ItemAttribute_Id)
);

CREATE TABLE IF NOT EXISTS ItemBatch (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AttributeCode VARCHAR(255),
    BatchTypeId INT,
    ExpirationDate DATETIME,
    Guid VARCHAR(50),
    ItemKeyId VARCHAR(25),
    KeyId VARCHAR(25),
    ProductionDate DATETIME,
    SystemEntryDate DATETIME
);

CREATE TABLE IF NOT EXISTS ItemBatchDetail (
    DetailGuid VARCHAR(50),
    ItemBatchKeyId VARCHAR(25),
    Quantity DECIMAL(18,6),
    BatchTypeId INT,
    DocumentGuid VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS ItemBatchStock (
    Guid VARCHAR(50) NOT NULL,
    WarehouseId INT NOT NULL,
    AvailableQuantity DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    FirstEntryDate DATETIME,
    LastEntryDate DATETIME,
    LastExitDate DATETIME,
    PRIMARY KEY (Guid, WarehouseId)
);

CREATE TABLE IF NOT EXISTS ItemBatchStockOrders (
    DocumentGuid VARCHAR(50) NOT NULL DEFAULT '',
    DetailGuid VARCHAR(50) NOT NULL DEFAULT '',
    BatchGuid VARCHAR(50) NOT NULL DEFAULT '',
    WarehouseId INT NOT NULL DEFAULT 0,
    Quantity DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    StockBehaviour INT NOT NULL DEFAULT 0,
    StockFlow INT NOT NULL DEFAULT 0,
    TaxPointDate DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00'
);

CREATE TABLE IF NOT EXISTS ItemCategories (
    Id INT NOT NULL,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS ItemCategoriesReference (
    ItemKeyId VARCHAR(25) NOT NULL,
    ItemCategoriesId INT NOT NULL,
    PRIMARY KEY (ItemKeyId, ItemCategoriesId)
);

CREATE TABLE IF NOT EXISTS ItemContractDetail (
    ItemKeyId VARCHAR(25) NOT NULL DEFAULT '',
    DetailType INT NOT NULL DEFAULT 0,
    ComponentKeyId VARCHAR(25) NOT NULL DEFAULT '',
    MaxQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    `MaxValue` DECIMAL(18,6) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ItemContractRecord (
    Guid VARCHAR(50) NOT NULL PRIMARY KEY,
    DocumentGuid VARCHAR(50) NOT NULL,
    DocumentBodyGuid VARCHAR(50) NOT NULL,
    ItemKeyId VARCHAR(25) NOT NULL DEFAULT '',
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    RecordDate DATETIME,
    ExpirationDate DATETIME,
    Quantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    `MaxValue` DECIMAL(18,6) NOT NULL DEFAULT 0,
    TotalValue DECIMAL(18,6) NOT NULL DEFAULT 0,
    TaxInclude TINYINT NOT NULL DEFAULT 0,
    CloseOnFirstUse TINYINT NOT NULL DEFAULT 0,
    FullyCharged TINYINT NOT NULL DEFAULT 0,
    Credited TINYINT NOT NULL DEFAULT 0,
    Active TINYINT NOT NULL DEFAULT 1
);

CREATE TABLE IF NOT EXISTS ItemContractDetailRecord (
    Guid VARCHAR(50) NOT NULL PRIMARY KEY,
    RecordGuid VARCHAR(50) NOT NULL,
    ItemKeyId VARCHAR(25) NOT NULL DEFAULT '',
    DetailType INT NOT NULL DEFAULT 0,
    ComponentKeyId VARCHAR(25) NOT NULL DEFAULT '',
    MaxQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    `MaxValue` DECIMAL(18,6) NOT NULL DEFAULT 0,
    TotalQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    TotalValue DECIMAL(18,6) NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ItemCostChanges (
    DocumentGuid VARCHAR(50) NOT NULL,
    DetailGuid VARCHAR(50) NOT NULL,
    PreviousCostPrice DECIMAL(18,6),
    CurrentCostPrice DECIMAL(18,6),
    PRIMARY KEY (DocumentGuid, DetailGuid)
);

CREATE TABLE IF NOT EXISTS ItemDescription (
    KeyId VARCHAR(25) NOT NULL,
    IsoCode VARCHAR(2) NOT NULL,
    Title VARCHAR(200),
    Description TEXT,
    Type INT NOT NULL DEFAULT 0,
    PRIMARY KEY (KeyId, IsoCode, Type)
);

CREATE TABLE IF NOT EXISTS Itemgroupaccumulatedtotal (
    SyncDate DATE NOT NULL,
    TotalNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Total DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Qnt DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalDiscountsNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalDiscounts DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CostNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Cost DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    ProfitNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Profit DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    GroupId INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SyncDate, GroupId)
);

CREATE TABLE IF NOT EXISTS ItemIssue (
    Guid VARCHAR(50) NOT NULL DEFAULT '',
    ItemKeyId VARCHAR(25) NOT NULL,
    IssueId VARCHAR(10) NOT NULL,
    ReturnWeek INT NOT NULL DEFAULT 0,
    ReturnYear INT NOT NULL DEFAULT 0,
    RetailPrice DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PRIMARY KEY (ItemKeyId, IssueId)
);

CREATE TABLE IF NOT EXISTS ItemIssueDetail (
    DocumentGuid VARCHAR(50) NOT NULL DEFAULT '',
    DetailGuid VARCHAR(50) NOT NULL,
    ItemIssueGuid VARCHAR(50) NOT NULL,
    Quantity DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PRIMARY KEY (DetailGuid, ItemIssueGuid)
);

CREATE TABLE IF NOT EXISTS ItemIssueStock (
    ItemIssueGuid VARCHAR(50) NOT NULL,
    WarehouseId INT NOT NULL,
    AvailableQuantity DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PRIMARY KEY (ItemIssueGuid, WarehouseId)
);

CREATE TABLE IF NOT EXISTS ItemIssueStockOrders (
    DocumentGuid VARCHAR(50) NOT NULL DEFAULT '',
    DetailGuid VARCHAR(50) NOT NULL DEFAULT '',
    ItemIssueGuid VARCHAR(50) NOT NULL DEFAULT '',
    WarehouseId INT NOT NULL DEFAULT 0,
    Quantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    CustomerConsignmentQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    SupplierConsignmentQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    StockFlow INT NOT NULL DEFAULT 0,
    TaxPointDate DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00'
);

CREATE TABLE IF NOT EXISTS Items (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Barcode VARCHAR(255),
    BarcodeAttributeMaskId INT,
    Calories DECIMAL(18,6),
    CarbonHydrates DECIMAL(18,6),
    CestCode INT,
    CompositeDetailsPriceType INT,
    CompositePriceType INT,
    CompositeType INT,
    CurrentStock DECIMAL(18,6),
    Description VARCHAR(255),
    Discontinued BOOLEAN,
    DocumentsPrintingOrder INT,
    ExpireTime INT,
    ExpireTimeUnit INT,
    ExtraDescription VARCHAR(255),
    Fats DECIMAL(18,6),
    GroupId INT,
    Image VARCHAR(255),
    ItemType INT,
    KeyId VARCHAR(25),
    Max_Value DECIMAL(18,6),
    MaxDiscount DECIMAL(18,6),
    OrdersPrintingOrder INT,
    PictureId VARCHAR(50),
    Printer1 BOOLEAN,
    Printer10 BOOLEAN,
    Printer11 BOOLEAN,
    Printer12 BOOLEAN,
    Printer13 BOOLEAN,
    Printer14 BOOLEAN,
    Printer15 BOOLEAN,
    Printer16 BOOLEAN,
    Printer17 BOOLEAN,
    Printer18 BOOLEAN,
    Printer19 BOOLEAN,
    Printer2 BOOLEAN,
    Printer20 BOOLEAN,
    Printer3 BOOLEAN,
    Printer4 BOOLEAN,
    Printer5 BOOLEAN,
    Printer6 BOOLEAN,
    Printer7 BOOLEAN,
    Printer8 BOOLEAN,
    Printer9 BOOLEAN,
    ProductionWarehouse INT,
    Proteins DECIMAL(18,6),
    QuantityFromBalance BOOLEAN,
    Remote1 INT,
    Remote2 INT,
    Remote3 INT,
    Remote4 INT,
    Remote5 INT,
    ReplacementItem VARCHAR(255),
    ReplacementReports VARCHAR(255),
    RetailPrice1 DECIMAL(18,6),
    RetailPrice2 DECIMAL(18,6),
    RetailPrice3 DECIMAL(18,6),
    RetailPrice4 DECIMAL(18,6),
    RetailPrice5 DECIMAL(18,6),
    SaleComission DECIMAL(18,6),
    SerialNumberTypeId INT,
    ShortName1 VARCHAR(255),
    ShortName2 VARCHAR(255),
    ShortName3 VARCHAR(255),
    ShortName4 VARCHAR(255),
    ShortName5 VARCHAR(255),
    StockControl BOOLEAN,
    Tax1 INT,
    Tax2 INT,
    Tax3 INT,
    Tax4 INT,
    Tax5 INT,
    TaxInclude BOOLEAN,
    ThumbId VARCHAR(50),
    UnitOfSale INT,
    Video VARCHAR(255),
    WarningStock DECIMAL(18,6),
    BarcodeType INT,
    ServiceTxAuto BOOLEAN DEFAULT 1,
    GroupOnOrders BOOLEAN DEFAULT 1,
    PurchasePrice DECIMAL(18,6) DEFAULT 0.000000,
    LocalPrinting BOOLEAN DEFAULT 0,
    GroupOnKitchen BOOLEAN DEFAULT 1,
    AskingPrice BOOLEAN DEFAULT 1,
    NotMinConsumption BOOLEAN DEFAULT 0,
    PreparationTime DECIMAL(18,6) DEFAULT 0.000000,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    GroupOnAccount BOOLEAN DEFAULT 1,
    KerbWeight DECIMAL(18,6) DEFAULT 0.000000,
    ShowComplements BOOLEAN DEFAULT 0,
    Capacity DECIMAL(18,6) DEFAULT 0.000000,
    CapacityUnit INT DEFAULT 1,
    RequiresQuantity BOOLEAN,
    FollowItem BOOLEAN DEFAULT 1,
    NetPrice1 DECIMAL(18,6) DEFAULT 0.000000,
    NetPrice2 DECIMAL(18,6) DEFAULT 0.000000,
    NetPrice3 DECIMAL(18,6) DEFAULT 0.000000,
    NetPrice4 DECIMAL(18,6) DEFAULT 0.000000,
    NetPrice5 DECIMAL(18,6) DEFAULT 0.000000,
    PurchaseNetPrice DECIMAL(18,6) DEFAULT 0.000000,
    Commission DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SchedulerResource VARCHAR(255),
    MaxQuantityFractionated INT DEFAULT 0,
    NcmCode INT DEFAULT 0,
    NcmRegion INT DEFAULT 0,
    StockType INT DEFAULT 0,
    MinimumStockWarning INT DEFAULT 0,
    NegativeStockPermission INT DEFAULT 0,
    WarningMessage VARCHAR(255),
    AverageCostPrice DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CreationDate DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    MarginRef1 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    MarginRef2 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    MarginRef3 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    MarginRef4 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    MarginRef5 DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    FixedWeight DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    FirstIntervalTime INT NOT NULL DEFAULT 0,
    SecondIntervalTime INT NOT NULL DEFAULT 0,
    FirstIntervalPriceLine INT NOT NULL DEFAULT 0,
    SecondIntervalPriceLine INT NOT NULL DEFAULT 0,
    QuantityCalcMode INT NOT NULL DEFAULT 0,
    IcmsCode INT NOT NULL DEFAULT -1,
    IcmsTax DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PisInCode INT NOT NULL DEFAULT -1,
    PisInTax DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PisOutCode INT NOT NULL DEFAULT -1,
    PisOutTax DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CofinsInCode INT NOT NULL DEFAULT -1,
    CofinsInTax DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CofinsOutCode INT NOT NULL DEFAULT -1,
    CofinsOutTax DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    IpiCode INT NOT NULL DEFAULT -1,
    IpiTax DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TaxOverProfit BOOLEAN DEFAULT 0,
    Measure1 DECIMAL(18,6) DEFAULT 0.000000,
    Measure2 DECIMAL(18,6) DEFAULT 0.000000,
    Measure3 DECIMAL(18,6) DEFAULT 0.000000,
    EcoTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    Formula VARCHAR(255),
    Cfop INT NOT NULL DEFAULT 5102,
    VisibleOnFamiX INT NOT NULL DEFAULT 0,
    VisibleOnAutoPLU INT NOT NULL DEFAULT 0,
    VisibleOnDelivery INT NOT NULL DEFAULT 0,
    VisibleOnFamiN BOOLEAN NOT NULL DEFAULT 1,
    VisibleOnMobile INT NOT NULL DEFAULT 0,
    AlternativeTaxId INT NOT NULL DEFAULT 0,
    ProductionPrinter INT NOT NULL DEFAULT 0,
    ExtraTableType VARCHAR(255),
    PLU INT NOT NULL DEFAULT 0,
    FixedCostPrice BOOLEAN NOT NULL DEFAULT 0,
    ItemAttributePriceMode INT DEFAULT 0,
    BatchTypeId INT,
    ClosedComposite BOOLEAN NOT NULL DEFAULT 0,
    ExcludeDetailOnDocs BOOLEAN NOT NULL DEFAULT 0,
    CompositeNeededComponents INT DEFAULT 1,
    IgnoreTaxDeduction BOOLEAN NOT NULL DEFAULT 0,
    RestrictedAvailability INT NOT NULL DEFAULT 0,
    UnavailableUntil DATETIME,
    AvailableOnline INT NOT NULL DEFAULT 0,
    CloudSyncStamp DATETIME,
    OnDigitalMenu INT NOT NULL DEFAULT 0,
    InformativeTax BOOLEAN NOT NULL DEFAULT 0,
    SyncGuid VARCHAR(50),
    DefaultSupplierKeyId VARCHAR(25),
    BlockSalesBelowCostPrice INT NOT NULL DEFAULT 0,
    UNIQUE (KeyId)
);

CREATE TABLE IF NOT EXISTS ItemsBarcodes (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    ItemKeyId VARCHAR(25) NOT NULL DEFAULT '',
    Barcode VARCHAR(20) NOT NULL DEFAULT '',
    BarcodeType INT,
    Description VARCHAR(20),
    Quantity DECIMAL(12,6),
    RetailPrice DECIMAL(12,6),
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    NetPrice DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    UseItemPrice BOOLEAN NOT NULL DEFAULT 0,
    ItemAttributeCode VARCHAR(100) NOT NULL DEFAULT '',
    UNIQUE (ItemKeyId, Barcode)
);

CREATE TABLE IF NOT EXISTS ItemsComplements (
    ItemKeyId VARCHAR(25) NOT NULL,
    ComplementKeyId VARCHAR(25) NOT NULL,
    ComplementType INT NOT NULL DEFAULT 0,
    quantity DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PRIMARY KEY (ItemKeyId, ComplementKeyId)
);

CREATE TABLE IF NOT EXISTS ItemsComplementsCalculationTypes (
    ItemKeyId VARCHAR(25) NOT NULL,
    ComplementKeyId VARCHAR(25) NOT NULL,
    CalculationType INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ItemKeyId, ComplementKeyId)
);

CREATE TABLE IF NOT EXISTS ItemsComposition (
    ItemKeyId VARCHAR(25) NOT NULL,
    CompositionKeyId VARCHAR(25) NOT NULL,
    Description VARCHAR(255),
    Quantity DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SyncStamp DATETIME DEFAULT '1900-01-01 00:00:00',
    PRIMARY KEY (ItemKeyId, CompositionKeyId)
);

CREATE TABLE IF NOT EXISTS ItemSerialNumber (
    AttributeCode VARCHAR(255),
    BatchGuid VARCHAR(50),
    Count INT,
    Guid VARCHAR(50),
    Identifier1 VARCHAR(255),
    Identifier2 VARCHAR(255),
    Identifier3 VARCHAR(255),
    ItemKeyId VARCHAR(25),
    SerialNumberType INT
);

CREATE TABLE IF NOT EXISTS ItemSerialNumberDetail (
    DetailGuid VARCHAR(50),
    DocumentGuid VARCHAR(50),
    SerialNumberGuid VARCHAR(50),
    SerialNumberType INT
);

CREATE TABLE IF NOT EXISTS ItemsExtraFields (
    ItemKeyId VARCHAR(255) NOT NULL,
    PropertyName1 VARCHAR(255),
    PropertyValue1 VARCHAR(255),
    PropertyName2 VARCHAR(255),
    PropertyValue2 VARCHAR(255),
    PropertyName3 VARCHAR(255),
    PropertyValue3 VARCHAR(255),
    PropertyName4 VARCHAR(255),
    PropertyValue4 VARCHAR(255),
    PropertyName5 VARCHAR(255),
    PropertyValue5 VARCHAR(255),
    PropertyName6 VARCHAR(255),
    PropertyValue6 VARCHAR(255),
    PropertyName7 VARCHAR(255),
    PropertyValue7 VARCHAR(255),
    PropertyName8 VARCHAR(255),
    PropertyValue8 VARCHAR(255),
    PropertyName9 VARCHAR(255),
    PropertyValue9 VARCHAR(255),
    PropertyName10 VARCHAR(255),
    PropertyValue10 VARCHAR(255),
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    ExternalReferences TEXT,
    PRIMARY KEY (ItemKeyId)
);

CREATE TABLE IF NOT EXISTS ItemsGroups (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Calories DECIMAL(18,6),
    CarbonHydrates DECIMAL(18,6),
    Description VARCHAR(255),
    DocumentsPrintingOrder INT,
    ExtraDescription VARCHAR(255),
    Fats DECIMAL(18,6),
    IdParent INT,
    Image VARCHAR(255),
    ItemType INT,
    MaxDiscount DECIMAL(18,6),
    OrdersPrintingOrder INT,
    ParentOrder INT,
    Printer1 BOOLEAN,
    Printer10 BOOLEAN,
    Printer11 BOOLEAN,
    Printer12 BOOLEAN,
    Printer13 BOOLEAN,
    Printer14 BOOLEAN,
    Printer15 BOOLEAN,
    Printer16 BOOLEAN,
    Printer17 BOOLEAN,
    Printer18 BOOLEAN,
    Printer19 BOOLEAN,
    Printer2 BOOLEAN,
    Printer20 BOOLEAN,
    Printer3 BOOLEAN,
    Printer4 BOOLEAN,
    Printer5 BOOLEAN,
    Printer6 BOOLEAN,
    Printer7 BOOLEAN,
    Printer8 BOOLEAN,
    Printer9 BOOLEAN,
    ProductionWarehouse INT,
    Proteins DECIMAL(18,6),
    Remote1 INT,
    Remote2 INT,
    Remote3 INT,
    Remote4 INT,
    Remote5 INT,
    ReplacementReportsIncluded BOOLEAN,
    SaleComission DECIMAL(18,6),
    StockControl BOOLEAN,
    UnitOfSale INT,
    Video VARCHAR(255),
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    VisibleOnFAMIX BOOLEAN DEFAULT 1,
    VisibleOnAUTOPLU BOOLEAN DEFAULT 1,
    Commission DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    VisibleOnDELIVERY BOOLEAN DEFAULT 1,
    VisibleOnMobile BOOLEAN NOT NULL DEFAULT 1,
    AvailableOnline BOOLEAN NOT NULL DEFAULT 0,
    CloudSyncStamp DATETIME,
    OnDigitalMenu BOOLEAN NOT NULL DEFAULT 0,
    ExternalReferences TEXT
);

CREATE TABLE IF NOT EXISTS ItemsGroupsComplements (
    GroupId INT NOT NULL,
    ComplementKeyId VARCHAR(25) NOT NULL,
    PRIMARY KEY (GroupId, ComplementKeyId)
);

CREATE TABLE IF NOT EXISTS Itemstaxesbrasil (
    CestCode VARCHAR(255),
    CofinsInCode INT,
    CofinsOutCode INT,
    IcmsCode INT,
    IpiCode INT,
    ItemKeyId VARCHAR(25),
    NcmCode INT,
    NcmRegion INT,
    PisInCode INT,
    PisOutCode INT,
    BenefCode VARCHAR(10),
    ISSCode INT NOT NULL DEFAULT 0,
    ISSTax DECIMAL(12,6) NOT NULL DEFAULT 0.000000,
    HoldISS BOOLEAN NOT NULL DEFAULT 0,
    Cfop INT,
    IcmsTax DECIMAL(18,6),
    PisOutTax DECIMAL(18,6),
    CofinsOutTax DECIMAL(18,6),
    FcpTax DECIMAL(18,6),
    FcpSTTax DECIMAL(18,6),
    RedBCTax DECIMAL(18,6),
    MVASTTax DECIMAL(18,6),
    RedBCSTTax DECIMAL(18,6),
    ICMSSTTax DECIMAL(18,6),
    DifTax DECIMAL(18,6),
    CredSNTax DECIMAL(18,6),
    STTax DECIMAL(18,6),
    IbsCbsCstCode VARCHAR(255),
    IbsCbsClassificationCode VARCHAR(255),
    IbsStateRate DECIMAL(18,6),
    IbsMunicipalityRate DECIMAL(18,6),
    CbsFederalRate DECIMAL(18,6),
    IpiTax DECIMAL(18,6),
    IsFederalRate DECIMAL(18,6)
);

CREATE TABLE IF NOT EXISTS ItemStock (
    ItemKeyId VARCHAR(25) NOT NULL,
    WarehouseId INT NOT NULL,
    AvailableQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    CustomerOrderQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    CustomerConsignmentQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    SupplierOrderQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    SupplierConsignmentQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    LastEntrance DATETIME,
    LastExit DATETIME,
    LastCostPrice DECIMAL(18,6) NOT NULL DEFAULT 0,
    MinimumQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    RestockQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    WarehouseLocation VARCHAR(250) NOT NULL DEFAULT '',
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    AverageCostPrice DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    AttributeCode VARCHAR(255),
    PRIMARY KEY (ItemKeyId, WarehouseId)
);

CREATE TABLE IF NOT EXISTS ItemStockOrders (
    ItemKeyId VARCHAR(25) NOT NULL DEFAULT '',
    WarehouseId INT NOT NULL DEFAULT 0,
    DocumentGuid VARCHAR(50) NOT NULL DEFAULT '',
    DetailGuid VARCHAR(50) NOT NULL DEFAULT '',
    Quantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    CustomerOrderQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    CustomerConsignmentQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    SupplierOrderQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    SupplierConsignmentQuantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    StockFlow INT NOT NULL DEFAULT 0,
    TaxPointDate DATETIME DEFAULT '1900-01-01 00:00:00'
);

CREATE TABLE IF NOT EXISTS ItemSupplier (
    ItemId VARCHAR(25) NOT NULL,
    SupplierId VARCHAR(25) NOT NULL,
    SupplierItemId VARCHAR(25) NOT NULL,
    NetPrice DECIMAL(18,6) DEFAULT 0.000000,
    RetailPrice DECIMAL(18,6) DEFAULT 0.000000,
    CostPriceDate DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    CurrencyKeyId VARCHAR(3) NOT NULL DEFAULT 'XXX',
    CurrencyRate DECIMAL(18,6) DEFAULT 0.000000,
    Discount1 DECIMAL(18,6) DEFAULT 0.000000,
    Discount2 DECIMAL(18,6) DEFAULT 0.000000,
    Discount3 DECIMAL(18,6) DEFAULT 0.000000,
    MinOrder DECIMAL(18,6) DEFAULT 0.000000,
    LastDocSeries INT NOT NULL DEFAULT 0,
    LastDocType VARCHAR(3) NOT NULL DEFAULT 'XXX',
    LastDocNumber INT NOT NULL DEFAULT 0,
    LastQuantity DECIMAL(18,6) DEFAULT 0.000000,
    LastNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    UnitOfMeasure INT NOT NULL DEFAULT 0,
    PRIMARY KEY (ItemId, SupplierId, SupplierItemId)
);

CREATE TABLE IF NOT EXISTS ItemTempPrices (
    ItemKeyId VARCHAR(25) NOT NULL,
    NetPrice1 DECIMAL(18,6) NOT NULL DEFAULT 0,
    NetPrice2 DECIMAL(18,6) NOT NULL DEFAULT 0,
    NetPrice3 DECIMAL(18,6) NOT NULL DEFAULT 0,
    NetPrice4 DECIMAL(18,6) NOT NULL DEFAULT 0,
    NetPrice5 DECIMAL(18,6) NOT NULL DEFAULT 0,
    RetailPrice1 DECIMAL(18,6) NOT NULL DEFAULT 0,
    RetailPrice2 DECIMAL(18,6) NOT NULL DEFAULT 0,
    RetailPrice3 DECIMAL(18,6) NOT NULL DEFAULT 0,
    RetailPrice4 DECIMAL(18,6) NOT NULL DEFAULT 0,
    RetailPrice5 DECIMAL(18,6) NOT NULL DEFAULT 0,
    ApplyPricesDate DATETIME,
    ApplyOnDate BOOLEAN NOT NULL DEFAULT 0,
    AppTaskGuid VARCHAR(50),
    IgnorePrice1 BOOLEAN NOT NULL DEFAULT 0,
    IgnorePrice2 BOOLEAN NOT NULL DEFAULT 0,
    IgnorePrice3 BOOLEAN NOT NULL DEFAULT 0,
    IgnorePrice4 BOOLEAN NOT NULL DEFAULT 0,
    IgnorePrice5 BOOLEAN NOT NULL DEFAULT 0,
    DocumentGuid VARCHAR(50),
    DetailGuid VARCHAR(50),
    NewTax INT,
    PRIMARY KEY (ItemKeyId)
);

CREATE TABLE IF NOT EXISTS ItemTempTaxCodes (
    AppTaskGuid VARCHAR(50) NOT NULL,
    ItemKeyId VARCHAR(25) NOT NULL,
    IsTaxIncluded BOOLEAN NOT NULL DEFAULT 0,
    NewTaxCode INT NOT NULL DEFAULT 0,
    PRIMARY KEY (AppTaskGuid, ItemKeyId)
);

CREATE TABLE IF NOT EXISTS Licencerepository (
    licencenumber VARCHAR(45) NOT NULL,
    data TEXT NOT NULL DEFAULT '',
    PRIMARY KEY (licencenumber)
);

CREATE TABLE IF NOT EXISTS LicenceUsage (
    terminal INT NOT NULL,
    licencenumber VARCHAR(45) NOT NULL DEFAULT '',
    PRIMARY KEY (terminal)
);

CREATE TABLE IF NOT EXISTS LoadUnloadPlace (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    City VARCHAR(255),
    PostalCode VARCHAR(25),
    Country VARCHAR(25),
    WarehouseId INT NOT NULL DEFAULT 0,
    Latitude VARCHAR(20),
    Longitude VARCHAR(20)
);

CREATE TABLE IF NOT EXISTS LockedCards (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    KeyId VARCHAR(30) NOT NULL DEFAULT '',
    Description VARCHAR(4000),
    LockedDate DATETIME,
    UNIQUE (KeyId)
);

CREATE TABLE IF NOT EXISTS ManualItemPriceChanges (
    ItemKeyId VARCHAR(25) NOT NULL DEFAULT '',
    AttributeCode VARCHAR(255) NOT NULL DEFAULT '',
    OldPurchaseNetPrice DECIMAL(18,6) NOT NULL DEFAULT 0,
    OldPurchasePrice DECIMAL(18,6) NOT NULL DEFAULT 0,
    PurchaseNetPrice DECIMAL(18,6),
    PurchasePrice DECIMAL(18,6) NOT NULL DEFAULT 0,
    PriceLine INT NOT NULL DEFAULT 0,
    UserId INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    ChangeDate DATETIME
);

CREATE TABLE IF NOT EXISTS MBReferences (
    Guid VARCHAR(50),
    RelatedGuid VARCHAR(50),
    RelationType INT,
    Entity INT,
    SubEntity INT,
    Reference INT,
    Amount DECIMAL(18,6),
    ReceiptGuid VARCHAR(50),
    CreateDate DATETIME,
    ExpirationDate DATETIME,
    PaymentDate DATETIME,
    ValidationError VARCHAR(255),
    ValidationMotive VARCHAR(255),
    HashCode VARCHAR(50),
    serie INT
);

CREATE TABLE IF NOT EXISTS MbwayPaymentDetails (
    Guid VARCHAR(50) NOT NULL,
    SerieId INT NOT NULL DEFAULT 0,
    PaymenttypeId INT NOT NULL DEFAULT 0,
    DocumentTypeId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    PhoneNumber INT NOT NULL DEFAULT 0,
    TransactionId VARCHAR(50) NOT NULL DEFAULT '',
    DocumentGuid VARCHAR(50) NOT NULL DEFAULT '',
    Date DATETIME,
    Amount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    BusinessAccountId INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS MenuAuxiliaryData (
    Guid VARCHAR(50) NOT NULL,
    NetPrice DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TaxIncludedPrice DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TableId INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS MenuComposition (
    MenuId VARCHAR(50) NOT NULL,
    ItemId VARCHAR(50) NOT NULL,
    LineHeader VARCHAR(50),
    LineLevel INT NOT NULL DEFAULT 1,
    LinePosition INT NOT NULL DEFAULT 1,
    ItemPrice DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    ItemDescription VARCHAR(200),
    ItemRequired INT DEFAULT 0,
    ItemImage VARCHAR(255),
    MenuImage VARCHAR(255),
    ItemOrder INT,
    LineItems INT DEFAULT 1,
    FamiNZeroPrice BOOLEAN DEFAULT 0,
    IsGroupable BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (MenuId, ItemId)
);

CREATE TABLE IF NOT EXISTS MobileInventory (
    Guid VARCHAR(50) NOT NULL,
    Id INT NOT NULL DEFAULT 0,
    Name VARCHAR(255),
    WarehouseId INT,
    CreateDate BIGINT,
    CloseDate BIGINT,
    Type INT,
    AdditionalInfo TEXT,
    EntityKeyId VARCHAR(25),
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS MobileInventoryItem (
    Guid VARCHAR(50) NOT NULL,
    InventoryGuid VARCHAR(50) NOT NULL DEFAULT '',
    InventoryId INT NOT NULL DEFAULT 0,
    ItemKeyId VARCHAR(25) NOT NULL DEFAULT '',
    Quantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    Price DECIMAL(18,6),
    LastChange BIGINT,
    AttributeCode VARCHAR(255),
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS MobileInventoryItemBatches (
    MobileInventoryGuid VARCHAR(50) NOT NULL,
    KeyId VARCHAR(25) NOT NULL,
    ItemKeyId VARCHAR(25) NOT NULL,
    AttributeCode VARCHAR(255) NOT NULL DEFAULT '',
    PRIMARY KEY (MobileInventoryGuid, KeyId, ItemKeyId, AttributeCode)
);

CREATE TABLE IF NOT EXISTS MobileInventoryItemSerialNumbers (
    AttributeCode VARCHAR(255),
    BatchGuid VARCHAR(50),
    Guid VARCHAR(50),
    Identifier1 VARCHAR(200),
    Identifier2 VARCHAR(200),
    Identifier3 VARCHAR(200),
    ItemKeyId VARCHAR(25),
    MobileInventoryGuid VARCHAR(50),
    MobileInventoryItemGuid VARCHAR(50),
    SerialNumberType INT
);

CREATE TABLE IF NOT EXISTS OnlineOrdersLog (
    OrderId VARCHAR(50) NOT NULL,
    DeliveryExtenderId VARCHAR(50) NOT NULL,
    OrderDetails TEXT NOT NULL DEFAULT '',
    AcknowledgeData DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    AcceptDate DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    RejectDate DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    Discarded BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (OrderId, DeliveryExtenderId)
);

CREATE TABLE IF NOT EXISTS PaymentBankDetails (
    Guid VARCHAR(50) NOT NULL,
    Number INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    DocumentTypeId INT NOT NULL DEFAULT 0,
    PaymentTypeId INT NOT NULL DEFAULT 0,
    PaymentMechanism VARCHAR(25) NOT NULL DEFAULT '',
    DeferredDate DATETIME DEFAULT '1900-01-01 00:00:00',
    AccountNumber VARCHAR(255),
    CheckSequenceNumber VARCHAR(255),
    Amount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Observation VARCHAR(255),
    ImageGuid VARCHAR(50),
    BankKeyId VARCHAR(25),
    BankDescription VARCHAR(255),
    BusinessAccountId INT DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS PersonalDataExportLog (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    FileExtension VARCHAR(255),
    OSDate DATETIME,
    Terminal INT,
    UserId INT,
    ViewId VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS Fiscalnumberinvalidations (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AuthorizationDate DATETIME,
    ProtocolNumber VARCHAR(255),
    StartNumber INT,
    EndNumber INT,
    DocType INT,
    SerieId INT,
    Environment INT,
    Justification VARCHAR(255),
    Terminal INT,
    UserId INT
);

CREATE TABLE IF NOT EXISTS Mobileexternalpaymentdetails (
    Guid VARCHAR(50),
    DocumentGuid VARCHAR(50),
    TransactionId VARCHAR(255),
    Total DECIMAL(18,6),
    PaymentTypeId INT,
    CompletedAt DATETIME,
    AuthorizationCode VARCHAR(255),
    CardBrandName VARCHAR(255),
    MerchantDocumentNumber VARCHAR(255),
    AcquirerPaymentMethod VARCHAR(255),
    AcquirerDocumentNumber VARCHAR(255),
    AcquirerName VARCHAR(255),
    TerminalId VARCHAR(255),
    Instalment INT
);

CREATE TABLE IF NOT EXISTS Pixpaymentdetails (
    Amount DECIMAL(18,6),
    DocumentNumber INT,
    DocumentSerieId INT,
    DocumentTypeId INT,
    Guid VARCHAR(50),
    PixTransactionGuid VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS Pixtransactions (
    Amount DECIMAL(18,6),
    DocumentGuid VARCHAR(50),
    EndToEndId VARCHAR(35),
    EntityKeyId VARCHAR(25),
    ErrorMessage VARCHAR(255),
    ExpirationDate DATE,
    Guid VARCHAR(50),
    IdTransaction VARCHAR(255),
    Location VARCHAR(100),
    PayerInformation VARCHAR(255),
    PixKey VARCHAR(255),
    QRCode TEXT,
    Status INT
);

CREATE TABLE IF NOT EXISTS PizzaConfig (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ItemKeyId VARCHAR(25),
    NumberItems INT,
    MinimumPrice DECIMAL(18,6),
    MaximumItems INT,
    SellingRules INT,
    PayBorder INT,
    NumberFreeItems INT,
    Free INT,
    IsTablet INT,
    TabletTerminals VARCHAR(25),
    CloseAfterFlavor INT,
    NumberFreeIngredients INT DEFAULT 0,
    GroupIdForObservations INT DEFAULT 0,
    PvpForObservations INT DEFAULT 1
);

CREATE TABLE IF NOT EXISTS PizzaConfigItem (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PizzaConfigId INT,
    ItemKeyId VARCHAR(25),
    ItemDescription VARCHAR(255),
    Description VARCHAR(255),
    Price DECIMAL(18,6),
    Type INT
);

CREATE TABLE IF NOT EXISTS PointsDiscountsHeaders (
    Guid VARCHAR(50) NOT NULL,
    DiscountType INT NOT NULL DEFAULT 0,
    PointsMovement DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PointsBalance DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    VoucherGuid VARCHAR(50),
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS PriceTableItems (
    DiscountPercentage1 DECIMAL(18,6),
    DiscountPercentage2 DECIMAL(18,6),
    DiscountPercentage3 DECIMAL(18,6),
    ItemAttributeCode VARCHAR(100),
    ItemKeyId VARCHAR(25),
    ItemType INT,
    NetPrice DECIMAL(18,6),
    PercentageReference DECIMAL(18,6),
    PriceLineId DECIMAL(18,6),
    TaxIncludedPrice DECIMAL(18,6),
    IsTaxIncludedPrice BOOLEAN NOT NULL DEFAULT 0,
    SyncGuid VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS PriceTables (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AbsolutePriceLineId DECIMAL(18,6),
    Description VARCHAR(255),
    DiscountPercentage1 DECIMAL(18,6),
    DiscountPercentage2 DECIMAL(18,6),
    DiscountPercentage3 DECIMAL(18,6),
    EndDate DATETIME,
    PercentageReference DECIMAL(18,6),
    PriceTableType DECIMAL(18,6),
    StartDate DATETIME,
    IsTaxIncludedPrice BOOLEAN NOT NULL DEFAULT 0,
    SyncStamp DATETIME,
    CloudSyncStamp DATETIME,
    IsCloudTable BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS PrinterOrder (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PrinterId INT,
    TerminalId INT,
    Copies INT,
    ToPrint BOOLEAN,
    UserId INT
);

CREATE TABLE IF NOT EXISTS PrinterQueue (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PrinterOrderId INT,
    PrintText TEXT
);

CREATE TABLE IF NOT EXISTS ProductionOrder (
    Guid VARCHAR(50) NOT NULL,
    SerieId INT,
    Number INT,
    CompositeType INT,
    ProductionState INT,
    CreationDate DATETIME,
    Observations VARCHAR(5000),
    ItemKeyId VARCHAR(25),
    MaterialsWarehouseId INT,
    ProductionWarehouseId INT,
    ProductionQuantity DECIMAL(18,6),
    FinalWarehouseId INT,
    AttributeKey VARCHAR(255),
    UserId INT,
    ProductionDate DATETIME,
    FinalDate DATETIME,
    IsDeleted BOOLEAN,
    ProductionDeviation DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS ProductionOrderDetail (
    Guid VARCHAR(50) NOT NULL,
    ProductionOrderGuid VARCHAR(50),
    ItemKeyId VARCHAR(25),
    Quantity DECIMAL(18,6),
    DetailState INT,
    StockFlow INT,
    StockBehaviour INT,
    IsWastedProduct BOOLEAN,
    AttributesKey VARCHAR(255),
    AverageCostPrice DECIMAL(18,6),
    ItemUnitPrice DECIMAL(18,6),
    TotalQuantity DECIMAL(18,6),
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS Promo (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    InitialDate DATETIME DEFAULT '1900-01-01 00:00:00',
    EndDate DATETIME DEFAULT '1900-01-01 00:00:00',
    ShopDescription VARCHAR(255) NOT NULL DEFAULT '',
    TerminalList VARCHAR(255) NOT NULL DEFAULT '',
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS PromoObject (
    IdPromo INT NOT NULL,
    IdObject VARCHAR(255) NOT NULL,
    ObjectType INT NOT NULL,
    Percentage DECIMAL(12,6),
    Quantity DECIMAL(18,6) DEFAULT 0.000000,
    AfterQuantity BOOLEAN NOT NULL DEFAULT 0,
    DiscountType INT NOT NULL DEFAULT 0,
    PriceLine INT NOT NULL DEFAULT 0,
    FixedPrice DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    PRIMARY KEY (IdPromo, IdObject, ObjectType)
);

CREATE TABLE IF NOT EXISTS QeroContingency (
    DocumentGuid VARCHAR(50) NOT NULL,
    ContentRequest TEXT,
    PhoneNumber VARCHAR(20) NOT NULL DEFAULT '',
    ExclusiveTerminal INT NOT NULL DEFAULT 0,
    ExpiryDate DATETIME,
    CreationDate DATETIME,
    MovementType INT NOT NULL DEFAULT 0,
    ErrorSource INT NOT NULL DEFAULT 0,
    ErrorDescription VARCHAR(500) NOT NULL DEFAULT '',
    Attempts INT NOT NULL DEFAULT 0,
    PRIMARY KEY (DocumentGuid)
);

CREATE TABLE IF NOT EXISTS Queuecounters (
    CounterId INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(45),
    Counter INT NOT NULL DEFAULT 0,
    CounterStartTime DATETIME,
    LastWaitingTime INT NOT NULL DEFAULT 0,
    LastAttended DATETIME,
    TotalTime INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ReasonsCancellation (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS ReceiptsBodys (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdHeader INT NOT NULL DEFAULT 0,
    DocumentTypeId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    DocumentTypeDescription VARCHAR(25),
    CreationDate DATETIME,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    DueDate DATETIME,
    Total DECIMAL(18,6) NOT NULL DEFAULT 0,
    DueValue DECIMAL(18,6) NOT NULL DEFAULT 0,
    NetAmount DECIMAL(18,6) NOT NULL DEFAULT 0,
    TotalIncome DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalTaxes DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    HoldingTaxValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Guid VARCHAR(50),
    DocumentGuid VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS ReceiptsHeaders (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DocumentTypeId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    OsDate DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    CreationDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    EntityDescription VARCHAR(100) NOT NULL DEFAULT '',
    EntityAddress VARCHAR(200) NOT NULL DEFAULT '',
    EntityPostalCode VARCHAR(20) NOT NULL DEFAULT '',
    EntityCity VARCHAR(50) NOT NULL DEFAULT '',
    EntityState VARCHAR(50) NOT NULL DEFAULT '',
    EntityVat VARCHAR(30) NOT NULL DEFAULT '',
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    DiscountPercentage DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    DiscountValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Total DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Obs VARCHAR(5000),
    Deleted BOOLEAN DEFAULT 0,
    TotalIncome DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalTaxes DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    StatusReason VARCHAR(50),
    NumDocCx INT DEFAULT 0,
    Terminal INT DEFAULT 0,
    NumberCopies INT NOT NULL DEFAULT 0,
    OtherValues DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Guid VARCHAR(50),
    ClientVat VARCHAR(30),
    CheckSum VARCHAR(256),
    Shift INT DEFAULT 1,
    EntityAddressId INT DEFAULT 0,
    DiscountOnNetAmount INT DEFAULT 0,
    ATCUD VARCHAR(50) NOT NULL DEFAULT '',
    SyncStamp DATETIME,
    CloudSyncStamp DATETIME,
    UNIQUE (DocumentTypeId, SerieId, Number)
);

CREATE TABLE IF NOT EXISTS ReceiptsPaymentDetails (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdBody INT NOT NULL DEFAULT 0,
    PaymentTypeId INT NOT NULL DEFAULT 0,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    NetAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    IsChange BOOLEAN NOT NULL DEFAULT 0,
    PaymentMechanism VARCHAR(25),
    ChildGuid VARCHAR(50),
    Guid VARCHAR(50),
    DocumentGuid VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS ReceiptsTaxDetails (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IdBody INT NOT NULL DEFAULT 0,
    TaxId INT NOT NULL DEFAULT 0,
    TaxValue DECIMAL(18,6) NOT NULL DEFAULT 0,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    TotalIncome DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalTaxes DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    NetAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    DueValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Total DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxId INT NOT NULL DEFAULT 0,
    SecondTaxValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Guid VARCHAR(50),
    BodyGuid VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS Reports (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Name VARCHAR(40),
    ReportURI VARCHAR(255),
    Parameters VARCHAR(500),
    Visible BOOLEAN,
    TerminalId INT
);

CREATE TABLE IF NOT EXISTS Reservations (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerId INT,
    Date DATETIME,
    EndHour DATETIME,
    NumberOfPersons INT,
    Obs VARCHAR(5000),
    StartHour DATETIME,
    TableId INT
);

CREATE TABLE IF NOT EXISTS Resources (
    Id VARCHAR(50) NOT NULL,
    Hash VARCHAR(255) NOT NULL DEFAULT '',
    Content BLOB,
    ManagerVersion INT NOT NULL DEFAULT 1,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS ReturnReasons (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Reason VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ReturnTypes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Type VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS Rma (
    Guid VARCHAR(50) NOT NULL,
    RmaId VARCHAR(255) NOT NULL DEFAULT '',
    RmaType INT NOT NULL DEFAULT 0,
    ComponentKeyId VARCHAR(50),
    Quantity INT DEFAULT 0,
    Date DATETIME,
    ReturnType VARCHAR(255),
    ReturnReason VARCHAR(255),
    Observations VARCHAR(255),
    ItemNotModified BOOLEAN NOT NULL DEFAULT 0,
    WarrantyValid BOOLEAN NOT NULL DEFAULT 0,
    InappropriateUsage BOOLEAN NOT NULL DEFAULT 0,
    EquipmentId INT,
    ServiceOrderGuid VARCHAR(50),
    Status VARCHAR(255),
    SupplierKey VARCHAR(25),
    ServiceOrderDesignation VARCHAR(255),
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS Salesmanaccumulatedtotal (
    SyncDate DATE NOT NULL,
    TotalNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Total DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Qnt DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalDiscountsNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalDiscounts DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CostNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Cost DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    ProfitNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Profit DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SalesmanId INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SyncDate, SalesmanId)
);

CREATE TABLE IF NOT EXISTS SalesNFCe (
    documentguid VARCHAR(36) NOT NULL,
    accesskey VARCHAR(44) NOT NULL DEFAULT '',
    receiptnumber VARCHAR(15) NOT NULL DEFAULT '',
    qrcode VARCHAR(500),
    deliverydate DATETIME,
    cancelationdate DATETIME,
    status INT NOT NULL DEFAULT 0,
    IssueType INT,
    additionalinfo TEXT,
    documenttype INT,
    trycount INT,
    eventcount INT,
    PRIMARY KEY (documentguid)
);

CREATE TABLE IF NOT EXISTS SalesSat (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    AccessKey VARCHAR(255) NOT NULL DEFAULT '',
    SaleDate DATETIME,
    Canceled BOOLEAN NOT NULL DEFAULT 0,
    CancellationData VARCHAR(255) NOT NULL DEFAULT '',
    Total DECIMAL(18,6) DEFAULT 0.000000,
    HeaderGuid VARCHAR(255),
    CpfCnpj VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS SalesZone (
    Id INT NOT NULL,
    Name VARCHAR(50) NOT NULL DEFAULT '',
    Description VARCHAR(255) NOT NULL DEFAULT '',
    DefaultSalesmanId INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id),
    UNIQUE (Id)
);

CREATE TABLE IF NOT EXISTS ScaleTicketDetail (
    Guid VARCHAR(50) NOT NULL,
    HeaderGuid VARCHAR(50) NOT NULL DEFAULT '',
    PLU INT NOT NULL DEFAULT 0,
    Price DECIMAL(18,6) NOT NULL DEFAULT 0,
    Weight DECIMAL(18,6) NOT NULL DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS ScaleTicketHeader (
    Guid VARCHAR(50) NOT NULL,
    Type VARCHAR(2) NOT NULL DEFAULT '',
    Section INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    Salesman INT NOT NULL DEFAULT 0,
    Processed BOOLEAN NOT NULL DEFAULT 0,
    ScaleGuid VARCHAR(50),
    IdShop INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    IssueDate DATETIME,
    Total DECIMAL(18,6) NOT NULL DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS ScheduledTasks (
    Id VARCHAR(50) NOT NULL,
    Description VARCHAR(50) NOT NULL DEFAULT '',
    TaskSchedulerId VARCHAR(50) NOT NULL DEFAULT '',
    StartTime DATETIME,
    EndDate DATETIME,
    IsEnabledToNotifyByEmail INT DEFAULT 0,
    EmailToNotify VARCHAR(50),
    IsEnabledToNotifyBySMS INT DEFAULT 0,
    PhoneNumberToNotify VARCHAR(50),
    ConfiguredEmailId VARCHAR(50),
    Settings TEXT NOT NULL DEFAULT '',
    Frequency INT NOT NULL DEFAULT 0,
    DaysOfWeek INT NOT NULL DEFAULT 0,
    DaysOfMonth INT NOT NULL DEFAULT 0,
    Months INT NOT NULL DEFAULT 0,
    MinutesInterval INT NOT NULL DEFAULT 0,
    Active INT NOT NULL DEFAULT 0,
    Status INT NOT NULL DEFAULT 0,
    RecoveryOption INT NOT NULL DEFAULT 0,
    NotifyOption INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS Scheduler_crm_categories (
    SchedulerId INT NOT NULL,
    Color VARCHAR(10) NOT NULL DEFAULT '',
    DisplayName VARCHAR(120) NOT NULL DEFAULT '',
    CrmId INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SchedulerId)
);

CREATE TABLE IF NOT EXISTS Scheduler_crm_statuses (
    SchedulerId INT NOT NULL,
    Color VARCHAR(10) NOT NULL DEFAULT '',
    DisplayName VARCHAR(120) NOT NULL DEFAULT '',
    CrmId INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SchedulerId)
);

CREATE TABLE IF NOT EXISTS Scheduler_resources (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    KeyId VARCHAR(50) NOT NULL DEFAULT '',
    Name VARCHAR(255) NOT NULL DEFAULT '',
    ImageId VARCHAR(50) NOT NULL DEFAULT '0',
    EntityType VARCHAR(999),
    HasWorkTime BOOLEAN NOT NULL DEFAULT 0,
    WorkTimeStart DATETIME,
    WorkTimeEnd DATETIME,
    HasWorkDays BOOLEAN NOT NULL DEFAULT 0,
    WorkDays INT NOT NULL DEFAULT 0,
    GroupName VARCHAR(100),
    UNIQUE (KeyId)
);

CREATE TABLE IF NOT EXISTS SerialNumberType (
    Id INT NOT NULL,
    Description VARCHAR(200) NOT NULL DEFAULT '',
    MovementType INT,
    Identifier1 VARCHAR(200) NOT NULL DEFAULT '',
    Identifier1IsGlobal BOOLEAN NOT NULL DEFAULT 0,
    UseIdentifier2 BOOLEAN NOT NULL DEFAULT 0,
    Identifier2 VARCHAR(200),
    Identifier2IsGlobal BOOLEAN NOT NULL DEFAULT 0,
    UseIdentifier3 BOOLEAN NOT NULL DEFAULT 0,
    Identifier3 VARCHAR(200),
    Identifier3IsGlobal BOOLEAN NOT NULL DEFAULT 0,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS SeriesDiscount (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    EndSerie VARCHAR(255),
    MaxConsumption DECIMAL(18,6),
    MinConsumption DECIMAL(18,6),
    Name VARCHAR(255),
    Price DECIMAL(18,6),
    StartSerie VARCHAR(255),
    Observation VARCHAR(250),
    EntryPrice DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    ReservedToTables BOOLEAN DEFAULT 0,
    PrepaidCards BOOLEAN DEFAULT 0,
    InternalConsumption BOOLEAN DEFAULT 0,
    EntryPriceAsConsumption BOOLEAN DEFAULT 0,
    OpenTablesOnce BOOLEAN NOT NULL DEFAULT 0,
    InitializedCardsOnly BOOLEAN NOT NULL DEFAULT 0,
    Active BOOLEAN NOT NULL DEFAULT 0,
    serietype INT NOT NULL DEFAULT 0,
    closeondayclose BOOLEAN NOT NULL DEFAULT 0,
    AllowCardReactivationOnDiscoP BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS SaftExportations (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ExportDate DATETIME,
    UserId INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    SaftVersion INT NOT NULL DEFAULT 0,
    SaftType INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Seriesdiscounthistory (
    sessiondate DATETIME,
    salezoneareaobjectid INT NOT NULL DEFAULT 0,
    serieid INT NOT NULL DEFAULT 0,
    name VARCHAR(50) NOT NULL DEFAULT '',
    minconsumption DECIMAL(18,6) NOT NULL DEFAULT 0,
    maxconsumption DECIMAL(18,6) NOT NULL DEFAULT 0,
    price INT NOT NULL DEFAULT 0,
    reservedtotables BOOLEAN NOT NULL DEFAULT 0,
    prepaidcards BOOLEAN NOT NULL DEFAULT 0,
    entryprice DECIMAL(18,6) NOT NULL DEFAULT 0,
    internalconsumption BOOLEAN NOT NULL DEFAULT 0,
    entrypriceasconsumption BOOLEAN NOT NULL DEFAULT 0,
    opentablesonce BOOLEAN NOT NULL DEFAULT 0,
    initializedcardsonly BOOLEAN NOT NULL DEFAULT 0,
    active BOOLEAN NOT NULL DEFAULT 0,
    documentguid VARCHAR(50) NOT NULL DEFAULT '',
    serietype INT NOT NULL DEFAULT 0,
    closeondayclose BOOLEAN NOT NULL DEFAULT 0,
    AllowCardReactivationOnDiscoP BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ServiceOrder (
    Guid VARCHAR(50) NOT NULL,
    Number INT NOT NULL DEFAULT 0,
    Serie INT NOT NULL DEFAULT 0,
    Designation VARCHAR(255),
    Status VARCHAR(50) NOT NULL DEFAULT '',
    CreationDate DATETIME,
    UserId INT NOT NULL DEFAULT 0,
    EquipmentId INT NOT NULL DEFAULT 0,
    EquipmentDescription VARCHAR(255) NOT NULL DEFAULT '',
    EquipmentType VARCHAR(50) NOT NULL DEFAULT '',
    EquipmentModel VARCHAR(50),
    EquipmentBrand VARCHAR(50),
    EquipmentSerialNumber VARCHAR(255),
    EquipmentImei VARCHAR(255),
    FormatEquipment BOOLEAN,
    BackupEquipment BOOLEAN,
    ResponsibleUserId INT,
    EntityKeyId VARCHAR(25),
    EntityDescription VARCHAR(255) NOT NULL DEFAULT '',
    EntityAddress VARCHAR(255),
    EntityPostalCode VARCHAR(20),
    EntityCity VARCHAR(50),
    EntityState VARCHAR(50),
    EntityCountry VARCHAR(2),
    EntityVat VARCHAR(30),
    EntityPhoneNumber VARCHAR(30),
    EntityEmail VARCHAR(255),
    Priority VARCHAR(100),
    DeliveryForecast DATETIME,
    BreakdownDescription VARCHAR(255),
    TechnicalReport VARCHAR(4000),
    AdditionalObservations VARCHAR(255),
    Deleted BOOLEAN,
    DeletedDate DATETIME,
    AssistanceTypeKeyId VARCHAR(10) NOT NULL DEFAULT '',
    BreakdownResponsible INT NOT NULL DEFAULT 0,
    EquipmentPassword VARCHAR(255),
    Closed BOOLEAN NOT NULL DEFAULT 0,
    EntityContractId INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS ServiceOrderAccessories (
    ServiceOrderGuid VARCHAR(50) NOT NULL DEFAULT '',
    Name VARCHAR(255) NOT NULL DEFAULT '',
    SerialNumber VARCHAR(255) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS ServiceOrderDetails (
    Guid VARCHAR(50) NOT NULL,
    ServiceOrderGuid VARCHAR(50) NOT NULL DEFAULT '',
    ItemKeyId VARCHAR(25) NOT NULL DEFAULT '',
    ItemGroupId INT,
    ItemDescription VARCHAR(200),
    ItemType INT,
    Quantity DECIMAL(18,6) NOT NULL DEFAULT 0,
    RetailPrice DECIMAL(18,6) NOT NULL DEFAULT 0,
    NetPrice DECIMAL(18,6) NOT NULL DEFAULT 0,
    TaxId INT NOT NULL DEFAULT 0,
    TaxValue DECIMAL(18,6) NOT NULL DEFAULT 0,
    SerialNumber VARCHAR(255),
    IMEI VARCHAR(255),
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS ServiceOrderPriorities (
    KeyId VARCHAR(10) NOT NULL,
    Description VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS ServiceOrderStateHistory (
    ServiceOrderGuid VARCHAR(50) NOT NULL DEFAULT '',
    ChangeDate DATETIME,
    OriginalState VARCHAR(10) NOT NULL DEFAULT '',
    NewState VARCHAR(10) NOT NULL DEFAULT '',
    StateChangeReason VARCHAR(255),
    ChangedBy INT NOT NULL DEFAULT 0,
    OperationType INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS ServiceOrderStates (
    KeyId VARCHAR(10) NOT NULL,
    Description VARCHAR(50) NOT NULL DEFAULT '',
    RequestReason BOOLEAN NOT NULL DEFAULT 0,
    CloseServiceOrder BOOLEAN NOT NULL DEFAULT 0,
    SendSmsToCustomer BOOLEAN NOT NULL DEFAULT 0,
    SendEmailToCustomer BOOLEAN NOT NULL DEFAULT 0,
    SMSText VARCHAR(255),
    EmailLayoutGuid VARCHAR(50),
    EmailLayoutHTMLGuid VARCHAR(50),
    ClosePendingQuotes BOOLEAN DEFAULT 0,
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS ServiceOrderTasks (
    KeyId VARCHAR(10) NOT NULL,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    DefaultDuration INT NOT NULL DEFAULT 0,
    DefaultDurationType INT NOT NULL DEFAULT 1,
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS SuspendedDocumentsBodys (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCX INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    OrderNumber INT,
    SessionDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CreationDate DATETIME,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    SortNumber INT,
    SortLevel INT,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    ItemKeyId VARCHAR(25),
    ItemGroupId INT NOT NULL DEFAULT 0,
    ItemDescription VARCHAR(200),
    ItemType INT,
    Quantity DECIMAL(18,6),
    RetailPrice DECIMAL(18,6),
    TaxId INT NOT NULL DEFAULT 0,
    TaxValue DECIMAL(18,6),
    Discount VARCHAR(20),
    DiscountValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    Deleted BOOLEAN,
    DeletedDate DATETIME,
    Bar INT,
    DocumentTypeId INT DEFAULT 1,
    IdShop INT DEFAULT 1,
    ReasonsCancellation INT,
    Observation VARCHAR(255),
    IsOffer INT DEFAULT 0,
    SortKey INT,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    ServiceTaxValue DECIMAL(12,6) DEFAULT 0.000000,
    ServiceTaxUserId INT DEFAULT 0,
    DocumentGuid VARCHAR(50),
    Guid VARCHAR(50),
    ParentGuid VARCHAR(50),
    NetPrice DECIMAL(18,6) DEFAULT 0.000000,
    OriginWarehouse INT DEFAULT 1,
    DestinationWarehouse INT DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6),
    DiscountPercent2 DECIMAL(18,6),
    DiscountPercent3 DECIMAL(18,6),
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalAmount DECIMAL(18,6) DEFAULT 0.000000,
    TaxPointDate DATETIME DEFAULT '1900-01-01 00:00:00',
    HeaderDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    Commission DECIMAL(18,6) DEFAULT 0.000000,
    StockFlow INT NOT NULL DEFAULT 0,
    StockBehavior INT NOT NULL DEFAULT 0,
    LastCostPrice DECIMAL(18,6),
    AverageCostPrice DECIMAL(18,6),
    SecondTaxId INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS SuspendedDocumentsHeaders (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCx INT NOT NULL DEFAULT 0,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    SignatureHashPT VARCHAR(255),
    SignatureVersionPT INT,
    SignatureStampPT VARCHAR(4),
    TotalCustomers INT,
    OsDate DATETIME,
    CreationDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CloseUserId INT,
    CloseDate DATETIME,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    EntityDescription VARCHAR(100),
    EntityAddress VARCHAR(200),
    EntityPostalCode VARCHAR(20),
    entitycity VARCHAR(50),
    entitystate VARCHAR(50),
    EntityVat VARCHAR(30),
    CurrencyId INT NOT NULL DEFAULT 0,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 0,
    Discount VARCHAR(20),
    DiscountValue DECIMAL(18,6),
    RoundValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    DocumentCopy BOOLEAN,
    Deleted BOOLEAN,
    DocumentTypeId INT NOT NULL DEFAULT 0,
    SubTotalReference VARCHAR(4000),
    DocReference VARCHAR(255),
    Obs VARCHAR(5000),
    IdShop INT DEFAULT 1,
    DueDate DATETIME,
    LoadPlaceDate DATETIME,
    UnloadPlaceDate DATETIME,
    LoadPlaceDescription VARCHAR(512),
    UnloadPlaceDescription VARCHAR(512),
    CarrierDescription VARCHAR(512),
    NumberPersons INT DEFAULT 0,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    DueValue DECIMAL(18,6) DEFAULT 0.000000,
    ATDocCodeID VARCHAR(255),
    StatusReason VARCHAR(50),
    EmissionReason VARCHAR(50),
    NumberCopies INT DEFAULT 0,
    PaymentModeId INT DEFAULT 0,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    TotalServiceTax DECIMAL(18,6) DEFAULT 0.000000,
    Guid VARCHAR(50),
    HasTaxIncludedPrices BOOLEAN DEFAULT 'b''1''',
    DiscountPercent1 DECIMAL(18,6),
    DiscountPercent2 DECIMAL(18,6),
    DiscountPercent3 DECIMAL(18,6),
    LineDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    PaidAmount DECIMAL(18,6) DEFAULT 0.000000,
    AdvancementAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    EntityAddressId INT DEFAULT 0,
    EntityCountry VARCHAR(2),
    ExtraDocReference VARCHAR(255),
    CashierFlow INT NOT NULL DEFAULT 0,
    InvoiceType VARCHAR(3) NOT NULL DEFAULT '',
    DocumentKeyId VARCHAR(3) NOT NULL DEFAULT 'XXX',
    TaxRegionId INT DEFAULT 1,
    CheckingAccountFlow INT NOT NULL DEFAULT 0,
    PublicRelationsId INT NOT NULL DEFAULT 0,
    Points DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    FullyConverted BOOLEAN NOT NULL DEFAULT 0,
    Closed BOOLEAN NOT NULL DEFAULT 0,
    ClientVat VARCHAR(30),
    CheckSum VARCHAR(256),
    ATCUD VARCHAR(50) NOT NULL DEFAULT '',
    QeroDiscountAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    UNIQUE (Guid)
);

CREATE TABLE IF NOT EXISTS TefCounter (
    TefClient VARCHAR(100) NOT NULL,
    Counter INT NOT NULL DEFAULT 0,
    PRIMARY KEY (TefClient)
);

CREATE TABLE IF NOT EXISTS Teftransactiondetails (
    AcquirerCnpj VARCHAR(255),
    Amount DECIMAL(18,6),
    AuthorizationCode VARCHAR(255),
    CardBrand VARCHAR(255),
    CreatedAt VARCHAR(255),
    DocumentGuid VARCHAR(50),
    Guid VARCHAR(50),
    HostNsu VARCHAR(255),
    InvoiceIdentification VARCHAR(255),
    Nsu VARCHAR(255),
    PaymentTypeId INT,
    Status INT,
    TefCounter INT,
    TefOperation VARCHAR(255),
    TotalServiceTax DECIMAL(18,6),
    UserId INT
);

CREATE TABLE IF NOT EXISTS Terminalaccumulatedtotal (
    SyncDate DATE NOT NULL,
    TotalNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Total DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Qnt DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalDiscountsNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TotalDiscounts DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CostNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Cost DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    ProfitNet DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Profit DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    TerminalId INT NOT NULL DEFAULT 0,
    PRIMARY KEY (SyncDate, TerminalId)
);

CREATE TABLE IF NOT EXISTS TerminalDocDefaultsConfig (
    SerieId INT,
    Guid VARCHAR(50),
    TerminalId INT,
    DocId INT,
    SalesmanId INT,
    PaymentTypeId INT,
    PriceLine INT,
    WarehouseId INT,
    Observations VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS TerminalSync (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TerminalId INT,
    Flag TEXT,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    UNIQUE (Id)
);

CREATE TABLE IF NOT EXISTS TmpDocumentsBodys<<TERMINAL>> (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCX INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    OrderNumber INT,
    SessionDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CreationDate DATETIME,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    SortNumber INT,
    SortLevel INT,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    ItemKeyId VARCHAR(25),
    ItemGroupId INT,
    ItemDescription VARCHAR(200),
    ItemType INT,
    Quantity DECIMAL(18,6),
    RetailPrice DECIMAL(18,6),
    TaxId INT,
    TaxValue DECIMAL(18,6),
    Discount VARCHAR(20),
    DiscountValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT,
    Deleted BOOLEAN,
    DeletedDate DATETIME,
    Bar INT,
    DocumentTypeId INT DEFAULT 1,
    IdShop INT DEFAULT 1,
    ReasonsCancellation INT,
    Observation VARCHAR(255),
    IsOffer INT DEFAULT 0,
    SortKey INT,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    CurrencyId INT DEFAULT 1,
    CurrencyRate DECIMAL(18,6) DEFAULT 1.000000,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    ServiceTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    ServiceTaxUserId INT DEFAULT 0,
    DocumentGuid VARCHAR(50),
    Guid VARCHAR(50),
    ParentGuid VARCHAR(50),
    NetPrice DECIMAL(18,6) DEFAULT 0.000000,
    OriginWarehouse INT DEFAULT 1,
    DestinationWarehouse INT DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6),
    DiscountPercent2 DECIMAL(18,6),
    DiscountPercent3 DECIMAL(18,6),
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalAmount DECIMAL(18,6) DEFAULT 0.000000,
    TaxPointDate DATETIME DEFAULT '1900-01-01 00:00:00',
    HeaderDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    Commission DECIMAL(18,6) DEFAULT 0.000000,
    StockFlow INT DEFAULT 0,
    StockBehavior INT DEFAULT 0,
    LastCostPrice DECIMAL(18,6),
    AverageCostPrice DECIMAL(18,6),
    TaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxId INT NOT NULL DEFAULT 0,
    SecondTaxValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    VolumeCount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Measure1 DECIMAL(18,6) DEFAULT 0.000000,
    Measure2 DECIMAL(18,6) DEFAULT 0.000000,
    Measure3 DECIMAL(18,6) DEFAULT 0.000000
);

CREATE TABLE IF NOT EXISTS TmpDocumentsTables (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Session INT NOT NULL DEFAULT 0,
    Shift INT NOT NULL DEFAULT 0,
    Terminal INT NOT NULL DEFAULT 0,
    NumDocCX INT NOT NULL DEFAULT 0,
    SaleZoneAreaObjectId INT NOT NULL DEFAULT 0,
    SerieId INT NOT NULL DEFAULT 0,
    Number INT NOT NULL DEFAULT 0,
    OrderNumber INT,
    SessionDate DATETIME,
    CreationUserId INT NOT NULL DEFAULT 0,
    CreationDate DATETIME,
    CloseUserId INT NOT NULL DEFAULT 0,
    CloseDate DATETIME,
    SortNumber INT,
    SortLevel INT,
    EntityKeyId VARCHAR(25) NOT NULL DEFAULT '',
    ItemKeyId VARCHAR(25),
    ItemGroupId INT NOT NULL DEFAULT 0,
    ItemDescription VARCHAR(200),
    ItemType INT,
    Quantity DECIMAL(18,6),
    RetailPrice DECIMAL(18,6),
    TaxId INT NOT NULL DEFAULT 0,
    TaxValue DECIMAL(18,6),
    Discount VARCHAR(20),
    DiscountValue DECIMAL(18,6),
    TotalIncome DECIMAL(18,6),
    TotalTaxes DECIMAL(18,6),
    TotalDiscounts DECIMAL(18,6),
    Total DECIMAL(18,6),
    PaymentType INT NOT NULL DEFAULT 0,
    Deleted BOOLEAN,
    DeletedDate DATETIME,
    Bar INT,
    DocumentTypeId INT DEFAULT 1,
    IdShop INT DEFAULT 1,
    ReasonsCancellation INT,
    Observation VARCHAR(255),
    IsOffer INT DEFAULT 0,
    SortKey INT,
    HoldingTaxValue DECIMAL(18,6) DEFAULT 0.000000,
    TotalHoldingTaxes DECIMAL(18,6) DEFAULT 0.000000,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    PaymentDivisionDiscount DECIMAL(18,6) DEFAULT 0.000000,
    ServiceTaxValue DECIMAL(12,6) DEFAULT 0.000000,
    ServiceTaxUserId INT DEFAULT 0,
    DocumentGuid VARCHAR(50),
    Guid VARCHAR(50),
    ParentGuid VARCHAR(50),
    NetPrice DECIMAL(18,6) DEFAULT 0.000000,
    OriginWarehouse INT DEFAULT 1,
    DestinationWarehouse INT DEFAULT 1,
    DiscountPercent1 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent2 DECIMAL(18,6) DEFAULT 0.000000,
    DiscountPercent3 DECIMAL(18,6) DEFAULT 0.000000,
    TotalNetAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalTaxAmount DECIMAL(18,6) DEFAULT 0.000000,
    TotalAmount DECIMAL(18,6) DEFAULT 0.000000,
    TaxPointDate DATETIME DEFAULT '1900-01-01 00:00:00',
    HeaderDiscountAmount DECIMAL(18,6) DEFAULT 0.000000,
    Commission DECIMAL(18,6) DEFAULT 0.000000,
    StockFlow INT NOT NULL DEFAULT 0,
    StockBehavior INT NOT NULL DEFAULT 0,
    LastCostPrice DECIMAL(18,6),
    AverageCostPrice DECIMAL(18,6),
    TaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxAmount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SecondTaxId INT NOT NULL DEFAULT 0,
    SecondTaxValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    VolumeCount DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Measure1 DECIMAL(18,6) DEFAULT 0.000000,
    Measure2 DECIMAL(18,6) DEFAULT 0.000000,
    Measure3 DECIMAL(18,6) DEFAULT 0.000000,
    CloudSyncStamp DATETIME
);

CREATE TABLE IF NOT EXISTS TPAPaymentDetails (
    Guid VARCHAR(50) NOT NULL,
    DocumentTypeId INT,
    DocumentSerieId INT,
    DocumentNumber INT,
    PaymentTypeId INT,
    DeferredDate DATETIME,
    Amount DECIMAL(18,6),
    PaymentIdentification VARCHAR(255),
    MerchantReceipt TEXT,
    CustomerReceipt TEXT,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS TransactionHistory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    InitialTable INT NOT NULL DEFAULT 0,
    FinalTable INT NOT NULL DEFAULT 0,
    Employee INT NOT NULL DEFAULT 0,
    ItemKeyId VARCHAR(25) NOT NULL DEFAULT '',
    Date DATETIME,
    Function VARCHAR(100) NOT NULL DEFAULT '',
    Quantity DECIMAL(18,6),
    TransactionValue DECIMAL(18,6),
    EntityKeyId VARCHAR(25) DEFAULT '',
    EntityDescription VARCHAR(100) DEFAULT ''
);

CREATE TABLE IF NOT EXISTS Updatefile (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Filename VARCHAR(255) NOT NULL DEFAULT '',
    Data BLOB,
    Size INT NOT NULL DEFAULT 0,
    Version INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Users (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Address VARCHAR(255),
    BI INT,
    BirthDate DATETIME,
    City VARCHAR(255),
    CloseAccount BOOLEAN,
    Commission DECIMAL(18,6),
    Country VARCHAR(255),
    DefaultSerieId INT,
    DeliveryMan BOOLEAN,
    Discount BOOLEAN,
    Email VARCHAR(255),
    GroupId INT,
    LastSale DATETIME,
    Limits DECIMAL(18,6),
    MobilePhone VARCHAR(255),
    Name VARCHAR(255),
    Obs VARCHAR(5000),
    OpenDrawer BOOLEAN,
    PartialPayments BOOLEAN,
    Password VARCHAR(255),
    Phone VARCHAR(255),
    PictureId VARCHAR(50),
    PostalCode VARCHAR(255),
    RegisterCancel BOOLEAN,
    RegisterChange BOOLEAN,
    State VARCHAR(255),
    Supervisor BOOLEAN,
    ThumbId VARCHAR(50),
    Transfers BOOLEAN,
    Vat VARCHAR(30),
    ImagePath VARCHAR(512),
    LastLogin DATETIME,
    Logins INT,
    ChangePassword INT,
    XPrinter1 BOOLEAN,
    XPrinter2 BOOLEAN,
    XPrinter3 BOOLEAN,
    XPrinter4 BOOLEAN,
    XPrinter5 BOOLEAN,
    XPrinter6 BOOLEAN,
    XPrinter7 BOOLEAN,
    XPrinter8 BOOLEAN,
    XPrinter9 BOOLEAN,
    XPrinter10 BOOLEAN,
    XPrinter11 BOOLEAN,
    XPrinter12 BOOLEAN,
    XPrinter13 BOOLEAN,
    XPrinter14 BOOLEAN,
    XPrinter15 BOOLEAN,
    XPrinter16 BOOLEAN,
    XPrinter17 BOOLEAN,
    XPrinter18 BOOLEAN,
    XPrinter19 BOOLEAN,
    XPrinter20 BOOLEAN,
    SContaPrinterId INT,
    FContaPrinterId INT,
    DefaultDocumentTypeId INT,
    Navigate BOOLEAN DEFAULT 1,
    Manager BOOLEAN DEFAULT 0,
    MaxDiscount DECIMAL(18,6) DEFAULT 0.000000,
    SalesKeyId VARCHAR(255),
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    InternalConsumption BOOLEAN DEFAULT 0,
    ICCustomerKeyId VARCHAR(25),
    StartupPasswordRequest BOOLEAN DEFAULT 0,
    IsAdmin BOOLEAN DEFAULT 0,
    SchedulerResource VARCHAR(255),
    IsPublicRelations BOOLEAN NOT NULL DEFAULT 0,
    SchedulerOwnEvents BOOLEAN NOT NULL DEFAULT 0,
    X64Password VARCHAR(255),
    FixedUser BOOLEAN DEFAULT 0,
    Profile INT NOT NULL DEFAULT 0,
    Inactive BOOLEAN NOT NULL DEFAULT 0,
    DefaultAccountId INT NOT NULL DEFAULT 0,
    CloudSyncStamp DATETIME,
    Guid VARCHAR(50)
);

CREATE TABLE IF NOT EXISTS UsersActionsConfig (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ActionId INT,
    GroupId INT,
    ActionKey VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS UsersGroups (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255),
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS UserTask (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TaskResourceId INT,
    Subject VARCHAR(150),
    Description TEXT,
    StartTime DATETIME,
    EndTime DATETIME,
    AllDay BOOLEAN NOT NULL DEFAULT 0,
    Label INT,
    Location VARCHAR(150),
    PercentComplete INT NOT NULL DEFAULT 0,
    RecurrenceInfo VARCHAR(1000),
    ReminderInfo VARCHAR(1000),
    EventType INT NOT NULL DEFAULT 0,
    AssignTo INT NOT NULL DEFAULT 0,
    FollowUp INT NOT NULL DEFAULT 0,
    Priority INT NOT NULL DEFAULT 0,
    CreateUser INT NOT NULL DEFAULT 0,
    CreateDate DATETIME NOT NULL DEFAULT '1900-01-01 00:00:00',
    ChangeUser INT NOT NULL DEFAULT 0,
    SyncStamp DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP,
    HasFiles BOOLEAN NOT NULL DEFAULT 0,
    EstimatedDays INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS UserTaskDependencies (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Parent INT,
    Dependent INT,
    Type INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS UserTaskPermission (
    UserId INT NOT NULL,
    TaskResourceId INT NOT NULL,
    Permission INT NOT NULL DEFAULT 0,
    PRIMARY KEY (UserId, TaskResourceId)
);

CREATE TABLE IF NOT EXISTS UserTaskResources (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ParentId INT,
    Description VARCHAR(255),
    DaysPlanned INT
);

CREATE TABLE IF NOT EXISTS Voucher (
    Guid VARCHAR(50) NOT NULL,
    DocGuid VARCHAR(50) NOT NULL DEFAULT '',
    CreationDate DATETIME,
    UsageDate DATETIME,
    ExpirationDate DATETIME,
    TotalValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    SpentValue DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    CurrencyId INT NOT NULL DEFAULT 1,
    CurrencyRate DECIMAL(18,6) NOT NULL DEFAULT 1.000000,
    Deleted BOOLEAN NOT NULL DEFAULT 0,
    DocTypeId INT NOT NULL DEFAULT 0,
    DocSerieId INT NOT NULL DEFAULT 0,
    DocNumber INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS VoucherPaymentDetail (
    Guid VARCHAR(50) NOT NULL,
    DocTypeId INT NOT NULL DEFAULT 0,
    DocSerieId INT NOT NULL DEFAULT 0,
    DocNumber INT NOT NULL DEFAULT 0,
    Amount DECIMAL(18,6) NOT NULL DEFAULT 0,
    VoucherGuid VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (Guid)
);

CREATE TABLE IF NOT EXISTS X64Conections (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    IDX64 INT NOT NULL DEFAULT 0,
    IDSalesMan INT NOT NULL DEFAULT 0,
    IsLoged INT
);

CREATE TABLE IF NOT EXISTS XConfig (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    DefaultCurrency INT,
    DefaultPaymentType INT,
    DefaultSerie INT,
    InvoiceCounter INT,
    Language1 VARCHAR(255),
    Language2 VARCHAR(255),
    Language3 VARCHAR(255),
    Language4 VARCHAR(255),
    Language5 VARCHAR(255),
    LanguageIcon1 VARCHAR(255),
    LanguageIcon2 VARCHAR(255),
    LanguageIcon3 VARCHAR(255),
    LanguageIcon4 VARCHAR(255),
    LanguageIcon5 VARCHAR(255),
    OrderCounter INT,
    OsDate DATETIME,
    Printer1 VARCHAR(255),
    Printer10 VARCHAR(255),
    Printer11 VARCHAR(255),
    Printer12 VARCHAR(255),
    Printer13 VARCHAR(255),
    Printer14 VARCHAR(255),
    Printer15 VARCHAR(255),
    Printer16 VARCHAR(255),
    Printer17 VARCHAR(255),
    Printer18 VARCHAR(255),
    Printer19 VARCHAR(255),
    Printer2 VARCHAR(255),
    Printer20 VARCHAR(255),
    Printer21 VARCHAR(255),
    Printer22 VARCHAR(255),
    Printer23 VARCHAR(255),
    Printer3 VARCHAR(255),
    Printer4 VARCHAR(255),
    Printer5 VARCHAR(255),
    Printer6 VARCHAR(255),
    Printer7 VARCHAR(255),
    Printer8 VARCHAR(255),
    Printer9 VARCHAR(255),
    SalePoint VARCHAR(255),
    SalePoint1 VARCHAR(255),
    SalePoint2 VARCHAR(255),
    SalePoint3 VARCHAR(255),
    SalePoint4 VARCHAR(255),
    SalePoint5 VARCHAR(255),
    Session INT,
    SessionDate DATETIME,
    SignatureHashPT VARCHAR(255),
    SignatureHashSubPT VARCHAR(255),
    SignatureVersionPT INT,
    SubTotalCounter INT,
    UpdateScript INT,
    Shift INT DEFAULT 1,
    ClosedMondays BOOLEAN,
    ClosedTuesdays BOOLEAN,
    ClosedWednesdays BOOLEAN,
    ClosedThursdays BOOLEAN,
    ClosedFridays BOOLEAN,
    ClosedSaturdays BOOLEAN,
    ClosedSundays BOOLEAN,
    CloseDayCashier BOOLEAN,
    CloseDaySendEmail BOOLEAN,
    SignatureHashManualPT VARCHAR(255),
    ManualInvoiceCounter VARCHAR(255) NOT NULL DEFAULT '0',
    LastSessionClose DATETIME,
    AutoCloseSession BOOLEAN NOT NULL DEFAULT 0,
    AutoCloseTime DATETIME,
    FamiXAlphaSort BOOLEAN,
    CustomerFields BOOLEAN DEFAULT 1,
    BusinessDataGlobal VARCHAR(1000),
    UserPasswordRequired BOOLEAN DEFAULT 0,
    ChangeCustomerData BOOLEAN DEFAULT 0,
    ServiceTxtTax DECIMAL(10,6) DEFAULT 10.000000,
    ServiceTxTaxesId INT NOT NULL DEFAULT 1,
    SalesManLine BOOLEAN DEFAULT 0,
    CardPrefix VARCHAR(30),
    ItemPrefix VARCHAR(30),
    TransactionHistory BOOLEAN DEFAULT 0,
    OpenTablesOnce BOOLEAN DEFAULT 0,
    InitializedCardsOnly BOOLEAN DEFAULT 0,
    SerieCardsOnly BOOLEAN DEFAULT 0,
    HoldingTax BOOLEAN DEFAULT 0,
    CustomerLineDiscount BOOLEAN DEFAULT 0,
    FixOffer INT,
    MaxOfferQty DECIMAL(18,6),
    DeliveryTaxesGroupId INT,
    TaxCountryRegion VARCHAR(255),
    BusinessModel INT,
    ResetOrderCounter BOOLEAN DEFAULT 1,
    AskNumberPersons BOOLEAN,
    OrdersById BOOLEAN DEFAULT 0,
    Version DECIMAL(18,6) DEFAULT 0.000000,
    ExclusiveBoards BOOLEAN DEFAULT 1,
    AmLoginUsername VARCHAR(255),
    AmLoginPassword VARCHAR(255),
    AmEntrerpriseName VARCHAR(255),
    AmEntrerpriseThumbnail VARCHAR(255),
    AmEntrerpriseAddress VARCHAR(255),
    AmEntrerprisePostalCode VARCHAR(255),
    AmEntrerpriseCity VARCHAR(255),
    AmEntrerpriseEmail VARCHAR(255),
    AmEntrerprisePhone VARCHAR(255),
    AmEntrerpriseFiscalNumber VARCHAR(255),
    AmEntrerpriseTimeZone VARCHAR(255),
    AmEntrerpriseOrderPanelName VARCHAR(255),
    AmEntrerpriseLatitude VARCHAR(255),
    AmEntrerpriseLongitude VARCHAR(255),
    AmEntrerpriseLocale VARCHAR(255),
    AmEntrerpriseBasicMode BOOLEAN DEFAULT 1,
    AmEntrerpriseApiUser BOOLEAN DEFAULT 0,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    AmTerminal INT DEFAULT 1,
    UsernameAT VARCHAR(256),
    PasswordAT VARCHAR(256),
    UseTransportationWS BOOLEAN DEFAULT 0,
    AmExportMode INT DEFAULT 1,
    AmEnterpriseId VARCHAR(255) DEFAULT '',
    LockAfterSCONTA BOOLEAN DEFAULT 0,
    CompanyID VARCHAR(255) DEFAULT '',
    UpdateLocation VARCHAR(255) DEFAULT 'ftp://ftp.update.example:2122/pt/update/',
    UpdateUser VARCHAR(255) DEFAULT '',
    UpdatePass VARCHAR(255) DEFAULT '',
    CloakIni INT,
    CloakEnd INT,
    CloakIsExtra BOOLEAN,
    AirMenuConfirmation BOOLEAN,
    CancelRequestByBar BOOLEAN DEFAULT 0,
    ClientIdentifier BLOB,
    OnlineStock BOOLEAN DEFAULT 1,
    SearchByGlassButton BOOLEAN,
    CashVatRegime BOOLEAN DEFAULT 0,
    DeliveryServiceTax BOOLEAN DEFAULT 0,
    RegionId INT DEFAULT 1,
    ServiceTaxAfterDiscount BOOLEAN DEFAULT 1,
    UsingServiceTax BOOLEAN DEFAULT 1,
    ServiceTaxType BOOLEAN DEFAULT 0,
    ServiceTaxRule INT DEFAULT 1,
    ICDocumentTypeId INT DEFAULT 0,
    ICPriceLine INT DEFAULT 1,
    ICPaymentTypeId INT DEFAULT 0,
    UpdateNetwork VARCHAR(50) NOT NULL DEFAULT '',
    ManualMovementsCashier BOOLEAN DEFAULT 0,
    OrderCounterDelivery INT DEFAULT 0,
    PrintByFiles BOOLEAN DEFAULT 0,
    SecoundDefaultCurrency INT DEFAULT 0,
    PrintFreePass BOOLEAN DEFAULT 0,
    DatabaseIdentifier VARCHAR(40) NOT NULL DEFAULT '',
    CloudSyncStamp DATETIME
);

CREATE TABLE IF NOT EXISTS XConfigCountries (
    Id INT NOT NULL,
    KeyId VARCHAR(5) NOT NULL DEFAULT '',
    ShortDescription VARCHAR(20) NOT NULL DEFAULT '',
    Description VARCHAR(40) NOT NULL DEFAULT '',
    PRIMARY KEY (Id),
    UNIQUE (KeyId),
    UNIQUE (ShortDescription)
);

CREATE TABLE IF NOT EXISTS XConfigCurrency (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255),
    EuroConvertionRate DECIMAL(18,6),
    Symbol VARCHAR(255),
    SymbolPosition INT,
    KeyId VARCHAR(10) DEFAULT 'EUR',
    Date DATETIME,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    DecimalPlaces INT DEFAULT 2,
    DecimalItemPlaces INT DEFAULT 2,
    CloudSyncStamp DATETIME
);

CREATE TABLE IF NOT EXISTS XConfigDocumentsCounters (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CheckSum VARCHAR(255),
    Counter INT,
    DocumentId INT,
    SerieId INT,
    SignatureHashPT VARCHAR(255),
    SignatureVersionPT INT,
    LastIncrementDate DATE,
    ExclusiveTerminal INT,
    LastOsDate DATETIME,
    HasTaxIncludedPrices BOOLEAN DEFAULT 1,
    ATCUD VARCHAR(50) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS XConfigDocumentsPrinters (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    FunctionName VARCHAR(255),
    PrinterID INT,
    Report VARCHAR(255),
    TerminalId INT,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    FunctionParameter VARCHAR(10),
    Driver VARCHAR(255),
    Port VARCHAR(255),
    DriverId INT,
    SaveDocuments BOOLEAN DEFAULT 0
);

CREATE TABLE IF NOT EXISTS XConfigDocumentsSeries (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255),
    Manual BOOLEAN,
    Inactive BOOLEAN,
    Rectifying BOOLEAN,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    EACCode VARCHAR(255),
    CashRegime INT,
    SourceBilling INT,
    CertificationNumber INT,
    Ral VARCHAR(255),
    Offline BOOLEAN,
    InitialDate DATETIME,
    FinalDate DATETIME,
    NewSerieId INT,
    CloudSyncStamp DATETIME
);

CREATE TABLE IF NOT EXISTS XConfigDocumentsTypes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CheckingAccountFlow INT,
    Description VARCHAR(255),
    EntityType INT,
    StockFlow INT,
    KeyId VARCHAR(3) NOT NULL DEFAULT 'XXX',
    DocumentType INT DEFAULT 1,
    CashierFlow INT DEFAULT 0,
    InvoiceType VARCHAR(3) NOT NULL DEFAULT '',
    PrintSystemType INT DEFAULT 0,
    CertificationPT INT DEFAULT 1,
    LimitValue DECIMAL(18,6),
    NifLimit DECIMAL(18,6),
    FullInfoLimit DECIMAL(18,6),
    ReplacementDocumentTypeId INT,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    GlobalDocument BOOLEAN DEFAULT 0,
    KeepPDF BOOLEAN DEFAULT 0,
    Keep BOOLEAN DEFAULT 0,
    Instances INT DEFAULT 3,
    ReportLayout VARCHAR(45) DEFAULT 'Default',
    IsTaxIncluded BOOLEAN DEFAULT 1,
    SendEmail BOOLEAN DEFAULT 0,
    IsValued BOOLEAN NOT NULL DEFAULT 1,
    StockBehaviour INT NOT NULL DEFAULT 0,
    DefaultEntityType INT NOT NULL DEFAULT 0,
    VoucherExpirationDays INT NOT NULL DEFAULT 0,
    VoucherDeductibleAfter INT NOT NULL DEFAULT 0,
    ExtraTableRequired BOOLEAN DEFAULT 0,
    PrintSortByItemgroup INT NOT NULL DEFAULT 0,
    HtmlLayout VARCHAR(45) DEFAULT 'Default',
    Inactive BOOLEAN NOT NULL DEFAULT 0,
    IsAdvancement BOOLEAN NOT NULL DEFAULT 0,
    SerialNumbersRequest INT NOT NULL DEFAULT 0,
    BatchesRequest INT NOT NULL DEFAULT 0,
    MoveSetting INT DEFAULT 0,
    CloudSyncStamp DATETIME,
    DocumentOrder VARCHAR(255),
    MandatoryExtraReference VARCHAR(255),
    ShowCostChanges DECIMAL(18,6),
    ForceAskBatches BOOLEAN NOT NULL DEFAULT 0,
    SaveDocuments BOOLEAN NOT NULL DEFAULT 0,
    DefaultAccountId INT NOT NULL DEFAULT 0,
    DocumentsFlags INT NOT NULL DEFAULT 1,
    UNIQUE (KeyId)
);

CREATE TABLE IF NOT EXISTS XConfigExtraPrinters (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ConfigId INT NOT NULL DEFAULT 0,
    TerminalId INT NOT NULL DEFAULT 0,
    Driver VARCHAR(255),
    Port VARCHAR(255),
    FunctionName VARCHAR(50),
    Report VARCHAR(255),
    PrinterId INT,
    TerminalOwnerId INT
);

CREATE TABLE IF NOT EXISTS XConfigFunctionPasswords (
    Function VARCHAR(255) NOT NULL,
    Password VARCHAR(512) NOT NULL DEFAULT '',
    PRIMARY KEY (Function)
);

CREATE TABLE IF NOT EXISTS XConfigItemsTypes (
    Id INT NOT NULL,
    Description VARCHAR(255),
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS XConfigItemsUnits (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255),
    UseFormula BOOLEAN,
    Formula VARCHAR(255),
    ShortName VARCHAR(3) NOT NULL DEFAULT 'UND',
    Measure1Description VARCHAR(255),
    Measure2Description VARCHAR(255),
    Measure3Description VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS XConfigOfferSystem (
    Id INT NOT NULL,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    Type VARCHAR(255) NOT NULL DEFAULT '',
    Number INT NOT NULL DEFAULT 0,
    GroupId TEXT NOT NULL DEFAULT '',
    ItemKeyId TEXT NOT NULL DEFAULT '',
    SerieId TEXT NOT NULL DEFAULT '',
    MinCard INT NOT NULL DEFAULT 0,
    MaxCard INT NOT NULL DEFAULT 0,
    Value DECIMAL(16,6) NOT NULL DEFAULT 0,
    ExcludedBars TEXT NOT NULL DEFAULT '',
    ExcludedGroups TEXT NOT NULL DEFAULT '',
    ExcludedItems TEXT NOT NULL DEFAULT '',
    MaxQuantity INT NOT NULL DEFAULT 0,
    Plafond DECIMAL(18,6) NOT NULL DEFAULT 0.000000,
    Active BOOLEAN DEFAULT 0,
    ExcessPlafond BOOLEAN DEFAULT 0,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS XConfigPaymentMode (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    PaymentKey INT,
    Description VARCHAR(255) NOT NULL DEFAULT '',
    IncrementDays INT,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS XConfigPaymentTypes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255),
    RequiresExchange BOOLEAN,
    SendToCheckingAccount BOOLEAN DEFAULT 0,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    PaymentMechanism VARCHAR(25),
    PaymentGroup INT DEFAULT 0,
    BusinessAccountId INT DEFAULT 0,
    VisibleDelivery BOOLEAN DEFAULT 1,
    CurrencyId INT DEFAULT 1,
    SortOrder INT DEFAULT 0,
    CashierAccountId INT DEFAULT 0,
    ImageName VARCHAR(255),
    IssueDirectDebit BOOLEAN NOT NULL DEFAULT 0,
    Inactive BOOLEAN NOT NULL DEFAULT 0,
    CloudSyncStamp DATETIME,
    BrPaymentTypeDescription VARCHAR(255),
    BrPaymentTypeId INT,
    BrPaymentTypeProviderId INT,
    GenerateMBReference DECIMAL(18,6),
    VisibleOnXDOrders BOOLEAN
);

CREATE TABLE IF NOT EXISTS XConfigPrinterBr (
    Id INT NOT NULL,
    InformCpfBeforeInvoice INT NOT NULL DEFAULT 1,
    IncludeTaxWaiter INT NOT NULL DEFAULT 1,
    TaxWaiterType INT NOT NULL DEFAULT 1,
    PaperCutAutomatically INT NOT NULL DEFAULT 1,
    ReductionZonClosingDay INT NOT NULL DEFAULT 1,
    IncludeOrderNumber INT NOT NULL DEFAULT 0,
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS XConfigPrinters (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ConfigId INT,
    Driver VARCHAR(255),
    DriverId INT,
    InvertPrinting VARCHAR(255),
    Port VARCHAR(255),
    ReportConfiguration VARCHAR(255),
    Terminal INT,
    UsePrinter BOOLEAN,
    NumberCopies INT,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    Redirected INT
);

CREATE TABLE IF NOT EXISTS XConfigRegions (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    KeyId VARCHAR(5) NOT NULL DEFAULT '',
    CountryId INT NOT NULL DEFAULT 0,
    Description VARCHAR(40),
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    CloudSyncStamp DATETIME,
    UNIQUE (KeyId, CountryId)
);

CREATE TABLE IF NOT EXISTS XConfigSalePoints (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    ConfigId INT,
    DefaultPaymentType INT,
    DefaultRetailPrice DECIMAL(18,6)
);

CREATE TABLE IF NOT EXISTS XConfigSaleZones (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS XConfigSaleZonesAreaObjects (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerKeyId VARCHAR(25),
    Description VARCHAR(255),
    LoginDate DATETIME,
    LogoutDate DATETIME,
    SaleZoneAreaId INT,
    ServiceTxSuspended BOOLEAN,
    Status INT,
    SubTotalReference VARCHAR(255),
    Total DECIMAL(18,6),
    XPrinter1 BOOLEAN,
    XPrinter2 BOOLEAN,
    XPrinter3 BOOLEAN,
    XPrinter4 BOOLEAN,
    XPrinter5 BOOLEAN,
    XPrinter6 BOOLEAN,
    XPrinter7 BOOLEAN,
    XPrinter8 BOOLEAN,
    XPrinter9 BOOLEAN,
    XPrinter10 BOOLEAN,
    XPrinter11 BOOLEAN,
    XPrinter12 BOOLEAN,
    XPrinter13 BOOLEAN,
    XPrinter14 BOOLEAN,
    XPrinter15 BOOLEAN,
    XPrinter16 BOOLEAN,
    XPrinter17 BOOLEAN,
    XPrinter18 BOOLEAN,
    XPrinter19 BOOLEAN,
    XPrinter20 BOOLEAN,
    SContaPrinterId INT,
    FContaPrinterId INT,
    DefaultSerieId INT,
    DefaultDocumentTypeId INT,
    ServiceTxCanceled BOOLEAN DEFAULT 0,
    Terminal INT,
    Discount DECIMAL(18,6),
    InvoiceObs VARCHAR(4000),
    NumberPersons INT DEFAULT 0,
    ExclusiveTerminal INT DEFAULT 0,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    FreeTable BOOLEAN DEFAULT 0,
    CardSerieId INT,
    SaleZoneAreaObjectId1 INT,
    SaleZoneAreaObjectId2 INT,
    Inactive BOOLEAN DEFAULT 0,
    BlockTransferTo BOOLEAN NOT NULL DEFAULT 0,
    BlockTransferFrom BOOLEAN NOT NULL DEFAULT 0,
    InitialUserOnly BOOLEAN NOT NULL DEFAULT 0,
    InitialUser INT NOT NULL DEFAULT 0,
    PublicRelationsId INT NOT NULL DEFAULT 0,
    SchedulerResource VARCHAR(255),
    CloudSyncStamp DATETIME,
    RequestObs VARCHAR(2000),
    PrintOrderOnCloseAccount BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS XConfigSaleZonesAreaObjectsConfig (
    id INT NOT NULL,
    XPrinter1 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter2 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter3 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter4 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter5 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter6 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter7 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter8 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter9 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter10 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter11 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter12 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter13 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter14 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter15 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter16 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter17 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter18 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter19 BOOLEAN NOT NULL DEFAULT 0,
    XPrinter20 BOOLEAN NOT NULL DEFAULT 0,
    SContaPrinterId INT NOT NULL DEFAULT 0,
    FContaPrinterId INT NOT NULL DEFAULT 0,
    PRIMARY KEY (id)
);

CREATE TABLE IF NOT EXISTS XConfigSaleZonesAreaObjectsHistory (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    CustomerKeyId VARCHAR(25),
    Description VARCHAR(255),
    LoginDate DATETIME,
    LogoutDate DATETIME,
    SaleZoneAreaId INT,
    SessionDate DATETIME,
    Status INT,
    Total DECIMAL(18,6),
    CardSerieId INT,
    PublicRelationsId INT NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS XConfigSaleZonesAreas (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    SaleZoneId INT,
    Description VARCHAR(255)
);

CREATE TABLE IF NOT EXISTS XConfigTables (
    Id INT NOT NULL,
    Description VARCHAR(200),
    PRIMARY KEY (Id)
);

CREATE TABLE IF NOT EXISTS XConfigTaxes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255),
    DocumentDescription VARCHAR(200),
    Tax VARCHAR(255),
    TaxCode VARCHAR(255),
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    TaxType VARCHAR(25) DEFAULT 'IVA',
    ExemptionKeyId VARCHAR(5) DEFAULT '',
    CloudSyncStamp DATETIME
);

CREATE TABLE IF NOT EXISTS XConfigTaxesCodes (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    KeyId VARCHAR(5),
    TypeKeyId VARCHAR(5),
    Description VARCHAR(20) NOT NULL DEFAULT '',
    TaxCode VARCHAR(5) NOT NULL DEFAULT '',
    CloudSyncStamp DATETIME,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP
);

CREATE TABLE IF NOT EXISTS XConfigTaxesExemptions (
    KeyId VARCHAR(5) NOT NULL,
    Description VARCHAR(60) NOT NULL DEFAULT '',
    DocumentDescription VARCHAR(200) NOT NULL DEFAULT '',
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS XConfigTaxesGroups (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TaxCodeKeyId VARCHAR(5),
    TaxTypeKeyId VARCHAR(5) NOT NULL,
    RegionId INT NOT NULL,
    TaxId INT NOT NULL DEFAULT 0,
    TaxCodeId INT,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    CloudSyncStamp DATETIME
);

CREATE TABLE IF NOT EXISTS XConfigTaxesLinks (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    TaxCodeKeyId VARCHAR(5),
    TaxTypeKeyId VARCHAR(5)
);

CREATE TABLE IF NOT EXISTS XConfigTaxesTypes (
    KeyId VARCHAR(5) NOT NULL,
    Description VARCHAR(40) NOT NULL DEFAULT '',
    SyncStamp DATETIME,
    CloudSyncStamp DATETIME,
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS XConfigTerminals (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255),
    Shift INT,
    DefaultObjectId INT,
    DefaultUserId INT,
    CloseAccountEmail INT,
    InitialPage INT,
    HasX64Device BOOLEAN,
    PrintSystemTimerTick INT,
    DocumentSerie INT,
    NumDocCX INT,
    DrawerPort VARCHAR(255),
    DisplayPort VARCHAR(255),
    DrawerDriver INT,
    DisplayDriver INT,
    TradeBalancePort VARCHAR(255),
    TradeBalanceDriver INT,
    BackupPath VARCHAR(255),
    ExternalExe VARCHAR(255),
    PrintOnline BOOLEAN,
    HideBCInput BOOLEAN,
    CloseAccountEmailSubject VARCHAR(255),
    CloseAccountEmailBody TEXT,
    BoardType VARCHAR(255),
    KeyboardOnly VARCHAR(1),
    InitialDisplayMessage VARCHAR(255),
    FinalDisplayMessage VARCHAR(255),
    DisplayTimout INT DEFAULT 10000,
    DefaultDocumentTypeId INT DEFAULT 1,
    DefaultSerieId INT DEFAULT 1,
    RequestBarNumber VARCHAR(1),
    CloseMessages BOOLEAN NOT NULL DEFAULT 0,
    DspLicenceMsg BOOLEAN NOT NULL DEFAULT 0,
    UnlimitedNumberTables BOOLEAN DEFAULT 0,
    IdShop INT DEFAULT 1,
    CardSystem BOOLEAN DEFAULT 0,
    DefaultBar INT DEFAULT 0,
    CxMargin DECIMAL(18,6) DEFAULT 0.000000,
    CxTries INT DEFAULT 3,
    CxRemainingTries INT DEFAULT 3,
    BlindClose BOOLEAN DEFAULT 0,
    BlockCashier BOOLEAN DEFAULT 0,
    ShowConsumption BOOLEAN DEFAULT 0,
    ReasonsCancellation BOOLEAN DEFAULT 0,
    StartWithTables BOOLEAN DEFAULT 0,
    ShowCustomerBoard BOOLEAN DEFAULT 0,
    ShowFacObs BOOLEAN DEFAULT 0,
    OrdersById BOOLEAN DEFAULT 0,
    ScannerPort VARCHAR(255),
    PriceIncome BOOLEAN DEFAULT 0,
    DisplayMessage VARCHAR(255),
    OnlineVat BOOLEAN DEFAULT 0,
    AskNumberPersons BOOLEAN DEFAULT 0,
    DefaultCurrency INT DEFAULT 1,
    SyncStamp DATETIME DEFAULT CURRENT_TIMESTAMP,
    AutoTableRefresh BOOLEAN DEFAULT 1,
    DocumentSortMode INT,
    ShowTableTime INT DEFAULT 0,
    RequestVatOnAccount BOOLEAN DEFAULT 0,
    SkipWelcome BOOLEAN DEFAULT 0,
    CheckDocumentReference BOOLEAN DEFAULT 0,
    VideoPort VARCHAR(255) NOT NULL DEFAULT '',
    FamixInitialGroupId INT DEFAULT -1,
    ReadNumberOnly BOOLEAN DEFAULT 0,
    GridTextSize INT DEFAULT 9,
    GridCellHeight INT DEFAULT 31,
    BackupSchedule INT DEFAULT 30,
    AutoRecalculateDocument BOOLEAN DEFAULT 0,
    ShowLastSaleInformation BOOLEAN NOT NULL DEFAULT 1,
    DefaultWarehouseId INT DEFAULT 0,
    SaveCustomerOnTables BOOLEAN NOT NULL DEFAULT 0,
    AltBarcodeMode BOOLEAN DEFAULT 0,
    RecalculateOnTransfer BOOLEAN DEFAULT 0,
    SubtotalMaintainsBoard BOOLEAN DEFAULT 0,
    SatFiscalBr BOOLEAN DEFAULT 0,
    FontSizePizzaItems INT DEFAULT 10,
    DefaultAccountId INT DEFAULT 0,
    OfflineSerieId INT DEFAULT 0,
    CloudSyncStamp DATETIME,
    DirectBarcode BOOLEAN DEFAULT 0,
    OfflineDefaultAccountId INT,
    UNIQUE (OfflineDefaultAccountId)
);

CREATE TABLE IF NOT EXISTS XConfigTerminalVersion (
    Id INTEGER PRIMARY KEY AUTOINCREMENT,
    Terminal INT,
    Version VARCHAR(50),
    VersionDate VARCHAR(250),
    LicenceNumber VARCHAR(50) DEFAULT '',
    LicenceType VARCHAR(50) DEFAULT '',
    LicenceLine VARCHAR(50) DEFAULT '',
    OsType VARCHAR(50) DEFAULT '',
    DbType INT DEFAULT 0,
    UNIQUE (Terminal, Version, LicenceNumber, LicenceType, OsType, DbType)
);

CREATE TABLE IF NOT EXISTS XConfigWarehouses (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    Description VARCHAR(255),
    AllowWarningMinStock BOOLEAN NOT NULL DEFAULT 0,
    AllowNegativeStock BOOLEAN NOT NULL DEFAULT 0,
    ShowNegativeStockWarning BOOLEAN NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS Xdb2bauthorizations (
    KeyId VARCHAR(25) NOT NULL,
    Vat VARCHAR(50) NOT NULL DEFAULT '',
    CreationDate DATETIME,
    PRIMARY KEY (KeyId),
    UNIQUE (Vat)
);

CREATE TABLE IF NOT EXISTS Xdb2bdocumentoperationshistory (
    id INTEGER PRIMARY KEY AUTOINCREMENT,
    documentGuid VARCHAR(50),
    externalDocumentGuid VARCHAR(50),
    externalDocumentIdentifier VARCHAR(20),
    operationDate DATETIME,
    operationId INT NOT NULL DEFAULT 0,
    statusId INT NOT NULL DEFAULT 0,
    userId INT NOT NULL DEFAULT 0,
    terminalId INT NOT NULL DEFAULT 0,
    entityKeyId VARCHAR(25) NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS Xdb2bsubscriptions (
    KeyId VARCHAR(25) NOT NULL,
    Vat VARCHAR(50) NOT NULL DEFAULT '',
    CreationDate DATETIME,
    LastUpdateDate DATETIME,
    SubscriptionState INT,
    PRIMARY KEY (KeyId),
    UNIQUE (Vat)
);

CREATE TABLE IF NOT EXISTS XDfree01 (
    Id INT,
    KeyId VARCHAR(25) NOT NULL,
    Name VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS XDfree02 (
    Id INT,
    KeyId VARCHAR(25) NOT NULL,
    Name VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (KeyId)
);

CREATE TABLE IF NOT EXISTS XDfree03 (
    Id INT,
    KeyId VARCHAR(25) NOT NULL,
    Name VARCHAR(50) NOT NULL DEFAULT '',
    PRIMARY KEY (KeyId)
);
