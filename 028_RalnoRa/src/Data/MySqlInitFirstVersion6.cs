/*
 * Registers one MySQL schema-upgrade step with DatabaseInitializerBase through three overrides.
 * GetColumnCreationDictionary makes a series of add calls with column definitions for existing
 * tables and returns the base-held ColumnCreationDictionary. GetExecuteCommands returns one string
 * of CREATE TABLE IF NOT EXISTS statements. GetPostExecuteCommands returns nothing to run. The
 * constructor hands the MySqlDA connection and a DbScriptRunFromVersion value to the base. The
 * only call made on Database here is the Customers existence check.
 */
using System;
using System.Collections.Generic;


namespace RalnoRa.Data
{
	/// <summary>
	/// Holds no state of its own; everything it builds is kept or returned through the base class,
	/// so a new step of this kind only needs these three overrides.
	/// </summary>
	public class MySqlInitFirstVersion6 : DatabaseInitializerBase
    {
		/// <summary>
		/// The DbScriptRunFromVersion value is passed on to the base unchanged and nothing in this
		/// class reads it again.
		/// </summary>
		public MySqlInitFirstVersion6(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201735) {

		}    

        /// <summary>
        /// Each AddDatabaseColumn variant receives a typed column object (table, column, a flag,
        /// optional size or precision, default text), and the method returns
        /// ColumnCreationDictionary after the last call; adding a column means adding one more call
        /// before the return.
        /// </summary>
        public override Dictionary<string, string> GetColumnCreationDictionary()
        {
            AddDatabaseColumn(new DbBool("XConfig", "DeliveryServiceTax", true, "0"));
            // Only the Customers columns are guarded by a table check, so on a database without
            // Customers these three are skipped while every other call still runs.
            if (Database.TableExists("Customers")) {
                AddDatabaseColumn(new DbInt("Customers", "RegionId", true, "1"));
                AddDatabaseColumn(new DbInt("Customers", "PriceLine", true, "0"));
                AddDatabaseColumn(new DbVarchar("Customers", "IdentificationNumber", 50, true, ""));
            }
            AddDatabaseColumn(new DbInt("XConfig", "RegionId", true, "1"));

            AddDatabaseColumn(new DbBool("XConfigOfferSystem", "Active", true, "0"));

            // The 18, 6 pair matches the decimal(18,6) width used for money-like columns in the
            // CREATE TABLE scripts below.
            AddDatabaseColumn(new DbDecimal("Items", "Capacity", 18, 6, true, "0"));
            AddDatabaseColumn(new DbInt("Items", "CapacityUnit", true, "1"));

            AddDatabaseColumn(new DbBool("Items", "RequiresQuantity", true, ""));

            AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjects", "CardSerieId", true, ""));
            AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjectsHistory", "CardSerieId", true, ""));

            AddDatabaseColumn(new DbBool("XConfigTerminals", "ReadNumberOnly", true, "0"));

            // PaymentMechanism, IsChange and TipValue are three independent columns on
            // InvoicePaymentDetails, each with its own default.
            AddDatabaseColumn(new DbVarchar("InvoicePaymentDetails", "PaymentMechanism", 25, true, ""));
            AddDatabaseColumn(new DbBool("InvoicePaymentDetails", "IsChange", true, "0"));
            AddDatabaseColumn(new DbDecimal("InvoicePaymentDetails", "TipValue", 18, 6, true, "0"));
            
            AddDatabaseColumn(new DbBool("Items", "FollowItem", true, "1"));

            AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjects", "SaleZoneAreaObjectId1", true, ""));
            AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjects", "SaleZoneAreaObjectId2", true, ""));

            AddDatabaseColumn(new DbText("EmailConfiguration", "EmailSubject", false, ""));
            AddDatabaseColumn(new DbText("EmailConfiguration", "EmailBody", false, ""));      

            AddDatabaseColumn(new DbBool("XConfig", "ServiceTaxAfterDiscount", true, "1"));

            // Every call through AddDatabaseColumnToHeaders in this method targets
            // DocumentsHeaders, and every call through AddDatabaseColumnToBodysVersion2 targets
            // DocumentsBodys; other tables use plain AddDatabaseColumn, so a new header or body
            // column should go through the matching helper.
            AddDatabaseColumnToHeaders(new DbInt("DocumentsHeaders", "PaymentModeId", true, "0"));
            AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "PaymentDivisionDiscount", 18, 6, true, "0"));

            // PaymentDivisionDiscount is added to both headers and bodies with the same 18, 6
            // width and zero default.
            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "PaymentDivisionDiscount", 18, 6, true, "0"));

            AddDatabaseColumn(new DbVarchar("ReceiptsHeaders", "EntityDescription", 100, true, ""));

            // ServiceTaxValue uses 12, 6 rather than the 18, 6 of the other decimal body columns,
            // the same width as PromoObject.Percentage.
            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "ServiceTaxValue", 12, 6, true, "0"));
            AddDatabaseColumnToBodysVersion2(new DbInt("DocumentsBodys", "ServiceTaxUserId", true, "0"));
            AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "TotalServiceTax", 18, 6, true, "0"));

            AddDatabaseColumn(new DbBool("XConfig", "UsingServiceTax", true, "1"));
            AddDatabaseColumn(new DbBool("XConfig", "ServiceTaxType", true, "0"));
            AddDatabaseColumn(new DbInt("XConfig", "ServiceTaxRule", true, "1"));

            AddDatabaseColumn(new DbBool("SeriesDiscount", "InternalConsumption", true, "0"));

            AddDatabaseColumn(new DbInt("XConfig", "ICDocumentTypeId", true, "0"));
            AddDatabaseColumn(new DbInt("XConfig", "ICPriceLine", true, "1"));
            AddDatabaseColumn(new DbInt("XConfig", "ICPaymentTypeId", true, "0"));
            AddDatabaseColumn(new DbBool("Users", "InternalConsumption", true, "0"));
            AddDatabaseColumn(new DbVarchar("Users", "ICCustomerKeyId", 25, true, ""));

            // Header Guid is 50 characters, the same width as the DocumentGuid, Guid and
            // ParentGuid body columns and the EntityLayouts Guid key.
            AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "Guid", 50, true, ""));
            AddDatabaseColumnToHeaders(new DbBool("DocumentsHeaders", "HasTaxIncludedPrices", true, "1"));

            // DiscountPercent1 to 3, TotalNetAmount and TotalTaxAmount are added to headers here
            // and again to bodies below, each time with width 18, 6 and default 0.
            AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "DiscountPercent1", 18, 6, true, "0"));
            AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "DiscountPercent2", 18, 6, true, "0"));
            AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "DiscountPercent3", 18, 6, true, "0"));
            AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "LineDiscountAmount", 18, 6, true, "0"));
            AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "PaidAmount", 18, 6, true, "0"));
            AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "AdvancementAmount", 18, 6, true, "0"));
            AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "TotalNetAmount", 18, 6, true, "0"));
            AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "TotalTaxAmount", 18, 6, true, "0"));

            AddDatabaseColumnToBodysVersion2(new DbVarchar("DocumentsBodys", "DocumentGuid", 50, true, ""));
            AddDatabaseColumnToBodysVersion2(new DbVarchar("DocumentsBodys", "Guid", 50, true, ""));
            AddDatabaseColumnToBodysVersion2(new DbVarchar("DocumentsBodys", "ParentGuid", 50, true, ""));

            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "NetPrice", 18, 6, true, "0"));

            AddDatabaseColumnToBodysVersion2(new DbInt("DocumentsBodys", "OriginWarehouse", true, "1"));
            AddDatabaseColumnToBodysVersion2(new DbInt("DocumentsBodys", "DestinationWarehouse", true, "1"));

            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "DiscountPercent1", 18, 6, true, "0"));
            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "DiscountPercent2", 18, 6, true, "0"));
            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "DiscountPercent3", 18, 6, true, "0"));

            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "TotalNetAmount", 18, 6, true, "0"));
            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "TotalTaxAmount", 18, 6, true, "0"));
            AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "TotalAmount", 18, 6, true, "0"));
                                            
            AddDatabaseColumn(new DbVarchar("UsersActionsConfig", "ActionKey", 255, true, ""));           

            // Entity Layouts
            AddDatabaseColumn(new DbInt("EntityLayouts", "ContentType", true, "2")); // Invoice
            // HashCode and Thumbnail also appear in the EntityLayouts CREATE TABLE in
            // GetExecuteCommands with the same types, while ContentType is declared there without
            // a default and LayoutType and PrinterSettings are not declared there at all.
            AddDatabaseColumn(new DbVarchar("EntityLayouts", "HashCode", 128, true, ""));

            AddDatabaseColumn(new DbMediumBlob("EntityLayouts", "Thumbnail", true, ""));

            AddDatabaseColumn(new DbInt("EntityLayouts", "LayoutType", true, "0"));

            // mediumblob => 2^24 - 1 = 16MB
            AddDatabaseColumn(new DbMediumBlob("EntityLayouts", "PrinterSettings", true, ""));

            AddDatabaseColumn(new DbInt("XConfigCurrency", "DecimalPlaces", true, "2"));
            AddDatabaseColumn(new DbInt("XConfigCurrency", "DecimalItemPlaces", true, "2"));

            // NetPrice1 to NetPrice5 and PurchaseNetPrice share one shape: decimal 18, 6 with
            // default 0.
            AddDatabaseColumn(new DbDecimal("Items", "NetPrice1", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("Items", "NetPrice2", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("Items", "NetPrice3", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("Items", "NetPrice4", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("Items", "NetPrice5", 18, 6, true, "0"));
            AddDatabaseColumn(new DbDecimal("Items", "PurchaseNetPrice", 18, 6, true, "0"));

            // This default carries its own SQL quotes, unlike the bare numeric defaults above, and
            // the flag argument is false here while most calls pass true.
            AddDatabaseColumn(new DbVarchar("XConfig", "UpdateNetwork", 50, false, "''"));

			AddDatabaseColumn(new DbBool("xconfigdocumentstypes", "KeepPDF", true, "0"));
            AddDatabaseColumn(new DbBool("xconfigdocumentstypes", "Keep", true, "0"));
            AddDatabaseColumn(new DbInt("xconfigdocumentstypes", "Instances", true, "3"));

			// The default is a quoted literal, so the text between the single quotes is what the
			// call receives as the column default.
			AddDatabaseColumn(new DbVarchar("xconfigdocumentstypes", "ReportLayout", 45, true, "'Default'"));

            AddDatabaseColumn(new DbVarchar("EntityExportation", "AccountType", 50, false, "''"));
            
            AddDatabaseColumn(new DbInt("XConfigTerminals", "GridTextSize", true, "9"));
            AddDatabaseColumn(new DbInt("XConfigTerminals", "GridCellHeight", true, "31"));

            AddDatabaseColumn(new DbBool("XConfigDocumentsTypes", "IsTaxIncluded", true, "1"));

            AddDatabaseColumn(new DbInt("emailconfiguration", "UserId", true, "0"));

            // NumberCopies is one of the few int columns added with the flag argument set to
            // false.
            AddDatabaseColumn(new DbInt("ReceiptsHeaders", "NumberCopies", false, "0"));

            AddDatabaseColumn(new DbVarchar("CrmQuery", "Description", 50, false, "''"));

            AddDatabaseColumn(new DbBool("Users", "StartupPasswordRequest", true, "0"));
            
            AddDatabaseColumn(new DbInt("XConfigTerminals", "BackupSchedule", true, "30"));

            AddDatabaseColumn(new DbDateTime("crm_history", "Time", true, ""));
            AddDatabaseColumn(new DbDateTime("crm_history", "EndTime", true, ""));

            AddDatabaseColumn(new DbBool("Users", "IsAdmin", true, "0"));

            AddDatabaseColumn(new DbBool("XConfigDocumentsTypes", "SendEmail", true, "0"));

            AddDatabaseColumn(new DbDateTime("XConfigDocumentsCounters", "LastOsDate", true, ""));
			// TaxPointDate is given the same quoted default as the Promo date columns in
			// GetExecuteCommands.
			AddDatabaseColumnToBodysVersion2(new DbDateTime("DocumentsBodys", "TaxPointDate", true, "'1900-01-01'")); 

			// The dictionary is returned only after every add call above has run, including the
			// conditional Customers block.
			return ColumnCreationDictionary;
		}

		/// <summary>
		/// Builds one string of statements, each ending in a semicolon. Because each uses IF NOT
		/// EXISTS, an already existing table is left with its current definition, so later columns
		/// for these tables have to come through GetColumnCreationDictionary.
		/// </summary>
		public override string GetExecuteCommands()
        {
            // Starts empty so every block below can be appended with +=, and the order of appends
            // is the order of the statements in the returned text.
            string SQLCommand = string.Empty;

            // ReceiptsTaxDetails has only an auto-increment key; IdBody and TaxId are plain
            // required integers with no uniqueness, so several tax rows per body are allowed.
            SQLCommand += @"
                    CREATE TABLE IF NOT EXISTS ReceiptsTaxDetails
                    (
                        Id INTEGER primary key auto_increment,
                        IdBody INTEGER not null,
                        TaxId INTEGER not null,
                        TaxValue decimal(18,6) not null,
                        CurrencyId INTEGER not null default 1,
                        CurrencyRate decimal(18,6) not null default 1,
                        TotalIncome decimal(18,6) not null default 0,
                        TotalTaxes decimal(18,6) not null default 0,
                        NetAmount decimal(18,6) not null default 0,
                        DueValue decimal(18,6) not null default 0,
                        Total decimal(18,6) not null default 0
                    );";            
            
            // Each fragment ends in spaces so the pieces do not run together when joined; for
            // example, "Promo " followed by "(   " keeps the table name apart from the column
            // list.
            SQLCommand += "CREATE TABLE IF NOT EXISTS Promo ";
            SQLCommand += "(   ";
            SQLCommand += "Id                   int PRIMARY KEY AUTO_INCREMENT NOT NULL,   ";
            SQLCommand += "Description         varchar(255) NOT NULL,   ";
            SQLCommand += "InitialDate          DATETIME default '1900-01-01',   ";
            SQLCommand += "EndDate            DATETIME default '1900-01-01',   ";
            SQLCommand += "ShopDescription            varchar(255) NOT NULL,   ";
            SQLCommand += "TerminalList                 varchar(255) NOT NULL ";
            SQLCommand += "); ";
            
            // PromoObject has no auto-increment key, so rows are told apart only by the composite
            // key declared in the final fragment.
            SQLCommand += "CREATE TABLE IF NOT EXISTS PromoObject ";
            SQLCommand += "(   ";
            SQLCommand += "IdPromo                   int NOT NULL,   ";
            SQLCommand += "IdObject         varchar(255) NOT NULL,   ";
            SQLCommand += "ObjectType         int not null,   ";
            SQLCommand += "Percentage            DECIMAL(12,6),   ";
            // With the key on IdPromo, IdObject and ObjectType, the same IdObject may appear twice
            // in one promo under different ObjectType values, but an exact repeat of all three is
            // rejected.
            SQLCommand += "PRIMARY KEY (IdPromo, IdObject, ObjectType)); ";

            // Id has no auto_increment, so every insert must supply it, and KeyId and
            // ShortDescription each must be unique across all countries.
            SQLCommand += @"
                        create table if not exists XConfigCountries
                        (
                            Id int not null primary key,
                            KeyId varchar (5) not null,
                            ShortDescription varchar(20) not null,
                            Description varchar(40) not null,
                            constraint  UK_CoutriesKeyId unique (KeyId),
                            constraint  UK_CoutriesShortDescription unique (ShortDescription)
                        );";

            // The unique key spans KeyId and CountryId, so one KeyId may repeat across countries
            // but not within a country.
            SQLCommand += @"
                        create table if not exists XConfigRegions
                        (
                            Id int not null primary key auto_increment,
                            KeyId varchar(5) not null,
                            CountryId int not null,
                            Description varchar(40),
                            constraint UK_XConfigRegionsKeyIdCountryId unique (KeyId, CountryId)
                        );";

            SQLCommand += @"
                        create table if not exists XConfigTaxesTypes
                        (
                            KeyId varchar(5) primary key,
                            Description varchar(40) not null
                        );";

            // KeyId alone is not unique; uniqueness is on KeyId and TypeKeyId together.
            SQLCommand += @"
                        create table if not exists XConfigTaxesCodes
                        (
                            KeyId varchar(5) not null,
                            TypeKeyId varchar(5) not null,
                            Description varchar(20) not null,
                            TaxCode varchar(5) not null,
                            primary key (KeyId, TypeKeyId)
                        );";

            SQLCommand += @"
                        create table if not exists XConfigTaxesExemptions
                        (
                            KeyId varchar(5) primary key,
                            Description varchar(60) not null,
                            DocumentDescription varchar(200) not null
                        );";

            // The three-part primary key allows at most one TaxId per tax code, tax type and
            // region combination.
            SQLCommand += @"
                        create table if not exists XConfigTaxesGroups
                        (   
                            TaxCodeKeyId varchar(5) not null,
                            TaxTypeKeyId varchar(5) not null,
                            RegionId int not null,
                            TaxId int not null,
                            primary key(TaxCodeKeyId, TaxTypeKeyId, RegionId)
                        );";

            // TaxCodeKeyId and TaxTypeKeyId are nullable here and carry no key, so duplicate pairs
            // are allowed.
            SQLCommand += @"
                        create table if not exists XConfigTaxesLinks
                        (
                            Id int primary key AUTO_INCREMENT,
                            TaxCodeKeyId varchar(5),
                            TaxTypeKeyId varchar(5)
                        );";

            // Id and SecondaryId form the primary key, which in MySQL also makes both columns NOT
            // NULL even though they are not declared so.
            SQLCommand += @"
                        create table if not exists Config
                        (
                            Id varchar(50),
                            SecondaryId varchar(50),
                            Data LONGTEXT,
                            PRIMARY KEY(Id,SecondaryId)
                        );";

            // UserId, MessageStatus and MessageType default to 0, while Sender, Receiver,
            // CreationDate, Priority and Message must be supplied on insert.
            SQLCommand += "CREATE TABLE IF NOT EXISTS Inbox (     Id            INTEGER        PRIMARY KEY AUTO_INCREMENT                                 NOT NULL,    Sender        INTEGER        NOT NULL,    UserId        INTEGER        NOT NULL                                 DEFAULT 0,    Receiver      VARCHAR( 25 )  NOT NULL,    CreationDate  DATETIME       NOT NULL,    Priority      INTEGER        NOT NULL,    MessageStatus INTEGER        NOT NULL                                 DEFAULT 0,    MessageType   INTEGER        NOT NULL                                 DEFAULT 0,    Message       TEXT           NOT NULL);";

            // Guid is the primary key and Content is required longblob; HashCode and Thumbnail
            // default to NULL here.
            SQLCommand += @"CREATE TABLE IF NOT EXISTS EntityLayouts
                        (
                            Guid            varchar(50) NOT NULL,
                            Name            varchar(255) NOT NULL,
                            EntityType      varchar(999) NOT NULL,
                            Path            varchar(255) DEFAULT NULL,
                            Content         longblob NOT NULL,
                            ContentType     int NOT NULL,
                            CreationDate    DATETIME,
                            LastChange      DATETIME,
                            CreationUserId  INT(11),
                            HashCode        varchar(128) DEFAULT NULL,
                            Thumbnail       mediumblob DEFAULT NULL,
                          PRIMARY KEY (Guid)
                        );";

            // EntityExportation has no primary key, so identical type, xdkey and exportkey rows
            // can be stored more than once; AccountType is added separately through the column
            // dictionary.
            SQLCommand += "CREATE TABLE IF NOT EXISTS `EntityExportation` ( `type` varchar(40) NOT NULL, `xdkey` varchar(40) NOT NULL, `exportkey` varchar(40) NOT NULL);";

            // DocumentExportation likewise has no key, and ExportationDate is the only nullable
            // column.
            SQLCommand += "CREATE TABLE IF NOT EXISTS `DocumentExportation` ( `Number` INT NOT NULL, `DocumentTypeId` INT NOT NULL, `SeriesId` INT NOT NULL, `ExportationDate` DATETIME );";

			// CrmQuery's Description column is not declared here; it comes from the column
			// dictionary.
			SQLCommand += "CREATE TABLE IF NOT EXISTS CrmQuery (     Id            INTEGER        PRIMARY KEY AUTO_INCREMENT                                 NOT NULL,    UserId        INTEGER        NOT NULL,    Type          INTEGER        NOT NULL,    Query         TEXT           );";

			// All statements are returned together as one string.
			return SQLCommand;
		}

		/// <summary>
		/// Returning an empty string means this step adds no statements to run after the others.
		/// </summary>
		public override string GetPostExecuteCommands()
        {
            return string.Empty;
        }
	}
}
