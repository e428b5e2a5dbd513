/*
 * Upgrades the MySQL schema through the three members overridden from DatabaseInitializerBase.
 * GetColumnCreationDictionary registers new columns and keeps some of the flags the add calls
 * return. GetExecuteCommands builds a batch of constraint, create-table and seed statements.
 * GetPostExecuteCommands turns the kept flags into backfill updates. The post step reads fields
 * that only the column step fills, so GetColumnCreationDictionary must run first on the same
 * instance.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Utils;

namespace RalnoRa.Data
{
	/// <summary>
	/// State lives only between the column step and the post step of one instance; a fresh instance
	/// has every flag false and every array null.
	/// </summary>
	public class MySqlInitFirstVersion4 : DatabaseInitializerBase
	{
		/// <summary>
		/// Result of registering CheckingAccountCustomers.DocumentTypeId; when true, the post step
		/// fills that column from XConfigDocumentsTypes.
		/// </summary>
		private bool _executeCC;
		/// <summary>
		/// Gates copying the XConfig AskNumberPersons value into every terminal row.
		/// </summary>
		private bool _executeNumberPersons;
		/// <summary>
		/// Per-table flags from AddDatabaseColumnToHeaders for NumberPersons. The post step reads
		/// positions 0 to 3 as DocumentsHeaders, DocumentsHeadersSub, DocHeadersCanceled and
		/// DocHeadersManual, so the array must hold at least four entries.
		/// </summary>
		private bool[] _executeHeaders1;
		/// <summary>
		/// Same four-position layout as _executeHeaders1, for HoldingTaxValue.
		/// </summary>
		private bool[] _executeHeaders2;
		/// <summary>
		/// Same layout, for TotalHoldingTaxes.
		/// </summary>
		private bool[] _executeHeaders3;
		/// <summary>
		/// Gates setting XConfig.OrdersById from the terminal rows.
		/// </summary>
		private bool _executeOrdersById;
		/// <summary>
		/// Same four-position layout, for DueValue.
		/// </summary>
		private bool[] _executeDueValue;

		/// <summary>
		/// Binds the step to the given MySqlDA and to DbScriptRunFromVersion.Version201735; no
		/// field of this class is set here.
		/// </summary>
		public MySqlInitFirstVersion4(MySqlDA db) : base(db, DbScriptRunFromVersion.Version201735)
		{}

		/// <summary>
		/// Only the results whose backfill is built later in GetPostExecuteCommands are kept; every
		/// other add result is dropped. Calling this twice overwrites the kept flags with the
		/// second call's results.
		/// </summary>
		public override Dictionary<string, string> GetColumnCreationDictionary()
		{
			//Adicionado
			AddDatabaseColumn(new DbBool("XConfigTerminals", "PriceIncome", true, "0"));

			// Envio da mensagem para terminal
			AddDatabaseColumn(new DbVarchar("XConfigTerminals", "DisplayMessage", 255, true, ""));

			//Mega Cartão
			AddDatabaseColumn(new DbBool("SeriesDiscount", "ReservedToTables", true, "0"));
			AddDatabaseColumn(new DbBool("SeriesDiscount", "PrepaidCards", true, "0"));

			//CRM
			AddDatabaseColumn(new DbInt("crm_history", "state_id", true, "0"));
			AddDatabaseColumn(new DbInt("crm_history", "incharge_user_id", true, "0"));
			AddDatabaseColumn(new DbDateTime("crm_history", "end_date", true, ""));
			AddDatabaseColumn(new DbInt("crm_history", "priority_id", true, "0"));

			AddDatabaseColumn(new DbDate("XConfigDocumentsCounters", "LastIncrementDate", true, ""));

			AddDatabaseColumn(new DbInt("HappyHour", "UseOSDate", true, "0"));

			AddDatabaseColumn(new DbBool("XConfigTerminals", "OnlineVat", true, "0"));
			AddDatabaseColumn(new DbVarchar("XConfigTerminals", "ScannerPort", 255, true, ""));

			//CC
			_executeCC = AddDatabaseColumn(new DbInt("CheckingAccountCustomers", "DocumentTypeId", true, "0"));

			//Number persons
			AddDatabaseColumn(new DbBool("XConfig", "AskNumberPersons", true, ""));
			AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjects", "NumberPersons", true, "0"));
			// The Headers helper returns an array rather than a single bool; the post step reads
			// four entries from it.
			_executeHeaders1 = AddDatabaseColumnToHeaders(new DbInt("DocumentsHeaders", "NumberPersons", true, "0"));
			//Holding tax per header
			_executeHeaders2 = AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "HoldingTaxValue", 18, 6, true, "0"));
			_executeHeaders3 = AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "TotalHoldingTaxes", 18, 6, true, "0"));
			// Nothing returned by AddDatabaseColumnToBodysVersion2 is kept, so these body columns
			// get no backfill from this class.
			AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "HoldingTaxValue", 18, 6, true, "0"));
			AddDatabaseColumnToBodysVersion2(new DbDecimal("DocumentsBodys", "TotalHoldingTaxes", 18, 6, true, "0"));

			//Preparation time
			AddDatabaseColumn(new DbDecimal("Items", "PreparationTime", 18, 6, true, "0"));

			//Holding tax (only when database already exists)
			if (Database.TableExists("Customers")) {
				// GetExecuteCommands puts the insert into Customers behind the same TableExists
				// guard.
				AddDatabaseColumn(new DbBool("Customers", "HoldingTax", false, "0"));
				AddDatabaseColumn(new DbDecimal("Customers", "HoldingTaxAmount", 18, 6, true, "0"));
				AddDatabaseColumn(new DbInt("Customers", "HoldingTaxType", false, "0"));
				AddDatabaseColumn(new DbBool("Customers", "AlertMessage", false, "0"));
				AddDatabaseColumn(new DbBool("Customers", "ForbiddenDocuments", false, "0"));
				AddDatabaseColumn(new DbInt("Customers", "DefaultPaymentMode", false, "1"));
			}
			//number persons on table for terminal
			_executeNumberPersons = AddDatabaseColumn(new DbBool("XConfigTerminals", "AskNumberPersons", true, "0"));

			//Número de pedidos por mesa
			_executeOrdersById = AddDatabaseColumn(new DbBool("XConfig", "OrdersById", true, "0"));

			//Moedas
			AddDatabaseColumn(new DbInt("XConfigTerminals", "DefaultCurrency", true, "1"));
			AddDatabaseColumnToBodysVersion2(new DbInt("DocBodysCanceled", "CurrencyId", false, "1"));
			AddDatabaseColumnToBodysVersion2(new DbDecimal("DocBodysCanceled", "CurrencyRate", 18, 6, false, "1"));
			AddDatabaseColumn(new DbDecimal("CheckingAccountCustomers", "CurrencyRate", 18, 6, true, "1"));

			//DBVersão
			AddDatabaseColumn(new DbDecimal("XConfig", "Version", 18, 6, true, "0"));

			//Due value - separar o campo do referente ao pagamento multiple
			_executeDueValue = AddDatabaseColumnToHeaders(new DbDecimal("DocumentsHeaders", "DueValue", 18, 6, true, "0"));

			//Enviar pagamento para conta corrente
			AddDatabaseColumn(new DbBool("XConfigPaymentTypes", "SendToCheckingAccount", true, "0"));

			//Esplanada protegida
			AddDatabaseColumn(new DbInt("XConfigSaleZonesAreaObjects", "ExclusiveTerminal", true, "0"));

			//Novo controlo de mesas
			AddDatabaseColumn(new DbBool("XConfig", "ExclusiveBoards", true, "1"));

			//Novo campo Documento e Série no Transporte
			AddDatabaseColumn(new DbInt("Delivery", "DocumentTypeId", true, "1"));
			AddDatabaseColumn(new DbInt("Delivery", "SerieId", true, "1"));

			AddDatabaseColumn(new DbBool("ReceiptsHeaders", "Deleted", true, "0"));

			// Codigo de anulação na AT
			AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "ATDocCodeID", 255, true, ""));
			// Motivo de anulação de recibo na AT
			AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "StatusReason", 50, true, ""));
			// Motivo de emissão de documentos na AT
			AddDatabaseColumnToHeaders(new DbVarchar("DocumentsHeaders", "EmissionReason", 50, true, ""));

			// Returns the dictionary held by the base rather than one built in this method.
			return ColumnCreationDictionary;
		}

		/// <summary>
		/// Reads no fields, so it does not depend on GetColumnCreationDictionary. Apart from the
		/// constraint and Customers guards, every statement is added on each call and relies on if
		/// not exists to be repeatable.
		/// </summary>
		public override string GetExecuteCommands()
		{
			string commands = string.Empty;

			// Runs only when the unique key is missing. Id is first made auto-increment, then
			// UK_XConfigDocumentsTypes is added on KeyId. MySQL rejects the add constraint
			// statement if KeyId already holds duplicate values.
			if (!Database.ConstraintExists("XConfigDocumentsTypes", "UK_XConfigDocumentsTypes")) {
				commands += "alter table XConfigDocumentsTypes modify column Id int not null AUTO_INCREMENT;";
				commands += "alter table XConfigDocumentsTypes add constraint UK_XConfigDocumentsTypes Unique (KeyId);";
			}

			// Date and Hours are stored as two separate DATETIME columns, and every column is NOT
			// NULL.
			commands += " Create Table if not exists EmployeeChecking  (      Id           INTEGER PRIMARY KEY AUTO_INCREMENT,      Date         DATETIME   NOT NULL,      Hours        DATETIME   NOT NULL,      EmployeeId   INTEGER    NOT NULL,      MovementType INTEGER    NOT NULL  ); ";

			// Extra Campos Customizados
			commands += "CREATE TABLE IF NOT EXISTS ItemsExtraFields (       ItemKeyId          VARCHAR(255) NOT NULL PRIMARY KEY,       PropertyName1      VARCHAR(255),       PropertyValue1     VARCHAR(255),       PropertyName2      VARCHAR(255),       PropertyValue2     VARCHAR(255),       PropertyName3      VARCHAR(255),       PropertyValue3     VARCHAR(255),       PropertyName4      VARCHAR(255),       PropertyValue4     VARCHAR(255),       PropertyName5      VARCHAR(255),       PropertyValue5     VARCHAR(255),       PropertyName6      VARCHAR(255),       PropertyValue6     VARCHAR(255),       PropertyName7      VARCHAR(255),       PropertyValue7     VARCHAR(255),       PropertyName8      VARCHAR(255),       PropertyValue8     VARCHAR(255),       PropertyName9      VARCHAR(255),       PropertyValue9     VARCHAR(255),       PropertyName10     VARCHAR(255),       PropertyValue10    VARCHAR(255)  ); ";

			// Tabela para gravar os detalhes de Pagamento das Faturas
			commands += @"CREATE TABLE IF NOT EXISTS InvoicePaymentDetails (
                                                                        Id INTEGER PRIMARY KEY AUTO_INCREMENT NOT NULL,
                                                                        InvoiceNumber INTEGER NOT NULL,
                                                                        SerieId INTEGER NOT NULL,
                                                                        DocumentTypeId INTEGER NOT NULL,
                                                                        CurrencyId INTEGER NOT NULL,
                                                                        CurrencyRate DECIMAL(18 , 6 ) NOT NULL,
                                                                        PaymentTypeId INTEGER NOT NULL,
                                                                        Total DECIMAL(18 , 6 ) NOT NULL  
                                                                        );";

			//Criação das tabelas de Recibos.
			commands += @"
                    create table if not exists ReceiptsHeaders
                    (
                        Id int primary key auto_increment,
                        DocumentTypeId int not null,
                        SerieId int not null,
                        Number int not null,
                        OsDate timestamp not null default current_timestamp,
                        CreationDate datetime not null,
                        CreationUserId int not null,
                        EntityKeyId varchar(25) not null,
                        EntityDescription varchar(100) not null,
                        EntityAddress varchar(200) not null,
                        EntityPostalCode varchar(20) not null,
                        EntityCity varchar(50) not null,
                        EntityState varchar(50) not null,
                        EntityVat varchar(30) not null,
                        CurrencyId int not null default 1,
                        CurrencyRate decimal(18,6) not null default 1,
                        DiscountPercentage decimal(18,6) not null default 0,
                        DiscountValue decimal(18,6) not null default 0,
                        Total decimal(18,6) not null default 0,
                        Obs varchar(5000) null
                    );";

			// No foreign key is declared between the three receipt tables, so the database does
			// not enforce IdHeader.
			commands += @"
                    create table if not exists ReceiptsBodys
                    (
                        Id int primary key auto_increment,
                        IdHeader int not null,
                        DocumentTypeId int not null,
                        SerieId int not null,
                        Number int not null,
                        DocumentTypeDescription varchar(25),
                        CreationDate DateTime not null,
                        CurrencyId int not null default 1,
                        CurrencyRate decimal(18,6) not null default 1,
                        DueDate DateTime not null,
                        Total decimal(18,6) not null,
                        DueValue decimal(18,6) not null,
                        NetAmount decimal(18,6) not null
                    );";

			// IdBody is likewise unenforced. The currency columns default to 1, as in the receipt
			// header and line tables.
			commands += @"
                    create table if not exists ReceiptsPaymentDetails
                    (
                        Id int primary key auto_increment,
                        IdBody int not null,
                        PaymentTypeId int not null,
                        CurrencyId int not null default 1,
                        CurrencyRate decimal(18,6) not null default 1,
                        NetAmount decimal(18,6) not null default 0
                    );";

			// Seeds the customer with KeyId '0' only when Customers exists. With insert ignore,
			// MySQL skips a row that clashes with an existing unique key instead of failing, so a
			// rerun does not stop on that clash.
			if (Database.TableExists("Customers")) {
				commands += "insert ignore INTO customers ( KeyId, Name, Address, PostalCode, City, State, Country, Vat, BankName, BankIdentifierCode, BankIBAN, BankCardNumber, Phone1, Phone2, MobilePhone1, MobilePhone2, Fax1, Fax2, Email1, Email2, ContactName, ContactPhone, ContactEmail, Obs, LimitCredit, LastPurchase, Balance, Discount, DateOfBirth, Password, DefaultRetailPrice, DefaultPaymentType) VALUES ('0', 'Consumidor Final', '', '', null, null, null, 999999990, null, null, '', null, '', '', '', '', '', '', '', '', '', null, '', '', 0, null, 0, 0, null, null, 0, 1);";
			}
			return commands;
		}

		/// <summary>
		/// Must follow GetColumnCreationDictionary on the same instance, because the array fields
		/// stay null until then and indexing them throws NullReferenceException. When no flag is
		/// set, the result is an empty string.
		/// </summary>
		public override string GetPostExecuteCommands() {
			string postCommands = string.Empty;

			if (_executeCC) {
				// Copies the Id of the document type whose Description equals the account row's
				// Description. Rows with no match get NULL. If more than one document type
				// matches, MySQL rejects the whole update with a subquery error.
				postCommands +=
					@" 
                                    UPDATE CheckingAccountCustomers
                                       SET DocumentTypeId =( 
                                               SELECT Id
                                                 FROM XConfigDocumentsTypes
                                                WHERE Description = CheckingAccountCustomers.Description 
                                           );";
			}

			// None of these updates has a where clause, so each one sets every existing row of its
			// table to 0.
			if (_executeHeaders1[0]) {
				postCommands += "update DocumentsHeaders set NumberPersons = 0;";
			}
			if (_executeHeaders1[1]) {
				postCommands += "update DocumentsHeadersSub set NumberPersons = 0;";
			}
			if (_executeHeaders1[2]) {
				postCommands += "update DocHeadersCanceled set NumberPersons = 0;";
			}
			if (_executeHeaders1[3]) {
				postCommands += "update DocHeadersManual set NumberPersons = 0;";
			}

			if (_executeHeaders2[0]) {
				postCommands += "update DocumentsHeaders set HoldingTaxValue = 0;";
			}
			if (_executeHeaders2[1]) {
				postCommands += "update DocumentsHeadersSub set HoldingTaxValue = 0;";
			}
			if (_executeHeaders2[2]) {
				postCommands += "update DocHeadersCanceled set HoldingTaxValue = 0;";
			}
			if (_executeHeaders2[3]) {
				postCommands += "update DocHeadersManual set HoldingTaxValue = 0;";
			}
			if (_executeHeaders3[0]) {
				postCommands += "update DocumentsHeaders set TotalHoldingTaxes = 0;";
			}
			if (_executeHeaders3[1]) {
				postCommands += "update DocumentsHeadersSub set TotalHoldingTaxes = 0;";
			}
			if (_executeHeaders3[2]) {
				postCommands += "update DocHeadersCanceled set TotalHoldingTaxes = 0;";
			}
			if (_executeHeaders3[3]) {
				postCommands += "update DocHeadersManual set TotalHoldingTaxes = 0;";
			}
			if (_executeNumberPersons) {
				// The join condition names only xconfig.id, so every terminal row meets the same
				// config row. With ConfigID 3 and xconfig row 3 holding AskNumberPersons 1, all
				// terminals get 1. If no row has id 3, ifnull turns the missing value into 0 for
				// every terminal.
				postCommands +=
					string.Format(
						@"update xconfigterminals
                        left join xconfig on
                            xconfig.id = {0} 
                        set
                            xconfigterminals.AskNumberPersons = ifnull(xconfig.AskNumberPersons,0);",
						IniFile.ConfigID);
			}
			if (_executeOrdersById) {
				// The derived table has exactly one row: the largest ordersbyid across terminals,
				// or 0 when there are no terminals or all values are null. With terminals holding
				// 0, 1 and 0, the xconfig row whose id is ConfigID gets 1.
				postCommands +=
					string.Format(
					@" 
                                               update xconfig
                                               left join (select ifnull(max(ordersbyid),0) as ordersbyid from xconfigterminals) tablex on
                                               xconfig.id = {0}
                                               set
                                               xconfig.OrdersById = tablex.ordersbyid;",
						IniFile.ConfigID);
			}

			// Uses the same position-to-table mapping as the other header flags.
			if (_executeDueValue[0]) {
				postCommands += "update DocumentsHeaders set DueValue = 0;";
			}
			if (_executeDueValue[1]) {
				postCommands += "update DocumentsHeadersSub set DueValue = 0;";
			}
			if (_executeDueValue[2]) {
				postCommands += "update DocHeadersCanceled set DueValue = 0;";
			}
			if (_executeDueValue[3]) {
				postCommands += "update DocHeadersManual set DueValue = 0;";
			}

			return postCommands;
		}
	}
}
