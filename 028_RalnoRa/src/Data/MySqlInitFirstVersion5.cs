/*
 * Upgrades the MySQL schema with the same three overridden members as MySqlInitFirstVersion4.
 * GetColumnCreationDictionary registers columns, many of them SyncStamp timestamps on
 * configuration and catalog tables, and keeps none of the returned flags. GetExecuteCommands
 * creates new tables with if not exists. GetPostExecuteCommands inserts one blank ItemsExtraFields
 * row per item that lacks one. That insert names SyncStamp columns that only the column step adds,
 * so those columns must already be applied when the post commands run.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	/// <summary>
	/// Unlike MySqlInitFirstVersion4 it keeps no fields, so the post step does not vary with which
	/// columns were actually added.
	/// </summary>
	public class MySqlInitFirstVersion5 : DatabaseInitializerBase
	{
		/// <summary>
		/// Passes the same DbScriptRunFromVersion.Version201735 value that MySqlInitFirstVersion4
		/// uses.
		/// </summary>
		public MySqlInitFirstVersion5(MySqlDA db)
			: base(db, DbScriptRunFromVersion.Version201735)
		{
		}

		public override Dictionary<string, string> GetColumnCreationDictionary()
		{
			//Adicionado
			AddDatabaseColumn(new DbInt("PizzaConfig", "Free", true, ""));
			AddDatabaseColumn(new DbInt("XConfigDocumentsCounters", "ExclusiveTerminal", true, ""));
			// GetExecuteCommands creates PizzaConfig with Free, IsTablet, TabletTerminals and
			// CloseAfterFlavor already listed, so a new table and an older one that gains them
			// here end with the same columns.
			AddDatabaseColumn(new DbInt("PizzaConfig", "IsTablet", true, ""));
			AddDatabaseColumn(new DbVarchar("PizzaConfig", "TabletTerminals", 25, true, ""));
			AddDatabaseColumn(new DbInt("PizzaConfig", "CloseAfterFlavor", true, ""));
			// The Am-prefixed XConfig settings are all nullable varchar(255), except the two
			// booleans at the end: AmEntrerpriseBasicMode defaults to 1 and AmEntrerpriseApiUser
			// to 0.
			AddDatabaseColumn(new DbVarchar("XConfig", "AmLoginUsername", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmLoginPassword", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerpriseName", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerpriseThumbnail", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerpriseAddress", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerprisePostalCode", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerpriseCity", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerpriseEmail", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerprisePhone", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerpriseFiscalNumber", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerpriseTimeZone", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerpriseOrderPanelName", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerpriseLatitude", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerpriseLongitude", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "AmEntrerpriseLocale", 255, true, ""));
			AddDatabaseColumn(new DbBool("XConfig", "AmEntrerpriseBasicMode", true, "1"));
			AddDatabaseColumn(new DbBool("XConfig", "AmEntrerpriseApiUser", true, "0"));

			// SyncStamps
			AddDatabaseColumn(new DbTimeStamp("XConfig", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("XConfigTaxes", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("XConfigTerminals", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("XConfigSaleZonesAreaObjects", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("XConfigPaymentTypes", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("XConfigCurrency", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("XConfigDocumentsSeries", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("XConfigDocumentsTypes", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("XConfigPaymentMode", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("XConfigDocumentsPrinters", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("XConfigPrinters", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("Users", "SyncStamp", true, "now()"));			
			AddDatabaseColumn(new DbTimeStamp("LoadUnloadPlace", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("ItemsGroups", "SyncStamp", true, "now()"));
			// ItemsExtraFields is created in MySqlInitFirstVersion4.GetExecuteCommands without a
			// SyncStamp column; the insert in GetPostExecuteCommands writes the column added here.
			AddDatabaseColumn(new DbTimeStamp("ItemsExtraFields", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("ItemsBarcodes", "SyncStamp", true, "now()"));
			// GetPostExecuteCommands reads Items.SyncStamp to fill the seeded ItemsExtraFields
			// rows.
			AddDatabaseColumn(new DbTimeStamp("Items", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("HappyHour", "SyncStamp", true, "now()"));
			// EmployeeChecking also comes from MySqlInitFirstVersion4's create-table batch without
			// a SyncStamp column.
			AddDatabaseColumn(new DbTimeStamp("EmployeeChecking", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("EmailConfiguration", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("CustomersContacts", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("CheckingAccountCustomers", "SyncStamp", true, "now()"));
			AddDatabaseColumn(new DbTimeStamp("BoardZones", "SyncStamp", true, "now()"));

			// The default is passed already wrapped in quotes, the same way later string defaults
			// such as '' are written.
			AddDatabaseColumn(new DbVarchar("XConfigTaxes", "TaxType", 25, true, "'IVA'"));

			AddDatabaseColumn(new DbInt("XConfig", "AmTerminal", true, "1"));

			AddDatabaseColumn(new DbVarchar("XConfig", "UsernameAT", 256, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfig", "PasswordAT", 256, true, ""));

			AddDatabaseColumn(new DbBool("XConfig", "UseTransportationWS", true, "0"));

			AddDatabaseColumn(new DbVarchar("XConfigPaymentTypes", "PaymentMechanism", 25, true, ""));

			AddDatabaseColumn(new DbInt("XConfig", "AmExportMode", true, "1"));

			AddDatabaseColumn(new DbVarchar("XConfig", "AmEnterpriseId", 255, true, "''"));

			AddDatabaseColumn(new DbBool("XConfig", "LockAfterSCONTA", true, "0"));

			AddDatabaseColumn(new DbBool("XConfigSaleZonesAreaObjects", "FreeTable", true, "0"));

			AddDatabaseColumn(new DbVarchar("XConfigDocumentsSeries", "EACCode", 25, true, "''"));

			AddDatabaseColumn(new DbVarchar("XConfig", "CompanyID", 255, true, "''"));

			AddDatabaseColumn(new DbVarchar("XConfig", "UpdateLocation", 255, true, "'ftp://ftp.update.example:2122/pt/update/'"));

			AddDatabaseColumn(new DbVarchar("XConfig", "UpdateUser", 255, true, "''"));

			AddDatabaseColumn(new DbVarchar("XConfig", "UpdatePass", 255, true, "''"));

			// Uses the same guard as MySqlInitFirstVersion4, so Customers columns are registered
			// only when the table exists.
			if (Database.TableExists("Customers"))
			{
				AddDatabaseColumn(new DbTimeStamp("Customers", "SyncStamp", true, "now()"));

				AddDatabaseColumn(new DbInt("Customers", "SalesMan", true, "0"));
				AddDatabaseColumn(new DbInt("Customers", "CustomerCardNumber", true, ""));
				AddDatabaseColumn(new DbDateTime("Customers", "CustomerCardExpirationDate", true, ""));
				AddDatabaseColumn(new DbInt("Customers", "CustomerCardDays", true, "0"));
				AddDatabaseColumn(new DbVarchar("Customers", "CarrierDescription", 255, true, ""));
				AddDatabaseColumn(new DbVarchar("Customers", "WebSite", 255, true, ""));
				AddDatabaseColumn(new DbVarchar("Customers", "FaceBook", 255, true, ""));
				AddDatabaseColumn(new DbVarchar("Customers", "LinkedIn", 255, true, ""));
				AddDatabaseColumn(new DbVarchar("Customers", "Skype", 255, true, ""));
				AddDatabaseColumn(new DbInt("Customers", "CashRegime", true, "0"));
				// CustomerCard is the only Customers column in this block registered with false as
				// the third argument, and its default is a quoted empty literal.
				AddDatabaseColumn(new DbVarchar("Customers", "CustomerCard", 30, false, "''"));
			}

			AddDatabaseColumn(new DbInt("XConfig", "CloakIni", true, ""));
			AddDatabaseColumn(new DbInt("XConfig", "CloakEnd", true, ""));
			AddDatabaseColumn(new DbBool("XConfig", "CloakIsExtra", true, ""));

			AddDatabaseColumn(new DbVarchar("CustomersContacts", "FaceBook", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("CustomersContacts", "LinkedIn", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("CustomersContacts", "Skype", 255, true, ""));
		
			AddDatabaseColumn(new DbDecimal("TransactionHistory", "Quantity", 18, 6, true, ""));
			AddDatabaseColumn(new DbDecimal("TransactionHistory", "TransactionValue", 18, 6, true, ""));
			AddDatabaseColumn(new DbBool("XConfigTerminals", "AutoTableRefresh", true, "1"));

			AddDatabaseColumn(new DbVarchar("LoadUnloadPlace", "City", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("LoadUnloadPlace", "PostalCode", 25, true, ""));
			AddDatabaseColumn(new DbVarchar("LoadUnloadPlace", "Country", 25, true, ""));

			AddDatabaseColumn(new DbBool("XConfig", "AirMenuConfirmation", true, ""));
			
			AddDatabaseColumn(new DbBool("Items", "GroupOnAccount", true, "1"));

			AddDatabaseColumn(new DbBool("XConfig", "CancelRequestByBar", true, "0"));

			// DbVarBinary is built without a default argument, unlike every other column type used
			// here.
			AddDatabaseColumn(new DbVarBinary("XConfig", "ClientIdentifier", 256, true));

			// Uses the Headers helper as MySqlInitFirstVersion4 does, but drops the returned
			// per-table flags, so no backfill follows.
			AddDatabaseColumnToHeaders(new DbInt("DocumentsHeaders", "NumberCopies", true, "0"));
			AddDatabaseColumn(new DbInt("XConfigTerminals", "DocumentSortMode", true, ""));

			AddDatabaseColumn(new DbBool("ItemsGroups", "VisibleOnFAMIX", true, "1"));
			AddDatabaseColumn(new DbBool("ItemsGroups", "VisibleOnAUTOPLU", true, "1"));

			AddDatabaseColumn(new DbInt("XConfigPaymentTypes", "PaymentGroup", true, "0"));

			AddDatabaseColumn(new DbInt("CXMov", "PaymentId", true, "0"));

			AddDatabaseColumn(new DbDecimal("Items", "KerbWeight", 18, 6, true, "0"));
			AddDatabaseColumn(new DbBool("XConfig", "OnlineStock", true, "1"));

			AddDatabaseColumn(new DbDecimal("CXLog", "CXMovs", 18, 6, false, "0"));
			AddDatabaseColumn(new DbInt("XConfigDocumentsSeries", "CashRegime", true, "0"));

			AddDatabaseColumn(new DbVarchar("XConfigDocumentsPrinters", "FunctionParameter", 10, true, ""));

			AddDatabaseColumn(new DbInt("XConfigTerminals", "ShowTableTime", true, "0"));
			AddDatabaseColumn(new DbBool("XConfig", "SearchByGlassButton", true, ""));

			//Pedir nif na conta
			AddDatabaseColumn(new DbBool("XConfigTerminals", "RequestVatOnAccount", true, "0"));

			//Utilizador que imprimiram no appMakeOrder
			AddDatabaseColumn(new DbBool("XConfigTerminals", "SkipWelcome", true, "0"));
			AddDatabaseColumn(new DbInt("PrinterOrder", "UserId", true, "0"));

			// ReceiptsHeaders and ReceiptsBodys come from MySqlInitFirstVersion4's batch; these
			// totals are added as columns instead of being part of that create-table text.
			AddDatabaseColumn(new DbDecimal("ReceiptsHeaders", "TotalIncome", 18, 6, false, "0"));
			AddDatabaseColumn(new DbDecimal("ReceiptsHeaders", "TotalTaxes", 18, 6, false, "0"));
			AddDatabaseColumn(new DbVarchar("ReceiptsHeaders", "StatusReason", 50, true, ""));

			AddDatabaseColumn(new DbDecimal("ReceiptsBodys", "TotalIncome", 18, 6, false, "0"));
			AddDatabaseColumn(new DbDecimal("ReceiptsBodys", "TotalTaxes", 18, 6, false, "0"));
			AddDatabaseColumn(new DbDecimal("ReceiptsBodys", "HoldingTaxValue", 18, 6, false, "0"));
			AddDatabaseColumn(new DbDecimal("ReceiptsBodys", "TotalHoldingTaxes", 18, 6, false, "0"));

			//Funcionalidade Resource Panel Associar Valores de Cartão Bancário ao sistema de Pré-pagos.
			AddDatabaseColumn(new DbDecimal("XConfigOfferSystem", "Plafond", 18, 6, false, "0"));
			AddDatabaseColumn(new DbInt("ReceiptsHeaders", "NumDocCx", true, "0"));
			AddDatabaseColumn(new DbInt("ReceiptsHeaders", "Terminal", true, "0"));

			AddDatabaseColumn(new DbBool("XConfigDocumentsTypes", "GlobalDocument", true, "0"));

			AddDatabaseColumn(new DbBool("XConfigTerminals", "CheckDocumentReference", true, "0"));

			AddDatabaseColumn(new DbBool("XConfig", "CashVatRegime", true, "0"));
			AddDatabaseColumn(new DbVarchar("XConfigTerminals", "VideoPort", 255, false, "''"));

			AddDatabaseColumn(new DbBool("Items", "ShowComplements", true, "0"));

			// The only negative default in this list.
			AddDatabaseColumn(new DbInt("XConfigTerminals", "FamixInitialGroupId", true, "-1"));
			AddDatabaseColumn(new DbVarchar("XConfigTaxes", "ExemptionKeyId", 5, true, "''"));
			return ColumnCreationDictionary;
		}

		/// <summary>
		/// A pure create-table batch that reads no state, so it returns the same string on every
		/// call. DocumentsRelations links two documents, each identified by type, series and
		/// number. Beyond Id it declares no key or uniqueness, so the same pair can be stored more
		/// than once.
		/// </summary>
		public override string GetExecuteCommands() {
			string commands = string.Empty;

			// Tabela para guardar as relações entre documentos
			commands += @"
                    create table if not exists DocumentsRelations
                    (
                        Id int primary key auto_increment,
                        DocumentTypeId int not null,
                        SerieId int not null,
                        Number int not null,
                        RelatedDocumentTypeId int not null,
                        RelatedSerieId int not null,
                        RelatedNumber int not null
                    );";

			// Pizza Config .
			commands += "CREATE TABLE IF NOT EXISTS PizzaConfig (   Id                 int primary key auto_increment,   ItemKeyId          varchar(25),   NumberItems        int,   MinimumPrice       decimal(18,6),   MaximumItems       int,   SellingRules       int,   PayBorder          int,   NumberFreeItems    int,   Free               int,   IsTablet           int,   TabletTerminals    varchar(25),   CloseAfterFlavor   int ); ";

			// PizzaConfigId holds a PizzaConfig Id with no foreign key declared, and every non-key
			// column is nullable.
			commands += "CREATE TABLE IF NOT EXISTS PizzaConfigItem (   Id                 int primary key auto_increment,   PizzaConfigId      int,   ItemKeyId          varchar(25),   ItemDescription    varchar(255),   Description        varchar(255),   Price              decimal(18,6),   Type               int ); ";

			// The composite primary keys in this table and the next allow each complement once per
			// item or per group; inserting the same pair again fails.
			commands += "create table if not exists ItemsComplements (    ItemKeyId varchar(25) not null,    ComplementKeyId varchar(25) not null,    primary key (ItemKeyId, ComplementKeyId) ); ";

			commands += "create table if not exists ItemsGroupsComplements (    GroupId int not null,    ComplementKeyId varchar(25) not null,    primary key (GroupId, ComplementKeyId) ); ";
			
			// Id has no AUTO_INCREMENT, so every insert must supply it. SyncStamp is declared
			// inline here instead of being added later in the column step.
			commands += @"CREATE TABLE IF NOT EXISTS CloakRoom
                                                        (
                                                          Id int NOT NULL,
                                                          CardNumber int NOT NULL,
                                                          EmployeeId int NOT NULL,
                                                          SyncStamp datetime DEFAULT NULL,
                                                          PRIMARY KEY (Id)
                                                        );";

			//Campo para Importar Javascript QZTray
			commands += @"CREATE TABLE IF NOT EXISTS updatefile (
                                                          Id int(11) NOT NULL AUTO_INCREMENT,
                                                          Filename varchar(255) NOT NULL,
                                                          Data longblob NOT NULL,
                                                          Size int(11) NOT NULL,
                                                          Version int(11) NOT NULL,
                                                          PRIMARY KEY (Id)
                                                        );";

			//Nova funcionalidade de ficha técnica de artigos.
			commands += "create table if not exists ItemsComposition (    ItemKeyId varchar(25) not null,    CompositionKeyId varchar(25) not null,   Description varchar(255) null,    Quantity decimal(18,6) not null default 0,   SyncStamp DATETIME default '1900-01-01',   primary key (ItemKeyId, CompositionKeyId) ); ";



			// ItemsComposition allows one row per ItemKeyId and CompositionKeyId pair. Its
			// SyncStamp defaults to a fixed date rather than now(), unlike the SyncStamp columns
			// registered in the column step.
			return commands;
		}

		/// <summary>
		/// Builds a single insert that depends on the column step: if Items.SyncStamp or
		/// ItemsExtraFields.SyncStamp is missing, MySQL rejects the statement for an unknown
		/// column.
		/// </summary>
		public override string GetPostExecuteCommands()
		{
			string postCommands = string.Empty;

			// Gives every item without extra fields a blank row; the left join and is null check
			// make a rerun insert only items still missing. The column list keeps the insert valid
			// after later steps add columns to ItemsExtraFields.
			postCommands += @"
                        insert into ItemsExtraFields
                            (ItemKeyId, PropertyName1, PropertyValue1, PropertyName2, PropertyValue2, PropertyName3, PropertyValue3,
                             PropertyName4, PropertyValue4, PropertyName5, PropertyValue5, PropertyName6, PropertyValue6,
                             PropertyName7, PropertyValue7, PropertyName8, PropertyValue8, PropertyName9, PropertyValue9,
                             PropertyName10, PropertyValue10, SyncStamp)
                        select
                            Items.KeyId,
                            '' as PropertyName1,
                            '' as PropertyValue1,
                            '' as PropertyName2,
                            '' as PropertyValue2,
                            '' as PropertyName3,
                            '' as PropertyValue3,
                            '' as PropertyName4,
                            '' as PropertyValue4,
                            '' as PropertyName5,
                            '' as PropertyValue5,
                            '' as PropertyName6,
                            '' as PropertyValue6,
                            '' as PropertyName7,
                            '' as PropertyValue7,
                            '' as PropertyName8,
                            '' as PropertyValue8,
                            '' as PropertyName9,
                            '' as PropertyValue9,
                            '' as PropertyName10,
                            '' as PropertyValue10,
                            Items.SyncStamp
                            from Items
                            left join ItemsExtraFields on
                                Items.KeyId = ItemsExtraFields.ItemKeyId
                            where
                                ItemsExtraFields.ItemKeyId is null;";

			return postCommands;
		}
	}
}
