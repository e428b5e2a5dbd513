/*
 * Prepares a MySQL schema upgrade as three outputs of DatabaseInitializerBase overrides: CREATE
 * TABLE IF NOT EXISTS statements, a dictionary of columns to add to existing tables, and follow-up
 * SQL for data and column clean-up. Columns are registered through the base helpers, which fill
 * ColumnCreationDictionary, and GetColumnCreationDictionary hands that same dictionary back. Apart
 * from the database handle, the one value the methods share is _executeSortOrder. It is written
 * while columns are registered and read when the follow-up SQL is built, so
 * GetColumnCreationDictionary must be called before GetPostExecuteCommands or the SortOrder fill
 * is never emitted.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace RalnoRa.Data
{
	/// <summary>
	/// The two string overrides only build SQL text and run none of it, although
	/// GetPostExecuteCommands calls Database.ColumnExists to decide what to include.
	/// </summary>
	public class MySqlInitFirstVersion11 : DatabaseInitializerBase
	{
		/// <summary>
		/// Holds the result AddDatabaseColumn returned for XConfigPaymentTypes.SortOrder. It starts
		/// false and stays false until GetColumnCreationDictionary runs, and while it is false the
		/// SortOrder update is left out of the follow-up SQL.
		/// </summary>
		private bool _executeSortOrder = false;

		/// <summary>
		/// Passes the data-access object and a run-from version to the base;
		/// MySqlInitFirstVersion12 passes the same version value.
		/// </summary>
		public MySqlInitFirstVersion11(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201735) { }

		/// <summary>
		/// Lista com os commandos de adição de novas colunas as tabelas exitentes da base de dados
		/// </summary>
		/// <returns></returns>
		public override Dictionary<string, string> GetColumnCreationDictionary()
		{
			// Each registration names the table and then the column, and ends with a flag and a
			// default value given as text. The integer code columns on Items default to -1, while
			// every matching tax column defaults to 0.
			AddDatabaseColumn(new DbInt("Items", "IcmsCode", false, "-1"));
			AddDatabaseColumn(new DbDecimal("Items", "IcmsTax", 18, 6, false, "0"));
			AddDatabaseColumn(new DbInt("Items", "PisInCode", false, "-1"));
			AddDatabaseColumn(new DbDecimal("Items", "PisInTax", 18, 6, false, "0"));
			AddDatabaseColumn(new DbInt("Items", "PisOutCode", false, "-1"));
			AddDatabaseColumn(new DbDecimal("Items", "PisOutTax", 18, 6, false, "0"));
			AddDatabaseColumn(new DbInt("Items", "CofinsInCode", false, "-1"));
			AddDatabaseColumn(new DbDecimal("Items", "CofinsInTax", 18, 6, false, "0"));
			AddDatabaseColumn(new DbInt("Items", "CofinsOutCode", false, "-1"));
			AddDatabaseColumn(new DbDecimal("Items", "CofinsOutTax", 18, 6, false, "0"));
			AddDatabaseColumn(new DbInt("Items", "IpiCode", false, "-1"));
			AddDatabaseColumn(new DbDecimal("Items", "IpiTax", 18, 6, false, "0"));
			AddDatabaseColumn(new DbBool("XConfigTerminals", "SatFiscalBr", true, "0"));
			AddDatabaseColumn(new DbInt("XConfigPaymentTypes", "CurrencyId", true, "1"));
			// This is the only registration whose return value is kept; it decides in
			// GetPostExecuteCommands whether SortOrder gets filled from Id.
			_executeSortOrder = AddDatabaseColumn(new DbInt("XConfigPaymentTypes", "SortOrder", true, "0"));
			// apenas adiciona as colunas abaixo, sem colocar instruções adicionais
			AddDatabaseColumn(new DbBool("Items", "TaxOverProfit", true, "0"));
			AddDatabaseColumn(new DbInt("XConfigTerminals", "FontSizePizzaItems", true, "10"));
			AddDatabaseColumn(new DbInt("XConfigTerminals", "DefaultAccountId", true, "0"));
			AddDatabaseColumn(new DbInt("PaymentBankDetails", "BusinessAccountId", true, "0"));
			AddDatabaseColumn(new DbVarchar("BusinessAccountLedger", "DocumentGuid", 255, true, ""));
			AddDatabaseColumn(new DbBool("XConfigDocumentsTypes", "ExtraTableRequired", true, "0"));
			AddDatabaseColumn(new DbInt("BusinessAccountLedger", "DocumentIsDeposited", true, ""));
			AddDatabaseColumn(new DbVarchar("BusinessAccountLedger", "PaymentDetailGuid", 255, true, ""));
			AddDatabaseColumn(new DbInt("XConfigPaymentTypes", "CashierAccountId", true, "0"));
			// The three Measure columns on DocumentsBodys go through AddDatabaseColumnToBodys
			// rather than AddDatabaseColumn, and the same three names are registered again on
			// Items just below with the plain helper.
			AddDatabaseColumnToBodys(new DbDecimal("DocumentsBodys", "Measure1", 18, 6, true, "0"));
			AddDatabaseColumnToBodys(new DbDecimal("DocumentsBodys", "Measure2", 18, 6, true, "0"));
			AddDatabaseColumnToBodys(new DbDecimal("DocumentsBodys", "Measure3", 18, 6, true, "0"));
			// nova versão -> itens de medida livre
			AddDatabaseColumn(new DbDecimal("Items", "Measure1", 18, 6, true, "0"));
			AddDatabaseColumn(new DbDecimal("Items", "Measure2", 18, 6, true, "0"));
			AddDatabaseColumn(new DbDecimal("Items", "Measure3", 18, 6, true, "0"));
			AddDatabaseColumn(new DbBool("XConfigItemsUnits", "UseFormula", true, "0"));
			AddDatabaseColumn(new DbText("XConfigItemsUnits", "Formula", true, ""));
			AddDatabaseColumn(new DbVarchar("XConfigItemsUnits", "Measure1Description", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfigItemsUnits", "Measure2Description", 255, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfigItemsUnits", "Measure3Description", 255, true, ""));
			// nova versão
			AddDatabaseColumn(new DbBool("Users", "IsPublicRelations", false, "0"));
			// documentsheaders uses AddDatabaseColumnToHeaders, while suspendeddocumentsheaders on
			// the next line takes the same column through the plain helper. Points below follows
			// the same split, so the two header tables receive matching columns by two different
			// paths.
			AddDatabaseColumnToHeaders(new DbInt("documentsheaders", "PublicRelationsId", false, "0"));
			AddDatabaseColumn(new DbInt("suspendeddocumentsheaders", "PublicRelationsId", false, "0"));
			AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjects", "PublicRelationsId", false, "0"));
			AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjectsHistory", "PublicRelationsId", false, "0"));
			AddDatabaseColumn(new DbDecimal("Items", "EcoTaxValue", 18, 6, true, "0"));
			AddDatabaseColumn(new DbVarchar("Items", "Formula", 255, true, ""));
			AddDatabaseColumn(new DbBool("Users", "SchedulerOwnEvents", false,"0"));
			AddDatabaseColumnToHeaders(new DbDecimal("documentsheaders", "Points", 18, 6, false, "0"));
			AddDatabaseColumn(new DbDecimal("suspendeddocumentsheaders", "Points", 18, 6, false, "0"));
			// This overload gives only table, column and length, with no flag or default argument.
			AddDatabaseColumn(new DbVarchar("scheduler_resources", "GroupName", 100));
			// 5102 is passed as the default value for Cfop.
			AddDatabaseColumn(new DbInt("Items", "Cfop", false, "5102"));
			AddDatabaseColumn(new DbVarchar("Appointment", "EntityType", 100));
			AddDatabaseColumn(new DbBool("Entities", "ApplyEcoTaxOnSale", false, "0"));
			AddDatabaseColumn(new DbInt("DocumentsHeadersExtraData", "BusinessAccountId", true, "0"));
			AddDatabaseColumn(new DbDecimal("SalesSat", "Total", 18, 6, true, "0"));
			// nova versão
			AddDatabaseColumn(new DbInt("Voucher", "DocTypeId", false, "0"));
			AddDatabaseColumn(new DbInt("Voucher", "DocSerieId", false, "0"));
			AddDatabaseColumn(new DbInt("Voucher", "DocNumber", false, "0"));
			// Both currency columns on CxMov default to 1, matching the CurrencyId and
			// CurrencyRate defaults in the Voucher table created in GetExecuteCommands.
			AddDatabaseColumn(new DbInt("CxMov", "CurrencyId", false, "1"));
			AddDatabaseColumn(new DbDecimal("CxMov", "CurrencyRate", 18, 6, false, "1"));
			AddDatabaseColumn(new DbVarchar("Entities", "Insurance", 50, false, "''"));
			AddDatabaseColumn(new DbVarchar("DocumentsHeadersExtraData", "Status", 50, true, ""));
			AddDatabaseColumn(new DbVarchar("XConfigSaleZonesAreaObjects", "SchedulerResource", 255, true, ""));
			AddDatabaseColumn(new DbTinyInt("xconfigdocumentsTypes", "PrintSortByItemgroup", false, "0"));
			// EquipmentImei through DeletedDate are also part of the ServiceOrder CREATE
			// statement. Because IF NOT EXISTS leaves an existing table alone, a ServiceOrder
			// table that already existed can receive them only through these registrations.
			AddDatabaseColumn(new DbVarchar("ServiceOrder", "EquipmentImei", 255, true, ""));
			AddDatabaseColumn(new DbBool("ServiceOrder", "FormatEquipment", true, ""));
			AddDatabaseColumn(new DbBool("ServiceOrder", "BackupEquipment", true, ""));
			AddDatabaseColumn(new DbBool("ServiceOrder", "Deleted", true, ""));
			AddDatabaseColumn(new DbDateTime("ServiceOrder", "DeletedDate", true, ""));
			// nova versão
			AddDatabaseColumn(new DbVarchar("ServiceOrder", "AssistanceTypeKeyId", 10, false, ""));
			// These columns, together with AssistanceTypeKeyId above, are absent from the
			// ServiceOrder CREATE statement, so new and existing databases both get them only from
			// this list.
			AddDatabaseColumn(new DbInt("ServiceOrder", "BreakdownResponsible", false, "0"));
			AddDatabaseColumn(new DbVarchar("ServiceOrder", "EquipmentPassword", 255, true, ""));

			// Returns ColumnCreationDictionary, the collection the base helpers fill; apart from
			// the SortOrder flag, the calls above produce nothing else.
			return ColumnCreationDictionary;
		}

		/// <summary>
		/// Lista de comandos que executam ainda antes das colunas serem criadas
		/// Executa na primeira versão da base de dados
		/// </summary>
		/// <returns></returns>
		public override string GetExecuteCommands()
		{
			// Statements are appended into one string, each ending in a semicolon, so the consumer
			// has to run it as a multi-statement batch.
			var query = string.Empty;
			// IF NOT EXISTS turns every statement here into a no-op on a table that already
			// exists, whatever columns it has. Repeated runs therefore create nothing twice, and
			// changes to existing tables belong in the column list or the follow-up SQL.
			query += "CREATE TABLE IF NOT EXISTS FiscalTaxesBrazil " +
				"( " +
				"    Id int PRIMARY KEY NOT NULL AUTO_INCREMENT, " +
				"    Code int NOT NULL, " +
				"    Type VARCHAR(50) NOT NULL,  " +
				"    ShortDescription VARCHAR(255) NOT NULL,  " +
				"    InOrOut VARCHAR(10) NOT NULL,  " +
				"    FullDescription VARCHAR(255) NOT NULL " +
				"); ";

			query += "CREATE TABLE IF NOT EXISTS SalesSat " +
				"( " +
				"    Id int PRIMARY KEY NOT NULL AUTO_INCREMENT, " +
				"    AccessKey VARCHAR(255) NOT NULL, " +
				"    SaleDate  DATETIME NOT NULL,  " +
				"    Canceled BOOLEAN NOT NULL DEFAULT 0,  " +
				"    CancellationData VARCHAR(255) NOT NULL " +
				"); ";

			// This verbatim string has no separator before the next statement is appended, so its
			// closing semicolon is what keeps the batch split correctly.
			query += @"CREATE TABLE IF NOT EXISTS DocumentsHeadersExtraData (
                            Guid VARCHAR(50) PRIMARY KEY NOT NULL,
                            InvoiceEntity VARCHAR(25) NOT NULL,
                            InsuranceDedutibleItem VARCHAR(25),
                            InsuranceDeductibleTax INT NOT NULL DEFAULT 0,
                            InsuranceDeductibleAmount DECIMAL(18 , 6 ) NOT NULL DEFAULT 0,
                            InsuranceDeductibleNetAmount DECIMAL(18 , 6 ) NOT NULL DEFAULT 0
                        );";

			// The inline index on Type exists only when this statement is the one that creates the
			// table.
			query += "CREATE TABLE IF NOT EXISTS DigitalArchiveDirectory " +
				"( " +
				"    Id int PRIMARY KEY NOT NULL AUTO_INCREMENT,  " +
				"    FolderIdentifier VARCHAR(255) NOT NULL, " +
				"    Name VARCHAR(255) NOT NULL,  " +
				"    IdParent int NOT NULL, " +
				"    Path VARCHAR(1500) NOT NULL, " +
				"    Type VARCHAR(255),  " +
				"    CreationUserId int,  " +
				"    PermissionType int,  " +
				"    Caption VARCHAR(255),  " +
				"    Index (Type) " +
				"); ";

			query += "CREATE TABLE IF NOT EXISTS DigitalArchive " +
				"( " +
				"    Guid VARCHAR(50) PRIMARY KEY NOT NULL, " +
				"    Name VARCHAR(255) NOT NULL, " +
				"    Extension VARCHAR(255) NOT NULL,  " +
				"    Description VARCHAR(255), " +
				"    Path VARCHAR(1500) DEFAULT NULL, " +
				"    CreationDate DATETIME, " +
				"    LastChange DATETIME, " +
				"    LastUserChange DATETIME, " +
				"    HashTag VARCHAR(255), " +
				"   CreationUserId int " +
				"); ";

			query += @"CREATE TABLE IF NOT EXISTS PointsDiscountsHeaders 
                    (
                        Guid                    VARCHAR(50)     NOT NULL,
                        DiscountType            INT             NOT NULL DEFAULT 0,
                        PointsMovement          DECIMAL(18,6)   NOT NULL DEFAULT 0,
                        PointsBalance           DECIMAL(18,6)   NOT NULL DEFAULT 0,
                        VoucherGuid             VARCHAR(50)     NULL,
                        PRIMARY KEY (Guid)
                    );";

			//2019.2.16.1
			query +=
				@"CREATE TABLE IF NOT EXISTS Voucher (Guid                 VARCHAR(50)     NOT NULL,
														DocGuid              VARCHAR(50)     NOT NULL,
														DocTypeKeyId         VARCHAR(3)      NOT NULL,
														CreationDate         DATETIME        NOT NULL,
														UsageDate            DATETIME        NOT NULL,
														ExpirationDate       DATETIME        NOT NULL,
														TotalValue           DECIMAL(18,6)   NOT NULL DEFAULT 0,
														SpentValue           DECIMAL(18,6)   NOT NULL DEFAULT 0,
														CurrencyId           INT(11)         NOT NULL DEFAULT '1',
														CurrencyRate         DECIMAL(18,6)   NOT NULL DEFAULT '1.000000',
														Deleted              BOOLEAN         NOT NULL DEFAULT 0,
														PRIMARY KEY (Guid));";


			// voucherpaymentdetail identifies its document by DocTypeId, DocSerieId and DocNumber,
			// the same trio the column list adds to Voucher.
			query +=
				@"CREATE TABLE IF NOT EXISTS voucherpaymentdetail (
                                                                      Guid VARCHAR(50) PRIMARY KEY NOT NULL,
                                                                      DocTypeId INT(11) NOT NULL,
                                                                      DocSerieId INT(11) NOT NULL,
                                                                      DocNumber INT(11) NOT NULL,
                                                                      Amount DECIMAL(18 , 6 ) NOT NULL,
                                                                      VoucherGuid VARCHAR(50) NOT NULL);";

            //2019.16.1.2
            query +=
@"
                            CREATE TABLE IF NOT EXISTS ServiceOrder
                            (
                              Guid                  VARCHAR(50) NOT NULL,
                              Number                INT NOT NULL,
                              Serie                 INT NOT NULL,
                              Designation           VARCHAR(255),
                              Status                VARCHAR(50) NOT NULL,
                              CreationDate          DATETIME NOT NULL,
                              UserId                INT NOT NULL,
                              EquipmentId           INT NOT NULL,
                              EquipmentDescription  VARCHAR(255) NOT NULL,
                              EquipmentType         VARCHAR(50) NOT NULL,
                              EquipmentModel        VARCHAR(50),
                              EquipmentBrand        VARCHAR(50),
                              EquipmentSerialNumber VARCHAR(255),
                              EquipmentImei         VARCHAR(255),
                              FormatEquipment       BOOLEAN,
                              BackupEquipment       BOOLEAN,
                              ResponsibleUserId     INT,
                              EntityKeyId           VARCHAR(25),
                              EntityDescription     VARCHAR(255) NOT NULL,
                              EntityAddress         VARCHAR(255),
                              EntityPostalCode      VARCHAR(20),
                              EntityCity            VARCHAR(50),
                              EntityState           VARCHAR(50),
                              EntityCountry         VARCHAR(2),
                              EntityVat             VARCHAR(30),
                              EntityPhoneNumber     VARCHAR(30),
                              EntityEmail           VARCHAR(255),
                              Priority              VARCHAR(100),
                              DeliveryForecast      DATETIME,
                              BreakdownDescription  VARCHAR(255),
                              TechnicalReport       VARCHAR(255),
                              AdditionalObservations VARCHAR(255),
                              Deleted               BOOLEAN,
                              DeletedDate           DATETIME,
                              PRIMARY KEY (Guid)
                            );";


            // ServiceOrderDetails is created here with Guid as its primary key.
            // MySqlInitFirstVersion12 separately adds and keys Guid on a copy of the table that
            // lacks it.
            query +=
@"
                            CREATE TABLE IF NOT EXISTS ServiceOrderDetails
                            (
                              Guid              VARCHAR(50) PRIMARY KEY NOT NULL,
                              ServiceOrderGuid  VARCHAR(50) NOT NULL,
                              ItemKeyId         VARCHAR(25) NOT NULL,
                              ItemGroupId       INT(11),
                              ItemDescription   VARCHAR(200),
                              ItemType          INT(11),
                              Quantity          DECIMAL(18,6) NOT NULL,
                              RetailPrice       DECIMAL(18,6) NOT NULL,
                              NetPrice          DECIMAL(18,6) NOT NULL,
                              TaxId             INT(11) NOT NULL,
                              TaxValue          DECIMAL(18,6) NOT NULL,
                              SerialNumber      VARCHAR(255),
                              IMEI              VARCHAR(255)
                            );";
			// Nothing above is conditional, so the returned text always holds all ten CREATE
			// statements.
			return query;
		}

		/// <summary>
		/// Lista de comandos a serem executados depois das colunas serem criadas
		/// Executa na primeira versão da base de dados.
		/// </summary>
		/// <returns></returns>
		public override string GetPostExecuteCommands()
		{
			// Starts empty; if none of the three checks below matches, the method returns an empty
			// string.
			string query = string.Empty;
			// True only when GetColumnCreationDictionary has already run on this instance and the
			// SortOrder registration returned true.
			if (_executeSortOrder)
			{
				// Seeds each payment type's SortOrder with its own Id, so a row with Id 3 gets
				// SortOrder 3 and the initial order follows Id.
				query += "Update XConfigPaymentTypes set SortOrder = Id;";
			}

			// Database.ColumnExists is asked while the text is being built, not when it executes,
			// so the answer reflects the schema at the moment this method is called. A Voucher
			// table created by GetExecuteCommands includes DocTypeKeyId, so once that table is in
			// place this drop applies to it too.
			if (Database.ColumnExists("Voucher", "DocTypeKeyId"))
			{
				query += "ALTER TABLE Voucher DROP COLUMN DocTypeKeyId;";
			}

            //2019.7.8.x
		    if (Database.ColumnExists("ServiceOrder", "EquipmentKeyId"))
		    {
		        // Adds EquipmentId right after UserId and drops EquipmentKeyId in one ALTER.
		        // Existing rows get EquipmentId 0, since the new column is NOT NULL with default
		        // 0. A ServiceOrder table created by GetExecuteCommands already has EquipmentId
		        // and no EquipmentKeyId, so this branch is skipped there.
		        query += @"ALTER TABLE ServiceOrder 
                            ADD COLUMN EquipmentId INT NOT NULL Default 0 AFTER UserId,
                            DROP COLUMN EquipmentKeyId; ";
		    }

			// The branches are concatenated with no separator between them, so each statement
			// carries its own trailing semicolon.
			return query;
		}
	}
}
